/*
 * Package source tagged with its DataAccessType: Load streams downloaded packages for base
 * packages with cancellation and progress, and a second member fetches one update file, choosing
 * by retrieveSetup.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cyronor.Base.Abstractions
{
    public interface IPackageRepository
    {
        DataAccessType DataAccessType { get; }

        IObservable<IDownloadedPackage> Load(IEnumerable<IBasePackage> packages, CancellationToken cancelationToken,
            Action<ProgressInfo, string> progressAction);

        /// <summary>
        /// The token defaults to CancellationToken.None, so omitting it makes this load impossible
        /// to cancel.
        /// </summary>
        Task<IDuFile> LoadDeskUpdateFileAsync(DataModel.DuDeskUpdateVersionsBase duDeskUpdate, bool retrieveSetup,
            IAsyncProgressObject progressObject, CancellationToken cancelationToken = default);
    }
}
