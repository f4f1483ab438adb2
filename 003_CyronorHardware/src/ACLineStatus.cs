/*
 * Power-line states stored as bytes, with 255 marking an unknown state.
 */
namespace Cyronor.Hardware
{
    public enum ACLineStatus : byte
    {
        Offline = 0,
        Online = 1,
        Unknown = 255
    }
}
