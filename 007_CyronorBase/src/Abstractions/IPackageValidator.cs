/*
 * Checks the certificate of the file at a full path and returns the outcome as a bool.
 */
namespace Cyronor.Base.Abstractions
{
    public interface IPackageValidator
    {
        bool ValidateCertificate(string fullName);
    }
}
