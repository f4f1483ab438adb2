/*
 * Creates a network client asynchronously for a given encryption log status.
 */
using System.Threading.Tasks;

namespace Cyronor.Base.Abstractions
{
    public interface INetworkClientFactory
    {
        Task<INetworkClient> CreateClient(HighEncryptionLogStatus highEncryptionLogStatus);
    }
}
