/*
 * Disposable wrapper around an HttpClient that sets basic authentication, sets or clears a Range
 * header, and performs GET requests with cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using System;
using System.Net.Http.Headers;

namespace Cyronor.Base.Abstractions
{
    public interface INetworkClient : IDisposable
    {
        HttpClient GetHttpClient();

        void SetBasicAuthentication(string user, string password);

        void SetRange(RangeHeaderValue rangeHeaderValue);

        void ResetRange();

        Task<INetworkResponse> GetAsync(string downloadURL, CancellationToken cancellationToken);
    }
}
