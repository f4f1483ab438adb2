/*
 * Finds the data service address by asking a load-balancer endpoint on each configured remote
 * source in turn, and caches the first usable answer with its logging-required flag. Both public
 * getters run the lookup on demand while nothing is cached and throw if every source fails, so a
 * later call scans all sources again. The semaphore lets one lookup run at a time, and the
 * volatile flag lets callers skip the lookup once an address is known.
 */
using Cyronor.Base.Abstractions;
using Cyronor.Base.CommonConfiguration;
using Cyronor.Base.Errors;
using Cyronor.Base.Tools;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Cyronor.RemoteData
{
    public class URLSelector : IURLSelector
    {
        private readonly ILogger<URLSelector> _logger;
        private readonly IHttpHandlerFactory _httpHandlerFactory;
        /// <summary>
        /// SemaphoreSlim serves as the lock because the guarded section awaits, which a lock
        /// statement cannot contain.
        /// </summary>
        private SemaphoreSlim _bestURLLock = new SemaphoreSlim(1, 1);
        private RemoteDataSourceDescription[] _remoteDataSourceDescription;
        private string _dataServiceUrl;

        /// <summary>
        /// Read outside the semaphore by both getters, so it must stay volatile and be set only
        /// after the address it guards.
        /// </summary>
        private volatile bool _urlFound;

        /// <summary>
        /// This relative path is resolved against each client's BaseAddress. Under URI resolution,
        /// a base path without a trailing slash would have its last segment replaced.
        /// </summary>
        private const string loadBalancerURL = "api/v1/loadbalancer";

        private bool _loggingRequired;

        public URLSelector(RemoteDataSourceDescription[] remoteDataSourceDescription, IHttpHandlerFactory httpHandler, ILogger<URLSelector> logger)
        {
            _remoteDataSourceDescription = remoteDataSourceDescription;
            _httpHandlerFactory = httpHandler;
            _logger = logger;
        }

        /// <summary>
        /// The flag is checked again inside the semaphore, so a caller that waited while another
        /// lookup succeeded returns true without sending new requests.
        /// </summary>
        private async Task<bool> GetBaseURL()
        {
            await _bestURLLock.WaitAsync();
            try
            {
                if (!_urlFound)
                {
                    // A single signature-verifying handler is shared by every client created in
                    // the loop, and disposed after it.
                    var handler = new HttpClientHandlersPelvitiaSignatureVerify();
                    _httpHandlerFactory.SetupHandler(ref handler);

                    // Array order is priority order: the first source that yields a non-empty
                    // ServerUri wins and ends the loop.
                    for (int nAdminServicesUI = 0; _remoteDataSourceDescription.Count() > nAdminServicesUI; ++nAdminServicesUI)
                    {
                        var currentUrlString = _remoteDataSourceDescription[nAdminServicesUI]?.ServerUri?.EnsureTrailingSlash();
                        if (currentUrlString == null)
                        {
                            _logger.LogWarning($"Invalid remote source entry at index {nAdminServicesUI}");
                            continue;
                        }

                        if (!Uri.TryCreate(currentUrlString, UriKind.Absolute, out Uri currentURI))
                        {
                            _logger.LogWarning($"Invalid uri at remote source entry at index {nAdminServicesUI}");
                            continue;
                        }

                        try
                        {
                            // Passing false keeps the shared handler alive when each client is
                            // disposed, so the next entry can reuse it.
                            using var client = new HttpClient(handler, false);
                            // A disabled entry still passes the URI checks above but sends no
                            // request and logs nothing.
                            if (this._remoteDataSourceDescription[nAdminServicesUI].Enabled)
                            {
                                _logger.LogInformation("Try to retrieve information from " + currentUrlString);
                                client.BaseAddress = currentURI;
                                // A failed request, a non-success status or unreadable JSON throws
                                // here. The catch below logs it and the loop moves on to the next
                                // entry.
                                var loadBalancerInformation = await client.GetStringAsync(loadBalancerURL);
                                var loadBalancerContent = JsonConvert.DeserializeObject<ServiceDescription>(loadBalancerInformation);
                                // A null body or an empty ServerUri does not select the entry, and
                                // the loop continues with the next source.
                                if (loadBalancerContent != null)
                                {
                                    if (!String.IsNullOrEmpty(loadBalancerContent.ServerUri))
                                    {
                                        _dataServiceUrl = loadBalancerContent.ServerUri;
                                        _loggingRequired = loadBalancerContent.LoggingRequired;
                                        // Set last: a caller that sees it without the lock reads the address.
                                        _urlFound = true;
                                        _logger.LogInformation("Selected the following system: data=" + _dataServiceUrl);
                                        break;
                                    }
                                    else
                                    {
                                        _logger.LogInformation("Invalid data from " + currentUrlString);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogInformation(ex, $"Exception occured when accessing server at index {nAdminServicesUI}: {currentUrlString}");
                        }
                    }

                    handler.Dispose();
                }
            }
            finally
            {
                _bestURLLock.Release();
            }

            return _urlFound;
        }

        public async Task<Uri> GetDataServiceURL()
        {
            if (!_urlFound)
            {
                await this.RetrieveData();
            }

            // The constructor throws here unless the load balancer returned an absolute URI.
            return new Uri(this._dataServiceUrl);
        }

        public async Task<bool> GetLoggingRequired()
        {
            if (!_urlFound)
            {
                await this.RetrieveData();
            }

            return this._loggingRequired;
        }

        /// <summary>
        /// Turns a failed lookup into the remote-server connection error that both getters raise.
        /// </summary>
        private async Task RetrieveData()
        {
            if (!await GetBaseURL())
            {
                throw ErrorCodes.CouldNotConnectToRemoteServer();
            }
        }
    }
}
