/*
 * Describes one file to download: its name, its URL, the authentication kind and the credentials
 * to use.
 */
namespace Cyronor.Base.Abstractions
{
    public class DownloadUrl
    {
        public string FileName { get; set; }
        public string Url { get; set; }
        public AuthenticationType AuthenticationType { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
