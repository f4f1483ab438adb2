/*
 * Unzips an archive into a target folder on a thread-pool thread so the caller can await it, and
 * turns any failure into a single ErrorCodes error that carries both paths.
 */
using System;
using System.IO.Compression;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Errors;

namespace Cyronor.Base.Tools
{
    public class ArchiveExtractor : IArchiveExtractor
    {
        public async Task Extract(string fileName, string extractPath)
        {
            try
            {
                await Task.Run(() =>
                {
                    ZipFile.ExtractToDirectory(fileName, extractPath);
                }).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // The original exception is kept as the inner exception, so the System.IO cause
                // stays available.
                throw ErrorCodes.FailedToExtract(fileName, extractPath, e);
            }
        }
    }
}
