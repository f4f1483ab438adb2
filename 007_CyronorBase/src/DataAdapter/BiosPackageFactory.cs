/*
 * Creates BIOS package adapters from flash package records, binding each one to the flash manager
 * injected here so that callers need not supply it.
 */
using Cyronor.Base.Abstractions;
using Cyronor.Base.DataModel;

namespace Cyronor.Base.DataAdapter
{
    public class BiosPackageFactory : IBiosPackageFactory
    {
        private readonly IDeskFlashManager _deskflashManager;
        public BiosPackageFactory(IDeskFlashManager deskflashManager) { _deskflashManager = deskflashManager; }
        public IBiosPackage Create(DUDeskFlashInstantPackage deskFlashInstantPackage) =>
            new BiosPackage( deskFlashInstantPackage, _deskflashManager);
    }
}
