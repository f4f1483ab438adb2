using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using SampleProject;
using Xunit;

namespace DeskUpdate.Tests
{
    [Collection("ducmd")]
    public class DucmdInstallTests
    {
        /// <summary>
        /// Puts the options first and the project switches after them.
        /// </summary>
        private static string[] Args(string[] project, params string[] args) => args.Concat(project).ToArray();

        private static string SampleToolVersion()
        {
            // Null when the key or its value is absent, which is the state Ducmd resets before and
            // after each test.
            using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Pelvitia\SampleTool");
            return key?.GetValue("Version") as string;
        }

        /// <summary>
        /// Only the uninstall key's existence is checked, not its content.
        /// </summary>
        internal static bool RuntimeInstalled()
        {
            using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\sample-runtime");
            return key != null;
        }

        private static string DriverStore(Ducmd ducmd)
        {
            var file = Path.Combine(ducmd.LocalAppData, "Pelvitia", "StandIns", "driverstore.txt");
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        [Fact]
        public void Install_checks_extracts_and_installs_every_listed_package()
        {
            using var ducmd = new Ducmd();
            var project = ducmd.SampleProject();
            var (exitCode, output, _) = ducmd.Run(Args(project, "/install"));

            Assert.Equal(0, exitCode);
            Assert.Contains("Installed S0001 - Sample Tool, ", output);
            // The BIOS line has nothing before the dash, unlike the "[ID] 0" line in the listing.
            Assert.Contains("Installed  - BIOS R1.22.0 for D3xx-A, 100% completed", output);
            Assert.Contains("Installation completed", output);
            Assert.Equal("1.0.1001", SampleToolVersion());
            Assert.True(RuntimeInstalled());
            Assert.EndsWith("chipset.inf", DriverStore(ducmd).Trim());
            // Installing the settings package turns the update flag in the project's settings.xml
            // to enabled.
            Assert.Contains("<update>enabled</update>", File.ReadAllText(Path.Combine(ducmd.AppFolder, "project", "settings.xml")));

            // After installing, S0001 and S0004 are no longer offered, because their checks now
            // find them installed.
            var listed = ducmd.Run(Args(project, "/list")).Output;
            Assert.DoesNotContain("S0001", listed);
            Assert.DoesNotContain("S0004", listed);
        }

        [Fact]
        public void Pack_and_drv_install_only_what_they_select()
        {
            using var ducmd = new Ducmd();
            var project = ducmd.SampleProject();
            Assert.Equal(0, ducmd.Run(Args(project, "/install", "/pack:S0004")).ExitCode);
            Assert.True(RuntimeInstalled());
            Assert.Null(SampleToolVersion());
            Assert.Equal("", DriverStore(ducmd));

            // /drv installs the chipset driver's INF and leaves the tool alone; the readme in the
            // same package never reaches the driver store.
            Assert.Equal(0, ducmd.Run(Args(project, "/install", "/drv")).ExitCode);
            Assert.Null(SampleToolVersion());
            var inf = DriverStore(ducmd).Trim();
            Assert.EndsWith(Path.Combine("driver", "chipset.inf"), inf);
            Assert.DoesNotContain("readme", DriverStore(ducmd));
        }

        [Fact]
        public void A_package_that_asks_for_a_reboot_exits_300_with_x_and_reboots_with_arb()
        {
            using var ducmd = new Ducmd();
            var project = ducmd.SampleProject();
            using (var ctx = Sample.Open(project[1]))
            {
                // Stored in the project database, so the next run sees S0005 as asking for a
                // reboot.
                ctx.Packages.Single(p => p.SoftwareVariantId == "S0005").RebootAfter = true;
                ctx.SaveChanges();
            }

            var shutdownLog = Path.Combine(ducmd.LocalAppData, "Pelvitia", "StandIns", "shutdown.log");
            Assert.Equal(Ducmd.ExitCodeOf(300), ducmd.Run(Args(project, "/install", "/pack:S0005", "/x")).ExitCode);
            Assert.False(File.Exists(shutdownLog));

            Assert.Equal(0, ducmd.Run(Args(project, "/install", "/pack:S0005", "/arb")).ExitCode);
            Assert.Equal("ExitWindowsEx 2", File.ReadAllText(shutdownLog).Trim());
        }

        [Theory]
        [InlineData(null)]
        [InlineData(Signing.OtherVendor)]
        [InlineData(Signing.SelfSigned)]
        [InlineData("tampered")]
        public void A_package_whose_signature_does_not_verify_is_refused(string signer)
        {
            using var ducmd = new Ducmd();
            var project = ducmd.SampleProject();
            var package = Path.Combine(project[3], "S0004.exe");
            var content = new Dictionary<string, byte[]> { ["sample-runtime.msi"] = new byte[] { 1, 2, 3 } };
            // The package is unsigned (null), signed by another vendor, self-signed, or signed
            // correctly and then changed at byte 3000 by flipping all eight bits.
            Signing.MakePackage(package, content, signer == "tampered" ? Signing.Pelvitia : signer);
            if (signer == "tampered")
            {
                var bytes = File.ReadAllBytes(package);
                bytes[3000] ^= 0xFF;
                File.WriteAllBytes(package, bytes);
            }

            var (exitCode, _, error) = ducmd.Run(Args(project, "/install", "/pack:S0004"));
            // 804 & 0xFF = 36. The runtime key must stay absent, so nothing was installed from the
            // refused file.
            Assert.Equal(Ducmd.ExitCodeOf(804), exitCode);
            Assert.Contains($"Error 804: The signature of {package} is not valid.", error);
            Assert.False(RuntimeInstalled());
        }

        [Fact]
        public void On_battery_the_install_stops_unless_ibat_is_given()
        {
            using var ducmd = new Ducmd();
            var project = ducmd.SampleProject();
            ducmd.Machine(m => m["PowerSource"] = "Battery");
            var (exitCode, _, error) = ducmd.Run(Args(project, "/install", "/pack:S0004"));
            // 803 & 0xFF = 35. The same install with /ibat then goes through.
            Assert.Equal(Ducmd.ExitCodeOf(803), exitCode);
            Assert.Contains("Error 803: The computer is running on battery.", error);
            Assert.False(RuntimeInstalled());

            Assert.Equal(0, ducmd.Run(Args(project, "/install", "/pack:S0004", "/ibat")).ExitCode);
            Assert.True(RuntimeInstalled());
        }

        [Fact]
        public void Logging_only_methods_check_and_extract_but_change_nothing()
        {
            using var ducmd = new Ducmd();
            var project = ducmd.SampleProject();
            // Each install method only logs its call, in the form "Running Name(arguments)[1]",
            // and the extraction still happens.
            ducmd.Environment["DUCMD_DUCMD__UseLoggingOnlyMethods"] = "true";
            var (exitCode, output, _) = ducmd.Run(Args(project, "/install"));
            Assert.Equal(0, exitCode);
            Assert.Contains("Running Application(File:setup.exe,Parameter:SOFTWARE/Pelvitia/SampleTool Version 1.0.1001)[1]", output);
            Assert.Contains("Running Msiexec(File:sample-runtime.msi,Quiet:true,Norestart:true)[1]", output);
            Assert.Null(SampleToolVersion());
            Assert.False(RuntimeInstalled());
            Assert.Equal("", DriverStore(ducmd));
            // The settings file is still disabled, while a full install leaves it enabled.
            Assert.Contains("<update>disabled</update>", File.ReadAllText(Path.Combine(ducmd.AppFolder, "project", "settings.xml")));
        }
    }
}
