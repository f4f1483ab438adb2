/*
 * Decides whether a file, given by name, counts as trusted.
 */
namespace Cyronor.Base.Abstractions
{
    public interface ICertificateReader
    {
        bool IsTrusted(string fileName);
    }
}
