/*
 * Copies the file name, MD5 hash, size and last write time out of a DuPackageFile into an
 * immutable object, and throws ArgumentNullException for a null source before any field is read.
 */
using Cyronor.Base.Abstractions;
using Cyronor.Base.DataModel;

using System;

namespace Cyronor.Base.DataAdapter.Data
{
    class PackageFile : IPackageFile
    {
        public PackageFile(DuPackageFile packageFile)
        {
            if (packageFile == null)
            {
                throw new ArgumentNullException(nameof(packageFile));
            }

            FileName = packageFile.FileName;
            MD5Hash = packageFile.MD5Hash;
            FileSize = packageFile.FileSize;
            LastWriteTime = packageFile.LastWriteTime;
        }

        public string FileName { get; }

        public string MD5Hash { get; }

        public long FileSize { get; }

        public DateTime LastWriteTime { get; }
    }
}
