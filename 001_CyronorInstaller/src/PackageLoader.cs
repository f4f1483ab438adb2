/*
 * Chains loading and extraction. The repository chosen by the data access selector loads the given
 * packages and reports through progressAction, and the downloaded packages it produces feed
 * straight into the extractor.
 */
using Cyronor.Base.Abstractions;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Cyronor.Installer
{
    public class PackageLoader : IPackageLoader
    {
        private readonly IDataAccessSelector _dataAccessSelector;
        private readonly IPackageExtractor _extractor;
        private readonly IAsyncProgressFactory _progressFactory;

        public PackageLoader(IDataAccessSelector dataAccessSelector, IPackageExtractor extractor, IAsyncProgressFactory progressFactory)
        {
            _dataAccessSelector = dataAccessSelector;
            _extractor = extractor;
            _progressFactory = progressFactory;
        }

        public IObservable<IInstallablePackage> LoadAndExtract(IEnumerable<IPackage> packages, Action<ProgressInfo, string> progressAction)
        {
            // CancellationToken.None means a running download can't be stopped through this call.
            return _extractor.Extract(_dataAccessSelector.PackageRepository.Load(packages, CancellationToken.None, progressAction:progressAction));
        }
    }
}
