/*
 * Pairs a package with its installation status. The status can be changed after construction, but
 * the package cannot.
 */
namespace Cyronor.Base.Abstractions
{
    public class EvaluatedPackage
    {
        public EvaluatedPackage(IPackage package, InstallationStatus status)
        {
            Package = package;
            Status = status;
        }

        public IPackage Package { get; }
        public InstallationStatus Status { get; set; }
    }
}
