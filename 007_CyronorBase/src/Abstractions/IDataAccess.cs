/*
 * Extends IBaseDataAccess with a lookup of one package by string id and of BIOS packages by Guid.
 */
using System;
using System.Threading.Tasks;
using Cyronor.Base.DataModel;

namespace Cyronor.Base.Abstractions
{
    public interface IDataAccess : IBaseDataAccess
    {
        Task<DuPackage> QueryPackageAsync(string id);

        Task<DUDeskFlashInstantPackage> QueryBiosPackages(Guid biosId);
    }
}
