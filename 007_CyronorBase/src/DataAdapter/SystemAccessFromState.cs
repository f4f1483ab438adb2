/*
 * Defines the JSON shape that LoggingSystemAccess saves. ReadingSystemAccess loads such a file
 * once and answers every ISystemAccess call from it, so a recorded run can be replayed without
 * reading the machine.
 */
using Cyronor.Base.Abstractions;

using Newtonsoft.Json;

using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Cyronor.Base.DataAdapter
{
    class RegistryEntry
    {
        public string RootKey { get; set; }

        public string SubKeyName { get; set; }

        public string ValueName { get; set; }

        public string View { get; set; }

        public object Result { get; set; }
    }

    class ProgramState
    {
        public SystemInformationEx SystemInformation { get; set; }

        public System.Collections.Generic.List<RegistryEntry> RegistryEntries { get; set; }

        public HardwareInfo HardwareInfo { get; set; }

        public ProgramState()
        {
            RegistryEntries = new System.Collections.Generic.List<RegistryEntry>();
        }
    }

    public class ReadingSystemAccess : ISystemAccess
    {
        private readonly ProgramState _state;

        public ReadingSystemAccess(string fileName)
        {
            // The whole file is read and parsed once here, so a missing or malformed file fails at
            // construction.
            _state = JsonConvert.DeserializeObject<ProgramState>(File.ReadAllText(fileName));
        }

        public Task<HardwareInfo> HardwareInfo => Task.FromResult(_state.HardwareInfo);

        public object GetRegistryValue(string rootKey, string subKeyName, string valueName, string view)
        {
            // First throws InvalidOperationException when no recorded entry matches all four
            // values exactly; when there are duplicates, the earliest recording wins.
            var entry = _state.RegistryEntries.First(it => it.RootKey == rootKey && it.SubKeyName == subKeyName &&
                it.ValueName == valueName && it.View == view);

            switch (entry.Result)
            {
                // Json.NET reads integers into an object-typed property as Int64, so both integer
                // cases hand back an int.
                case Int32 val: return (int)val;
                case Int64 val: return (int)val;
                default: return entry.Result;
            }
        }

        public Task<SystemInformationEx> ReadSystemInformation()
        {
            return Task.FromResult(_state.SystemInformation);
        }

        /// <summary>
        /// Writes are ignored, so a replay never changes the loaded state.
        /// </summary>
        public void SetRegistryValue(string keyName, string valueName, object value)
        {
        }
    }
}
