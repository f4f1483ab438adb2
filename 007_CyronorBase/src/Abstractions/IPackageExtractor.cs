/*
 * Turns downloaded packages into installable packages, with both sides as observable streams.
 */
using System;

namespace Cyronor.Base.Abstractions
{
    public interface IPackageExtractor
    {
        IObservable<IInstallablePackage> Extract(IObservable<IDownloadedPackage> packages);
    }
}
