/*
 * Builds and wraps the HttpClient used for remote downloads. RemoteNetworkClientFactory starts the
 * data service URL lookup and configures a signature-verifying handler's proxy through
 * IHttpHandlerFactory. It then constructs a RemoteNetworkClient whose default headers carry the
 * logging status and an API key. RemoteNetworkClient forwards GETs and sets range and basic
 * authentication on its single HttpClient.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using Cyronor.Base.Abstractions;
using IdentityModel.Client;

using Microsoft.Extensions.Logging;

namespace Cyronor.RemoteData
{
    public class RemoteNetworkClientFactory : INetworkClientFactory
    {
        private readonly ILogger<RemoteNetworkClient> _logger;
        private readonly IHttpHandlerFactory _httpHandlerFactory;
        private readonly IURLSelector _urlSelector;


        public RemoteNetworkClientFactory(ILogger<RemoteNetworkClient> logger,
                                          IHttpHandlerFactory httpHandlerFactory,
                                          IURLSelector urlSelector)
        {
            _logger = logger;
            _httpHandlerFactory = httpHandlerFactory;
            _urlSelector = urlSelector;
        }

        public async Task<INetworkClient> CreateClient(HighEncryptionLogStatus highEncryptionLogStatus)
        {
            // The URL task is started before the handler is built and awaited only at
            // construction, so the lookup overlaps the handler setup.
            var urlTask = _urlSelector.GetDataServiceURL();

            var handler = new HttpClientHandlersPelvitiaSignatureVerify();

            _httpHandlerFactory.SetupHandler(ref handler);

            return new RemoteNetworkClient(await urlTask, handler, _logger, highEncryptionLogStatus);
        }
    }

    public class RemoteNetworkClient : INetworkClient, IDisposable
    {
        private HttpClient _httpClient;

        private ILogger<RemoteNetworkClient> _logger;

        private readonly SemaphoreSlim objectLock = new SemaphoreSlim(1, 1);

        public RemoteNetworkClient(Uri uri,
                                   HttpClientHandlersPelvitiaSignatureVerify httpMessageHandler,
                                   ILogger<RemoteNetworkClient> logger,
                                   HighEncryptionLogStatus highEncryptionLogStatus)
        {
            _logger = logger;
            // A null handler is replaced with a new one that has not been through SetupHandler, so
            // it carries no proxy settings.
            httpMessageHandler = httpMessageHandler ?? new HttpClientHandlersPelvitiaSignatureVerify();

            _httpClient = new HttpClient(httpMessageHandler);
            // Default headers go on every request from this client, so the logging status is fixed
            // for the client's lifetime and a changed status needs a new client.
            _httpClient.DefaultRequestHeaders.Add("X-PELVITIA-LOGGINGPERMITTED", highEncryptionLogStatus.ToString());
            _httpClient.DefaultRequestHeaders.Add("X-PELVITIA-APIKEY", "DESKUPDATE");

            // Without a base address, requests need absolute URLs.
            if(uri != null)
            {
              _httpClient.BaseAddress = uri;
            }
        }

        public HttpClient GetHttpClient()
        {
            return _httpClient;
        }

        public async Task<INetworkResponse> GetAsync(string downloadURL, System.Threading.CancellationToken cancellationToken)
        {
            var response = await _httpClient.GetAsync(downloadURL, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            return new NetworkResponse(response);
        }

        public void ResetRange()
        {
            _httpClient.DefaultRequestHeaders.Range = null;
        }

        public void SetBasicAuthentication(string user, string password)
        {
            _httpClient.SetBasicAuthentication(user, password);
        }

        public void SetRange(System.Net.Http.Headers.RangeHeaderValue rangeHeaderValue)
        {
            // The range lives in the default headers, so it applies to every later request on this
            // client until ResetRange clears it.
            _httpClient.DefaultRequestHeaders.Range = rangeHeaderValue;
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        ~RemoteNetworkClient()
        {
            Dispose(false);
        }

        /// <summary>
        /// The finalizer passes false, so the HttpClient is disposed only through Dispose(), and
        /// setting the field to null makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _httpClient != null)
            {
                _httpClient.Dispose();
                _httpClient = null;
            }
        }
    }
}
