/*
 * Filters package nodes asynchronously and returns the ones that remain.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cyronor.Base.Abstractions
{
    public interface IPackageFilter
    {
        Task<IEnumerable<IPackageNode>> Filter(IEnumerable<IPackageNode> packages);
    }
}
