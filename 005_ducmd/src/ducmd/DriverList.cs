using System.Collections.Generic;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;

namespace ducmd
{
    /// <summary>
    /// Lists the installable packages of this machine. The system is read by the installable
    /// package reader itself, so one that is already known is not read a second time here.
    /// </summary>
    class DriverList : IDriverList
    {
        private readonly IInstallablePackageReader _installablePackageReader;
        private readonly ISystemReader _systemReader;

        public DriverList(IInstallablePackageReader installablePackageReader, ISystemReader systemReader)
        {
            _installablePackageReader = installablePackageReader;
            _systemReader = systemReader;
        }

        public async Task<IEnumerable<IPackageNode>> List(ISystem knownSystem = null!)
        {
            return await _installablePackageReader.Read();
        }
    }
}
