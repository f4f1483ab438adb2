/*
 * System record that adds its package links and BIOS flash packages to the base system fields.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Cyronor.Base.DataModel
{
    [JsonObject(IsReference = true)]
    public class DuSystem : DuSystemBase
    {
        public virtual ICollection<DuSystemPackageLink> Packages { get; set; }
        public virtual ICollection<DUDeskFlashInstantPackage> BiosPackages { get; set; }
    }
}
