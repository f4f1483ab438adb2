/*
 * Pairs a base package with the file it was downloaded into.
 */
namespace Cyronor.Base.Abstractions
{
    public interface IDownloadedPackage
    {
        IBasePackage Package { get; }

        IDuFile File { get; }
    }
}
