using System;
using System.IO;
using System.Reflection;

namespace Stubs
{
    /// <summary>
    /// One program for every stand-in: it is copied under each program's name (wmic.exe,
    /// hwscan.exe, ...) and acts as the program whose name it carries.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var name = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location).ToLowerInvariant();
            try
            {
                switch (name)
                {
                    case "wmic": return Wmic.Run(args);
                    case "hwscan": return HardwareScan.Run(args);
                    case "msiexec": return Msiexec.Run(args);
                    default:
                        Console.Error.WriteLine($"{name}: not a known stand-in");
                        return 1;
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"{name}: {e.Message}");
                return 1;
            }
        }
    }
}
