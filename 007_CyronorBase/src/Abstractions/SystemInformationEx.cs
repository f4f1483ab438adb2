/*
 * Extends the machine description with a serial number, install and pending-operation flags, and
 * BIOS release data.
 */
using System;

namespace Cyronor.Base.Abstractions
{
    public class SystemInformationEx : SystemInformation, ISystemInformationEx
    {
        public string SerialNumber { get; set; }

        public bool IsInstalled { get; set; }
        public bool IsOperationPending { get; set; }
        public DateTime BiosReleaseDate { get; set; }
        public string BiosReleaseFromSmbios { get; set; }
    }
}
