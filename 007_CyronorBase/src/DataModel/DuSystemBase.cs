/*
 * Base fields shared by system records: ids, product, board, manufacturer and marketing names, and
 * the operating system reference.
 */
using System;
using Newtonsoft.Json;

namespace Cyronor.Base.DataModel
{
    public abstract class DuSystemBase
    {
        public Guid DuSystemId { get; set; }
        public Guid HardwareId { get; set; }
        public string ProductName { get; set; }
        public string Board { get; set; }
        public string Manufacturer { get; set; }
        public string MarketingName { get; set; }
        public int OperatingSystemId { get; set; }
        public virtual DuOperatingSystem OperatingSystem { get; set; }

        /// <summary>
        /// The ?. operator turns a missing OperatingSystem into empty name, architecture, version
        /// and build text instead of an exception.
        /// </summary>
        public override string ToString() => $"Board: {this.Board}, Manufacturer: {this.Manufacturer}, MarketingName: {this.MarketingName}, Name: {this.OperatingSystem?.Name}" +
                                             $"Architecture: {this.OperatingSystem?.Architecture}" +
                                             $"Version: {this.OperatingSystem?.Version}" +
                                             $"BuildNumber: {this.OperatingSystem?.BuildNumber}";

    }
}
