// Stand-in for the machine that Windows reports through WMI and the device manager: one JSON file,
// named by the environment variable DESKUPDATE_MACHINE, that describes the board, the operating
// system, the BIOS, the processor, the power source and the devices. See stubs/sample/machine.json.
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    internal static class Machine
    {
        public const string Variable = "DESKUPDATE_MACHINE";

        public static JObject Read()
        {
            var file = Environment.GetEnvironmentVariable(Variable);
            if (string.IsNullOrEmpty(file))
            {
                throw new Exception($"{Variable} names no machine description");
            }

            return JObject.Parse(File.ReadAllText(file));
        }
    }
}
