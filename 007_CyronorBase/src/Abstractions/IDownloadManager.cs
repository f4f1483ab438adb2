/*
 * Download contract for packages by variant id, update builds by version and BIOS packages by
 * Guid, either as streams or as a saved file.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Cyronor.Base.Abstractions
{
    public interface IDownloadManager
    {
        /// <summary>
        /// The token defaults to CancellationToken.None, which never cancels, so a caller that
        /// omits it cannot stop the download.
        /// </summary>
        Task<Stream> DownloadPackageAsync(string softwareVariantId, CancellationToken cancellationToken = default,
            long sizeOrBytesCount = 0L, long bytesOffset = 0);

        /// <summary>
        /// Unlike the stream-returning members, this one has no default for sizeOrBytesCount and
        /// reports progress through an IAsyncProgressObject.
        /// </summary>
        Task DownloadAndSavePackageAsync(string softwareVariantId, string path, long sizeOrBytesCount,
            IAsyncProgressObject progressObj, CancellationToken cancellationToken = default, long bytesOffset = 0);

        Task<Stream> DownloadDeskupdatePackageAsync(string version, bool retrieveSetup, long sizeOrBytesCount,
            CancellationToken cancellationToken = default, long bytesOffset = 0);

        Task<Stream> DownloadBiosPackageAsync(System.Guid softwareID, long sizeOrBytesCount,
            CancellationToken cancellationToken = default, long bytesOffset = 0);
    }
}
