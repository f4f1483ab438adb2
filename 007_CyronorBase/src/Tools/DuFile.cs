/*
 * Represents one file on disk. It exposes name and size from a FileInfo, opens the file, streams
 * data into it with progress and cancellation reporting, and checks that its Authenticode signing
 * certificate names the expected vendor. SaveAsync reports each status change and running byte
 * counts to the progress object. It reports Canceled or FileSaveFailed before turning cancellation
 * and other failures into ErrorCodes exceptions.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Errors;
using Microsoft.Extensions.Logging;

namespace Cyronor.Base.Tools
{
    public class DuFile : IDuFile
    {
        private readonly FileInfo _fileInfo;
        private readonly ILogger<DuFile> _logger;

        public String FullName => _fileInfo.FullName;
        public String FileName => _fileInfo.Name;
        /// <summary>
        /// FileInfo caches its state and Length throws for a missing file, so Size reflects the
        /// file as first queried.
        /// </summary>
        public long Size => _fileInfo.Length;
        public DuFile(String filePath, ILogger<DuFile> logger)
        {
            _fileInfo = new FileInfo(filePath);
            _logger = logger;
        }

        /// <summary>
        /// Returns null instead of throwing when the file cannot be opened, so callers must check
        /// for null.
        /// </summary>
        public Stream Open(FileMode fileMode)
        {
            try
            {
                return _fileInfo.Open(fileMode);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to save file");
                return null;
            }
        }

        /// <summary>
        /// Passes a token that is never cancelled, so this overload ends only on completion or
        /// error; note the argument order differs from the overload it calls.
        /// </summary>
        public async Task SaveAsync(Stream stream, IAsyncProgressObject progressObject, long fileSize)
        {
            CancellationTokenSource cts = new CancellationTokenSource();

            await SaveAsync(stream, fileSize, progressObject, cts.Token);
        }

        public async Task SaveAsync(Stream stream, long bytesCount, IAsyncProgressObject progressObject, CancellationToken cancellationToken, Boolean append = false)
        {
            try
            {
                progressObject.NotifyOnStatusChange(StatusChange.FileSave);
                // Copies in chunks of 524288 bytes (512 KiB).
                int bufferSize = 524288;
                long totalBytes = 0;
                byte[] buffer = new byte[bufferSize];

                FileStream writer;
                // Append opens for writing and seeks to the end. Otherwise any existing file is
                // deleted and recreated, so no old bytes remain past the new data.
                if (append)
                {
                    writer = _fileInfo.OpenWrite();
                    writer.Seek(0, SeekOrigin.End);
                }
                else
                {
                    if (File.Exists(_fileInfo.FullName))
                    {
                        File.Delete(_fileInfo.FullName);
                    }
                    writer = _fileInfo.Create();
                }
                using (writer)
                {
                    Int32 readBytes = 0;
                    // The loop stops on a zero-byte read, when the total equals bytesCount
                    // exactly, or on cancellation. With bytesCount 1,000,000 and a longer source,
                    // the reads give 524288 and then 475712, and the loop stops. If a read carries
                    // the total past bytesCount, only a zero read or cancellation ends it.
                    do
                    {
                        readBytes = await stream.ReadAsync(buffer, 0, bufferSize, cancellationToken)
                            .ConfigureAwait(false);
                        await writer.WriteAsync(buffer, 0, readBytes, cancellationToken).ConfigureAwait(false);

                        totalBytes += readBytes;
                        progressObject.NotifyOnProgress(totalBytes, bytesCount);
                    } while (readBytes != 0 && totalBytes != bytesCount && !cancellationToken.IsCancellationRequested);

                    // Flushes before the cancellation check, so data already written reaches the
                    // file; a cancel then throws into the OperationCanceledException branch.
                    await writer.FlushAsync(cancellationToken).ConfigureAwait(false);
                    cancellationToken.ThrowIfCancellationRequested();

                    progressObject.NotifyOnStatusChange(StatusChange.FileSaveComplited);
                }
            }
            catch (OperationCanceledException oe)
            {
                progressObject.NotifyOnStatusChange(StatusChange.Canceled);
                _logger.LogInformation(oe, "File transfer Canceled");
                // Rethrown as an ErrorCodes error, so callers see that type rather than
                // OperationCanceledException.
                throw ErrorCodes.OperationCanceled("", oe);
            }
            catch (Exception e)
            {
                progressObject.NotifyOnStatusChange(StatusChange.FileSaveFailed);
                _logger.LogError(e, "Failed to save file");
                throw ErrorCodes.FileSaveError(_fileInfo.Name, e);
            }
        }

        /// <summary>
        /// Never returns false: it throws when the certificate cannot be read or its lowercased
        /// subject lacks the vendor name.
        /// </summary>
        public bool ThrowOnUnverifedPelvitiaSignature()
        {
            var cert = GetAppCertificate();
            if (cert == null || !cert.Subject.ToLowerInvariant().Contains("pelvitia"))
                throw ErrorCodes.InvalidCertificate(this.FullName);
            return true;
        }
        
        X509Certificate GetAppCertificate()
        {
            try
            {
                // Reads the certificate from the file's Authenticode signature; an unsigned or
                // unreadable file raises CryptographicException, which becomes InvalidCertificate
                // here.
                return X509Certificate.CreateFromSignedFile(this.FullName);
            }
            catch (System.Security.Cryptography.CryptographicException e)
            {
                _logger.LogWarning("Certificate Problem {0} : {1}", e.GetType(), e.Message);
                throw ErrorCodes.InvalidCertificate(FullName);
            }
        }
    }
}
