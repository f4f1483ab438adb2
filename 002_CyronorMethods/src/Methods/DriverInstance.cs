/*
 * Installs driver INF files from a package folder. Run splits ExcludeFiles and FilesOrPath on
 * semicolons and expands each target pattern into package entries. Each matched directory is
 * replaced by its *.inf files, entries matched by an exclude pattern are dropped, and the rest go
 * one at a time to the driver installer. The step asks for a reboot if any installation reported
 * one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Errors;
using Cyronor.Base.Tools;
using Microsoft.Extensions.Logging;

namespace Cyronor.Methods.Methods
{
    public class DriverInstance : IMethod
    {
        private readonly IDriverInstaller _driverInstaller;
        private readonly IFileSystem _fileHelper;
        private readonly ILogger _logger;

        public DriverInstance(ILogger<DriverInstance> log, IFileSystem fileHelper, IDriverInstaller driverInstaller)
        {
            _logger = log ?? throw new ArgumentNullException(nameof(log));
            _fileHelper = fileHelper ?? throw new ArgumentNullException(nameof(fileHelper));
            _driverInstaller = driverInstaller ?? throw new ArgumentNullException(nameof(driverInstaller));
        }

        /// <summary>
        /// Neither list has a DefaultValue, so both are required. An empty string gives no
        /// patterns, and an empty FilesOrPath installs nothing.
        /// </summary>
        [MethodParameter]
        public string ExcludeFiles { get; set; }

        [MethodParameter]
        public string FilesOrPath { get; set; }

        public async Task<MethodResult> Run(IInstallablePackage package)
        {
            if (package == null)
                throw new ArgumentNullException(nameof(package));

            _logger.LogInformation($"Running driver excludeFiles = '{ExcludeFiles}' filesOrPath = '{FilesOrPath}'");
            // Empty segments are dropped, so "old.inf;;x86\*" gives two patterns. The enumeration
            // tasks are waited on synchronously through Result.
            var excludes = ExcludeFiles.Split(';').Where(it => !string.IsNullOrEmpty(it))
                .SelectMany(it =>
                    _fileHelper.EnumerateFileSystemEntriesWithFullPath(package.DirectoryName.Name, it, true).Result)
                .ToList();
            _logger.LogDebug($"Excluding files: {string.Join(";", excludes)}");
            var patterns = FilesOrPath.Split(';').Where(it => !string.IsNullOrEmpty(it)).ToList();
            _logger.LogDebug($"Patterns: {string.Join("; ", patterns)}");
            // ToList forces every pattern to be checked here, so a pattern that matches nothing
            // throws before any driver is installed. Exclusion compares whole path strings
            // ignoring case, so an exclude entry removes a file only when both have the same path
            // text.
            var files = patterns
                .SelectMany(it => GetFileSystemEntriesNotEmpty(package.DirectoryName.Name, it))
                .SelectMany(it => 
                        _fileHelper.DirectoryExists(it) ? _fileHelper.EnumerateFileSystemEntriesWithFullPath(it, "*.inf", false).Result : new List<string>{ it }
                    )
                .Where(it => !excludes.Any(f => string.Compare(f, it, true) == 0))
                .ToList();

            _logger.LogDebug($"Processing files: {string.Join("; ", files)}");

            var needsReboot = false;
            foreach (var file in files)
            {
                _logger.LogDebug("Trying to install {file}", file);
                try
                {
                    // The install is awaited before the OR, so every file is still installed after
                    // an earlier one has asked for a reboot.
                    needsReboot = (await _driverInstaller.DiInstallDriver(file).ConfigureAwait(false)) || needsReboot;
                }
                catch (Exception e)
                {
                    // The first failing file ends the run. The innermost exception's Win32 error
                    // code is reported, or -1 when it is not a Win32Exception.
                    var inner = e.InnerMost();
                    if (inner is Win32Exception we)
                    {
                        throw ErrorCodes.DriverInstallationError(file, we.NativeErrorCode, inner.Message, null);
                    }

                    throw ErrorCodes.DriverInstallationError(file, -1, inner.Message, null);
                }
            }

            _logger.LogInformation("Driver method completed successfully. needsReboot={needsReboot}", needsReboot);

            return needsReboot ? MethodResult.RebootRequired : MethodResult.NoReboot;
        }

        private IEnumerable<string> GetFileSystemEntriesNotEmpty(string folder, string pattern)
        {
            var strings = _fileHelper.EnumerateFileSystemEntries(folder, pattern, false).Result
                .Select(Path.GetFullPath);
            if (!strings.Any())
                throw ErrorCodes.DriverNoFileSpecified(folder, pattern, null);

            return strings;
        }
    }
}
