/*
 * Runs ducmd through the Ducmd helper with the schedule, scan, installation-update, uninstall and
 * driver options, and checks the effects outside the process: the web status file under the common
 * application data folder, registry values in the 64- and 32-bit views, the task JSON and logs
 * under the StandIns folder, and notifier processes. The web status file and the notifier
 * processes are machine-wide, so Dispose kills the notifiers and deletes the file after each test
 * before it disposes that test's Ducmd.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace DeskUpdate.Tests
{
    /// <summary>
    /// Classes in the same xUnit collection never run in parallel, so no two tests race over the
    /// shared web status file or notifier processes.
    /// </summary>
    [Collection("ducmd")]
    public class DucmdScheduleTests : IDisposable
    {
        /// <summary>
        /// One machine-wide path shared by every test, outside any Ducmd folder, so Dispose has to
        /// delete it itself.
        /// </summary>
        private static readonly string WebStatus = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvitia", "DeskUpdate", "webstatus.dat");

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets a fresh Ducmd, and Dispose
        /// runs after each test.
        /// </summary>
        private readonly Ducmd _ducmd = new Ducmd();

        public void Dispose()
        {
            // Notifiers started by /finishinstallationupdate are separate processes, so they have
            // to be killed here.
            KillNotifiers();
            File.Delete(WebStatus);
            _ducmd.Dispose();
        }

        /// <summary>
        /// Folder under the Ducmd's LocalAppData where ducmd leaves the task JSON, notifier.log and
        /// driverstore.txt.
        /// </summary>
        private string StandIns => Path.Combine(_ducmd.LocalAppData, "Pelvitia", "StandIns");

        private string Task => Path.Combine(StandIns, "tasks", "Pelvitia", "DeskUpdate.json");

        /// <summary>
        /// Each read opens and closes the key: Mono's registry reads a key's values from disk again
        /// only once every handle to it is closed.
        /// </summary>
        private static object Setting(RegistryView view, string name)
        {
            // The view passed in picks the registry view: AutomaticUpdateCheckEnabled is read from
            // the 64-bit view and UpdateInterval from the 32-bit view.
            using var hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
            using var key = hive.OpenSubKey(@"SOFTWARE\Pelvitia\DeskUpdate");
            // Returns null when the key is missing, so a comparison with an expected number then
            // fails.
            return key?.GetValue(name);
        }

        /// <summary>
        /// Matches by process name only, so any notifier running on the machine counts, not just
        /// the one this test started.
        /// </summary>
        private static Process[] Notifiers() => Process.GetProcessesByName("DeskUpdateNotifier");

        private static void KillNotifiers()
        {
            foreach (var process in Notifiers())
            {
                process.Kill();
                // Waiting for exit makes sure the next Notifiers() call no longer sees the
                // process.
                process.WaitForExit();
            }
        }

        /// <summary>
        /// Weekly maps to UpdateInterval 1 and a WeeklyTrigger, Monthly to 2 and a
        /// MonthlyDOWTrigger.
        /// </summary>
        [Theory]
        [InlineData("Weekly", 1, "WeeklyTrigger")]
        [InlineData("Monthly", 2, "MonthlyDOWTrigger")]
        public void The_manual_schedule_turns_the_web_scan_on(string interval, int value, string trigger)
        {
            Assert.Equal(0, _ducmd.Run("/schedulescan", "ManualTrue", "/scheduleinterval", interval).ExitCode);

            Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(WebStatus));
            Assert.Equal(1, Setting(RegistryView.Registry64, "AutomaticUpdateCheckEnabled"));
            Assert.Equal(value, Setting(RegistryView.Registry32, "UpdateInterval"));
            var task = File.ReadAllText(Task);
            // The trailing comma pins the whole type name, so "WeeklyTrigger" cannot match as the
            // start of a longer name.
            Assert.Contains($"Microsoft.Win32.TaskScheduler.{trigger},", task);
            Assert.Contains($"\"Path\": \"{Path.Combine(_ducmd.AppFolder, "DUCMD.EXE")}\"", task);
            Assert.Contains("\"Arguments\": \"/scan /web\"", task);

            // Turning the schedule off deletes the web status file but keeps the task. In both
            // cases, even after Weekly, the task then holds a MonthlyDOWTrigger.
            Assert.Equal(0, _ducmd.Run("/schedulescan", "ManualFalse").ExitCode);
            Assert.False(File.Exists(WebStatus));
            Assert.Contains("MonthlyDOWTrigger", File.ReadAllText(Task));
        }

        [Fact]
        public void Scan_writes_the_scan_result_only_when_the_web_status_says_so()
        {
            var project = _ducmd.SampleProject();
            using var server = new UpdateServer(project[1], project[3]);
            // The double underscores nest the key, so this points the first remote data source at
            // the local test server.
            _ducmd.Environment["DUCMD_DUCMD__RemoteDataSources__0__ServerUri"] = server.Uri;
            var listFile = Path.Combine(_ducmd.AppFolder, "scan.xml");

            // Deleted first so the first scan runs without a web status file.
            File.Delete(WebStatus);
            var (exitCode, output, _) = _ducmd.Run("/scan", "/web");
            Assert.Equal(0, exitCode);
            Assert.DoesNotContain("DeskUpdateScanResult", output);
            // No "systems" request in the log shows that the server was never asked for this
            // machine.
            Assert.DoesNotContain("systems", server.Log);

            // The folder may not exist yet on a clean machine.
            Directory.CreateDirectory(Path.GetDirectoryName(WebStatus));
            File.WriteAllBytes(WebStatus, new byte[] { 1 });
            Assert.Equal(0, _ducmd.Run("/scan", "/web", "/listfile", listFile).ExitCode);
            var ids = System.Xml.Linq.XDocument.Load(listFile).Descendants("Package").Select(p => (string)p.Attribute("ID"));
            // The fifth Package carries an ID attribute whose value is empty. A missing attribute
            // would give null and fail here.
            Assert.Equal(new[] { "S0001", "S0002", "S0004", "S0005", "" }, ids);
        }

        [Fact]
        public void Uninstall_and_an_installation_update_stop_the_schedule_and_the_notifier()
        {
            Assert.Equal(0, _ducmd.Run("/schedulescan", "ManualTrue", "/scheduleinterval", "Weekly").ExitCode);
            Assert.Equal(0, _ducmd.Run("/finishinstallationupdate").ExitCode);
            // The notifier starts asynchronously, so this polls up to 50 times 100 ms, about 5
            // seconds, before asserting.
            for (var i = 0; i < 50 && Notifiers().Length == 0; i++) Thread.Sleep(100);
            Assert.Single(Notifiers());
            Assert.StartsWith("started ", File.ReadAllText(Path.Combine(StandIns, "notifier.log")));

            // Starting an installation update removes the task and stops the notifier but keeps
            // both registry settings. Weekly leaves UpdateInterval at 1.
            Assert.Equal(0, _ducmd.Run("/startinstallationupdate").ExitCode);
            Assert.False(File.Exists(Task));
            Assert.Empty(Notifiers());
            Assert.Equal(1, Setting(RegistryView.Registry64, "AutomaticUpdateCheckEnabled"));
            Assert.Equal(1, Setting(RegistryView.Registry32, "UpdateInterval"));

            // Finishing again rebuilds the Weekly task from the kept settings and restarts the
            // notifier.
            Assert.Equal(0, _ducmd.Run("/finishinstallationupdate").ExitCode);
            Assert.Contains("WeeklyTrigger", File.ReadAllText(Task));
            for (var i = 0; i < 50 && Notifiers().Length == 0; i++) Thread.Sleep(100);
            Assert.Single(Notifiers());

            // Uninstall also turns the automatic check off (0) and removes the web status file.
            Assert.Equal(0, _ducmd.Run("/uninstall").ExitCode);
            Assert.False(File.Exists(Task));
            Assert.Empty(Notifiers());
            Assert.Equal(0, Setting(RegistryView.Registry64, "AutomaticUpdateCheckEnabled"));
            Assert.False(File.Exists(WebStatus));
        }

        [Fact]
        public void Installdriver_installs_the_inf_and_tells_whether_a_reboot_is_needed()
        {
            var plain = Path.Combine(_ducmd.AppFolder, "plain.inf");
            var reboot = Path.Combine(_ducmd.AppFolder, "reboot.inf");
            File.WriteAllText(plain, "[Version]\r\nSignature=\"$WINDOWS NT$\"\r\n");
            // The [DefaultInstall] section with Reboot makes the second install report a reboot,
            // which gives exit code 1.
            File.WriteAllText(reboot, "[Version]\r\n[DefaultInstall]\r\nReboot\r\n");

            Assert.Equal(0, _ducmd.Run("/installdriver", plain).ExitCode);
            Assert.Equal(1, _ducmd.Run("/installdriver", reboot).ExitCode);
            // Both infs reach the driver store in the order they were installed.
            Assert.Equal(new[] { plain, reboot }, File.ReadAllLines(Path.Combine(StandIns, "driverstore.txt")));

            var (exitCode, _, error) = _ducmd.Run("/installdriver", Path.Combine(_ducmd.AppFolder, "none.inf"));
            // A missing inf gives error 403, mapped to a process exit code by ExitCodeOf.
            Assert.Equal(Ducmd.ExitCodeOf(403), exitCode);
            Assert.Contains("Error 403: The driver ", error);
        }
    }
}
