/*
 * Contract for client-side lookups: one system by its information, all systems, chosen systems
 * with their packages by Guid, and an optional version for a version string.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cyronor.Base.Abstractions
{
    public interface IClientDataAccess
    {
        Task<ISystem> QuerySystemAsync(ISystemInformation info);

        Task<IEnumerable<ISystemBase>> QuerySystemsAsync();

        Task<IEnumerable<ISystem>> QuerySelectedSystemsWithPackagesAsync(IEnumerable<Guid> systemsGuids);

        Task<Maybe<Version>> QueryForDeskUpdateVersionAsync(string version);
    }
}
