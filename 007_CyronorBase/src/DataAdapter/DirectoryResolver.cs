/*
 * Turns packages into an observable stream of installable packages. It loads them through the
 * package repository of the currently selected data source and hands whatever Load returns
 * directly to the extractor.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cyronor.Base.Abstractions;
using Cyronor.Base.DataModel;
using Cyronor.Base.Errors;
using Microsoft.Extensions.Logging;

namespace Cyronor.Base.DataAdapter
{
    public class DirectoryResolver : IDirectoryResolver
    {

        public DirectoryResolver(IDataAccessSelector dataAccessSelector, IPackageExtractor packageExtractor, IAsyncProgressFactory asyncProgressFactory)
        {

            _dataAccessSelector = dataAccessSelector;
            _packageExtractor = packageExtractor;
            _asyncProgressFactory = asyncProgressFactory;
        }

        private readonly IDataAccessSelector _dataAccessSelector; 
        private readonly IPackageExtractor _packageExtractor;
        private readonly IAsyncProgressFactory _asyncProgressFactory;

        public IObservable<IInstallablePackage> Resolve(IEnumerable<IBasePackage> packages, CancellationToken ct, Action<ProgressInfo, string> progressAction)
        {
            // The repository is looked up on each call, so after SetAccess the next Resolve loads
            // from the newly selected source.
            var downloadedPackages = _dataAccessSelector.PackageRepository.Load(packages, ct, progressAction);
            return _packageExtractor.Extract(downloadedPackages);
        }

    }
}
