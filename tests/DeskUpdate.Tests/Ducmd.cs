using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace DeskUpdate.Tests
{
    /// <summary>
    /// Runs ducmd as its users do, through the start script, in an application folder of its own
    /// (DU_APPFOLDER) that holds its settings file.
    /// </summary>
    internal sealed class Ducmd : IDisposable
    {
        public static readonly string Root = FindRoot();

        public string AppFolder { get; } = Directory.CreateDirectory(
            Path.Combine(Path.GetTempPath(), "ducmd-test-" + Guid.NewGuid().ToString("N"))).FullName;

        public Dictionary<string, string> Environment { get; } = new Dictionary<string, string>();

        public string SettingsFile => Path.Combine(AppFolder, "du.json");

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
            start.EnvironmentVariables["LOCALAPPDATA"] = Path.Combine(AppFolder, "localappdata");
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

        public void Dispose() => Directory.Delete(AppFolder, true);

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
