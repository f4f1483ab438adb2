/*
 * Checks what ducmd /list offers the sample machine. The tests show that an install check finding
 * a package installed removes it, and that a false condition removes it too. /pack, /app and /drv
 * narrow the list. An unknown board and a missing project each end in an error, and a recorded
 * state file or system information from the settings can replace reading the machine. Each test
 * compares the lines that contain "[ID]", so headers and other output do not affect the counts.
 */
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace DeskUpdate.Tests
{
    [Collection("ducmd")]
    public class DucmdListTests
    {
        /// <summary>
        /// Splitting on '\n' leaves a '\r' on each line of Windows output, and Trim removes it
        /// along with the indentation.
        /// </summary>
        private static string[] Listed(string output) => output.Split('\n')
            .Where(l => l.Contains("[ID]")).Select(l => l.Trim()).ToArray();

        [Fact]
        public void List_shows_the_packages_the_project_offers_this_machine()
        {
            using var ducmd = new Ducmd();
            var (exitCode, output, _) = ducmd.Run(new[] { "/list" }.Concat(ducmd.SampleProject()).ToArray());
            Assert.Equal(0, exitCode);
            Assert.Contains("Board. . . . . . : D3xx-A", output);
            Assert.Contains("Installable packages:", output);
            // Five packages in this order: the sample's S0003 is never among them, and the BIOS
            // comes last with ID 0.
            Assert.Equal(new[]
            {
                "[ID] S0001 - Sample Tool,  [version] 1.0.1001",
                "[ID] S0002 - Sample Chipset Driver,  [version] 1.0.1002",
                "[ID] S0004 - Sample Runtime,  [version] 1.0.1004",
                "[ID] S0005 - Sample Settings,  [version] 1.0.1005",
                "[ID] 0 - BIOS R1.22.0 for D3xx-A,  [version] 1.22.0",
            }, Listed(output));
        }

        [Fact]
        public void A_package_whose_install_check_finds_it_installed_is_left_out()
        {
            using var ducmd = new Ducmd();
            var project = ducmd.SampleProject();
            Assert.Contains("[ID] S0001 - Sample Tool,  [version] 1.0.1001", Listed(ducmd.Run(new[] { "/list" }.Concat(project).ToArray()).Output));
            // Writes the version that S0001 installs, so its install check finds it present;
            // Ducmd's Dispose removes the key again.
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Pelvitia\SampleTool"))
            {
                key.SetValue("Version", "1.0.1001");
            }

            Assert.DoesNotContain(Listed(ducmd.Run(new[] { "/list" }.Concat(project).ToArray()).Output), l => l.Contains("S0001"));
        }

        [Fact]
        public void A_package_whose_condition_is_false_is_left_out()
        {
            using var ducmd = new Ducmd();
            // With no devices on the machine, the chipset driver's condition is false. The other
            // four entries, the BIOS included, remain.
            ducmd.Machine(m => m["Devices"] = new Newtonsoft.Json.Linq.JArray());
            var (_, output, _) = ducmd.Run(new[] { "/list" }.Concat(ducmd.SampleProject()).ToArray());
            Assert.DoesNotContain(Listed(output), l => l.Contains("S0002"));
            Assert.Equal(4, Listed(output).Length);
        }

        /// <summary>
        /// Both the option and the IDs ignore case, /pack takes a comma-separated list, and /drv
        /// covers the BIOS ("0") as well as drivers. Split(' ')[1] turns "[ID] S0002 - ..." into
        /// "S0002".
        /// </summary>
        [Theory]
        [InlineData("/pack:S0002", "S0002")]
        [InlineData("/PACK:s0001,S0002", "S0001", "S0002")]
        [InlineData("/app", "S0001", "S0004", "S0005")]
        [InlineData("/drv", "S0002", "0")]
        public void Pack_app_and_drv_narrow_the_list(string option, params string[] expected)
        {
            using var ducmd = new Ducmd();
            var (_, output, _) = ducmd.Run(new[] { "/list", option }.Concat(ducmd.SampleProject()).ToArray());
            Assert.Equal(expected, Listed(output).Select(l => l.Split(' ')[1]));
        }

        [Fact]
        public void Nothing_applicable_says_no_update_available()
        {
            using var ducmd = new Ducmd();
            // S0003 is in the project but is not offered, so the list is empty and the run still
            // exits 0.
            var (exitCode, output, _) = ducmd.Run(new[] { "/list", "/pack:S0003" }.Concat(ducmd.SampleProject()).ToArray());
            Assert.Equal(0, exitCode);
            Assert.Contains("No update available", output);
        }

        [Fact]
        public void An_unknown_machine_or_a_missing_project_is_an_error()
        {
            using var ducmd = new Ducmd();
            var project = ducmd.SampleProject();
            ducmd.Machine(m => m["Wmi"]["BASEBOARD"]["Product"] = "Q7zz-C");
            var (exitCode, _, error) = ducmd.Run(new[] { "/list" }.Concat(project).ToArray());
            // 101 and 111 both fit in eight bits, so the exit codes equal the error numbers.
            Assert.Equal(Ducmd.ExitCodeOf(101), exitCode);
            Assert.Contains("Error 101: The system was not found.", error);

            (exitCode, _, error) = ducmd.Run("/list", "/projectdb", Path.Combine(ducmd.AppFolder, "none.db"));
            Assert.Equal(Ducmd.ExitCodeOf(111), exitCode);
            Assert.Contains("Error 111: No project is available.", error);
        }

        [Fact]
        public void A_recorded_state_file_gives_the_same_list()
        {
            using var ducmd = new Ducmd();
            var project = ducmd.SampleProject();
            ducmd.Environment["DUCMD_DUCMD__StateFileName"] = Path.Combine(ducmd.AppFolder, "state.json");
            var live = ducmd.Run(new[] { "/list" }.Concat(project).ToArray()).Output;

            ducmd.Environment["DUCMD_DUCMD__ReadFromStateFile"] = "true";
            // Points the machine description at a file that does not exist, so the second list can
            // only come from the state recorded by the first run.
            ducmd.Environment["DESKUPDATE_MACHINE"] = Path.Combine(ducmd.AppFolder, "no-machine.json");
            var (exitCode, replayed, _) = ducmd.Run(new[] { "/list" }.Concat(project).ToArray());
            Assert.Equal(0, exitCode);
            Assert.Equal(5, Listed(replayed).Length);
            Assert.Equal(Listed(live), Listed(replayed));
        }

        [Fact]
        public void System_information_from_the_settings_replaces_the_machine_s()
        {
            using var ducmd = new Ducmd();
            var project = ducmd.SampleProject();
            ducmd.Machine(m => m["Wmi"]["BASEBOARD"]["Product"] = "Q7zz-C");
            // du.json in the application folder supplies the board, which overrides the unknown
            // Q7zz-C board that would otherwise end in error 101.
            File.WriteAllText(ducmd.SettingsFile,
                "{ \"DUCMD\": { \"SystemInformation\": { \"Board\": \"D3xx-A\", \"OS\": \"W10\", \"Architecture\": \"AMD64\" } } }");
            var (exitCode, output, _) = ducmd.Run(new[] { "/list" }.Concat(project).ToArray());
            Assert.Equal(0, exitCode);
            Assert.Equal(5, Listed(output).Length);
        }
    }
}
