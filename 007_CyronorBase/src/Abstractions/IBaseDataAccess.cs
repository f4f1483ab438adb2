/*
 * Asynchronous queries against a package data source, whose kind (local or remote) DataAccessType
 * reports. They fetch one system by its description, all systems, chosen systems with their
 * packages by Guid, a version record, the operating systems, and BIOS packages.
 */
using Cyronor.Base.DataModel;
using Cyronor.Base.Util;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cyronor.Base.Abstractions
{
    public interface IBaseDataAccess
    {
        DataAccessType DataAccessType { get; }
        Task<DuSystem> QuerySystemAsync(ISystemInformation info);

        Task<IEnumerable<DuSystemBase>> QueryAllSystemsAsync();

        Task<IEnumerable<DuSystem>> QuerySelectedSystemsWithPackagesAsync(IEnumerable<Guid> systemsGuids);

        Task<DuDeskUpdateVersion> QueryForDeskUpdateVersionAsync(string version);

        Task<IEnumerable<DuOperatingSystem>> QueryOperatingSystems();


        Task<IEnumerable<DUDeskFlashInstantPackage>> QueryBiosPackages(Guid system, DateTime? date);
        Task<DUDeskFlashInstantPackage> QueryBiosUpdatePackage(Guid hardwareId, DateTime date, string smBiosVersion=null);

    }
}
