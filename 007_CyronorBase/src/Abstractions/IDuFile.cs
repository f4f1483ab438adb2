/*
 * File abstraction for package files: name, full path and size, opening with a FileMode, saving
 * bytes from a stream with progress and optional append, and a signature check; IDuFileFactory
 * builds one from a path.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Cyronor.Base.Abstractions
{
    public interface IDuFile
    {
        string FileName { get; }

        string FullName { get; }

        long Size { get; }

        Stream Open(FileMode fileMode);

        Task SaveAsync(Stream stream, long bytesCount, IAsyncProgressObject progressObject, CancellationToken cancellationToken = default,
            bool append = false);

        bool ThrowOnUnverifedPelvitiaSignature();
    }

    public interface IDuFileFactory
    {
        IDuFile Create(string filePath);
    }
}
