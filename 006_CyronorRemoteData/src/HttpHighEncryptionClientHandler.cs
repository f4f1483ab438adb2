/*
 * Each response from the base send is inspected, and the first X-IsHighEncryption header value
 * sets IsHighEcryption. Only the most recent response's value is kept.
 */
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Cyronor.RemoteData
{
    public class HttpHighEncryptionClientHandler:HttpClientHandlersPelvitiaSignatureVerify
    {
        public bool IsHighEcryption { get; private set; }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var response = await base.SendAsync(request, cancellationToken);

            var isHighEncryption = response?.Headers?.Where(x => x.Key == "X-IsHighEncryption").SelectMany(x=>x.Value).FirstOrDefault();

            // Only the exact lowercase text "true" counts; a missing header, a null response or
            // "True" gives false.
            IsHighEcryption = !string.IsNullOrEmpty(isHighEncryption) && isHighEncryption == "true";

            return response;
        }
    }
}
