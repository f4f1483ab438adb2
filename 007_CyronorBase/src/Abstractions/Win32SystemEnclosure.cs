/*
 * Holds the serial number of the system enclosure.
 */
namespace Cyronor.Base.Abstractions
{
    public class Win32SystemEnclosure
    {
        public string SerialNumber { get; set; }
    }
}
