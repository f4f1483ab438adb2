/*
 * Loads and extracts packages into installable packages delivered through an observable, reporting
 * progress as a ProgressInfo with a message.
 */
using System;
using System.Collections.Generic;

namespace Cyronor.Base.Abstractions
{
    public interface IPackageLoader
    {
        IObservable<IInstallablePackage> LoadAndExtract(IEnumerable<IPackage> packages,
            Action<ProgressInfo, string> progressAction);
    }
}
