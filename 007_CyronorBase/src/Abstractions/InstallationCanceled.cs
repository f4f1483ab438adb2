/*
 * Package installation event type that carries no data of its own.
 */
namespace Cyronor.Base.Abstractions
{
    public class InstallationCanceled : PackageInstallationEvent
    {
    }
}
