/*
 * Resolves packages to files in a local repository folder, optionally copying each into a cache
 * folder and using that copy. Load returns an observable whose first subscription starts a
 * dedicated thread. On that thread, Worker walks the packages and pushes each resolved
 * DownloadedPackage to a snapshot of the current subscribers, then completes or errors them all.
 * One lock object guards the subscriber lists of every Load call on the instance. Lookups go
 * through FindFile, while GetFileWithFullPath adds cache handling and retries spaced one second
 * apart.
 */
using Cyronor.Base.Abstractions;
using Cyronor.Base.Errors;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

namespace Cyronor.LocalData
{
	public class LocalPackageFinder : IPackageRepository
	{
		private readonly IFileSystem _fileSystem;
		private readonly string _repoFolder;
		private readonly IDuFileFactory _duFileFactory;
		private readonly ISleeper _sleeper;
		private readonly ILogger<LocalPackageFinder> _log;
		private readonly string _cacheFolder;
		private readonly bool _useLocalCache;
		public DataAccessType DataAccessType { get; } = DataAccessType.Local;
		private readonly object _lockObj = new object();

		public LocalPackageFinder(IFileSystem fileSystem, string repoFolder, IDuFileFactory duFileFactory, ISleeper sleeper, ILogger<LocalPackageFinder> log, string cacheFolder, bool useLocalCache)
		{
			_fileSystem = fileSystem;
			_repoFolder = repoFolder;
			_duFileFactory = duFileFactory;
			_sleeper = sleeper;
			_log = log;
			_cacheFolder = cacheFolder;
			_useLocalCache = useLocalCache;
		}

		public IObservable<IDownloadedPackage> Load(IEnumerable<IBasePackage> packages, CancellationToken cancellationToken, Action<ProgressInfo, string> progressAction)
		{
			var listeners = new List<IObserver<IDownloadedPackage>>();
			var threadIsStarted = 0;
			return Observable.Create<IDownloadedPackage>(x =>
			{
				// Only the first subscription to this Load result starts its worker thread, after
				// its listener is added, so that the first subscriber sees every item. Later
				// subscribers join the shared list and see only the items sent after they are
				// added, so one arriving after completion gets nothing.
				lock (_lockObj)
				{
					listeners.Add(x);
				}
				// Interlocked.Exchange lets exactly one subscription start the thread, even if two
				// subscribe at once.
				if (Interlocked.Exchange(ref threadIsStarted, 1) == 0)
				{
					new Thread(() => Worker(packages, listeners, cancellationToken)).Start();
				}
				// Disposing only removes the subscriber; the worker thread keeps running until the
				// packages run out or the token is cancelled.
				return Disposable.Create(() =>
				{
					lock(_lockObj)
					{
						listeners.Remove(x);
					}
				});
			});
		}

		private void Worker(IEnumerable<IBasePackage> packages, List<IObserver<IDownloadedPackage>> listeners, CancellationToken ct)
		{
			try
			{
				foreach (var package in packages)
				{
					// Cancellation stops before the next package and still falls through to
					// OnCompleted, not an error.
					if (ct.IsCancellationRequested)
						break;
					switch (package)
					{
						case IBiosPackage biosPackage:
							SignalBiosPackage(listeners, biosPackage);
							break;
						case IPackage p:
							// Result blocks this thread; a lookup failure arrives wrapped in an
							// AggregateException and ends the loop through the catch, erroring
							// every subscriber.
							ProcessListeners(x => x.OnNext(new DownloadedPackage(p, GetFileWithFullPath(p).Result)), listeners);
							break;
						default:
							// Reaches the catch below, so remaining packages are skipped and
							// subscribers get OnError.
							throw new Exception("Unknown package type");
					}
				}
				ProcessListeners(x => x.OnCompleted(), listeners);
			}
			catch (Exception e)
			{
				ProcessListeners(x => x.OnError(e), listeners);
			}
		}

