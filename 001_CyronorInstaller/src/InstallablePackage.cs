/*
 * Pairs a package with the working directory it was extracted into, and passes the package's
 * condition values through by casting the wrapped package. Install runs the package's methods with
 * this object as their environment. The directory is disposed either when Install returns or when
 * the object is disposed.
 */
using System;
using Cyronor.Base.Abstractions;
using System.Threading;
using System.Threading.Tasks;

namespace Cyronor.Installer
{
    public class InstallablePackage : IInstallablePackage, IConditionEnvironment, IDisposable
    {
        private readonly IBasePackage _package;
        private bool disposedValue;

        public InstallablePackage(IBasePackage package, IWorkingDirectory directoryName)
        {
            _package = package;
            DirectoryName = directoryName;
        }

        public IWorkingDirectory DirectoryName { get; }

        public string DisplayName => _package.DisplayName;

        /// <summary>
        /// Casts the wrapped package, so a package that isn't an IConditionEnvironment throws
        /// InvalidCastException here, as it does in SoftwarePoolId and GetPCIIdList.
        /// </summary>
        public string SoftwareVariantId => ((IConditionEnvironment)_package).SoftwareVariantId;

        public int? SoftwarePoolId => ((IConditionEnvironment)_package).SoftwarePoolId;

        public bool RebootAfter => _package.RebootAfter;

        public Task<MethodResult> Install(CancellationToken token)
        {
            try
            {
                return _package.Methods.Run(this);
            }
            finally
            {
                DirectoryName.Dispose();
            }
        }


        protected virtual void Dispose(bool disposing)
        {
            // The flag makes any later call a no-op, so this path disposes the directory at most
            // once.
            if (!disposedValue)
            {
                DirectoryName.Dispose();
                disposedValue = true;
            }
        }

        ~InstallablePackage()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        public string[] GetPCIIdList(string name)
        {
            return ((IConditionEnvironment)_package).GetPCIIdList(name);
        }
    }
}
