/*
 * Handles a reboot, given one flag named rebootAfterShutdown.
 */
namespace Cyronor.Base.Abstractions
{
    public interface IRebootManager
    {
        void HandleReboot(bool rebootAfterShutdown);
    }
}
