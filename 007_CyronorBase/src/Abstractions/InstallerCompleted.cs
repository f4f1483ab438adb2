/*
 * Installer-level event carrying a reboot result; unlike the package events, its RebootStatus can
 * still be set.
 */
namespace Cyronor.Base.Abstractions
{
    public class InstallerCompleted : InstallerProgress
    {
        public InstallerCompleted(MethodResult rebootStatus)
        {
            RebootStatus = rebootStatus;
        }

        public MethodResult RebootStatus { get; set; }
    }
}
