/*
 * A package ready to install: it doubles as the condition environment, carries a display name, a
 * reboot-after flag and a working directory, and must be disposed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Cyronor.Base.Abstractions
{
    public interface IInstallablePackage : IConditionEnvironment, IDisposable
    {
        string DisplayName { get; }

        bool RebootAfter { get; }

        IWorkingDirectory DirectoryName { get; }

        Task<MethodResult> Install(CancellationToken token);
    }
}
