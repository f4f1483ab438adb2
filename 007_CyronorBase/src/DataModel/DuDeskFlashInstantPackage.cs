/*
 * Data record for a BIOS flash package as returned by a data source. It carries identity, version
 * parts, compressed file details and BIOS update information, plus an optional owning system.
 */
using System;
using Newtonsoft.Json;

namespace Cyronor.Base.DataModel
{
    /// <summary>
    /// IsReference makes Newtonsoft.Json emit $id/$ref markers, so the cycle through System and its
    /// BiosPackages collection serialises as a reference instead of recursing.
    /// </summary>
    [JsonObject(IsReference = true)]
    public class DUDeskFlashInstantPackage
    {
        public Guid ID { get; set; }
        public Guid HardwareID { get; set; }
        public Guid SoftwareID { get; set; }
        public int CounterIndex { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Major and minor are strings, and BiosPackage joins them with a dot to form its Version.
        /// </summary>
        public string VersionMajor { get; set; }
        public string VersionMinor { get; set; }
        public DateTime BuildDate { get; set; }
        public string CompressedFileExtension { get; set; }
        /// <summary>
        /// This is stored as a decimal, and BiosPackage converts it to long for Size and FileSize.
        /// </summary>
        public decimal CompressedSizeBytes { get; set; }
        public DateTime BupInfoBuildDate { get; set; }
        public string BupInfoBiosId { get; set; }
        public string BupInfoUpdateProcess { get; set; }
        public string BupInfoProcessVersion { get; set; }
        public string BupInfoCurBiosIdString { get; set; }
        public long? BupInfoCurBiosId { get; set; }
        public string BupInfoMinBiosIdString { get; set; }
        public long? BupInfoMinBiosId { get; set; }
        public string BupInfoMinBiosVersion { get; set; }
        public bool UpdateOnReboot { get; set; }
        public Guid? DuSystemId { get; set; }
        public virtual DuSystem System { get; set; }
    }
}
