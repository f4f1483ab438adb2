/*
 * Immutable pairing of a package with the downloaded file that belongs to it.
 */
namespace Cyronor.Base.Abstractions
{
    public class DownloadedPackage: IDownloadedPackage
    {
        public DownloadedPackage(IBasePackage package, IDuFile file)
        {
            Package = package;
            File = file;
        }

        public IBasePackage Package { get; }
        public IDuFile File { get; }
    }
}
