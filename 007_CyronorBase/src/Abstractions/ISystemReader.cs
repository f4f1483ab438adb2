/*
 * Reads the system asynchronously; the TextWriter parameter defaults to null.
 */
using System.IO;
using System.Threading.Tasks;

namespace Cyronor.Base.Abstractions
{
    public interface ISystemReader
    {
        Task<ISystem> Read(TextWriter writer = null);
    }
}
