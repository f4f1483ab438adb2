// Stand-in for the hardware-scan tool of ducmd's tools folder: prints the devices of the machine
// description as the HardwareInfo JSON that HardwareScannerCache reads.
using System;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    internal static class HardwareScan
    {
        public static int Run(string[] args)
        {
            var hardwareInfo = new JObject { ["DeviceInfo"] = Machine.Read()["Devices"] ?? new JArray() };
            Console.WriteLine(hardwareInfo.ToString());
            return 0;
        }
    }
}
