/*
 * Starts the installer with a Subject as its package source and fails that source. The test
 * expects both the progress observable and the returned task to end with that same exception. A
 * second Start on the same installer, with an empty source, must then complete with NoReboot. This
 * shows that a failed run leaves no state behind.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;
using Cyronor.Hardware;
using Cyronor.Installer;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace DeskUpdate.Tests
{
    /// <summary>
    /// The installer thread. Only one Installer may exist in a process, so this is its only test.
    /// </summary>
    public class InstallerTests
    {
        [Fact]
        public async Task A_package_source_error_ends_the_run_with_that_error_and_the_next_run_starts_afresh()
        {
            var installer = new Installer(NullLogger<Installer>.Instance, new BatteryStatusReader(true));
            var packages = new Subject<IInstallablePackage>();
            var (task, progress) = installer.Start(packages, CancellationToken.None, 1);
            var ended = new TaskCompletionSource<Exception>();
            // The error and the completion both resolve ended: the exception on error, null on
            // completion.
            using var subscription = progress.Subscribe(_ => { }, e => ended.TrySetResult(e), () => ended.TrySetResult(null));

            var error = new Exception("download failed");
            packages.OnError(error);

            // Task.Delay acts as a 20-second timeout. If progress never ends, WhenAny returns the
            // delay and the assertion fails instead of hanging.
            Assert.Same(ended.Task, await Task.WhenAny(ended.Task, Task.Delay(TimeSpan.FromSeconds(20))));
            Assert.Same(error, ended.Task.Result);
            Assert.Same(error, await Assert.ThrowsAsync<Exception>(() => task));

            // The worker thread clears itself just after it has ended the task.
            await Task.Delay(TimeSpan.FromSeconds(1));
            // The same installer instance is reused. This fails if the failed run's worker were
            // still registered.
            var (next, _) = installer.Start(Observable.Empty<IInstallablePackage>(), CancellationToken.None, 0);
            Assert.Same(next, await Task.WhenAny(next, Task.Delay(TimeSpan.FromSeconds(20))));
            Assert.Equal(MethodResult.NoReboot, await next);
        }
    }
}
