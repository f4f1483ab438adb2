/*
 * A server address and whether logging is required for it.
 */
namespace Cyronor.Base.Abstractions
{
    public class ServiceDescription
    {
        public string ServerUri { get; set; }
        public bool LoggingRequired { get; set; }
    }
}
