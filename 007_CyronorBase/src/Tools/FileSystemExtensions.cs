/*
 * Awaits the file system's entry listing and maps each entry through Path.GetFullPath; the mapping
 * is lazy and runs as the caller enumerates.
 */
using System.IO;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;

using Cyronor.Base.Abstractions;
using Cyronor.Base.Errors;

namespace Cyronor.Base.Tools
{
    public static class FileSystemExtensions
    {
        public static async Task<IEnumerable<string>> EnumerateFileSystemEntriesWithFullPath(this IFileSystem fs, string path, string searchPattern,
            bool recursive)
        {
            return (await fs.EnumerateFileSystemEntries(path, searchPattern, recursive).ConfigureAwait(false)
            ).Select(Path.GetFullPath);
        }
    }
}
