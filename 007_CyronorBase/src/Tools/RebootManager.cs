/*
 * Asks Windows to restart or shut down through WindowsController.ExitWindows, choosing Reboot when
 * the flag is set and ShutDown otherwise, without forcing applications to close.
 * PrivilegeException is a plain exception carrying an optional message.
 */
using System;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Errors;
using Cyronor.Base.Model;

namespace Cyronor.Base.Tools
{
    public class PrivilegeException : Exception
    {
        public PrivilegeException() {}

        public PrivilegeException(string message)
            : base(message) {}
    }

    public class RebootManager : IRebootManager
    {
        public void HandleReboot(bool rebootAfterShutdown)
        {
            WindowsController.ExitWindows(
                               what:
                               rebootAfterShutdown
                                   ? RestartOptions.Reboot
                                   : RestartOptions.ShutDown,
                               bForce: false
                );
        }
    }
}
