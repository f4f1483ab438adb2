/*
 * Adapts an IBiosPackage to the IPackageNode shape used in package trees. Name, version and size
 * come from the package, and the other members are fixed constants. Category is "BIOS", and Order
 * is int.MaxValue, so an ascending sort puts the node at or after every other node.
 */
using System;

namespace Cyronor.Base.Abstractions
{
    public class BiosPackageNode : IPackageNode
    {
        public BiosPackageNode(IBiosPackage biosPackage)
        {
            Package = biosPackage;
        }

        public IBiosPackage Package { get;}

        public string DisplayName => Package.DisplayName;

        public string PackageFileName => null;

        public string Category => "BIOS";

        public string Version => Package.Version;

        public string S3Id => "";

        public int? SoftwarePoolId => null;

        public long Size => Package.Size;

        public int Order => int.MaxValue;

        public int Severity => 0;

        public string SeverityComment => string.Empty;
    }
}
