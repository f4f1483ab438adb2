/*
 * Empty abstract base of the installer events, so they can be handled as one type.
 */
namespace Cyronor.Base.Abstractions
{
    public abstract class InstallerProgress
    {
    }
}
