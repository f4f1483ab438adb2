/*
 * Builds an IBiosPackage from a DUDeskFlashInstantPackage record.
 */
using Cyronor.Base.Abstractions;
using Cyronor.Base.DataModel;

namespace Cyronor.Base.DataAdapter
{
    public interface IBiosPackageFactory
    {
        IBiosPackage Create(DUDeskFlashInstantPackage deskFlashInstantPackage);
    }
}
