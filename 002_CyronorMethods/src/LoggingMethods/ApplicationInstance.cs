/*
 * Stands in for running a program from a package: Run resolves the file path and logs the command
 * it would execute, then reports NoReboot without starting any process.
 */
using System;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;
using Microsoft.Extensions.Logging;

namespace Cyronor.Methods.LoggingMethods
{
    public class ApplicationInstance : IMethod
    {
        private readonly ILogger _logger;

        [MethodParameter(ExpandEnvironmentString = true)]
        public string File { get; set; }

        [MethodParameter]
        public string Parameter { get; set; }
        
        [MethodParameter(DefaultValue = "False")]
        public bool ignoreReturnCode { get; set; }

        public ApplicationInstance(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<ApplicationInstance>();
        }

        public Task<MethodResult> Run(IInstallablePackage package)
        {
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            // Relative files are resolved against the package's DirectoryName.Name; a null package
            // is rejected above before this dereference.
            var file = TranslateFileName(package.DirectoryName.Name);

            _logger.LogInformation($"Would run {file} {Parameter} in folder {package.DirectoryName.Name} (Logging only!)");
            return Task.FromResult(MethodResult.NoReboot);
        }

        private string TranslateFileName(string folder)
        {
            // File "setup.exe" with folder C:\pkg gives C:\pkg\setup.exe, while a rooted File such
            // as C:\tools\a.exe is returned unchanged.
            if (!System.IO.Path.IsPathRooted(File))
            {
                // this is a relative path
                return System.IO.Path.Combine(folder, File);
            }

            return File;
        }
    }
}
