/*
 * Downloads packages from a remote source into a local repository folder and hands each finished
 * file back to callers. Load returns an observable whose first subscription starts a dedicated
 * thread. Worker then downloads the packages one at a time, each through a retry loop that picks
 * the download-manager call by package type, saves the stream to a file, checks its signature and
 * pushes the result to the observers subscribed at that moment. Progress is one percentage across
 * the summed sizes of all packages. LoadDeskUpdateFileAsync downloads a single file directly and
 * reports connection steps to the caller's progress object.
 */
using Cyronor.Base.Abstractions;
using Cyronor.Base.Errors;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Cyronor.RemoteData
{
    public class RemotePackageRepository : IPackageRepository
    {
        private readonly IDownloadManager _downloadManager;
        private readonly IFileSystem _fileSystem;
        private readonly ILogger<RemotePackageRepository> _log;
        private readonly string _repoFolder;
        private readonly ISleeper _sleeper;
        /// <summary>
        /// One lock shared by every Load call on this instance. It guards each call's listener
        /// list, both when observers subscribe or unsubscribe and when Worker copies the list.
        /// </summary>
        private readonly object _lockObj = new object();

        public DataAccessType DataAccessType { get; }

        public RemotePackageRepository(IFileSystem fileSystem, IDownloadManager downloadManager, ILogger<RemotePackageRepository> log, ISleeper sleeper, string repoFolder)
        {
            _fileSystem = fileSystem;
            _repoFolder = repoFolder;
            _downloadManager = downloadManager;
            _log = log;
            _sleeper = sleeper;

            // The folder is created with System.IO directly rather than through the injected
            // IFileSystem, so constructing the repository touches the real disk and the folder
            // exists before any file path is combined with it.
            if (!Directory.Exists(this._repoFolder))
            {
                Directory.CreateDirectory(_repoFolder);
            }
        }

        /// <summary>
        /// Every subscription to one Load result joins the same download run. Only its first
        /// subscriber starts the worker thread, and later subscribers see only the packages that
        /// finish after they join.
        /// </summary>
        public IObservable<IDownloadedPackage> Load(IEnumerable<IBasePackage> packages, CancellationToken cancellationToken, Action<ProgressInfo, string> progressAction)
        {
            List<IObserver<IDownloadedPackage>> listeners = new List<IObserver<IDownloadedPackage>>();
            int threadIsStarted = 0;

            return Observable.Create<IDownloadedPackage>(x =>
            {  
                // The listener is added before the worker starts, so the first subscriber sees
                // every package.
                lock (_lockObj)
                {
                    listeners.Add(x);
                }

                // The flag belongs to this Load call, so each call starts one worker thread for
                // its own packages.
                if (Interlocked.Exchange(ref threadIsStarted, 1) == 0)
                {
                    new Thread(() =>
                    {
                        this.Worker(packages, listeners, progressAction, cancellationToken);
                    }).Start();
                }

                // Disposing a subscription only removes its observer. The worker thread keeps
                // downloading even when no observer remains, and only the cancellation token stops
                // it.
                return Disposable.Create(() =>
                {
                    lock (_lockObj)
                    {
                        listeners.Remove(x);
                    }
                });
            });
        }

        /// <summary>
        /// Runs on the thread started by Load and downloads the packages strictly in order. It
        /// sends each result, and then OnCompleted or OnError, to whichever observers are
        /// registered at that moment.
        /// </summary>
        private void Worker(IEnumerable<IBasePackage> packagesEnum, List<IObserver<IDownloadedPackage>> listeners, Action<ProgressInfo, string> progressAction, CancellationToken cancellationToken)
        {
            try
            {
                // The sequence is materialized once because it is walked twice, by Sum and by the
                // loop, and a lazy enumerable could otherwise be re-evaluated.
                ImmutableArray<IBasePackage> packages = packagesEnum.ToImmutableArray();
                // GetSize throws for an unknown package type, so such a package ends the run here,
                // before any download, through OnError. The progress callback divides by this
                // total, so it relies on the total being non-zero.
                long total = packages.Sum(package => GetSize(package));
                var numberOfPackages = packages.Length;
                long previous = 0;
                int current = 0;

                foreach (var package in packages)
                {
                    // Cancellation is checked only between packages. Breaking here still falls
                    // through to OnCompleted, so observers see a normal completion with fewer
                    // results.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    var progressObject = new AsyncProgressObject(new ProgressEventPublisher((long bytesDownloaded) =>
                    {
                        // Example: total 2000, previous 1000 and a reported 500 give 1500 * 1000 /
                        // 2000 = 750, then 750 / 10 = 75 percent. Math.Min caps any overshoot at
                        // 100.
                        int progress = (int)Math.Min(100, (((previous + bytesDownloaded) * 1000 / total) / 10));

                        var info = new ProgressInfo
                        {
                            Progress = progress,
                            CurrentPackageIndex = current,
                            TotalPackages = numberOfPackages,
                            CurrentPackageCaption = package.DisplayName,
                        };
                        progressAction(info, package.DisplayName);
                    }), TaskType.DownloadPackage, 0);

                    // Blocking on Result keeps the downloads sequential on this thread. A failure
                    // surfaces as an AggregateException, which the outer catch passes to OnError.
                    var result = DoCompleteTransferDataAsync(package, progressObject, cancellationToken).Result;

                    ProcessListeners(x => x.OnNext(result), listeners);

                    // Both counters advance only after the result is sent, so the next package's
                    // progress starts from the sizes of all finished packages.
                    current++;
                    previous += GetSize(package);
                }

                ProcessListeners(x => x.OnCompleted(), listeners);
            }
            catch (Exception e)
            {
                ProcessListeners(x => x.OnError(e), listeners);
            }
        }

        private async Task<IDownloadedPackage> DoCompleteTransferDataAsync(IBasePackage package, IAsyncProgressObject progressObject, CancellationToken cancellationToken)
        {
            // Retries every 10 seconds. Because of the &&, giving up needs both the retry count to
            // be exhausted and the three-minute window to have passed, so whichever takes longer
            // decides. A cancelled download is not retried.
            int nRetry = 6;
            var endTime = DateTime.Now.AddMinutes(3);
            while (true)
            {
                try
                {
                    return await this.CompleteTransferDataAsync(package, progressObject, cancellationToken);
                }
                catch (Exception e) when (!cancellationToken.IsCancellationRequested)
                {
                    // The post-decrement compares the old value. Failures one to seven compare 6
                    // down to 0 and never give up, and the eighth compares -1. Giving up therefore
                    // needs at least eight failed attempts and seven waits, and after that any
                    // failure gives up once the three minutes have passed.
                    if (nRetry-- < 0 && endTime < DateTime.Now)
                    {
                        this._log.LogInformation(e, $"Abandoned waiting for connection problem");
                        throw;
                    }

                    this._log.LogInformation($"Network error: retry count is {nRetry + 1}");
                    // The wait takes no cancellation token, so a cancellation during it is seen
                    // only once the next attempt runs.
                    await this._sleeper.Sleep(TimeSpan.FromSeconds(10));
                }
            }
        }

        /// <summary>
        /// Copies the list under the lock and calls observers outside it. An observer that
        /// subscribes or unsubscribes during its callback therefore cannot change the list being
        /// iterated.
        /// </summary>
        private void ProcessListeners(Action<IObserver<IDownloadedPackage>> action, List<IObserver<IDownloadedPackage>> listeners)
        {
            ImmutableList<IObserver<IDownloadedPackage>> outputObservers;
              
            lock (this._lockObj)
            {
                outputObservers = listeners.ToImmutableList();
            }

            foreach (var observer in outputObservers)
            {
                action(observer);
            }
        }

        private async Task<IDownloadedPackage> CompleteTransferDataAsync(IBasePackage package, IAsyncProgressObject progressObject, CancellationToken cancellationToken)
        {
            // IPackage is tested first, so an object implementing both interfaces is treated as an
            // IPackage. GetSize uses the same order, so sizes and downloads agree.
            switch (package)
            {
                case IPackage p:
                    return await DoCompletePackageTransferAsync(p, progressObject, cancellationToken);
                case IBiosPackage bios:
                    return await DoCompleteBiosTransferAsync(bios, progressObject, cancellationToken);
                default:
                    throw new Exception("Unknown package type");
            }
        }

        private async Task<IDownloadedPackage> DoCompleteBiosTransferAsync(IBiosPackage biosPackage, IAsyncProgressObject progressObject, CancellationToken cancellationToken)
        {
            string filePath = Path.Combine(_repoFolder, biosPackage.FileName);
            IDuFile duFile = _fileSystem.CreateDuFile(filePath);
            var downloadStream = await _downloadManager.DownloadBiosPackageAsync(biosPackage.SoftwarePoolGuid, biosPackage.FileSize, cancellationToken);

            await duFile.SaveAsync(downloadStream, biosPackage.FileSize, progressObject, cancellationToken);
            // The signature is checked only after the whole stream is saved, so a file that fails
            // the check has already been written to the repository folder.
            duFile.ThrowOnUnverifedPelvitiaSignature();

            return new DownloadedPackage(biosPackage, duFile);
        }

        private async Task<IDownloadedPackage> DoCompletePackageTransferAsync(IPackage package, IAsyncProgressObject progressObject, CancellationToken cancellationToken)
        {
            string filePath = Path.Combine(_repoFolder, package.File.FileName);
            IDuFile duFile = _fileSystem.CreateDuFile(filePath);
            var downloadStream = await _downloadManager.DownloadPackageAsync(package.SoftwareVariantId, cancellationToken, package.File.FileSize);

            await duFile.SaveAsync(downloadStream, package.File.FileSize, progressObject, cancellationToken);
            duFile.ThrowOnUnverifedPelvitiaSignature();

            return new DownloadedPackage(package, duFile);
        }

        public async Task<IDuFile> LoadDeskUpdateFileAsync(Base.DataModel.DuDeskUpdateVersionsBase duDeskUpdate, bool retrieveSetup, IAsyncProgressObject progressObject, CancellationToken cancellationToken)
        {
            try
            {
                // Status changes follow a fixed order: Begining, EstablishingConnection,
                // Connected, Finish. A failure leaves the sequence where it stopped.
                progressObject.NotifyOnStatusChange(StatusChange.Begining);
                var extension = retrieveSetup ? "exe" : "zip";
                // Example: Version 1.2 with retrieveSetup true gives DeskUpdate_1.2.exe, while
                // false gives DeskUpdate_1.2.zip, with the matching size picked below.
                string filePath = Path.Combine(_repoFolder, "DeskUpdate_" + duDeskUpdate.Version + "." + extension);
                IDuFile duFile = _fileSystem.CreateDuFile(filePath);
                var packageSize = retrieveSetup ? duDeskUpdate.SetupPackageSize : duDeskUpdate.InstantPackageSize;
                progressObject.NotifyOnStatusChange(StatusChange.EstablishingConnection);
                var downloadStream = await _downloadManager.DownloadDeskupdatePackageAsync(duDeskUpdate.Version, retrieveSetup, packageSize, cancellationToken);
                progressObject.NotifyOnStatusChange(StatusChange.Connected);

                await duFile.SaveAsync(downloadStream, packageSize, progressObject, cancellationToken);
                duFile.ThrowOnUnverifedPelvitiaSignature();
                progressObject.NotifyOnStatusChange(StatusChange.Finish);

                return duFile;
            }
            catch (DuException e)
            {
                // A cancellation error code becomes a cancelled task, so awaiting callers get a
                // cancellation exception rather than a DuException.
                if (e.ErrorCode == ErrorCodes.EOperationCanceled)
                {
                    return await Task.FromCanceled<IDuFile>(cancellationToken);
                }
                
                // Awaiting the faulted task rethrows e, so other DuExceptions keep their error
                // code rather than being wrapped by the catch below.
                return await Task.FromException<IDuFile>(e);
            }
            catch (Exception e)
            {
                throw ErrorCodes.FileTransferException(e);
            }
        }

        /// <summary>
        /// Worker uses this both for the total and to advance the finished-size sum.
        /// </summary>
        internal static long GetSize(IBasePackage basePackage)
        {
            switch (basePackage)
            {
                case IPackage package:
                    return package.File.FileSize;
                case IBiosPackage biosPackage:
                    return biosPackage.FileSize;
                default:
                    throw new Exception("Unknown package type");
            }
        }

        /// <summary>
        /// Adapts IEventPublisher to a plain callback. Only ProgresEvent instances are forwarded,
        /// with their StepProgress, and other events are ignored. A null callback makes publishing
        /// a no-op.
        /// </summary>
        private class ProgressEventPublisher : IEventPublisher
        {
            private readonly Action<long> _progressAction;

            public ProgressEventPublisher(Action<long> progressAction)
            {
                _progressAction = progressAction;
            }

            public void Publish<T>(T eventObj) where T : class
            {
                if (eventObj is ProgresEvent progressEvent)
                {
                    _progressAction?.Invoke(progressEvent.StepProgress);
                }
            }
        }
    }
}
