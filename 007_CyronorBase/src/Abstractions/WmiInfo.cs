/*
 * Groups one record per WMI class. The property names keep the class names, underscores included,
 * such as Win32_BIOS.
 */
namespace Cyronor.Base.Abstractions
{
    public class WmiInfo
    {
        public Win32Bios Win32_BIOS { get; set; }

        public Win32BaseBoard Win32_BaseBoard { get; set; }

        public Win32ComputerSystem Win32_ComputerSystem { get; set; }

        public Win32ComputerSystemProduct Win32_ComputerSystemProduct { get; set; }

        public Win32OperatingSystem Win32_OperatingSystem { get; set; }

        public Win32SystemEnclosure Win32_SystemEnclosure { get; set; }
    }
}
