/*
 * Describes a local package source: whether it is used, its shown name, and its database and
 * package folder paths.
 */
using Cyronor.Base.Abstractions;

namespace Cyronor.Base.CommonConfiguration
{
    public class LocalDataSourceDescription
    {
        public bool Enabled { get; set; }
        public string DisplayName { get; set; }
        public string ProjectDb { get; set; }
        public string ProjectFolder { get; set; }
    }
}
