/*
 * Locates a file by name the way a command shell does. A name containing the directory separator
 * is checked only relative to the given folder. Otherwise the folder is tried first, then each
 * PATH entry in order. For each candidate the exact name wins, then the name with each listed
 * extension appended. The async variant runs the same search on a dedicated thread and completes
 * its task with the path, null, or the exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;
using Microsoft.Extensions.Logging;

namespace Cyronor.Base.Tools
{
    public class FileFinder: IFileFinder
    {
        private readonly ILogger<FileFinder> _logger;

        public FileFinder(ILogger<FileFinder> logger)
        {
            _logger = logger;
        }

        public Task<string> FindFileAsync(string name, string folder)
        {
            TaskCompletionSource<string> tcs = new TaskCompletionSource<string>();

            // A new thread rather than the thread pool; the task completes only through
            // FindFileThread.
            new Thread(() => FindFileThread(name, folder, tcs)).Start();

            return tcs.Task;
        }

        private void FindFileThread(string name, string folder, TaskCompletionSource<string> tcs)
        {
            try
            {
                tcs.SetResult(FindFile(name, folder));
            }
            catch (Exception e)
            {
                tcs.SetException(e);
            }
        }

        private readonly string[] _pingExtensions = new[]
        {
            ".COM",
            ".EXE",
            ".BAT",
            ".CMD",
            ".VBS",
            ".VBE",
            ".JS",
            ".JSE",
            ".WSF",
            ".WSH",
            ".MSC",
        };

        public string FindFile(string name, string folder)
        {
            _logger.LogDebug("Searching for file {0} in {1}", name, folder);
            if (name == null)
                throw new ArgumentNullException(nameof(name));

            // A null folder means the current directory, both here and as the first search
            // location below.
            var candidate = Path.Combine(folder ?? ".", name);
            string result;
            // Only the platform separator counts, so on Windows a name containing only forward
            // slashes still goes through the PATH search.
            if (name.Contains(Path.DirectorySeparatorChar))
            {
                result = CheckExtensions(candidate);
                _logger.LogDebug(result != null ? "File {0} found as {1}" : "File {0} not found", name, result);
                return result;
            }

            // Entries are split on the platform path separator with empty ones dropped; if PATH is
            // unset, Split is called on null and throws.
            var path = Environment.GetEnvironmentVariable("PATH")
                .Split(new[] {Path.PathSeparator}, StringSplitOptions.RemoveEmptyEntries)
                .ToArray();
            var paths = new string[path.Length + 1];
            paths[0] = folder ?? ".";
            Array.Copy(path, 0, paths, 1, path.Length);

            // Example: name "tool" with folder "C:\app" tries C:\app\tool, then C:\app\tool.COM,
            // tool.EXE and so on, before the first PATH entry. The first existing file ends the
            // search; otherwise null.
            result = paths
                .Select(it => Path.Combine(it, name))
                .Select(CheckExtensions)
                .FirstOrDefault(it => !string.IsNullOrEmpty(it));
            _logger.LogDebug(result != null ? "File {0} found as {1}" : "File {0} not found", name, result);
            return result;
        }

        private string CheckExtensions(string full)
        {
            if (File.Exists(full)) return full;

            // Extensions are appended, not substituted, so "run.exe" with no exact match is next
            // tried as "run.exe.COM".
            return _pingExtensions
                .Select(it => full + it)
                .FirstOrDefault(it => FileExists(it));
        }

        private bool FileExists(string s)
        {
            return File.Exists(s);
        }
    }
}
