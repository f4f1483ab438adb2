/*
 * Identifies a machine by board, manufacturer, marketing name, operating system, version, build
 * and architecture.
 */
using System.Xml.Serialization;

namespace Cyronor.Base.Abstractions
{
    public class SystemInformation : ISystemInformation
    {
        public string Board { get; set; }

        public string Manufacturer { get; set; }

        public string MarketingName { get; set; }

        public string OS { get; set; }

        public string Version { get; set; }

        public string BuildNumber { get; set; }

        public string Architecture { get; set; }

        /// <summary>
        /// Joins lower-case labels with commas. BuildNumber is not included, and null fields appear
        /// as empty text.
        /// </summary>
        public override string ToString()
        {
            return "board: " + Board + ", " +
                   "manufacturer: " + Manufacturer + ", " +
                   "marketingName: " + MarketingName + ", " +
                   "os: " + OS + ", " +
                   "version: " + Version + ", " +
                   "architecture: " + Architecture;
        }
    }
}
