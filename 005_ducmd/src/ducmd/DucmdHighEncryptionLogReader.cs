using System.Threading.Tasks;
using Cyronor.Base.Abstractions;

namespace ducmd
{
    /// <summary>
    /// ducmd runs unattended and never asks for consent to logging, so the status stays Unknown
    /// and a server that requires logging is not retried.
    /// </summary>
    class DucmdHighEncryptionLogReader : IHighEncryptionLogReader
    {
        public HighEncryptionLogStatus CurrentStatus => HighEncryptionLogStatus.Unknown;

        public Task<HighEncryptionLogStatus> QueryStatus() => Task.FromResult(CurrentStatus);
    }
}
