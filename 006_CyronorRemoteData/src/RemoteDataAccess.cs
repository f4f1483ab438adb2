/*
 * Remote data access calls a Refit-generated IDataServiceAbstraction over a network client. Both
 * are created lazily on first use and then cached for the lifetime of the instance. Every public
 * query runs through Execute, which lets a DuException pass unchanged and turns other failures
 * into error codes, either through a per-query handler or by logging and raising an internal
 * error. Some queries report an HTTP 404 as a null result instead of an error.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;
using Cyronor.Base.DataModel;
using Cyronor.Base.Errors;
using Refit;

namespace Cyronor.RemoteData
{
    public class RemoteDataAccess : IBaseDataAccess
    {
        private readonly ILogger<RemoteDataAccess> _logger;
        /// <summary>
        /// Separate locks guard creation of the network client and of the service client. GetClient
        /// holds the second while awaiting the first, so they must stay distinct or it would wait
        /// on itself.
        /// </summary>
        private SemaphoreSlim _networkSemaphore = new SemaphoreSlim(1, 1);
        private SemaphoreSlim _clientSemaphore = new SemaphoreSlim(1, 1);

        private IDataServiceAbstraction _client;
        private INetworkClient _networkClient;
        private readonly INetworkClientFactory _networkClientFactory;
        private readonly IRemoteClientFactory _remoteClientFactory;
        private bool _setToken;
        private readonly IHighEncryptionLogReader _highEncryptionLogReader;

        public DataAccessType DataAccessType => DataAccessType.Remote;

        /// <summary>
        /// Each read starts GetNetworkClient, so the result must be awaited; after the first
        /// creation it only returns the cached client.
        /// </summary>
        private Task<INetworkClient> NetworkClient
        {
            get
            {
                return GetNetworkClient();
            }
        }

        public RemoteDataAccess(IRemoteClientFactory remoteClientFactory, INetworkClientFactory networkClientFactory, ILogger<RemoteDataAccess> log, IHighEncryptionLogReader highEncryptionLogReader)
        {
            _networkClientFactory = networkClientFactory;
            _remoteClientFactory = remoteClientFactory;
            _logger = log;
            _client = null;
            _setToken = true;
            _highEncryptionLogReader = highEncryptionLogReader;
        }

        /// <summary>
        /// Creates the network client at most once, passing the high-encryption status read at that
        /// moment. Later changes to CurrentStatus do not reach an already created client. The lock
        /// stops concurrent first callers from creating two clients.
        /// </summary>
        private async Task<INetworkClient> GetNetworkClient()
        {
            await _networkSemaphore.WaitAsync();

            try
            {
                if (_networkClient == null)
                {
                    _networkClient = await _networkClientFactory.CreateClient(_highEncryptionLogReader.CurrentStatus);
                }
            }
            finally
            {
                _networkSemaphore.Release();
            }

            return _networkClient;
        }

        /// <summary>
        /// Builds the Refit service proxy once on top of the shared network client and returns the
        /// cached proxy afterwards.
        /// </summary>
        private async Task<IDataServiceAbstraction> GetClient()
        {
            await _clientSemaphore.WaitAsync();
            try
            {
                if (_client == null)
                {
                    _client = _remoteClientFactory.CreateClientFor<IDataServiceAbstraction>(await NetworkClient);
                }
            }
            finally
            {
                _clientSemaphore.Release();
            }

            return _client;
        }

        /// <summary>
        /// A DuException is rethrown as is. Other exceptions go to exceptionHandler, whose return
        /// value becomes the result or which throws its own error. With no handler, the failure is
        /// logged under name and replaced by an internal error.
        /// </summary>
        private async Task<T> Execute<T>(string name, Func<Task<T>> fn, Func<Exception, T> exceptionHandler = null)
        {
            try
            {
                return await fn();
            }
            catch (Exception e)
            {
                if(e is DuException)
                    throw;

                if (exceptionHandler == null)
                {
                    var message = $"Failed to run {name}";

                    _logger?.LogError(e, message);
                    throw ErrorCodes.InternalError(message);
                }

                return exceptionHandler(e);
            }
        }

        public Task<DuSystem> QuerySystemAsync(ISystemInformation info)
        {
            return Execute("QuerySystemAsync", async () => await (await GetClient()).GetSystemAsync(info.Board, info.OS,
                    info.Architecture,
                    info.Version,
                info.Manufacturer,
                info.MarketingName,
                        info.BuildNumber), e =>
                {
                    // A 404 means no matching system is known remotely, so it is reported as null
                    // rather than as an error.
                    if (e is ApiException ex && ex.StatusCode == HttpStatusCode.NotFound)
                    {
                        return null;
                    }

                    throw ErrorCodes.FailedFindSystemFromRemote(e);
                });
        }

        public Task<IEnumerable<DuSystemBase>> QueryAllSystemsAsync()
        {
            return Execute("QueryAllSystemsAsync", async () => (await (await GetClient()).GetSystemsAsync())
                .Cast<DuSystemBase>(),
                e =>
                {
                    throw ErrorCodes.FailedToRetrieveSystemListFromRemote(e);
                });
        }

        public Task<IEnumerable<DuSystem>> QuerySelectedSystemsWithPackagesAsync(IEnumerable<Guid> systemsGuids)
        {
            return Execute("QuerySelectedSystemsWithPackagesAsync", async () =>
            {
                var result = new List<DuSystem>();
                // Guids are sent in batches of 100. For 250 guids, Ceiling(2.5) gives 3 batches of
                // 100, 100 and 50, while an empty sequence gives 0 batches and no request.
                double batches = Math.Ceiling(systemsGuids.Count() / (double)100);
                int currentBatchIndex = 0;
                
                while (currentBatchIndex < batches)
                {
                    var currentBatch = systemsGuids.Skip(100 * currentBatchIndex).Take(100);
                    // Batches go out one after another. If any batch fails, results already
                    // collected are dropped and the handler raises the error. systemsGuids is
                    // enumerated again for every batch.
                    result.AddRange(await (await GetClient()).GetSelectedSystemsWithPackagesAsync(currentBatch));
                    currentBatchIndex++;
                } 

                return result.AsEnumerable();

            }, e =>
            {
                throw ErrorCodes.FailedToRetrieveSelectedSystemsWithPackagesFromRemote(e);
            });
        }

        public Task<IEnumerable<DuOperatingSystem>> QueryOperatingSystems()
        {
            // With no handler, any failure other than a DuException is logged and turned into an
            // internal error.
            return Execute("QueryOperatingSystems", async () => await (await GetClient()).GetOperatingSystemsAsync());
        }

        public async Task<IEnumerable<DUDeskFlashInstantPackage>> QueryBiosPackages(Guid systemID, DateTime? date)
        {
            // A given date is sent as text in the invariant culture's general format; without one,
            // the parameter is null.
            return await Execute("QueryBiosPackages", async () => await (await GetClient()).GetListOfBiosVersionsAsync(systemID, date.HasValue ? date.Value.ToString(CultureInfo.InvariantCulture.DateTimeFormat) : null));
        }

        public async Task<DUDeskFlashInstantPackage> QueryBiosUpdatePackage(Guid hardwareId, DateTime date,
            string smBiosVersion)
        {
            return await Execute("QueryBiosUpdatePackage",
                async () => await (await GetClient()).GetBiosVersionAsync(hardwareId, date, smBiosVersion),
                e =>
                {
                    // A 404 here means there is no newer BIOS package, so it is logged as
                    // information and returned as null.
                    if (e is ApiException ex && ex.StatusCode == HttpStatusCode.NotFound)
                    {
                        _logger.LogInformation("No new bios update was found.");
                        return null;
                    }

                    throw ErrorCodes.FailedToQueryBiosRemote(e);
                });
        }

        public Task<DuDeskUpdateVersion> QueryForDeskUpdateVersionAsync(string version)
        {
            return Execute("QueryForDeskUpdateVersionAsync", async () =>
                (await (await GetClient()).GetLatestVersionOfDeskUpdateAsync(version)),
                e =>
                {
                    throw ErrorCodes.FailedToRetrieveNewestVersionOfDeskUpdateFromRemote(e);
                });
        }
    }
}
