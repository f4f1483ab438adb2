/*
 * Data record for one driver entry of a device. Unlike DeviceInfo, its DriverDate stays a raw
 * string with no conversion.
 */
using System.ComponentModel;

namespace Cyronor.Base.Abstractions
{
    public class DriverNode : IDriverNode
    {
        [DefaultValue(0)]
        public int DriverNodeId { get; set; }

        public string Description { get; set; }

        public string DriverDate { get; set; }

        public string InfFileName { get; set; }

        public string MfgName { get; set; }

        public string ProviderName { get; set; }

        public string SectionName { get; set; }
    }
}
