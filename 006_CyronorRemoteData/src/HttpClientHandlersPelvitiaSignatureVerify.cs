/*
 * An HTTP handler whose certificate callback, installed by the constructor, accepts a server only
 * when the platform's TLS validation reported no SSL policy errors at all.
 */
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Cyronor.RemoteData
{
    public class HttpClientHandlersPelvitiaSignatureVerify:HttpClientHandler
    {
        public HttpClientHandlersPelvitiaSignatureVerify()
        {
            ServerCertificateCustomValidationCallback = VerifyPelvitiaServerSignature;
        }

        private bool VerifyPelvitiaServerSignature(HttpRequestMessage message, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
