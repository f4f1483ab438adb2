/*
 * Orders the requested package nodes, expands them into one flat install list, and hands it to the
 * installer as the resolver downloads and prepares each package. Progress events from the
 * installer are turned into ProgressInfo percentages for the caller. A semaphore lets the handler
 * wait until either the package stream or the progress stream ends, after which the installer's
 * task supplies the final result.
 */
using System;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Tools;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace Cyronor.Installer
{
    public class PrepareAndInstall : IPrepareAndInstall
    {
        private readonly IDirectoryResolver _directoryResolver;
        private readonly IInstaller _installer;

        public PrepareAndInstall(IDirectoryResolver directoryResolver, IInstaller installer  )
        {
            _directoryResolver = directoryResolver;
            _installer = installer;
        }

        private IEnumerable<IPackage> Flatten(PackageNode node)
        {
            // Post-order: each child's subtree comes before its node, so for a node A with
            // children B and C the list is B's subtree, C's subtree, then A.
            return node.Children.SelectMany(Flatten).Append(node.Root.Package);
        }

        public async Task<MethodResult> PackageHandler(
            IEnumerable<IPackageNode> packages,
            Action<ProgressInfo, string> progressDownload,
            Action<ProgressInfo, string> progressInstall,
            CancellationToken ct)
        {
            // Lower Order comes first; among equal Order, larger Size comes first.
            var orderedPackages = packages.OrderBy(it => it.Order).ThenByDescending(it => it.Size);
            var orderedBasePackages = new List<IBasePackage>();
            foreach (var pkg in orderedPackages)
            {
                switch (pkg)
                {
                    case PackageNode pn:
                        orderedBasePackages.AddRange(Flatten(pn));
                        break;
                    case BiosPackageNode biosPackageNode:
                        orderedBasePackages.Add(biosPackageNode.Package);
                        break;
                    default:
                        // Any node type other than the two handled ends the call before anything
                        // is downloaded or installed.
                        throw new Exception("Unknown package type");
                }
            }

            // Starts at zero, so WaitAsync blocks until some stream ends; each of the two streams
            // releases once, on completion or error.
            using (var sema = new SemaphoreSlim(0))
            {
                var installablePackages = _directoryResolver
                    .Resolve(orderedBasePackages, ct, progressDownload).
                    Do(x => {},e => sema.Release(), () => sema.Release());

                // The flattened count becomes totalPackages, the denominator of every percentage
                // below.
                var (task, results) = _installer.Start(installablePackages, ct, orderedBasePackages.Count);
                results.Subscribe(x => { ProcessProgress(x, progressInstall); },
                    e => sema.Release(), () => sema.Release());

                await sema.WaitAsync();
                // Awaiting the task as well returns the installer's combined result or rethrows
                // its failure.
                return await task;
            }
        }

        private static void ProcessDownloadProgress(IInstallablePackage it, Action<ProgressInfo, string> progressAction, int current, int total)
        {
            var progressPercent = (current * 1000 / total) / 10;
            var progressInfo =
                new ProgressInfo { Progress = progressPercent, CurrentPackageIndex = current, TotalPackages = total, CurrentPackageCaption = it.DisplayName };
            progressAction(progressInfo, it.DisplayName);
        }

        private void ProcessProgress(InstallerProgress x, Action<ProgressInfo, string> progressInstall)
        {
            switch (x)
            {
                case InstallationStarted started:
                {
                    // Started events use the count already finished: with 3 packages, package 2
                    // starts at (1*1000/3)/10 = 333/10 = 33 percent, since integer division
                    // truncates.
                    var progressPercent = ((started.CurrentPackage - 1) * 1000 / started.TotalPackages) / 10;
                    var progressInfo =
                        new ProgressInfo { Progress = progressPercent, CurrentPackageIndex = started.CurrentPackage, TotalPackages = started.TotalPackages, CurrentPackageCaption = started.DisplayName };
                    progressInstall(progressInfo, $"{started.SoftwareVariantId} - {started.DisplayName}");
                    break;
                }

                case InstallationCompleted completed:
                {
                    // Completed events count the current package: package 2 of 3 gives 2000/3 =
                    // 666, then 66 percent.
                    var progressPercent = (completed.CurrentPackage * 1000 / completed.TotalPackages) / 10;
                    var progressInfo =
                        new ProgressInfo { Progress = progressPercent, CurrentPackageIndex = completed.CurrentPackage, TotalPackages = completed.TotalPackages, CurrentPackageCaption = completed.DisplayName };
                    progressInstall(progressInfo, $"{completed.SoftwareVariantId} - {completed.DisplayName}");
                    break;
                }

                case InstallerCompleted _:
                {
                    var progressInfo = new ProgressInfo { Progress = -2, CurrentPackageIndex = -1, TotalPackages = -1, CurrentPackageCaption = "" };
                    progressInstall(progressInfo, "Done");
                    break;
                }
            }
        }
    }
}
