/*
 * Builds the package trees to install for the current system. It reads the system, evaluates its
 * packages, keeps only those marked installable and arranges them into trees. When the system
 * carries a BIOS package, it then appends a BIOS node.
 */
using System.Collections.Immutable;
using System.Threading.Tasks;
using System.Linq;
using Cyronor.Base.Abstractions;

namespace Cyronor.Base.DataAdapter
{
    public class InstallablePackageReader: IInstallablePackageReader
    {
        private readonly ISystemReader _systemReader;
        private readonly IEvaluatedPackageReader _evaluatedPackageReader;

        public InstallablePackageReader(ISystemReader systemReader, IEvaluatedPackageReader evaluatedPackageReader)
        {
            this._systemReader = systemReader;
            _evaluatedPackageReader = evaluatedPackageReader;
        }

        public async Task<ImmutableList<IPackageNode>> Read()
        {
            var system = await this._systemReader.Read();

            // Filtering happens before tree building, so children survive only when they are
            // themselves marked installable.
            var packageNodes =
                (await _evaluatedPackageReader.CreateEvaluatedPackageList(system))
                .Where(x => x.Status == InstallationStatus.Installable)
                .ToPackageNodeList();

            // The BIOS node is added after all package trees, so it is always last.
            if (system.BiosPackage != null)
                packageNodes = packageNodes.Add(new BiosPackageNode(system.BiosPackage));

            return packageNodes;
        }
    }


}
