/*
 * Describes a remote package source by name, server address and enabled flag.
 */
namespace Cyronor.Base.CommonConfiguration
{
    public class RemoteDataSourceDescription
    {
        public string DisplayName { get; set; }
        public string ServerUri { get; set; }
        public bool Enabled { get; set; }
    }
}
