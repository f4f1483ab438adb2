/*
 * Command-line options layered on the common options: actions such as install, list, scan or
 * uninstall, reboot handling, package and class selection, and a preset system description.
 */
using Cyronor.Base.Abstractions;
using System.Collections.Generic;

namespace Cyronor.Base.CommonConfiguration
{
    public class DuCmdOptions : CommonOptions
    {
        public bool Install { get; set; }
        public bool List { get; set; }
        public string ListFile { get; set; }
        public bool AllowReboot { get; set; }
        public bool ListErrorCodes { get; set; }
        public int ReturnCodeForReboot { get; set; }
        public string ProxyPassword { get; set; }
        public ScheduleScanType ScheduleScan { get; set; }
        public bool ShowHelp { get; set; }
        public bool Uninstall { get; set; }
        public bool IgnoreInstallationStatus { get; set; }
        public string InstallDriver { get; set; }
        public bool FinishInstallationUpdate { get; set; }
        /// <summary>
        /// AddDriver and AddApps are plain fields, not properties, so code that reflects over
        /// properties alone will not find them.
        /// </summary>
        public bool AddDriver;
        public bool AddApps;
        public bool StartInstallationUpdate { get; set; }
        /// <summary>
        /// The selection lists start empty rather than null, and ScheduleInterval starts as
        /// Monthly.
        /// </summary>
        public List<string> SelectedPackages { get; set; } = new List<string>();
        public AutoUpdateCheckInterval ScheduleInterval { get; set; } = AutoUpdateCheckInterval.Monthly;
        public List<string> SelectedClasses { get; set; } = new List<string>();
        public bool UseLocalCache { get; set; }
        public bool Scan { get; set; }
        public bool NoBios { get; set; }
        public SystemInformationEx SystemInformation { get; set; }
    }
}
