/*
 * Turns base packages into installable packages delivered through an observable, with a
 * cancellation token and a progress callback that takes a ProgressInfo and a text message.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Cyronor.Base.Abstractions
{
    public interface IDirectoryResolver
    {
        IObservable<IInstallablePackage> Resolve(IEnumerable<IBasePackage> packages, CancellationToken ct,
            Action<ProgressInfo, string> progressAction);
    }
}
