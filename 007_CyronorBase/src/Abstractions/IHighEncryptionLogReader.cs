/*
 * Exposes the current encryption log status next to an async query that returns it.
 */
using System.Threading.Tasks;

namespace Cyronor.Base.Abstractions
{
    public interface IHighEncryptionLogReader
    {
        HighEncryptionLogStatus CurrentStatus { get; }

        Task<HighEncryptionLogStatus> QueryStatus();
    }
}
