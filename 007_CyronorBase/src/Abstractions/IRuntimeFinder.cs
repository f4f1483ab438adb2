/*
 * Searches for a runtime newer than a given version; progress is supplied as a factory of
 * IProgress<double>.
 */
using System;
using System.Threading.Tasks;

namespace Cyronor.Base.Abstractions
{
    public interface IRuntimeFinder
    {
        Task<IRuntime> SearchNewerRuntime(Version version, Func<IProgress<double>> progress);
    }
}
