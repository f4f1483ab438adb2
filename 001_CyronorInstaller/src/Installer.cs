/*
 * Runs installations one at a time on a dedicated thread, fed by an observable of packages through
 * a blocking queue. Start checks the battery state, starts the worker, subscribes the source into
 * the queue, and returns a task for the combined result plus a progress stream. The worker takes
 * each package, installs it, disposes it, and reports started and completed events to the
 * listeners subscribed at that moment; completion of the queue ends the run. A process can
 * construct only one Installer, and each instance runs one worker at a time, cleared when the
 * worker exits.
 */
using Cyronor.Base.Abstractions;
using System;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Cyronor.Base.Errors;
using System.Reactive.Linq;
using System.Reactive.Disposables;

namespace Cyronor.Installer
{
    public class Installer : IInstaller
    {
        private readonly ILogger<Installer> _log;
        private BlockingCollection<IInstallablePackage> _packages;
        /// <summary>
        /// Immutable, so the worker enumerates a fixed snapshot while subscriptions add or remove
        /// listeners by swapping the reference.
        /// </summary>
        private ImmutableList<IObserver<InstallerProgress>> _listeners;
        private Thread _worker;
        /// <summary>
        /// The package source's error, which the worker ends its run with.
        /// </summary>
        private Exception _sourceError;
        private readonly IBatteryStatusReader _batteryStatusReader;
        private static readonly object LockObject = new object();
        /// <summary>
        /// Static and set by the first constructor, so any later Installer construction in the
        /// process throws TooManyInstallers.
        /// </summary>
        private static bool _isInitialized;

        public Installer(ILogger<Installer> log, IBatteryStatusReader batteryStatusReader)
        {
            _batteryStatusReader = batteryStatusReader;

            lock (LockObject)
            {
                if (_isInitialized)
                    throw ErrorCodes.TooManyInstallers();
                _isInitialized = true;
            }

            _log = log;
            _packages = new BlockingCollection<IInstallablePackage>();
            _listeners = ImmutableList<IObserver<InstallerProgress>>.Empty;
        }

        public (Task<MethodResult>,IObservable<InstallerProgress>) Start(IObservable<IInstallablePackage> packages, CancellationToken cancellationToken, int totalPackages)
        {
            var tcs = new TaskCompletionSource<MethodResult>();

            // Checked before any state changes, so a refused start leaves the previous run and
            // queue untouched.
            if (!_batteryStatusReader.IsBatteryStatusOk(BatteryStatusUsage.Install))
                throw ErrorCodes.RunningOnBattery();

            // Start processing thread
            lock (LockObject)
            {
                if (_worker != null)
                    throw ErrorCodes.ThreadAlreadyRunning();
                // Each run has its own queue, so nothing that an earlier, cancelled run queued is
                // installed and a completed queue takes packages again.
                _packages = new BlockingCollection<IInstallablePackage>();
                _sourceError = null;
                // The worker captures this call's token, total and completion source; _worker goes
                // back to null when MainLoop exits, which lets the next Start pass the check
                // above.
                _worker = new Thread(() => MainLoop(cancellationToken, totalPackages, tcs));
                _worker.Start();
            }

            // Fill queue and signal processing thread; a source error also ends the adding, so the
            // worker installs what is queued and then ends the run with that error.
            packages.Subscribe(ip => _packages.Add(ip, cancellationToken),
                exception => { _sourceError = exception; _packages.CompleteAdding(); },
                () => _packages.CompleteAdding(), cancellationToken);

            // Listeners join only when they subscribe and get no replay, so they miss any events
            // raised before they subscribed.
            var progress = Observable.Create<InstallerProgress>(obs =>
            {
                _listeners = _listeners.Add(obs);
                return Disposable.Create(() => _listeners = _listeners.Remove(obs));
            });
            return (tcs.Task, progress);
        }


        private void MainLoop(CancellationToken cancellationToken, int totalPackages, TaskCompletionSource<MethodResult> tcs)
        {
            try
            {
                _log.LogInformation("Installation thread has started");

                var result = MethodResult.NoReboot;
                var exit = false;
                var n = 0;

                while (!exit)
                {
                    try
                    {
                        // Counted before Take, so the first package is reported as 1 of
                        // totalPackages; the final Take that ends the run also increments it but
                        // reports nothing.
                        n++;
                        using (var ip = _packages.Take(cancellationToken))
                        {
                            _log.LogInformation("Processing " + ip.SoftwareVariantId + ": " + ip.DisplayName);
                            OnNext(new InstallationStarted(ip.DisplayName, ip.SoftwareVariantId, n, totalPackages));

                            var task = ip.Install(cancellationToken);
                            // Waiting with the token turns cancellation into
                            // OperationCanceledException; a faulted install surfaces as
                            // AggregateException and reaches the outer catch, which fails the
                            // whole run.
                            task.Wait(cancellationToken);
                            var rc = task.Result;
                            _log.LogInformation($"{ip.SoftwareVariantId}: {ip.DisplayName} returned {rc}");
                            OnNext(new InstallationCompleted(ip.DisplayName, ip.SoftwareVariantId, rc, n, totalPackages));
                            // A package marked RebootAfter counts as RebootRequired whatever its
                            // own result; Chain folds each package into the running result,
                            // starting from NoReboot.
                            result = result.Chain(ip.RebootAfter ? MethodResult.RebootRequired : rc);
                        }
                    }

                    catch (OperationCanceledException)
                    {
                        OnNext(new InstallationCanceled());
                        OnCompleted();
                        // Cancellation still completes the task normally, with the result of the
                        // packages finished so far.
                        tcs.SetResult(result);
                        exit = true;
                    }

                    catch (InvalidOperationException e)
                    {
                        // Take throws InvalidOperationException once adding is completed and the
                        // queue is empty; that is the normal end of the run, or the end with the
                        // source's error.
                        if (_packages.Count == 0 && _packages.IsAddingCompleted)
                        {
                            if (_sourceError != null)
                                throw _sourceError;
                            OnNext(new InstallerCompleted(result));
                            OnCompleted();
                            tcs.SetResult(result);
                            _log.LogInformation("Installation thread terminated");
                        }
                        else
                        {
                            // This shouldn't ever happen. It means that _packages.Take is called while being disposed.
                            OnError(e);
                            tcs.SetException(e);
                        }

                        exit = true;
                    }
                }
            }
            catch (Exception e)
            {
                OnError(e);
                tcs.SetException(e);
            }

            // Cleared on every exit path, including errors, so a later Start can begin a new run.
            _worker = null;
        }

        private void OnNext(InstallerProgress ev)
        {
            foreach(var listener in _listeners)
            {
                listener.OnNext(ev);
            }
        }

        private void OnCompleted()
        {
            foreach (var listener in _listeners)
            {
                listener.OnCompleted();
            }
        }

        private void OnError(Exception e)
        {
            foreach (var listener in _listeners)
            {
                listener.OnError(e);
            }
        }
    }
}
