/*
 * Downloads and installs a list of package nodes, with separate progress callbacks for download
 * and install and one shared cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cyronor.Base.Abstractions
{
    public interface IPrepareAndInstall
    {
        Task<MethodResult> PackageHandler(IEnumerable<IPackageNode> packageList, Action<ProgressInfo, string> progressDownload, Action<ProgressInfo, string> progressInstall, CancellationToken ct);
    }
}
