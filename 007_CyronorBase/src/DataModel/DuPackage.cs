/*
 * Package record with identity, pool, version, display and reboot settings, install check and
 * condition strings, file details, links to systems, and method entries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Cyronor.Base.DataModel
{
    [JsonObject(IsReference = true)]
    public class DuPackage
    {
        public string SoftwareVariantId { get; set; }
        public int SoftwarePoolId { get; set; }
        public string DisplayName { get; set; }
        public string Version { get; set; }
        /// <summary>
        /// A null value makes the package a root; otherwise it names the parent's software variant
        /// id.
        /// </summary>
        public string ParentSoftwareVariantId { get; set; }
        public string Class { get; set; }
        public string Description { get; set; }
        public bool RebootAfter { get; set; }
        public bool RebootBefore { get; set; }
        public string InstallCheck { get; set; }
        public string Condition { get; set; }
        public virtual DuPackageFile File { get; set; }
        /// <summary>
        /// Raw bytes that are stored as given and not interpreted here.
        /// </summary>
        public byte[] PciIdLists { get; set; }
        public virtual ICollection<DuSystemPackageLink> PackageLinks { get; set; }
        public virtual ICollection<DuMethodExpression> Methods { get; set; }
        public int Order { get; set; }
        public int Severity { get; set; }
        public string SeverityComment { get; set; }
    }
}
