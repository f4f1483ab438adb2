/*
 * Describes a package's file by name, MD5 hash, size and last write time.
 */
using System;

namespace Cyronor.Base.DataModel
{
    public class DuPackageFile
    {
        public string FileName { get; set; }
        public string MD5Hash { get; set; }
        public long FileSize { get; set; }
        public DateTime LastWriteTime { get; set; }
    }
}
