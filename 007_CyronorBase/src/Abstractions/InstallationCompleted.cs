/*
 * Immutable event for one finished package: its name, its variant id, the reboot outcome, and its
 * position as CurrentPackage of TotalPackages.
 */
namespace Cyronor.Base.Abstractions
{
    public class InstallationCompleted : PackageInstallationEvent
    {
        /// <summary>
        /// The parameters are current before total, in the same order as InstallationStarted.
        /// </summary>
        public InstallationCompleted(string displayName, string softwareVariantId, MethodResult rebootStatus, int currentPackage, int totalPackages)
        {
            DisplayName = displayName;
            SoftwareVariantId = softwareVariantId;
            RebootStatus = rebootStatus;
            TotalPackages = totalPackages;
            CurrentPackage = currentPackage;
        }

        public string DisplayName { get; }

        public string SoftwareVariantId { get; }

        public MethodResult RebootStatus { get; }
        public int TotalPackages { get; }

        public int CurrentPackage { get; }
    }

}
