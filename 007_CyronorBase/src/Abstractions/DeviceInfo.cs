/*
 * Data record for one device: its class, hardware and compatible ids, driver date and version,
 * provider, and a list of DriverNodes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Cyronor.Base.Abstractions
{
    public class DeviceInfo
    {
        /// <summary>
        /// DefaultValue is only metadata for serializers and designers; it does not assign the
        /// value, which starts at 0 anyway.
        /// </summary>
        [DefaultValue(0)]
        public int DeviceInfoId { get; set; }

        public string Class { get; set; }

        public string ClassDescription { get; set; }

        public string ClassGuid { get; set; }

        public string[] CompatibleIds { get; set; }

        /// <summary>
        /// Read through DateJsonConverter, so a null or empty date becomes 1 January 2000 instead
        /// of failing.
        /// </summary>
        [JsonConverter(typeof(DateJsonConverter))]
        public DateTime DriverDate { get; set; }

        public virtual IList<DriverNode> DriverNodes { get; set; }

        public string DriverVersion { get; set; }

        public string EnumeratorName { get; set; }

        public string[] HardwareIds { get; set; }

        public string MatchingDeviceId { get; set; }

        public string Name { get; set; }

        public string ProviderName { get; set; }

        public string RegKeyRoot { get; set; }
    }
}
