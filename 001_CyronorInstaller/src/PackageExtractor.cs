/*
 * Turns downloaded packages into installable ones. Each file's certificate is validated first,
 * then the file is extracted into a working directory that the resulting InstallablePackage takes
 * over. Each package is extracted as it arrives, and SelectMany merges the results, so packages
 * can come out in completion order rather than arrival order. A failed extraction is retried after
 * a one-second pause; a rejected certificate fails at once.
 */
using Cyronor.Base.Abstractions;
using Cyronor.Base.Errors;
using Microsoft.Extensions.Logging;
using System;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;

namespace Cyronor.Installer
{
    public class PackageExtractor : IPackageExtractor
    {
        private readonly IFileSystem _fileSystem;
        private readonly IWorkingDirectoryFactory _workingDirectoryFactory;
        private readonly IArchiveExtractor _extractor;
        private readonly ILogger<PackageExtractor> _log;
        private readonly IPackageValidator _packageValidator;
        private readonly ISleeper _sleeper;

        public PackageExtractor(ILogger<PackageExtractor> log, IFileSystem fileSystem, IWorkingDirectoryFactory workingDirectoryFactory, IArchiveExtractor extractor, IPackageValidator packageValidator, ISleeper sleeper)
        {
            _fileSystem = fileSystem;
            _workingDirectoryFactory = workingDirectoryFactory;
            _extractor = extractor;
            _log = log;
            _packageValidator = packageValidator;
            _sleeper = sleeper;
        }

        public IObservable<IInstallablePackage> Extract(IObservable<IDownloadedPackage> packages)
        {
            if (packages == null) throw ErrorCodes.InternalError("The parameter 'packages' is null in 'PackageLoader.Extract'");

            // An error from any single extraction becomes an error of the whole returned stream.
            return packages.SelectMany(it => DoExtract(it).ToObservable());
        }

        private async Task<IInstallablePackage> DoExtract(IDownloadedPackage downloadedPackage)
        {
            var sourceFile = downloadedPackage.File.FullName;
            if (!_packageValidator.ValidateCertificate(sourceFile))
            {
                throw ErrorCodes.IllegalSignature(sourceFile);
            }

            // With 30 and the decrement before the check, the loop makes up to 31 attempts: the
            // 31st failure takes nRetry to -1 and rethrows, after 30 one-second pauses.
            var nRetry = 30;
            while (true)
            {
                try
                {
                    // Created inside the try, so each attempt gets its own directory from the
                    // factory.
                    var targetFolder = _workingDirectoryFactory.Create();
                    _log.LogInformation("Starting to extract " + sourceFile + " to " + targetFolder.Name);
                    await _extractor.Extract(sourceFile, targetFolder.Name);
                    _log.LogInformation(sourceFile + " successfully extracted to " + targetFolder.Name);
                    return new InstallablePackage(downloadedPackage.Package, targetFolder);
                }
                catch (Exception e)
                {
                    _log.LogWarning(e, $"Received exception while extracting {sourceFile}: {e.Message}");
                    if (--nRetry < 0)
                    {
                        _log.LogError("Give up extracting of package");
                        throw;
                    }

                    _log.LogWarning("Restart extraction");
                    await _sleeper.Sleep(TimeSpan.FromSeconds(1));
                }
            }
        }
    }
}
