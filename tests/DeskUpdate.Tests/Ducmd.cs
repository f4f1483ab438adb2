using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace DeskUpdate.Tests
{
    /// <summary>
    /// The tests that run ducmd share the machine's registry, so they run one after another.
    /// </summary>
    [Xunit.CollectionDefinition("ducmd")]
    public class DucmdCollection
    {
    }

    /// <summary>
    /// Runs ducmd as its users do, through the start script, in an application folder of its own
    /// (DU_APPFOLDER) that holds its settings file.
    /// </summary>
    internal sealed class Ducmd : IDisposable
    {
        public Ducmd()
        {
            Environment["DESKUPDATE_TRUSTED_CA"] = global::SampleProject.Signing.TrustedCa;
            Environment["DUCMD_DUCMD__WaitOnError"] = "1";
            Environment["DUCMD_DUCMD__CacheFolder"] = Path.Combine(AppFolder, "work", "cache");
            ResetSampleRegistry();
        }

        /// <summary>
        /// Removes what installing the sample packages writes to the registry.
        /// </summary>
        public static void ResetSampleRegistry()
        {
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Pelvitia\SampleTool", false);
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\sample-runtime", false);
        }

        public string LocalAppData => Path.Combine(AppFolder, "localappdata");

        public static readonly string Root = FindRoot();

        public string AppFolder { get; } = Directory.CreateDirectory(
            Path.Combine(Path.GetTempPath(), "ducmd-test-" + Guid.NewGuid().ToString("N"))).FullName;

        public Dictionary<string, string> Environment { get; } = new Dictionary<string, string>();

        public string SettingsFile => Path.Combine(AppFolder, "du.json");

        /// <summary>
        /// Makes the sample project in the application folder and gives the switches that name it.
        /// </summary>
        public string[] SampleProject()
        {
            var folder = Path.Combine(AppFolder, "project");
            var db = global::SampleProject.Sample.Create(folder);
            return new[] { "/projectdb", db, "/pkgfolder", Path.Combine(folder, "Packages") };
        }

        /// <summary>
        /// Describes the machine as the sample machine changed by change, for the stand-ins.
        /// </summary>
        public void Machine(Action<JObject> change)
        {
            var machine = JObject.Parse(File.ReadAllText(Path.Combine(Root, "stubs", "sample", "machine.json")));
            change(machine);
            var file = Path.Combine(AppFolder, "machine.json");
            File.WriteAllText(file, machine.ToString());
            Environment["DESKUPDATE_MACHINE"] = file;
        }

        public (int ExitCode, string Output, string Error) Run(params string[] args)
        {
            var start = new ProcessStartInfo("bash")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.Arguments = string.Join(" ", new[] { Path.Combine(Root, "stubs", "ducmd") }.Concat(args).Select(Quote));
            start.EnvironmentVariables["DU_APPFOLDER"] = AppFolder;
            start.EnvironmentVariables["LOCALAPPDATA"] = LocalAppData;
            foreach (var variable in Environment)
            {
                start.EnvironmentVariables[variable.Key] = variable.Value;
            }

            using var process = Process.Start(start);
            var error = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output, error.Result);
        }

        /// <summary>
        /// A process exit code keeps the low eight bits of the number the program returns.
        /// </summary>
        public static int ExitCodeOf(int errorNumber) => errorNumber & 0xFF;

        public void Dispose()
        {
            Directory.Delete(AppFolder, true);
            ResetSampleRegistry();
        }

        private static string Quote(string arg) => "'" + arg.Replace("'", "'\\''") + "'";

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "DeskUpdate.slnx")))
            {
                dir = dir.Parent;
            }

            return dir.FullName;
        }
    }
}
