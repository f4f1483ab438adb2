using Cyronor.Base.Abstractions;

namespace ducmd
{
    /// <summary>
    /// The reboot manager without /arb: a reboot is left to the user.
    /// </summary>
    class NoReboot : IRebootManager
    {
        public void HandleReboot(bool rebootAfterShutdown)
        {
        }
    }
}
