/*
 * Authentication kinds used by DownloadUrl; Standard is the zero default.
 */
namespace Cyronor.Base.Abstractions
{
    public enum AuthenticationType
    {
        Standard = 0,
        Basic = 1
    }
}
