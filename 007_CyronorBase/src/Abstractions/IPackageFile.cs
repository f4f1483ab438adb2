/*
 * Metadata of a package file: name, MD5 hash, size and last write time.
 */
using System;

namespace Cyronor.Base.Abstractions
{
    public interface IPackageFile
    {
        string FileName { get; }

        string MD5Hash { get; }

        long FileSize { get; }

        DateTime LastWriteTime { get; }
    }
}
