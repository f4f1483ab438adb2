/*
 * Turns the data-model system records into read-only objects. System also converts each attached
 * package through PackageFactory and carries a BIOS package handed in by the caller, while
 * SystemBase copies only the identifying fields. Both flatten the nested operating system record
 * into three separate strings.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Cyronor.Base.Abstractions;
using Cyronor.Base.DataModel;

namespace Cyronor.Base.DataAdapter.Data
{
    public class System : ISystem
    {
        public System(DuSystem system, PackageFactory factory, IBiosPackage biosPackage)
        {
            // Packages are built eagerly and in the same order as system.Packages, so any factory
            // error surfaces while this System is constructed; the immutable list keeps callers
            // from altering it.
            Packages = system.Packages.Select(it => factory.Create(it.Package)).ToImmutableList();
            DuSystemId = system.DuSystemId;
            HardwareId = system.HardwareId;
            ProductName = system.ProductName;
            Board = system.Board;
            Manufacturer = system.Manufacturer;
            MarketingName = system.MarketingName;
            // OperatingSystem must be non-null here, since its name, version and architecture are
            // read directly.
            OS = system.OperatingSystem.Name;
            OSVersion = system.OperatingSystem.Version;
            OSArchitecture = system.OperatingSystem.Architecture;
            BiosPackage = biosPackage;
        }

        public ImmutableList<IPackage> Packages { get; }

        public IBiosPackage BiosPackage { get; }

        public Guid DuSystemId { get; }

        public Guid HardwareId { get; }

        public string ProductName { get; }

        public string Board
        {
            get;
        }

        public string Manufacturer { get; }

        public string MarketingName { get; }

        public string OS { get; }

        public string OSVersion { get; }

        public string OSArchitecture { get; }
    }

    public class SystemBase : ISystemBase
    {
        /// <summary>
        /// Copies the same fields as System but without packages or a BIOS package, so it needs no
        /// PackageFactory.
        /// </summary>
        public SystemBase(DuSystemBase system)
        {
            DuSystemId = system.DuSystemId;
            HardwareId = system.HardwareId;
            ProductName = system.ProductName;
            Board = system.Board;
            Manufacturer = system.Manufacturer;
            MarketingName = system.MarketingName;
            OS = system.OperatingSystem.Name;
            OSVersion = system.OperatingSystem.Version;
            OSArchitecture = system.OperatingSystem.Architecture;
        }

        public Guid DuSystemId { get; }

        public Guid HardwareId { get; }

        public string ProductName { get; }

        public string Board { get; }

        public string Manufacturer { get; }

        public string MarketingName { get; }

        public string OS { get; }

        public string OSVersion { get; }

        public string OSArchitecture { get; }
    }
}
