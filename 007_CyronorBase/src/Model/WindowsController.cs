/*
 * Enables the shutdown privilege on the process token first, because ExitWindowsEx needs it. Any
 * failing Win32 call throws a PrivilegeException carrying the last Win32 error code.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Cyronor.Base.Tools;

namespace Cyronor.Base.Model
{
    /// <summary>
    /// Shuts down or restarts Windows: enables the shutdown privilege of this process, then calls
    /// ExitWindowsEx.
    /// </summary>
    public static class WindowsController
    {
        private const int TOKEN_ADJUST_PRIVILEGES = 0x20;
        private const int TOKEN_QUERY = 0x8;
        private const int SE_PRIVILEGE_ENABLED = 0x2;
        private const int EWX_FORCE = 0x4;
        private const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";

        public static void ExitWindows(RestartOptions what, bool bForce)
        {
            EnableToken(SE_SHUTDOWN_NAME);

            // The RestartOptions value is passed through as the ExitWindowsEx flags, with
            // EWX_FORCE added when bForce is set.
            var flags = (int)what | (bForce ? EWX_FORCE : 0);
            // ExitWindowsEx returns zero on failure. SetLastError on the imports makes
            // GetLastWin32Error report that call's own error.
            if (ExitWindowsEx(flags, 0) == 0)
            {
                throw new PrivilegeException($"ExitWindowsEx failed: {Marshal.GetLastWin32Error()}");
            }
        }

        private static void EnableToken(string privilege)
        {
            // Adjusting a privilege needs TOKEN_ADJUST_PRIVILEGES, and TOKEN_QUERY is requested
            // along with it.
            if (OpenProcessToken(Process.GetCurrentProcess().Handle, TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, out var token) == 0)
            {
                throw new PrivilegeException($"OpenProcessToken failed: {Marshal.GetLastWin32Error()}");
            }

            // One privilege entry: its LUID is filled in by LookupPrivilegeValue, and its
            // attributes are set to enabled before the adjustment.
            var tokenPrivileges = new TOKEN_PRIVILEGES { PrivilegeCount = 1 };
            // A null system name looks the privilege up on the local machine.
            if (LookupPrivilegeValue(null, privilege, ref tokenPrivileges.Privileges.pLuid) == 0)
            {
                throw new PrivilegeException($"LookupPrivilegeValue failed: {Marshal.GetLastWin32Error()}");
            }

            tokenPrivileges.Privileges.Attributes = SE_PRIVILEGE_ENABLED;
            // Zero for disableAllPrivileges means the entries of the new state are applied. No
            // buffer is given, so the previous state is not returned.
            if (AdjustTokenPrivileges(token, 0, ref tokenPrivileges, 0, IntPtr.Zero, IntPtr.Zero) == 0)
            {
                throw new PrivilegeException($"AdjustTokenPrivileges failed: {Marshal.GetLastWin32Error()}");
            }
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int ExitWindowsEx(int uFlags, int dwReserved);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int OpenProcessToken(IntPtr processHandle, int desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int LookupPrivilegeValue(string systemName, string name, ref LUID luid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int AdjustTokenPrivileges(IntPtr tokenHandle, int disableAllPrivileges,
            ref TOKEN_PRIVILEGES newState, int bufferLength, IntPtr previousState, IntPtr returnLength);
    }
}
