/*
 * Converts a flat list of evaluated packages into trees. Every package without a parent id becomes
 * a root, and children are attached recursively by matching their parent id to a node's software
 * variant id.
 */
using Cyronor.Base.Abstractions;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Cyronor.Base.DataAdapter
{
    public static class PackageNodeHelper
    {
        static PackageNode BuildNode(EvaluatedPackage package, List<EvaluatedPackage> packages)
        {

            var root = new PackageNode(package);
            // The whole list is scanned for each node, and a package whose parent is absent from
            // the list appears in no tree.
            foreach (var child in packages.Where(p => p.Package.ParentId == package.Package.SoftwareVariantId))
            {
                root.Children.Add(BuildNode(child, packages));
            }
            return root;
        }


        public static ImmutableList<IPackageNode> ToPackageNodeList(this IEnumerable<EvaluatedPackage> packages)
        {
            // The input is materialised once so that BuildNode can search it repeatedly without
            // re-enumerating the source.
            var packs = packages.ToList();
            return packs.Where(it => it.Package.ParentId == null)
                .ToList()
                .Select(root => BuildNode(root, packs))
                .Cast<IPackageNode>()
                .ToImmutableList();
        }        

    }

}
