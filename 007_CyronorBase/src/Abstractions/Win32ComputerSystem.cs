/*
 * Manufacturer and model of the computer system.
 */
namespace Cyronor.Base.Abstractions
{
    public class Win32ComputerSystem
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }
    }
}
