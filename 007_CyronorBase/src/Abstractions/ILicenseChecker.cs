/*
 * Waits until the license is accepted; the Task carries no result.
 */
using System.Threading.Tasks;

namespace Cyronor.Base.Abstractions
{
    public interface ILicenseChecker
    {
        Task EnsureLicenseIsAccepted();
    }
}
