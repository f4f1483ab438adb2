/*
 * Installation state of a package; NotInstallable is 0 and so the default value.
 */
namespace Cyronor.Base.Abstractions
{
    public enum InstallationStatus
    {
        NotInstallable,
        Installable,
        AlreadyInstalled
    }
}
