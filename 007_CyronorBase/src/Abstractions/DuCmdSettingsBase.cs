/*
 * Shared settings record whose initial values apply when a field is never set. Strings start empty
 * and PackageTypes starts as "ALL"; UseCompatibleIds, IgnoreBatteryStatus and CheckSubPackages
 * start true, and Web starts false.
 */
namespace Cyronor.Base.Abstractions
{
    public class DuCmdSettingsBase
    {
        public int DuCmdSettingsId { get; set; }

        public string Server { get; set; } = "";

        public bool Web { get; set; } = false;

        public int ReturnOnReboot { get; set; }

        public bool AutoUpdate { get; set; }

        public string Culture { get; set; } = "";

        public bool UseCompatibleIds { get; set; } = true;

        public string IncludePackages { get; set; } = "";

        public string ExcludePackages { get; set; } = "";

        public bool IgnoreBatteryStatus { get; set; } = true;

        public bool CheckSubPackages { get; set; } = true;

        public string PackageTypes { get; set; } = "ALL";
    }
}
