/*
 * Runs a program from a package folder and fails the step on an exit code it does not accept. File
 * is resolved against the package folder unless it is rooted. The package exception map and the
 * folder contents can switch on ignoring the exit code, and the process helper then runs the file
 * with Parameter in that folder. The reboot result comes from the package's RebootAfter flag, not
 * from the exit code, and every failure other than DuException is wrapped with the file name and
 * parameter.
 */
using System;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Errors;
using Cyronor.Base.Tools;
using Microsoft.Extensions.Logging;

namespace Cyronor.Methods.Methods
{
    public class ApplicationInstance : IMethod
    {
        private readonly ImmutableDictionary<string, PackageException> _exceptions;
        private readonly ILogger _logger;
        private readonly IProcessHelper _processHelper;

        [MethodParameter(ExpandEnvironmentString = true)]
        public string File { get; set; }

        [MethodParameter]
        public string Parameter { get; set; }

        /// <summary>
        /// Run can also set this flag. Because Run never resets it, once true it stays true for
        /// later runs of this instance.
        /// </summary>
        [MethodParameter(DefaultValue = "False")]
        public bool ignoreReturnCode { get; set; }


        public ApplicationInstance(ILoggerFactory loggerFactory, IProcessHelper processHelper,
            ImmutableDictionary<string, PackageException> exceptions)
        {
            _logger = loggerFactory.CreateLogger<ApplicationInstance>();
            _processHelper = processHelper;
            _exceptions = exceptions;
        }

        public async Task<MethodResult> Run(IInstallablePackage package)
        {
            if (package == null)
                throw new ArgumentNullException(nameof(package));

            // DirectoryName.Name serves as the folder path for resolving the file, for the file
            // searches and as the working directory.
            var fileName = TranslateFileName(package.DirectoryName.Name);

            _logger.LogInformation(
                "Running " + fileName + " " + Parameter + " in folder " + package.DirectoryName.Name);
            try
            {
                // An exception entry is looked up first by the uppercased software pool id, then by
                // the id as given. A folder holding dpinst.exe anywhere below it, or setup.exe with
                // setup.ini at its top, also ignores the return code; those checks run only when
                // the uppercased lookup did not set the flag.
                if (_exceptions.TryGetValue($"{package.SoftwarePoolId}".ToUpperInvariant(), out var exception) &&
                    exception != null && exception.IgnoreReturnCode)
                {
                    ignoreReturnCode = true;
                }
                else
                {
                    if (_exceptions.TryGetValue($"{package.SoftwarePoolId}", out var e1) && e1 != null)
                    {
                        if (e1.IgnoreReturnCode) ignoreReturnCode = true;
                    }

                    // This search is inside the try, so a missing folder makes EnumerateFiles
                    // throw and the failure is wrapped as an application error.
                    if (Directory.EnumerateFiles(package.DirectoryName.Name, "dpinst.exe", SearchOption.AllDirectories)
                        .Any())
                    {
                        ignoreReturnCode = true;
                    }

                    if (System.IO.File.Exists(Path.Combine(package.DirectoryName.Name, "setup.exe")) &&
                        System.IO.File.Exists(Path.Combine(package.DirectoryName.Name, "setup.ini")))
                    {
                        ignoreReturnCode = true;
                    }
                }

                // Exit codes 0 and 3010 pass, and when ignoreReturnCode is set every code passes.
                await _processHelper.CheckedRun(fileName, Parameter, package.DirectoryName.Name,
                    ec => ec == 0 || ec == 3010 || ignoreReturnCode,
                    s => _logger.LogDebug(s), s => _logger.LogDebug(s)).ConfigureAwait(false);

                return package.RebootAfter ? MethodResult.RebootRequired : MethodResult.NoReboot;
            }
            catch (DuException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw ErrorCodes.ApplicationError(fileName, Parameter, e);
            }
        }

        private string TranslateFileName(string folder)
        {
            // A relative File is joined to the folder, so "setup.exe" in "C:\pkg" gives
            // "C:\pkg\setup.exe". A rooted path is used unchanged.
            return Path.IsPathRooted(File) ? File : Path.Combine(folder, File);
        }
    }
}
