/*
 * Exposes the selected data access type, the data access and package repository, the known source
 * entries and whether a local source exists; SetAccess selects an entry.
 */
using System.Collections.Generic;

namespace Cyronor.Base.Abstractions
{
    public interface IDataAccessSelector
    {
        DataAccessType DataAccessType { get; }

        IBaseDataAccess DataAccess { get; }

        IPackageRepository PackageRepository { get; }

        IEnumerable<SourceEntry> SourceEntries { get; }

        bool IsLocalSourceAvailable { get; }

        void SetAccess(SourceEntry sourceEntry);
    }
}
