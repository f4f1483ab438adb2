/*
 * Update version records. The base holds the version string, its date and two package sizes, and
 * the derived type adds links to the setup and instant package records.
 */
using System;

namespace Cyronor.Base.DataModel
{
    public class DuDeskUpdateVersionsBase
    {
        public Int64 Id { get; set; }
        public string Version { get; set; }
        public DateTime VersionDate { get; set; }
        public Int64 InstantPackageSize { get; set; }
        public Int64 SetupPackageSize { get; set; }
    }

    public class DuDeskUpdateVersion : DuDeskUpdateVersionsBase
    {
        /// <summary>
        /// Navigation properties are virtual, so a data layer can load them on access.
        /// </summary>
        public virtual DuDeskUpdatePackage UpdateSetupPackage { get; set; }
        public virtual DuDeskUpdatePackage UpdateInstantPackage { get; set; }
    }
}
