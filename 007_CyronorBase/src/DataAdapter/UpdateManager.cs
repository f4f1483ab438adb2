/*
 * Checks for a newer program version. With local data access it returns null without querying.
 * Otherwise it asks the data access for the update version, logs it, and returns it only when it
 * parses as a System.Version greater than the running product version.
 */
using Cyronor.Base.Abstractions;
using Cyronor.Base.DataModel;

using Microsoft.Extensions.Logging;

using System.Threading.Tasks;

namespace Cyronor.Base.DataAdapter
{
    public class UpdateManager : IUpdateManager
    {
        public UpdateManager(
            IDataAccessSelector dataAccessSelector,
            ILogger<UpdateManager> log,
            System.Version productVersion)
        {
            _productVersion = productVersion;
            _dataAccessSelector = dataAccessSelector;
            _log = log;
        }

        private readonly System.Version _productVersion;
        private readonly IDataAccessSelector _dataAccessSelector;
        private readonly ILogger<UpdateManager> _log;

        public async Task<DuDeskUpdateVersion> GetNewVersion()
        {
            if (_dataAccessSelector.DataAccessType == DataAccessType.Local)
            {
                return null;
            }
            var newVersion = await _dataAccessSelector.DataAccess.QueryForDeskUpdateVersionAsync(_productVersion.ToString());
            _log.LogInformation($"Update version is {newVersion?.Version} with date {newVersion?.VersionDate}");
            // Versions compare component by component as numbers, so a server version of "1.10.0"
            // beats a product at 1.9.0, while an equal version yields null.
            if (newVersion != null && new System.Version(newVersion.Version) > _productVersion)
            {
                _log.LogInformation($"The update version is newer than the current version ({_productVersion})");
                return newVersion;
            }
            return null;
        }
    }
}
