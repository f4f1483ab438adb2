/*
 * Reports a driver installation without performing it: Run logs the ExcludeFiles and FilesOrPath
 * values as currently set and returns NoReboot after rejecting a null package.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;
using Microsoft.Extensions.Logging;

namespace Cyronor.Methods.LoggingMethods
{
    public class DriverInstance : IMethod
    {
        private readonly ILogger _logger;

        public DriverInstance(ILogger<DriverInstance> log)
        {
            // The typed logger is mandatory; a null one fails at construction rather than on the
            // first Run.
            _logger = log ?? throw new ArgumentNullException(nameof(log));
        }

        [MethodParameter]
        public string ExcludeFiles { get; set; }

        [MethodParameter]
        public string FilesOrPath { get; set; }

        [SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "parameter is checked inside the method")]
        public Task<MethodResult> Run(IInstallablePackage package)
        {
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            // Unset parameters appear as empty text between the quotes, since string interpolation
            // renders null as empty.
            _logger.LogInformation($"Would run driver excludeFiles = '{ExcludeFiles}' filesOrPath = '{FilesOrPath}' (Logging only!)");

            return Task.FromResult(MethodResult.NoReboot);
        }
    }
}
