/*
 * Manufacturer and product of the base board, as held by WMI.
 */
using System.Xml.Serialization;

namespace Cyronor.Base.Abstractions
{
    public class Win32BaseBoard
    {
        public string Manufacturer { get; set; }
        public string Product { get; set; }
    }
}
