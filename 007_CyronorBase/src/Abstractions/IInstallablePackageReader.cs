/*
 * Reads the package nodes into an immutable list, asynchronously.
 */
using System.Collections.Immutable;
using System.Threading.Tasks;

namespace Cyronor.Base.Abstractions
{
    public interface IInstallablePackageReader
    {
        Task<ImmutableList<IPackageNode>> Read();
    }
}
