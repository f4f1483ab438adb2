/*
 * BIOS release date and serial number, both kept as strings.
 */
using System.Xml.Serialization;

namespace Cyronor.Base.Abstractions
{
    public class Win32Bios
    {
        public string ReleaseDate { get; set; }
        public string SerialNumber { get; set; }
    }
}
