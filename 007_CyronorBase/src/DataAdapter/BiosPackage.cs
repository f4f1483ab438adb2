/*
 * Adapts a BIOS flash package record to the package interface the installer consumes. Version,
 * size and file name come from the record, and the other members return fixed values: no pool id,
 * no variant id, and a reboot after install. Its Methods property returns a nested method object.
 * When run, that object asks the flash manager to install from the package's directory. Calling
 * GetPCIIdList throws NotSupportedException.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;
using Cyronor.Base.DataModel;
using Cyronor.Base.Errors;

namespace Cyronor.Base.DataAdapter
{
    public class BiosPackage: IBiosPackage
    {
        public BiosPackage(DUDeskFlashInstantPackage deskFlashInstantPackage, IDeskFlashManager deskFlashManager)
        {
            _deskFlashInstantPackage = deskFlashInstantPackage;
            _deskFlashManager = deskFlashManager;
            //
            this.FileSize  = Convert.ToInt64(_deskFlashInstantPackage.CompressedSizeBytes);
            // The name is the software GUID in its default hyphenated form, a dot, then the
            // extension, for example "<guid>.zip" when the extension is "zip".
            this.FileName = _deskFlashInstantPackage.SoftwareID.ToString() + "." +  _deskFlashInstantPackage.CompressedFileExtension;
        }

        private readonly DUDeskFlashInstantPackage _deskFlashInstantPackage;
        private readonly IDeskFlashManager _deskFlashManager;

        /// <summary>
        /// Joins the two version strings with a dot, so "1" and "20" give "1.20".
        /// </summary>
        public string Version => $"{_deskFlashInstantPackage.VersionMajor}.{_deskFlashInstantPackage.VersionMinor}";

        /// <summary>
        /// This is recomputed from the decimal on every read. Convert.ToInt64 rounds to the nearest
        /// whole number and throws OverflowException when the value exceeds the long range.
        /// </summary>
        public long Size => Convert.ToInt64(_deskFlashInstantPackage.CompressedSizeBytes);

        public string DisplayName => _deskFlashInstantPackage.Name;

        public int? SoftwarePoolId => null;

        /// <summary>
        /// Each read creates a new method object, which shares only the injected flash manager.
        /// </summary>
        public IMethod Methods => new BiosMethod(_deskFlashManager);

        public bool RebootAfter => true;
        public string SoftwareVariantId => null;

        public Guid SoftwarePoolGuid => _deskFlashInstantPackage.SoftwareID;

        public IPackageFile File { get;  }
        public string FileName { get; }
        public long FileSize { get; }

        public string[] GetPCIIdList(string name)
        {
            throw new NotSupportedException();
        }

        private class BiosMethod: IMethod
        {
            public BiosMethod(IDeskFlashManager deskFlashManager)
            {
                _deskFlashManager = deskFlashManager;
            }

            private readonly IDeskFlashManager _deskFlashManager;

            public Task<MethodResult> Run(IInstallablePackage package)
            {
                // Only the Name of the package's DirectoryName is passed, and the flash manager's
                // task is returned unawaited.
                return _deskFlashManager.InstallBiosFromFolder(package.DirectoryName.Name);
            }
        }

    }
}
