/*
 * Record linking a numeric id to a software id. Update version records use it as their setup and
 * instant packages.
 */
using System;

namespace Cyronor.Base.DataModel
{
    public class DuDeskUpdatePackage
    {
        public Int64 Id { get; set; }
        public Guid SoftwareID { get; set; }
    }
}
