using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyronor.Base.DataModel;
using Cyronor.LocalData;
using Microsoft.Extensions.Logging.Abstractions;
using SampleProject;
using Xunit;

namespace DeskUpdate.Tests
{
    [Collection("ducmd")]
    public class DucmdBiosTests
    {
        /// <summary>
        /// The line in the listing that stands for the sample BIOS package; the BIOS has ID 0, so
        /// /pack:0 selects it.
        /// </summary>
        private const string BiosLine = "[ID] 0 - BIOS R1.22.0 for D3xx-A,  [version] 1.22.0";

        private static string BiosLog(Ducmd ducmd)
        {
            var file = Path.Combine(ducmd.LocalAppData, "Pelvitia", "StandIns", "bios.log");
            return File.Exists(file) ? File.ReadAllText(file).Trim() : "";
        }

        [Fact]
        public void The_BIOS_update_is_listed_unless_nobios_or_the_BIOS_is_as_new()
        {
            using var ducmd = new Ducmd();
            var project = ducmd.SampleProject();
            // project[1] is the database path and project[3] is the packages folder, following the
            // order of the switches that SampleProject returns.
            using var server = new UpdateServer(project[1], project[3]);
            ducmd.Environment["DUCMD_DUCMD__RemoteDataSources__0__ServerUri"] = server.Uri;

            // Each listing is done both from the local project and with /web from the server, with
            // and without /nobios.
            Assert.Contains(BiosLine, ducmd.Run(new[] { "/list" }.Concat(project).ToArray()).Output);
            Assert.Contains(BiosLine, ducmd.Run("/list", "/web").Output);
            Assert.DoesNotContain("BIOS", ducmd.Run(new[] { "/list", "/nobios" }.Concat(project).ToArray()).Output);
            Assert.DoesNotContain("BIOS", ducmd.Run("/list", "/web", "/nobios").Output);

            // With the machine's BIOS release date set to 2 May 2023, the update drops out of the
            // list, while S0001 is still listed and the exit code stays 0.
            ducmd.Machine(m => m["Wmi"]["BIOS"]["ReleaseDate"] = "20230502000000.000000+000");
            var (exitCode, output, _) = ducmd.Run(new[] { "/list" }.Concat(project).ToArray());
            Assert.Equal(0, exitCode);
            Assert.Contains("[ID] S0001", output);
            Assert.DoesNotContain("BIOS", output);
        }

        [Fact]
        public void Installing_the_BIOS_runs_its_updater_and_asks_for_a_reboot()
        {
            using var ducmd = new Ducmd();
            var project = ducmd.SampleProject();
            // /sbu gives the silent mode in the log, and the web test without it gets interactive.
            // Exit code 300 is kept as 300 & 0xFF = 44.
            var (exitCode, output, _) = ducmd.Run(new[] { "/install", "/pack:0", "/sbu", "/x" }.Concat(project).ToArray());
            Assert.Equal(Ducmd.ExitCodeOf(300), exitCode);
            Assert.Contains("BIOS R1.22.0 for D3xx-A, 100% completed", output);
            Assert.Equal("D3xx-A_R1.22.0.bin silent", BiosLog(ducmd));
        }

        [Fact]
        public void Installing_the_BIOS_from_the_web_downloads_and_flashes_it()
        {
            using var ducmd = new Ducmd();
            var project = ducmd.SampleProject();
            using var server = new UpdateServer(project[1], project[3]);
            ducmd.Environment["DUCMD_DUCMD__RemoteDataSources__0__ServerUri"] = server.Uri;
            Assert.Equal(Ducmd.ExitCodeOf(300), ducmd.Run("/install", "/web", "/pack:0", "/x").ExitCode);
            Assert.Contains($"download of {Sample.BiosSoftwareId}.exe", server.Log);
            Assert.Equal("D3xx-A_R1.22.0.bin interactive", BiosLog(ducmd));
        }

        [Fact]
        public void A_BIOS_package_without_an_updater_is_an_error()
        {
            using var ducmd = new Ducmd();
            var project = ducmd.SampleProject();
            // The package file is rebuilt without an updater, and its new length is stored in the
            // database so that the record agrees with the file on disk.
            Sample.MakeBiosPackage(Path.Combine(project[3], $"{Sample.BiosSoftwareId}.exe"), false);
            using (var ctx = Sample.Open(project[1]))
            {
                ctx.DeskFlashInstantPackages.Single().CompressedSizeBytes = new FileInfo(Path.Combine(project[3], $"{Sample.BiosSoftwareId}.exe")).Length;
                ctx.SaveChanges();
            }

            var (exitCode, _, error) = ducmd.Run(new[] { "/install", "/pack:0" }.Concat(project).ToArray());
            // 109 fits in eight bits, so the exit code is 109 itself; the empty log shows the
            // flasher never ran.
            Assert.Equal(Ducmd.ExitCodeOf(109), exitCode);
            Assert.Contains("Error 109: No valid BIOS updater was found in ", error);
            Assert.Equal("", BiosLog(ducmd));
        }

        [Fact]
        public async Task The_newest_reachable_BIOS_after_the_machine_s_date_is_chosen()
        {
            var folder = Path.Combine(Path.GetTempPath(), "bios-" + Guid.NewGuid().ToString("N"));
            try
            {
                var db = Sample.Create(folder);
                Guid hardware;
                using (var ctx = Sample.Open(db))
                {
                    hardware = ctx.Systems.Single().HardwareId;
                    ctx.DeskFlashInstantPackages.RemoveRange(ctx.DeskFlashInstantPackages);
                    // Every package gets a build date of 2023-01-day, together with current and
                    // minimum BIOS IDs.
                    void Add(string name, int day, long current, long minimum) => ctx.DeskFlashInstantPackages.Add(new DUDeskFlashInstantPackage
                    {
                        ID = Guid.NewGuid(), HardwareID = hardware, SoftwareID = Guid.NewGuid(), Name = name, VersionMajor = "1",
                        VersionMinor = "0", BuildDate = new DateTime(2023, 1, day), BupInfoCurBiosId = current, BupInfoMinBiosId = minimum,
                    });
                    Add("old", 1, 10, 0);
                    Add("next", 10, 20, 10);
                    Add("needs a newer start", 20, 30, 25);
                    Add("other hardware", 25, 40, 0);
                    // The package has not been saved yet, so it is found in Local and moved to
                    // another hardware ID; the day-25 package then never qualifies.
                    ctx.DeskFlashInstantPackages.Local.Single(b => b.Name == "other hardware").HardwareID = Guid.NewGuid();
                    ctx.SaveChanges();
                }

                var access = new LocalDataAccess(new DatabaseGenerator(db, Directory.CreateDirectory(Path.Combine(folder, "work", "cache")).FullName),
                    NullLogger<LocalDataAccess>.Instance);
                // A date of 1 December 2022 gives "next", 15 January 2023 gives the day-20
                // package, and 20 January gives null. A package built on the same day as the
                // machine's date therefore does not count.
                Assert.Equal("next", (await access.QueryBiosUpdatePackage(hardware, new DateTime(2022, 12, 1), "1.21.0")).Name);
                Assert.Equal("needs a newer start", (await access.QueryBiosUpdatePackage(hardware, new DateTime(2023, 1, 15), "1.21.0")).Name);
                Assert.Null(await access.QueryBiosUpdatePackage(hardware, new DateTime(2023, 1, 20), "1.21.0"));
            }
            finally
            {
                // The folder is made by the test itself rather than by Ducmd, so it is removed
                // here even when an assertion fails.
                Directory.Delete(folder, true);
            }
        }
    }
}
