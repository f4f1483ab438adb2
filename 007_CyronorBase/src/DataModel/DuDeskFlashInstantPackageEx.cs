/*
 * Holds the same fields as the standard flash instant package record plus Customer. An explicit
 * cast or ToStandardPackage turns it into the standard record by copying every shared property,
 * and Customer is dropped in that conversion.
 */
using System;

namespace Cyronor.Base.DataModel
{
    public class DUDeskFlashInstantPackageEx
    {
        public Guid ID { get; set; }
        public Guid HardwareID { get; set; }
        public Guid SoftwareID { get; set; }
        public int CounterIndex { get; set; }
        public string Name { get; set; }
        public string VersionMajor { get; set; }
        public string VersionMinor { get; set; }
        public DateTime BuildDate { get; set; }
        public string CompressedFileExtension { get; set; }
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
        /// <summary>
        /// Exists only on this type and is lost when converting to the standard record.
        /// </summary>
        public string Customer { get; set; }

        /// <summary>
        /// The explicit cast simply calls ToStandardPackage, so casting a null instance throws
        /// NullReferenceException.
        /// </summary>
        public static explicit operator DUDeskFlashInstantPackage(DUDeskFlashInstantPackageEx @this) => @this.ToStandardPackage();
        /// <summary>
        /// Each call builds a new standard record. Reference-typed members such as System are
        /// assigned, not cloned, so both records point to the same system object. A property added
        /// to both classes but not listed in this initializer stays at its default value after
        /// conversion.
        /// </summary>
        public DUDeskFlashInstantPackage ToStandardPackage() => new DUDeskFlashInstantPackage
        {
            BuildDate = this.BuildDate,
            BupInfoBiosId = this.BupInfoBiosId,
            BupInfoBuildDate = this.BupInfoBuildDate,
            BupInfoCurBiosId = this.BupInfoCurBiosId,
            BupInfoCurBiosIdString = this.BupInfoCurBiosIdString,
            BupInfoMinBiosId = this.BupInfoMinBiosId,
            BupInfoMinBiosIdString = this.BupInfoMinBiosIdString,
            BupInfoMinBiosVersion = this.BupInfoMinBiosVersion,
            BupInfoProcessVersion = this.BupInfoProcessVersion,
            BupInfoUpdateProcess = this.BupInfoUpdateProcess,
            CompressedFileExtension = this.CompressedFileExtension,
            CompressedSizeBytes = this.CompressedSizeBytes,
            CounterIndex = this.CounterIndex,
            DuSystemId = this.DuSystemId,
            HardwareID = this.HardwareID,
            ID = this.ID,
            Name = this.Name,
            SoftwareID = this.SoftwareID,
            System = this.System,
            UpdateOnReboot = this.UpdateOnReboot,
            VersionMajor = this.VersionMajor,
            VersionMinor = this.VersionMinor
        };
    }
}
