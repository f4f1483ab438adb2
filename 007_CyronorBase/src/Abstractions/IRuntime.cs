/*
 * A runtime that starts asynchronously and yields an int.
 */
using System.Threading.Tasks;

namespace Cyronor.Base.Abstractions
{
    public interface IRuntime
    {
        Task<int> Start();
    }
}
