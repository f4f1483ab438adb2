/*
 * Abstract base for events about one package's installation.
 */
namespace Cyronor.Base.Abstractions
{
    public abstract class PackageInstallationEvent : InstallerProgress
    {
    }
}
