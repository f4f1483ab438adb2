// Stand-in for Windows Installer's msiexec.exe: "/i <file> [/quiet] [/norestart]" records the
// product as installed in the registry's Uninstall key (named after the file), where an install
// check can see it, and exits 0; a file that does not exist gives ERROR_INSTALL_PACKAGE_OPEN_FAILED.
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace Stubs
{
    internal static class Msiexec
    {
        private const int ErrorInvalidCommandLine = 1639;
        private const int ErrorInstallPackageOpenFailed = 1619;

        public static int Run(string[] args)
        {
            var install = Array.FindIndex(args, a => a.Equals("/i", StringComparison.OrdinalIgnoreCase));
            if (install < 0 || install + 1 >= args.Length)
            {
                return ErrorInvalidCommandLine;
            }

            var file = Path.GetFullPath(args[install + 1]);
            if (!File.Exists(file))
            {
                return ErrorInstallPackageOpenFailed;
            }

            var product = Path.GetFileNameWithoutExtension(file);
            using (var key = Registry.LocalMachine.CreateSubKey($@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{product}"))
            {
                key.SetValue("DisplayName", product);
                key.SetValue("InstallSource", file);
                key.SetValue("Quiet", args.Any(a => a.Equals("/quiet", StringComparison.OrdinalIgnoreCase)) ? 1 : 0);
            }

            Console.WriteLine($"Installed {product}");
            return 0;
        }
    }
}
