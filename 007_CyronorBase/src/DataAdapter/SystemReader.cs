/*
 * Identifies the current machine by reading system information and looking up the matching system
 * record through the client data access. It throws SystemNotFound when no record comes back. When
 * a writer is given, it also prints a short identification block, taking product and board from
 * the local read and operating system details from the looked-up record.
 */
using Cyronor.Base.Abstractions;
using Cyronor.Base.Errors;

using System.IO;
using System.Threading.Tasks;

namespace Cyronor.Base.DataAdapter
{
    public class SystemReader : ISystemReader
    {
        public SystemReader(ISystemAccess systemAccess, IClientDataAccess dataAccess)
        {
            _systemAccess = systemAccess;
            _dataAccess = dataAccess;
        }

        private readonly ISystemAccess _systemAccess;
        private readonly IClientDataAccess _dataAccess;

        public async Task<ISystem> Read(TextWriter writer = null)
        {
            var sysInfo = await _systemAccess.ReadSystemInformation().ConfigureAwait(false);

            var system = await _dataAccess.QuerySystemAsync(sysInfo).ConfigureAwait(false);
            if (system == null)
            {
                throw ErrorCodes.SystemNotFound(null);
            }

            if (writer != null)
            {
                writer.WriteLine("Computer Product Identification:");
                writer.WriteLine($"Product. . . . . : {sysInfo.MarketingName}");
                writer.WriteLine($"Board. . . . . . : {sysInfo.Board}");
                writer.WriteLine($"Operating system : {system.OS} ({system.OSArchitecture})");
                // The release line is left out when the record has no OS version.
                if (system.OSVersion != null)
                {
                    writer.WriteLine($"OS  Release. . . : {system.OSVersion}");
                }
                writer.WriteLine();
            }

            return system;
        }
    }
}
