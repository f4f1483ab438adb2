/*
 * Operating system record with name, architecture, version, build and display details, plus the
 * systems that use it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Cyronor.Base.DataModel
{
    /// <summary>
    /// Reference tracking lets the two-way link with systems serialise without endless recursion.
    /// </summary>
    [JsonObject(IsReference = true)]
    public class DuOperatingSystem
    {
        public int OperatingSystemId { get; set; }
        public string Name { get; set; }
        public string Architecture { get; set; }
        public string Version { get; set; }
        public string BuildNumber { get; set; }
        public string DisplayName { get; set; }
        public string DisplayNameShort { get; set; }
        public int DisplayRank { get; set; }
        public bool IsVisible { get; set; }
        public virtual ICollection<DuSystem> Systems { get; set; }
    }
}
