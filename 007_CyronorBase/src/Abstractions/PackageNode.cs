/*
 * Tree node that wraps an EvaluatedPackage. Most of its properties read through to the root
 * package, Children holds the child nodes, and Size totals the whole subtree.
 */
using System.Collections.Generic;
using System.Linq;

namespace Cyronor.Base.Abstractions
{
    public class PackageNode : IPackageNode
    {
        public PackageNode(EvaluatedPackage root)
        {
            Root = root;
            Children = new List<PackageNode>();
        }

        public EvaluatedPackage Root { get; }

        public int Order => Root.Package.Order;

        public List<PackageNode> Children { get; }
        public long Size => CalcTreeSize(this);


        public string DisplayName => Root.Package.DisplayName;

        public string PackageFileName => Root.Package.File.FileName;

        public string Category => Root.Package.Class;

        public string Version => Root.Package.Version;

        public string S3Id => Root.Package.SoftwareVariantId;

        public int? SoftwarePoolId
        {
            get => Root.Package.SoftwarePoolId;
        }
        public int Severity => Root.Package.Severity;

        public string SeverityComment => Root.Package.SeverityComment;


        /// <summary>
        /// Recursive sum, recomputed on every read. A root of 10 with children of 5 and 3, where
        /// the 3 has a child of 2, gives 10 + 5 + (3 + 2) = 20.
        /// </summary>
        private static long CalcTreeSize(PackageNode node) => node.Root.Package.Size + node.Children.Sum(CalcTreeSize);
    }
}
