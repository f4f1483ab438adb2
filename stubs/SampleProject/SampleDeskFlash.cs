// Stand-in for the BIOS updater DeskFlash.exe inside a sample BIOS package: flashes the BIOS image
// (*.bin) beside it by recording it in the file that DESKUPDATE_BIOS_LOG names, silently with
// /silent, and exits 0 as a flasher does; without an image it fails with 2.
using System;
using System.IO;
using System.Linq;

namespace SampleProject
{
    internal static class SampleDeskFlash
    {
        public static int Run(string[] args)
        {
            var folder = Path.GetDirectoryName(typeof(SampleDeskFlash).Assembly.Location);
            var image = Directory.GetFiles(folder, "*.bin").FirstOrDefault();
            if (image == null)
            {
                Console.Error.WriteLine("DeskFlash: no BIOS image");
                return 2;
            }

            var mode = args.Any(a => a.Equals("/silent", StringComparison.OrdinalIgnoreCase)) ? "silent" : "interactive";
            File.AppendAllText(Environment.GetEnvironmentVariable("DESKUPDATE_BIOS_LOG") ?? Path.Combine(folder, "flash.log"),
                $"{Path.GetFileName(image)} {mode}{Environment.NewLine}");
            Console.WriteLine($"Flashed {Path.GetFileName(image)}");
            return 0;
        }
    }
}
