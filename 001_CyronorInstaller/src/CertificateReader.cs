/*
 * Treats a file as trusted only when its certificate's subject name contains a fixed text,
 * ignoring case, and AuthenticodeTools also reports the file as trusted; loading the certificate
 * can throw.
 */
using System.Security.Cryptography.X509Certificates;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Tools;

namespace Cyronor.Installer
{
    public class CertificateReader : ICertificateReader
    {
        public bool IsTrusted(string fileName)
        {
            var certificate = new X509Certificate2(fileName);
            return certificate.SubjectName.Name != null && 
                   certificate.SubjectName.Name?.IndexOf("Pelvitia", System.StringComparison.InvariantCultureIgnoreCase) >= 0 &&
                   AuthenticodeTools.IsTrusted(fileName);
        }
    }
}
