/*
 * Runs helper executables from a tools folder through the process helper. It picks the x64 or x86
 * subfolder to match the operating system.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;

namespace Cyronor.Base.Tools
{
    public class ToolRunner : IToolRunner
    {
        private readonly IProcessHelper _processHelper;
        private readonly string _toolsFolder;

        public static string CalculateToolsDirectory(string location)
        {
            // Prefers location\TOOLS; otherwise it returns location\LIBS\TOOLS without checking
            // that this one exists.
            var toolsFolderPath = Path.Combine(location, "TOOLS");
            if (!Directory.Exists(toolsFolderPath))
            {
                toolsFolderPath = Path.Combine(location, "LIBS", "TOOLS");
            }

            return toolsFolderPath;
        }

        public ToolRunner(IProcessHelper processHelper, string toolsFolder)
        {
            _processHelper = processHelper;
            _toolsFolder = toolsFolder;
        }

        public Task<(int result, string output, string error)> RunTool(string tool, string args, string workingDir = null, Encoding outputEncoding = null, Encoding errorEncoding = null)
        {
            if (tool == null)
            {
                throw new ArgumentNullException(nameof(tool));
            }

            // Depends on the operating system's bitness, not the process's, so a 32-bit process on
            // 64-bit Windows still uses x64. With tools folder C:\App\TOOLS and tool "a.exe", the
            // path is C:\App\TOOLS\x64\a.exe.
            string bitness = Environment.Is64BitOperatingSystem ? "x64" : "x86";
            var toolFullPath = Path.Combine(_toolsFolder, bitness, tool);
            return _processHelper.LoggedRun(toolFullPath, args, workingDir, outputEncoding, errorEncoding);
        }
    }
}
