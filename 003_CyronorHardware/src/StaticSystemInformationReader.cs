/*
 * Supplies a system information object built in advance. Every Read returns a completed task
 * holding that same instance and queries no hardware.
 */
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;

namespace Cyronor.Hardware
{
    public class StaticSystemInformationReader : ISystemInformationReader
    {
        private readonly SystemInformationEx _systemInformation;

        public StaticSystemInformationReader(SystemInformationEx systemInformation)
        {
            _systemInformation = systemInformation;
        }

        public Task<SystemInformationEx> Read()
        {
            return Task.FromResult(_systemInformation);
        }
    }
}
