/*
 * Puts the System.IO calls the rest of the code needs behind IFileSystem. Recursive delete and
 * enumeration run as tasks, and DuFile objects come from the injected factory. Enumeration maps
 * the usual System.IO exceptions to specific ErrorCodes errors that carry the full path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Errors;

namespace Cyronor.Base.Tools
{
    public class FileSystem : IFileSystem
    {
        private readonly IDuFileFactory _duFileFactory;

        public FileSystem(IDuFileFactory duFileFactory)
        {
            _duFileFactory = duFileFactory;
        }
        public Task DeleteDirectory(string name)
        {
            return Task.Run(() =>
            {
                // Deletes recursively, with all contents; errors appear when the returned task is
                // awaited.
                Directory.Delete(name, true);
            });
        }

        public void DeleteFile(string path)
        {
            File.Delete(path);
        }

        public bool DirectoryExists(string name)
        {
            return Directory.Exists(name);
        }

        public Task<IEnumerable<string>> EnumerateFileSystemEntries(string baseDirectory, string searchPattern, bool recursive)
        {
            if (baseDirectory == null)
                throw new ArgumentNullException(nameof(baseDirectory));

            if (searchPattern == null)
                throw new ArgumentNullException(nameof(searchPattern));

            // Null arguments and malformed paths throw here, synchronously. The path is made
            // absolute against the current directory at call time, so error messages carry the
            // full path.
            string directory = Path.GetFullPath(baseDirectory);
            SearchOption searchOption = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            return Task.Run(() =>
            {
                try
                {
                    // The returned sequence is lazy: only errors raised when enumeration starts
                    // are mapped here, and errors met while the caller iterates pass through as
                    // raised.
                    return Directory.EnumerateFileSystemEntries(directory, searchPattern, searchOption);
                }
                catch (SecurityException)
                {
                    throw ErrorCodes.NotEnoughRightsToAccess(directory);
                }
                catch (UnauthorizedAccessException)
                {
                    throw ErrorCodes.NotEnoughRightsToAccess(directory);
                }
                catch (DirectoryNotFoundException)
                {
                    throw ErrorCodes.NoSuchDirectory(directory);
                }
                catch (IOException)
                {
                    throw ErrorCodes.NotADirectory(directory);
                }
                catch (Exception e)
                {
                    // Anything else is wrapped with the original exception kept.
                    throw ErrorCodes.FailedToAccessDirectory(directory, e);
                }
            });
        }

        public bool FileExists(string name)
        {
            return File.Exists(name);
        }

        public IDuFile CreateDuFile(string filePath)
        {
            return _duFileFactory.Create(filePath);
        }
    }
}
