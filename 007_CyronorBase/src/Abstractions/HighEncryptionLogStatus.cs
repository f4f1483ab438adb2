/*
 * Three-state flag; Unknown comes first, so it is the zero default.
 */
namespace Cyronor.Base.Abstractions
{
    public enum HighEncryptionLogStatus
    {
        Unknown,
        Enabled,
        Disabled,
    }
}
