// Stand-in for a vendor's setup program inside a sample package: "setup.exe <key> <name> <value>"
// installs by writing the value under HKEY_LOCAL_MACHINE\<key>, which the package's install check
// reads. The key may be written with '/' (Mono's argument parsing takes '\' as an escape).
using System;
using Microsoft.Win32;

namespace SampleProject
{
    internal static class SampleSetup
    {
        public static int Run(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: setup <key> <name> <value>");
                return 1;
            }

            using (var key = Registry.LocalMachine.CreateSubKey(args[0].Replace('/', '\\')))
            {
                key.SetValue(args[1], args[2]);
            }

            Console.WriteLine($"Installed {args[0]}");
            return 0;
        }
    }
}
