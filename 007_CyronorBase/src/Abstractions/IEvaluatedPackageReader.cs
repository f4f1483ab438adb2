/*
 * Builds the list of evaluated packages for a given system, asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cyronor.Base.Abstractions
{
    public interface IEvaluatedPackageReader
    {
        Task<IEnumerable<EvaluatedPackage>> CreateEvaluatedPackageList(ISystem system);
    }
}
