/*
 * Immutable entry for one selectable package source. It pairs the source's data access with its
 * package repository, and adds a local flag and the text shown for it.
 */
namespace Cyronor.Base.Abstractions
{
    public class SourceEntry
    {
        public SourceEntry(
            IBaseDataAccess repositorySource,
            IPackageRepository packageRepository,
            bool isLocal,
            string displayText)
        {
            RepositorySource = repositorySource;
            PackageRepository = packageRepository;
            IsLocal = isLocal;
            Text = displayText;
        }

        public IBaseDataAccess RepositorySource { get; }

        public IPackageRepository PackageRepository { get; }

        public string Text { get; }

        public bool IsLocal { get; }
    }
}