		private void SignalBiosPackage(List<IObserver<IDownloadedPackage>> listeners, IBiosPackage biosPackage)
		{
			var biosDuFile = FindFile(_repoFolder, biosPackage.FileName).Result;
			// A BIOS file that is not found is silently skipped with no item, unlike a regular
			// package, which throws after its retries.
			if (biosDuFile != null)
			{
				ProcessListeners(x =>
						{
							x.OnNext(new DownloadedPackage(biosPackage, biosDuFile));
						}, listeners);
			}
		}

		private void ProcessListeners(Action<IObserver<IDownloadedPackage>> action, List<IObserver<IDownloadedPackage>> listeners)
		{
			ImmutableList<IObserver<IDownloadedPackage>> listenersCopy;
			lock (_lockObj)
			{
				// The snapshot taken under the lock lets observers run outside it, so a subscriber
				// disposing during a callback cannot alter the list being iterated.
				listenersCopy = ImmutableList.ToImmutableList(listeners);
			}
			foreach (var observer in listenersCopy)
				action(observer);
		}

		public async Task<IDuFile> LoadDeskUpdateFileAsync(Base.DataModel.DuDeskUpdateVersionsBase duDeskUpdate, bool retrieveSetup, IAsyncProgressObject progressObject, CancellationToken cancellationToken = default)
		{
			var ext = retrieveSetup ? "exe" : "zip";
			// With a single argument Path.Combine returns it unchanged; version 5.0 with
			// retrieveSetup true gives DeskUpdate_5.0.exe.
			var filePath = Path.Combine("DeskUpdate_" + duDeskUpdate.Version + "." + ext);
			var files = (await _fileSystem.EnumerateFileSystemEntries(_repoFolder, filePath, true).ConfigureAwait(false))
				.Select(Path.GetFullPath)
				.Select(path => _duFileFactory.Create(path))
				.ToArray();
			if (files.Length == 0)
				throw ErrorCodes.FailedToFindDeskupdatePackage(filePath);
			// When several entries match, the first one the enumeration yields is used.
			return files[0];
		}

		private async Task<IDuFile> GetFileWithFullPath(IPackage packageToSearch)
		{
			int nRetry = 30;
			while (true)
			{
				try
				{
					var file = _useLocalCache ? await FindFile(_cacheFolder, packageToSearch.File.FileName) : null;
					if (file == null)
					{
						file = await FindFile(_repoFolder, packageToSearch.File.FileName);
						if (file == null)
							throw ErrorCodes.NoSuchPackage(packageToSearch.SoftwarePoolId, packageToSearch.SoftwareVariantId, packageToSearch.DisplayName);
						if (_useLocalCache)
						{
							var targetName = Path.Combine(_cacheFolder, file.FileName);
							var source = file;
							// File.Copy without overwrite throws if the target exists; the retry
							// then finds that copy in the cache.
							await Task.Run(() => File.Copy(source.FullName, targetName));
							file = _duFileFactory.Create(targetName);
						}
					}
					return file;
				}
				catch (Exception e)
				{
					// nRetry starts at 30 and the 31st failure rethrows, so there are 31 attempts
					// and 30 one-second sleeps; the first retry logs a count of 30.
					if (--nRetry < 0)
					{
						_log.LogInformation(e, "Abandoned waiting for connection problem");
						throw;
					}
					_log.LogInformation($"Network error: retry count is {nRetry + 1}");
					await _sleeper.Sleep(TimeSpan.FromSeconds(1));
				}
			}
		}

		private async Task<IDuFile> FindFile(string path, string fileName)
		{
			// A null folder, such as an unset cache folder, means no match.
			if (path == null)
				return null;
			return (await _fileSystem.EnumerateFileSystemEntries(path, fileName, true).ConfigureAwait(false)).Select(Path.GetFullPath).Select(p => _duFileFactory.Create(p)).FirstOrDefault();
		}
	}
}
