/*
 * Hands out a new working directory for each Create call, named by a fresh GUID under the base
 * folder. The directory is created when the handle is constructed.
 */
using Cyronor.Base.Abstractions;
using System;
using System.IO;

namespace Cyronor.Base.Tools
{
    public class WorkingDirectoryFactory : IWorkingDirectoryFactory
    {
        private readonly DirectoryName _baseFolder;

        public WorkingDirectoryFactory(string baseFolder)
        {
            _baseFolder = (DirectoryName)baseFolder;
        }

        public IWorkingDirectory Create()
        {
            return new WorkingDirectory((DirectoryName)Path.Combine(_baseFolder, Guid.NewGuid().ToString()));
        }

        private class WorkingDirectory : IWorkingDirectory
        {
            /// <summary>
            /// Static, so the existence check and the creation are serialized across all instances.
            /// </summary>
            private static readonly object LockObj = new object();
            private readonly DirectoryName _directoryName;

            public WorkingDirectory(DirectoryName directoryName)
            {
                _directoryName = directoryName;
                lock (LockObj)
                {
                    if (!Directory.Exists(_directoryName))
                    {
                        Directory.CreateDirectory(_directoryName);
                    }
                }
            }

            public string Name => _directoryName;

            /// <summary>
            /// Does nothing, so the directory and its contents stay on disk after disposal.
            /// </summary>
            public void Dispose()
            {
            }
        }
    }
}
