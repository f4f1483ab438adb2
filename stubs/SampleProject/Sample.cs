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
    /// its packages, written to &lt;folder&gt;/Du.db through DuDataDbContext.
    /// </summary>
    public static class Sample
    {
        public const string Board = "D3xx-A";

        public static readonly Guid SystemId = new Guid("6C1B7A52-6D8E-4B8B-9F7D-1C2A3B4C5D6E");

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
            foreach (var package in Packages())
            {
                ctx.Packages.Add(package);
                ctx.SystemPackageLink.Add(new DuSystemPackageLink { Package = package, System = system });
            }

            ctx.SaveChanges();
            return db;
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

        private static IEnumerable<DuPackage> Packages()
        {
            yield return Package("S0001", 1001, "Sample Tool", "Application", "@true()",
                @"@Registry_Key_Exists(@is:""HKEY_LOCAL_MACHINE\\SOFTWARE\\Pelvitia\\SampleTool\\Version"")",
                Methods(("Application", new { File = "setup.exe", Parameter = "/S" })));
            yield return Package("S0002", 1002, "Sample Chipset Driver", "Driver",
                @"@HW_Installed_List(@pciIdListRef:""chipset"")",
                @"@Driver_Installed(@driverDate:""2023-01-01"", @pciIdListRef:""chipset"")",
                Methods(("Driver", new { FilesOrPath = "driver", ExcludeFiles = "" })),
                new { chipset = new[] { @"PCI\VEN_8086&DEV_A382" } });
            yield return Package("S0003", 1003, "Tool For Another Board", "Application", @"@Board(@is:""X9yy-B"")",
                "@false()", Methods(("Application", new { File = "setup.exe", Parameter = "" })));
        }
    }
}
