/*
 * Options shared by the front ends: data sources, state file, proxy, cache, battery and update
 * behaviour, with defaults set when the object is created.
 */
using Cyronor.Base.Abstractions;
using System;

namespace Cyronor.Base.CommonConfiguration
{
    public class CommonOptions
    {
        public bool SystemRestore { get; set; }
        public string StateFileName { get; set; }
        public bool ReadFromStateFile { get; set; }
        public RemoteDataSourceDescription[] RemoteDataSources { get; set; }

        /// <summary>
        /// Defaults to one enabled local source. The %DU_APPFOLDER% paths are not expanded here,
        /// unlike CacheFolder.
        /// </summary>
        public LocalDataSourceDescription[] LocalDataSources { get; set; } = new[]
        {
            new LocalDataSourceDescription
            {
                DisplayName = "Local Data",
                Enabled = true,
                ProjectDb = @"%DU_APPFOLDER%\..\PROJECT\Du.db",
                ProjectFolder = @"%DU_APPFOLDER%\..\PROJECT\Packages",
            }
        };

        public string SupportBaseUri { get; set; } = "http://support.vendor.example/crosslink.asp";
        public bool UseCompatibleIds { get; set; } = true;
        public bool Web { get; set; } = false;
        public bool AutoUpdate { get; set; }
        public bool IgnoreBattery { get; set; }
        public string Culture { get; set; }
        public bool UseLoggingOnlyMethods { get; set; }
        /// <summary>
        /// Expanded once, when the object is created, using the current process's TEMP variable.
        /// </summary>
        public string CacheFolder { get; set; } = Environment.ExpandEnvironmentVariables(@"%TEMP%\DuCache.8567742F-B51C-4EA7-AA70-5F0DDFC43E6D");
        public int WaitOnError { get; set; } = 30;
        /// <summary>
        /// Starts as an empty array, so it can be enumerated without a null check unless it is
        /// replaced.
        /// </summary>
        public PackageException[] PackageExceptions { get; set; } = Array.Empty<PackageException>();
        public ProxyOptions Proxy { get; set; }
        public bool SilentBiosUpdate { get; set; }
    }
}
