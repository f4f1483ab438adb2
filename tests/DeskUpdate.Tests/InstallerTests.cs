using System;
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
        public async Task A_package_source_error_ends_the_run_with_that_error()
        {
            var installer = new Installer(NullLogger<Installer>.Instance, new BatteryStatusReader(true));
            var packages = new Subject<IInstallablePackage>();
            var (task, progress) = installer.Start(packages, CancellationToken.None, 1);
            var ended = new TaskCompletionSource<Exception>();
            using var subscription = progress.Subscribe(_ => { }, e => ended.TrySetResult(e), () => ended.TrySetResult(null));

            var error = new Exception("download failed");
            packages.OnError(error);

            Assert.Same(ended.Task, await Task.WhenAny(ended.Task, Task.Delay(TimeSpan.FromSeconds(20))));
            Assert.Same(error, ended.Task.Result);
            Assert.Same(error, await Assert.ThrowsAsync<Exception>(() => task));
        }
    }
}
