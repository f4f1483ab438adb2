/*
 * Snapshot of an EvaluatedPackage plus a mutable checked flag. Status is read once here, so later
 * assignments to the evaluated package's Status are not reflected.
 */
namespace Cyronor.Base.Abstractions
{
    public class CheckedPackage
    {
        public CheckedPackage(EvaluatedPackage evaluatedPackage, bool isChecked)
        {
            Package = evaluatedPackage.Package;
            Status = evaluatedPackage.Status;
            IsChecked = isChecked;
        }

        public IPackage Package { get; }
        public InstallationStatus Status { get; }
        public bool IsChecked { get; set; }
    }
}
