/*
 * How often to check for updates; the zero value disables checks.
 */
namespace Cyronor.Base.Abstractions
{
    public enum AutoUpdateCheckInterval
    {
        Disabled = 0,
        Weekly = 1,
        Monthly = 2,
    }
}
