/*
 * Checks a package file's certificate through the certificate reader, retrying only when reading
 * throws; a plain false from the reader is returned at once.
 */
using System;
using Cyronor.Base.Abstractions;
using Microsoft.Extensions.Logging;

namespace Cyronor.Installer
{
    public class PackageValidator : IPackageValidator
    {
        private readonly ILogger<PackageValidator> _log;
        private readonly ICertificateReader _certificateReader;
        private readonly ISleeper _sleeper;
        private readonly int _retryCount;

        public PackageValidator(ILogger<PackageValidator> log, ICertificateReader certificateReader, ISleeper sleeper, int retryCount)
        {
            _log = log;
            _certificateReader = certificateReader;
            _sleeper = sleeper;
            _retryCount = retryCount;
        }

        public bool ValidateCertificate(string fullName)
        {
            // Decremented before the check, so a retryCount of 2 gives three attempts and two
            // one-second pauses before returning false; a zero or negative count allows one
            // attempt.
            var nRetry = _retryCount;
            while (true)
            {
                try
                {
                    _log.LogInformation($"Reading certificate for {fullName}.");
                    return _certificateReader.IsTrusted(fullName);
                }
                catch (Exception e)
                {
                    _log.LogWarning(e,"Received exception during certificate validation");
                    if (--nRetry < 0)
                    {
                        return false;
                    }
                    // Blocks the calling thread for the pause, since this method is synchronous.
                    _sleeper.Sleep(TimeSpan.FromSeconds(1)).Wait();
                }
            }
        }
    }
}
