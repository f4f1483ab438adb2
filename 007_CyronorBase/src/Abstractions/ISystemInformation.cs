/*
 * Three views of a machine: ISystemBase holds two Guids plus product, board, manufacturer and OS
 * fields; ISystemInformation holds architecture, board, manufacturer, OS, version and build
 * number; ISystemInformationEx adds a serial number, install and pending-operation flags and BIOS
 * release data.
 */
using System;

namespace Cyronor.Base.Abstractions
{
    public interface ISystemBase
    {
        Guid DuSystemId { get; }

        Guid HardwareId { get; }

        string ProductName { get; }

        string Board { get; }

        string Manufacturer { get; }

        string MarketingName { get; }

        string OS { get; }

        string OSVersion { get; }

        /// <summary>
        /// The architecture is named OSArchitecture here but Architecture in ISystemInformation.
        /// </summary>
        string OSArchitecture { get; }
    }

    public interface ISystemInformation
    {
        string Architecture { get; }

        string Board { get; }

        string Manufacturer { get; }

        string MarketingName { get; }

        string OS { get; }

        string Version { get; }

        string BuildNumber { get; }
    }

    public interface ISystemInformationEx : ISystemInformation
    {
        string SerialNumber { get; }

        bool IsInstalled { get; }

        bool IsOperationPending { get; }

        /// <summary>
        /// The BIOS release is held twice: as a DateTime here and as a raw string in the next
        /// member.
        /// </summary>
        DateTime BiosReleaseDate { get; }

        string BiosReleaseFromSmbios { get; }
    }
}
