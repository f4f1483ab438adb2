/*
 * Minimal HTTP response: the status code and the body read as a stream.
 */
using System.Net;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Cyronor.Base.Abstractions
{
    public interface INetworkResponse
    {
        HttpStatusCode StatusCode { get; }

        Task<Stream> ReadAsStreamAsync();
    }
}
