/*
 * Builds a fresh SQLite database with one system, its BIOS entry and five packages, then writes
 * their package files beside it. The entries are added to the context first and saved once at the
 * end, so the sizes later set on the tracked Local entities are the ones written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Cyronor.Base.DataModel;
using Cyronor.LocalData;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace SampleProject
{
    /// <summary>
    /// The sample project: one Windows 10 system with the board of stubs/sample/machine.json and
    /// its packages, written to &lt;folder&gt;/Du.db through DuDataDbContext, the signed package files in
    /// &lt;folder&gt;/Packages, and &lt;folder&gt;/settings.xml, which the XML package changes.
    /// </summary>
    public static class Sample
    {
        public const string Board = "D3xx-A";

        public static readonly Guid SystemId = new Guid("6C1B7A52-6D8E-4B8B-9F7D-1C2A3B4C5D6E");

        public static readonly Guid BiosSoftwareId = new Guid("3F2A9C4E-5B6D-4E7F-8A9B-0C1D2E3F4A5B");

        public static string Create(string folder)
        {
            Directory.CreateDirectory(Path.Combine(folder, "Packages"));
            var db = Path.Combine(folder, "Du.db");
            File.Delete(db);
            using var ctx = Open(db);
            ctx.Database.EnsureCreated();

            var os = new DuOperatingSystem { Name = "W10", Architecture = "AMD64", DisplayName = "Windows 10", IsVisible = true };
            var system = new DuSystem
            {
                DuSystemId = SystemId, HardwareId = new Guid("0B1E2C3D-4F5A-4B6C-8D7E-9F0A1B2C3D4E"),
                ProductName = "Pelvitia Desk 100", Board = Board, OperatingSystem = os,
            };
            ctx.Systems.Add(system);
            ctx.DeskFlashInstantPackages.Add(new DUDeskFlashInstantPackage
            {
                ID = Guid.NewGuid(), HardwareID = system.HardwareId, SoftwareID = BiosSoftwareId, System = system,
                Name = "BIOS R1.22.0 for D3xx-A", VersionMajor = "1", VersionMinor = "22.0", CompressedFileExtension = "exe",
                BuildDate = new DateTime(2023, 5, 2), BupInfoBuildDate = new DateTime(2023, 5, 2),
            });
            foreach (var package in Packages(folder))
            {
                ctx.Packages.Add(package);
                ctx.SystemPackageLink.Add(new DuSystemPackageLink { Package = package, System = system });
            }

            File.WriteAllText(Path.Combine(folder, "settings.xml"), "<settings><update>disabled</update></settings>");
            MakePackages(Path.Combine(folder, "Packages"));
            // Runs after MakePackages because the sizes come from the written files. A missing
            // package file gets size 0, while the BIOS size below reads FileInfo.Length directly.
            foreach (var file in ctx.PackageFiles.Local)
            {
                var packageFile = new FileInfo(Path.Combine(folder, "Packages", file.FileName));
                file.FileSize = packageFile.Exists ? packageFile.Length : 0;
            }

            foreach (var bios in ctx.DeskFlashInstantPackages.Local)
            {
                bios.CompressedSizeBytes = new FileInfo(Path.Combine(folder, "Packages", $"{bios.SoftwareID}.exe")).Length;
            }

            ctx.SaveChanges();
            return db;
        }

        /// <summary>
        /// The package files: setup.exe is this program, which acts as a vendor's setup program
        /// under that name (SampleSetup).
        /// </summary>
        public static void MakePackages(string packages)
        {
            var setup = File.ReadAllBytes(typeof(Sample).Assembly.Location);
            Signing.MakePackage(Path.Combine(packages, "S0001.exe"), new Dictionary<string, byte[]> { ["setup.exe"] = setup });
            Signing.MakePackage(Path.Combine(packages, "S0002.exe"), new Dictionary<string, byte[]>
            {
                ["driver/chipset.inf"] = Encoding.ASCII.GetBytes("[Version]\r\nSignature=\"$WINDOWS NT$\"\r\nProvider=Pelvitia\r\n" +
                    "DriverVer=05/02/2023,10.1.1.44\r\n\r\n[Models]\r\n%SATA%=SATA_Install, PCI\\VEN_8086&DEV_A382\r\n"),
                ["driver/readme.txt"] = Encoding.ASCII.GetBytes("Sample chipset driver"),
            });
            Signing.MakePackage(Path.Combine(packages, "S0004.exe"), new Dictionary<string, byte[]>
            {
                ["sample-runtime.msi"] = Encoding.ASCII.GetBytes("sample windows installer package"),
            });
            MakeBiosPackage(Path.Combine(packages, $"{BiosSoftwareId}.exe"), true);
            Signing.MakePackage(Path.Combine(packages, "S0005.exe"), new Dictionary<string, byte[]>
            {
                ["readme.txt"] = Encoding.ASCII.GetBytes("Changes the sample settings"),
            });
        }

        public static DuDataDbContext Open(string db) => new DuDataDbContext(
            new DbContextOptionsBuilder<DuDataDbContext>().UseSqlite($"Data Source={db}").Options);

        public static DuPackage Package(string id, int pool, string name, string @class, string condition,
            string installCheck, string methods, object pciIdLists = null) => new DuPackage
        {
            SoftwareVariantId = id, SoftwarePoolId = pool, DisplayName = name, Version = "1.0." + pool, Class = @class,
            Condition = condition, InstallCheck = installCheck,
            PciIdLists = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(pciIdLists ?? new { })),
            File = new DuPackageFile { FileName = id + ".exe", LastWriteTime = DateTime.UtcNow },
            Methods = new List<DuMethodExpression> { new DuMethodExpression { Condition = "@true()", Methods = methods } },
        };

        public static string Methods(params (string Name, object Arguments)[] methods) => JsonConvert.SerializeObject(
            methods.Select((m, i) => new { Order = i + 1, m.Name, m.Arguments }));

        /// <summary>
        /// A BIOS package: the BIOS image and, with an updater, DeskFlash.exe (this program, which
        /// acts as the flasher under that name).
        /// </summary>
        public static void MakeBiosPackage(string packageFile, bool withUpdater)
        {
            var files = new Dictionary<string, byte[]> { ["D3xx-A_R1.22.0.bin"] = Encoding.ASCII.GetBytes("sample BIOS image R1.22.0") };
            if (withUpdater)
            {
                files["DeskFlash.exe"] = File.ReadAllBytes(typeof(Sample).Assembly.Location);
            }

            Signing.MakePackage(packageFile, files);
        }

        private static IEnumerable<DuPackage> Packages(string folder)
        {
            yield return Package("S0001", 1001, "Sample Tool", "Application", "@true()",
                @"@Registry_Key_Exists(@is:""HKEY_LOCAL_MACHINE\\SOFTWARE\\Pelvitia\\SampleTool\\Version"")",
                Methods(("Application", new { File = "setup.exe", Parameter = "SOFTWARE/Pelvitia/SampleTool Version 1.0.1001" })));
            yield return Package("S0002", 1002, "Sample Chipset Driver", "Driver",
                @"@HW_Installed_List(@pciIdListRef:""chipset"")",
                @"@Driver_Installed(@driverDate:""2023-01-01"", @pciIdListRef:""chipset"")",
                Methods(("Driver", new { FilesOrPath = "driver", ExcludeFiles = "" })),
                new { chipset = new[] { @"PCI\VEN_8086&DEV_A382" } });
            yield return Package("S0004", 1004, "Sample Runtime", "Application", "@true()",
                @"@Registry_Key_Exists(@is:""HKLM\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\sample-runtime\\DisplayName"")",
                Methods(("Msiexec", new { File = "sample-runtime.msi", Quiet = "true", Norestart = "true" })));
            yield return Package("S0005", 1005, "Sample Settings", "Application", "@true()", "@false()",
                Methods(("XMLWrite", new { File = Path.Combine(folder, "settings.xml"), XPath = "/settings/update", Value = "enabled" })));
            // Its Board condition names a board other than Board, so this package does not apply
            // to the system.
            yield return Package("S0003", 1003, "Tool For Another Board", "Application", @"@Board(@is:""X9yy-B"")",
                "@false()", Methods(("Application", new { File = "setup.exe", Parameter = "" })));
        }
    }
}
