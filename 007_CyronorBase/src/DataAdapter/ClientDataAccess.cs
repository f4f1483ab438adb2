/*
 * Answers client queries by forwarding each one to the data source the selector currently exposes,
 * then wrapping the raw records in domain objects. A version string becomes a Maybe, and system
 * records are wrapped with the shared package factory. A single-system query can also attach a
 * BIOS update, but only when BIOS querying was enabled at construction and the system information
 * carries BIOS release details. Failures while reading BIOS updates are logged as warnings and
 * treated as no update, so they do not fail the system query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;
using Cyronor.Base.DataModel;
using Microsoft.Extensions.Logging;

namespace Cyronor.Base.DataAdapter
{
    public class ClientDataAccess : IClientDataAccess
    {
        public ClientDataAccess(IDataAccessSelector dataAccess, PackageFactory packageFactory, IBiosPackageFactory biosPackageFactory, ILogger<ClientDataAccess> log, bool queryBios)
        {
            _dataAccess = dataAccess;
            _packageFactory = packageFactory;
            _biosPackageFactory = biosPackageFactory;
            _log = log;
            _queryBios = queryBios;

        }

        private readonly IDataAccessSelector _dataAccess;
        private readonly PackageFactory _packageFactory;
        private readonly IBiosPackageFactory _biosPackageFactory;
        private readonly ILogger<ClientDataAccess> _log;
        private readonly bool _queryBios;

        public async Task<Maybe<Version>> QueryForDeskUpdateVersionAsync(string version)
        {
            var res = await _dataAccess.DataAccess.QueryForDeskUpdateVersionAsync(version);
            // A null record gives an empty Maybe. Otherwise Version.Parse turns, for example,
            // "4.1.12" into a Version and throws on a malformed string.
            return res == null ? new Maybe<Version>() : new Maybe<Version>(Version.Parse(res.Version));
        }

        public async Task<IEnumerable<ISystem>> QuerySelectedSystemsWithPackagesAsync(IEnumerable<Guid> systemsGuids)
        {
            var systems = await _dataAccess.DataAccess.QuerySelectedSystemsWithPackagesAsync(systemsGuids);
            // Select is deferred, so the systems are wrapped on each enumeration, and none of them
            // gets a BIOS package.
            return systems.Select(system => new Data.System(system, _packageFactory, null));
        }

        public async Task<ISystem> QuerySystemAsync(ISystemInformation info)
        {
            var dusys = await _dataAccess.DataAccess.QuerySystemAsync(info);
            // An unknown system yields null rather than an exception, and no BIOS query is made
            // for it.
            if (dusys == null) return null;
            
            // The && short-circuits, so the type test and the BIOS query only happen when BIOS
            // querying is enabled.
            var duBiosUpdate = _queryBios && info is ISystemInformationEx sysInfoEx
                ? await this.QueryBiosUpdate(dusys.HardwareId, sysInfoEx.BiosReleaseDate, sysInfoEx.BiosReleaseFromSmbios)
                : null;
            var biosUpdate = duBiosUpdate == null? null: _biosPackageFactory.Create(duBiosUpdate);
            return new Data.System(dusys, _packageFactory, biosUpdate);

        }

        public async Task<DUDeskFlashInstantPackage> QueryBiosUpdate(Guid hardwareId, DateTime biosReleaseDate, string biosReleaseFromSmbios)
        {
            try
            {
                // The await sits inside the try so that faults raised by the asynchronous query
                // are caught too.
                return await _dataAccess.DataAccess.QueryBiosUpdatePackage(hardwareId, biosReleaseDate, biosReleaseFromSmbios);
            }
            catch (Exception e)
            {
                this._log.LogWarning(e, "Failed to read bios updates");
                return null;
            }
        }

        public async Task<IEnumerable<ISystemBase>> QuerySystemsAsync()
        {
            var sys = await _dataAccess.DataAccess.QueryAllSystemsAsync();
            return sys.Select(pack => new Data.SystemBase(pack));
        }

    }
}
