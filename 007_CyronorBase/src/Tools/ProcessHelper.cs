/*
 * Finds a program through IFileFinder and either starts it detached or runs it hidden with
 * redirected output, returning the exit-code task together with observables for stdout and stderr
 * lines. Run builds the process in PrepareProcess and wires a ProcessAdapter whose events push
 * each line to the subscriber sets and complete those sets on the End marker. The process is
 * started only after that wiring. Files that are not .exe or .com are wrapped in a temporary .cmd
 * file run by cmd.exe and deleted when the process exits. The two subscriber sets are instance
 * state, shared by every Run call on the same helper and guarded by one lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Errors;

namespace Cyronor.Base.Tools
{
    public class ProcessHelper : IProcessHelper
    {
        private readonly IFileFinder _fileFinder;
        /// <summary>
        /// This single lock guards both observer sets: subscribe, unsubscribe, SendOutput and the
        /// copy taken in SendCompleted.
        /// </summary>
        private readonly object _lockObject = new object();

        /// <summary>
        /// Holds the observers currently subscribed to standard output. The stdout observable's
        /// subscribe callback fills it, and disposing a subscription removes the observer again.
        /// </summary>
        private readonly HashSet<IObserver<string>> _stdoutObservers =
                    new HashSet<IObserver<string>>();

        private readonly HashSet<IObserver<string>> _stderrObservers =
                    new HashSet<IObserver<string>>();

        public ProcessHelper(IFileFinder fileFinder)
        {
            _fileFinder = fileFinder;
        }

        /// <summary>
        /// Started with a normal window. The process is not waited for and its exit code is never
        /// read. Its output is not read either, so it is not redirected: a full pipe would stop
        /// the program.
        /// </summary>
        public void StartAndForget(string prog, string arguments, string workingFolder)
        {
            // Disposing the Process object after Start only releases the handle in this process;
            // the started program keeps running.
            using var process = PrepareProcess(
                                prog: prog,
                                arguments: arguments,
                                workingFolder: workingFolder,
                                hidden: false,
                                outputEncoding: null,
                                errorEncoding: null
                            );

            // PrepareProcess always turns redirection on, so it is switched off here before Start.
            process.StartInfo.RedirectStandardOutput = false;
            process.StartInfo.RedirectStandardError = false;
            process.Start();
        }

        public (Task<int> exitCode, IObservable<string> stdout, IObservable<string> stderr) Run(
            string  prog,
            string  arguments,
            string  workingFolder,
            Encoding outputEncoding = null,
            Encoding errorEncoding = null
        )
        {
            Process process = PrepareProcess(
                                    prog: prog,
                                    arguments: arguments,
                                    workingFolder: workingFolder,
                                    hidden: true,
                                    outputEncoding: outputEncoding,
                                    errorEncoding: errorEncoding
                                );

            var processAdapter = new ProcessAdapter();
            // Data is null when a stream closes. Such events are dropped, and only ProcessEventEnd
            // completes the observers.
            processAdapter.StdOut += (_, d) =>
                {
                    switch (d)
                    {
                        case ProcessEventOutput po when po.Data != null:
                            SendOutput(
                                recipients: _stdoutObservers,
                                data: po.Data
                            );

                            break;
                        case ProcessEventOutput _:
                            break;
                        case ProcessEventEnd _:
                            SendCompleted(recipients: _stdoutObservers);

                            break;
                        default:
                            // The shown ProcessAdapter raises only these two event types.
                            throw new Exception();
                    }
                };

            processAdapter.StdErr += (_, d) =>
                {
                    switch (d)
                    {
                        case ProcessEventOutput po when po.Data != null:
                            SendOutput(recipients: _stderrObservers, data: po.Data);
                            break;
                        case ProcessEventOutput _:
                            break;
                        case ProcessEventEnd _:
                            SendCompleted(recipients: _stderrObservers);
                            break;
                        default:
                            throw new Exception();
                    }
                };

            // Observable.Create runs this callback on every Subscribe, so several observers may
            // listen at once. Each one stays in the set until its subscription is disposed.
            var stdout = Observable.Create<string>((IObserver<string> obs) =>
            {
                lock (_lockObject)
                {
                    _stdoutObservers.Add(obs);
                }

                return Disposable.Create(() => { lock (_lockObject) _stdoutObservers.Remove(obs); });
            });

            var stderr = Observable.Create<string>((IObserver<string> obs) =>
            {
                lock (_lockObject)
                {
                    _stderrObservers.Add(obs);
                }

                return Disposable.Create(() => { lock (_lockObject) _stderrObservers.Remove(obs); });
            });

            // The process starts here. Its task completes only after both End events have already
            // completed the observers.
            var exitCode = processAdapter.Run(process);

            return (exitCode, stdout, stderr);
        }

        private Process PrepareProcess(
            string  prog,
            string  arguments,
            string  workingFolder,
            bool    hidden,
            Encoding outputEncoding,
            Encoding errorEncoding
        )
        {
            if (prog == null) {
                throw new ArgumentNullException(nameof(prog));
            }

            // The finder resolves the program name against the working folder, and the returned
            // path decides how the program is launched.
            var file = _fileFinder.FindFile(
                name: prog,
                folder: workingFolder
            );

            // An unresolved program is reported with its name and arguments rather than passed on
            // to Process.Start.
            if (file == null || String.IsNullOrEmpty(value: file)) {
                throw ErrorCodes.ApplicationError(prog, arguments);
            }

            var args = arguments ?? "";

            Process process;
            // The extension test ignores case: "Setup.Exe" and "tool.COM" run directly, while
            // "deploy.bat" or any other file goes through cmd.exe.
            if (file.ToUpperInvariant().EndsWith(".EXE")
                || file.ToUpperInvariant().EndsWith(".COM"))
            {
                var psi = new ProcessStartInfo
                {
                    FileName               = file,
                    Arguments              = args,
                    UseShellExecute        = false,
                    RedirectStandardError  = true,
                    RedirectStandardOutput = true,
                    WindowStyle            = hidden ? ProcessWindowStyle.Hidden : ProcessWindowStyle.Normal,
                    CreateNoWindow         = hidden,
                    WorkingDirectory       = workingFolder ?? "."
                };

                // An encoding is set only when one is given; otherwise the default decoding of
                // Process applies.
                if (outputEncoding != null) {
                    psi.StandardOutputEncoding = outputEncoding;
                }

                if (errorEncoding != null) {
                    psi.StandardErrorEncoding = errorEncoding;
                }

                process = new Process
                {
                    StartInfo           = psi,
                    EnableRaisingEvents = true
                };
            }
            else {
                // The batch file holds the resolved path and the arguments, so cmd.exe itself only
                // needs the script path.
                var bat = CreateBatch(prog: file, args: args);

                var psi = new ProcessStartInfo
                {
                    UseShellExecute        = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError  = true,
                    FileName               = "cmd.exe",
                    Arguments              = $"/c \"{bat}\"",
                    CreateNoWindow         = true,
                    WorkingDirectory       = workingFolder ?? "."
                };

                if (outputEncoding != null) {
                    psi.StandardOutputEncoding = outputEncoding;
                }

                if (errorEncoding != null) {
                    psi.StandardErrorEncoding = errorEncoding;
                }

                process = new Process
                {
                    EnableRaisingEvents = true,
                    StartInfo           = psi
                };
                // EnableRaisingEvents lets Exited fire, and that deletes the temporary batch file
                // once cmd.exe ends.
                process.Exited += (_, __) => File.Delete(bat);
            }

            return process;
        }

        /// <summary>
        /// OnNext is called while holding the lock, so a slow observer delays other lines and
        /// subscription changes. An exception from one observer is swallowed so the others still
        /// get the line.
        /// </summary>
        private void SendOutput(HashSet<IObserver<string>> recipients, string data)
        {
            lock (_lockObject)
            {
                foreach (var o in recipients)
                {
                    try
                    {
                        o.OnNext(value: data);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
            }
        }

        /// <summary>
        /// Each observer is completed outside the lock on a copy of the set. An observer that
        /// unsubscribes from inside OnCompleted would otherwise change the set while it is being
        /// enumerated.
        /// </summary>
        private void SendCompleted(HashSet<IObserver<string>> recipients)
        {
            // local copy to spare potentially long inside lock
            HashSet<IObserver<string>> copy;
            lock (_lockObject) {
                copy = new HashSet<IObserver<string>>(collection: recipients);
            }

            foreach (var observer in copy)
            {
                try
                {
                    observer.OnCompleted();
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Writes one line: the quoted program followed by the arguments as given, e.g.
        /// "C:\tools\run.bat" /quiet. The file name is random and lives in the temp folder, until
        /// the program exits.
        /// </summary>
        private static string CreateBatch(string prog, string args)
        {
            // The random file name is placed in the temp folder, and the .cmd extension makes
            // cmd.exe run it as a script.
            var bat = Path
                     .Combine(path1: Path.GetTempPath(), path2: Path.GetRandomFileName() + ".cmd");

            // Only the program path is quoted; the arguments are written as given, so their own
            // quoting reaches the command line unchanged.
            File.WriteAllText(path: bat, contents: $"{'"'}{prog}{'"'} {args}");

            return bat;
        }
    }
}
