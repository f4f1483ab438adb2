/*
 * Checks once, in the constructor, whether either of two named subkeys exists under the
 * machine-wide Uninstall registry key, and exposes the answer through IsInstalled.
 */
using Cyronor.Base.Abstractions;
using Cyronor.Base.Errors;
using Microsoft.Win32;

namespace Cyronor.Base.Tools
{
    public class InstallationChecker : IInstallationChecker
    {
        public InstallationChecker()
        {
            using var key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");
            // A missing Uninstall key counts as not installed, and the second name is opened only
            // when the first is absent.
            IsInstalled = (key != null)
                && (Found(key, "DeskUpdate_is1") || Found(key, "DeskUpdate5_is1"));
        }

        public bool IsInstalled { get; }

        internal static bool Found(RegistryKey baseKey, string name)
        {
            using var key = baseKey.OpenSubKey(name);
            return key != null;
        }
    }
}
