/*
 * Immutable event for a package whose installation is beginning. It carries the name, the variant
 * id and the position, for example CurrentPackage 2 of TotalPackages 5.
 */
namespace Cyronor.Base.Abstractions
{
    public class InstallationStarted: PackageInstallationEvent
    {
        public InstallationStarted(string displayName, string softwareVariantId, int currentPackage, int totalPackages)
        {
            DisplayName = displayName;
            SoftwareVariantId = softwareVariantId;
            CurrentPackage = currentPackage;
            TotalPackages = totalPackages;
        }

        public string DisplayName { get; }

        public string SoftwareVariantId { get; }

        public int CurrentPackage { get; }
        public int TotalPackages { get; }
    }
}
