/*
 * File-system operations behind an interface: existence checks, deletion, IDuFile creation and
 * enumeration of entries by pattern.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cyronor.Base.Abstractions
{
    public interface IFileSystem
    {
        bool FileExists(string path);

        bool DirectoryExists(string name);

        void DeleteFile(string path);

        /// <summary>
        /// Only directory deletion is asynchronous; file deletion returns without a task.
        /// </summary>
        Task DeleteDirectory(string name);

        IDuFile CreateDuFile(string filePath);

        Task<IEnumerable<string>> EnumerateFileSystemEntries(string baseDirectory, string searchPattern, bool recursive);
    }
}
