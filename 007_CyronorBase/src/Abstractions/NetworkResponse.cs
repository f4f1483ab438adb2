/*
 * Wraps an HttpResponseMessage behind INetworkResponse and exposes only its status code and its
 * content as a stream.
 */
using System;
using System.Net.Http;

namespace Cyronor.Base.Abstractions
{
    public class NetworkResponse : INetworkResponse
    {
        private readonly HttpResponseMessage _response;

        public NetworkResponse(HttpResponseMessage response)
        {
            _response = response;
        }

        public System.Net.HttpStatusCode StatusCode => _response.StatusCode;

        /// <summary>
        /// The status code is not checked, so error responses are read like any other.
        /// </summary>
        public async System.Threading.Tasks.Task<System.IO.Stream> ReadAsStreamAsync()
        {
            return await _response.Content.ReadAsStreamAsync();
        }
    }
}
