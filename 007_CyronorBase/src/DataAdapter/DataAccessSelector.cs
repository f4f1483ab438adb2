/*
 * Keeps the configured data sources and the one currently in use. At construction it prefers the
 * first local entry, otherwise the first entry. SetAccess can switch the current source later, and
 * every accessor reads it at call time.
 */
using System.Collections.Generic;
using System.Linq;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Errors;

namespace Cyronor.Base.DataAdapter
{
    public class DataAccessSelector : IDataAccessSelector
    {
        public DataAccessSelector(IEnumerable<SourceEntry> sourceEntires)
        {
            _availableSourceEntries = sourceEntires.ToArray();
            // An empty entry list makes First throw InvalidOperationException.
            _selectedSource = _availableSourceEntries.FirstOrDefault(it=>it.IsLocal)?? _availableSourceEntries.First();
        }

        private SourceEntry _selectedSource;
        private readonly SourceEntry[] _availableSourceEntries;

        /// <summary>
        /// Accepts any entry, including null; with null, DataAccessType throws the internal error
        /// and the other accessors throw NullReferenceException.
        /// </summary>
        public void SetAccess(SourceEntry sourceEntry) { _selectedSource = sourceEntry; }

        public DataAccessType DataAccessType => _selectedSource == null
            ? throw ErrorCodes.InternalError("Use of data source before setting")
            : _selectedSource.IsLocal
                ? DataAccessType.Local
                : DataAccessType.Remote;

        public IBaseDataAccess DataAccess => _selectedSource.RepositorySource;
        public IPackageRepository PackageRepository => _selectedSource.PackageRepository;

        public IEnumerable<SourceEntry> SourceEntries => _availableSourceEntries;

        public bool IsLocalSourceAvailable => _availableSourceEntries.Any(it => it.IsLocal);

    }
}
