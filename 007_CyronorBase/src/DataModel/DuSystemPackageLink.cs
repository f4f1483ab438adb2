/*
 * Join record tying a system to a package by variant id, with an optional project id.
 */
using System;
using Newtonsoft.Json;

namespace Cyronor.Base.DataModel
{
    [JsonObject(IsReference = true)]
    public class DuSystemPackageLink
    {
        public int Id { get; set; }
        public string SoftwareVariantId { get; set; }
        public Guid DuSystemId { get; set; }
        public virtual DuSystem System { get; set; }
        public virtual DuPackage Package { get; set; }
        public int? ProjectId { get; set; }
    }
}
