// Stand-in for Windows' wmic command: answers "wmic <alias> get <property> /format:value" with a
// "<property>=<value>" line taken from the "Wmi" object of the machine description.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    internal static class Wmic
    {
        public static int Run(string[] args)
        {
            if (args.Length < 3 || !args[1].Equals("get", StringComparison.OrdinalIgnoreCase))
            {
                Console.Error.WriteLine("usage: wmic <alias> get <property> /format:value");
                return 1;
            }

            var wmi = Machine.Read()["Wmi"] as JObject;
            var instance = wmi?.Properties()
                .FirstOrDefault(p => p.Name.Equals(args[0], StringComparison.OrdinalIgnoreCase))?.Value as JObject;
            var property = instance?.Properties()
                .FirstOrDefault(p => p.Name.Equals(args[2], StringComparison.OrdinalIgnoreCase));
            if (property == null)
            {
                Console.Error.WriteLine("No Instance(s) Available.");
                return 1;
            }

            Console.Write($"\r\n\r\n{property.Name}={property.Value}\r\n\r\n\r\n");
            return 0;
        }
    }
}
