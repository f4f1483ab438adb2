/*
 * Starts installing packages from an observable and returns the overall result task together with
 * a progress stream.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Cyronor.Base.Abstractions
{
    /// <summary>
    /// An observable exposes no count in advance, so totalPackages supplies the number of packages
    /// separately.
    /// </summary>
    public interface IInstaller
    {
        (Task<MethodResult>, IObservable<InstallerProgress>) Start(IObservable<IInstallablePackage> packages,
            CancellationToken cancellationToken, int totalPackages);
    }
}
