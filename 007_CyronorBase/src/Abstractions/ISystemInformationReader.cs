/*
 * Reads extended system information asynchronously.
 */
using System.Threading.Tasks;

namespace Cyronor.Base.Abstractions
{
    public interface ISystemInformationReader
    {
        Task<SystemInformationEx> Read();
    }
}
