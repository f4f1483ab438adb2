/*
 * Installs an MSI package by running msiexec.exe in the package folder, with an /i command line
 * built from File, Quiet and Norestart. Only the package exception map, looked up by the
 * uppercased and then the exact software pool id, can switch on ignoring the exit code. As in the
 * application method, the reboot result follows the package's RebootAfter flag, and failures other
 * than DuException are wrapped with the program name and parameters.
 */
using System;
using System.Collections.Immutable;
using System.IO;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Errors;
using Cyronor.Base.Tools;
using Microsoft.Extensions.Logging;

namespace Cyronor.Methods.Methods
{
    internal class MsiexecInstance : IMethod
    {
        private readonly ImmutableDictionary<string, PackageException> _exceptions;
        private readonly ILogger _logger;
        private readonly IProcessHelper _processHelper;
        /// <summary>
        /// Kept in a field so the catch block can report the command line that failed.
        /// </summary>
        private string _parameters;

        [MethodParameter(ExpandEnvironmentString = true)]
        public string File { get; set; }

        [MethodParameter(DefaultValue = "False")]
        public bool ignoreReturnCode { get; set; }

        /// <summary>
        /// Quiet and Norestart have no DefaultValue, so every msiexec entry must give both.
        /// </summary>
        [MethodParameter]
        public bool Quiet { get; set; }

        [MethodParameter]
        public bool Norestart { get; set; }


        public MsiexecInstance(ILoggerFactory loggerFactory, IProcessHelper processHelper,
            ImmutableDictionary<string, PackageException> exceptions)
        {
            _logger = loggerFactory.CreateLogger<MsiexecInstance>();
            _processHelper = processHelper;
            _exceptions = exceptions;
        }

        public async Task<MethodResult> Run(IInstallablePackage package)
        {
            if (package == null)
                throw new ArgumentNullException(nameof(package));

            // With File C:\a b.msi, Quiet true and Norestart false, the arguments are /i "C:\a
            // b.msi" /quiet.
            var fileName = "msiexec.exe";
            // File goes into the command line in quotes, so a path containing spaces stays one
            // argument.
            _parameters = $"/i \"{this.File}\"" + (this.Quiet ? " /quiet" : "") + (this.Norestart ? " /norestart" : "");
            _logger.LogInformation("Running " + fileName + " " + _parameters + " in folder " +
                                   package.DirectoryName.Name);
            try
            {
                if (_exceptions.TryGetValue($"{package.SoftwarePoolId}".ToUpperInvariant(), out var exception) &&
                    exception != null && exception.IgnoreReturnCode)
                {
                    // Once set, ignoreReturnCode stays true for later runs of this instance.
                    ignoreReturnCode = true;
                }
                else
                {
                    if (_exceptions.TryGetValue($"{package.SoftwarePoolId}", out var e1) && e1 != null)
                    {
                        if (e1.IgnoreReturnCode) ignoreReturnCode = true;
                    }
                }

                // Exit codes 0 and 3010 pass, and any code passes when ignoreReturnCode is true.
                await _processHelper.CheckedRun(fileName,_parameters, package.DirectoryName.Name,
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
                throw ErrorCodes.ApplicationError(fileName, _parameters, e);
            }
        }

        private string TranslateFileName(string folder)
        {
            return Path.IsPathRooted(File) ? File : Path.Combine(folder, File);
        }
    }
}
