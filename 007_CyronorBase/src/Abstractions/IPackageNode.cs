/*
 * Read-only summary of a package: display name, file name, category, version, S3Id, optional pool
 * id, size, order and severity with its comment.
 */
namespace Cyronor.Base.Abstractions
{
    public interface IPackageNode
    {
        string DisplayName { get; }

        string PackageFileName { get; }

        string Category { get; }

        string Version { get; }

        string S3Id { get; }

        int? SoftwarePoolId { get; }

        long Size { get; }

        int Order { get; }

        int Severity { get; }

        string SeverityComment { get; }
    }
}
