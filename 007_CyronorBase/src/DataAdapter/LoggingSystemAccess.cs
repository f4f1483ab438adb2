/*
 * Wraps another ISystemAccess and passes every call through, recording the hardware info, system
 * information and each registry read into one ProgramState. When a file name is given, it saves
 * that state as indented JSON. The first change queues a pool work item that waits ten seconds and
 * then writes the latest state, and a process-exit hook flushes anything still pending. The shared
 * semaphore guards the pending reference, additions to the registry list and serialization, while
 * the file itself is written outside the lock.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;

namespace Cyronor.Base.DataAdapter
{ 
    public class LoggingSystemAccess : ISystemAccess
    {
        public LoggingSystemAccess(ILogger<LoggingSystemAccess> log, ISystemAccess systemAccess, string fileName)
        {
            _log = log;
            _systemAccess = systemAccess;
            _fileName = fileName;
            _programState = new ProgramState();
            // A run that ends before the writer's delay is over still leaves its state behind.
            AppDomain.CurrentDomain.ProcessExit += (_, __) => WritePendingState();
        }

        readonly ILogger<LoggingSystemAccess> _log;
        readonly ISystemAccess _systemAccess;
        /// <summary>
        /// Volatile flag: once a read has dumped the system information at debug level, later reads
        /// skip the dump.
        /// </summary>
        volatile bool _firstSysinfo = true;

        readonly string _fileName;
        readonly ProgramState _programState;

        /// <summary>
        /// Static, so the lock is shared by all instances; it guards stateToWrite and the state's
        /// registry entries while they are added and serialized.
        /// </summary>
        static Semaphore _sema = new Semaphore(1, 1);

        public Task<HardwareInfo> HardwareInfo => GetHardwareInfo();

        private async Task<HardwareInfo> GetHardwareInfo()
        {
            var info = await _systemAccess.HardwareInfo;
            _programState.HardwareInfo = info;
            WriteState(_programState);
            return info;
        }

        public async Task<SystemInformationEx> ReadSystemInformation()
        {
            var systemInformation = await _systemAccess.ReadSystemInformation();
            _programState.SystemInformation = systemInformation;
            WriteState(_programState);

            if (_firstSysinfo)
            {
                _log.LogDebug(JsonConvert.SerializeObject(systemInformation));
                _firstSysinfo = false;
            }
            return systemInformation;
        }

        public object GetRegistryValue(string rootKey, string subKeyName, string valueName, string view)
        {
            var result = _systemAccess.GetRegistryValue(rootKey, subKeyName, valueName, view);

            // Under the lock that the writer serializes the state in.
            _sema.WaitOne();
            try
            {
                _programState.RegistryEntries.Add(new RegistryEntry
                {
                    RootKey = rootKey, SubKeyName = subKeyName, ValueName = valueName,
                    View = view, Result = result
                });
            }
            finally
            {
                _sema.Release();
            }

            WriteState(_programState);

            // The log shows the type before the value, so an Int32 of 5 reads "(int)5"; null and
            // any other type fall to "(unknown)" followed by the value's string form.
            var builder = new StringBuilder(
                $"Retrieving registry value {rootKey}\\{subKeyName} Value: {valueName} in {view}: ");
            switch (result)
            {
                case Int32 val: builder.Append($"(int){val}"); break;
                case Int64 val: builder.Append($"(int64){val}"); break;
                case string val: builder.Append($"(string){val}"); break;
                default: builder.Append($"(unknown){result}"); break;
            }
            _log.LogDebug(builder.ToString());
            return result;
        }

        public void SetRegistryValue(string keyName, string valueName, object value)
        {
            // Writes are forwarded unchanged and are not recorded in the state.
            _systemAccess.SetRegistryValue(keyName, valueName, value);
        }

        private void WriteState(ProgramState state)
        {
            if (_fileName == null)
            {
                return;
            }

            _sema.WaitOne();
            try
            {
                // A null pending reference means no writer is queued, so only the first change in
                // each window queues one; later changes just replace the reference and go out with
                // that write.
                if (stateToWrite == null)
                {
                    ThreadPool.QueueUserWorkItem(_ => StateWriter());
                }

                stateToWrite = state;
            }
            finally
            {
                _sema.Release();
            }
        }

        ProgramState stateToWrite;

        private void StateWriter()
        {
            // The ten-second delay lets a burst of changes collapse into a single file write.
            Thread.Sleep(TimeSpan.FromSeconds(10));
            WritePendingState();
        }

        private void WritePendingState()
        {
            ProgramState state = null;
            string json = null;

            _sema.WaitOne();
            try
            {
                // Taking and clearing the pending state under the lock lets the next WriteState
                // queue a fresh writer. A second WritePendingState, such as the exit hook after
                // the delayed writer, then finds null and writes nothing.
                state = stateToWrite;
                stateToWrite = null;
                if (state != null)
                    json = JsonConvert.SerializeObject(state, Formatting.Indented);
            }
            finally
            {
                _sema.Release();
            }

            if (state != null)
            {
                // FileMode.Create overwrites any earlier file, so the file holds only the latest
                // full snapshot.
                using (var stream = new StreamWriter(new FileStream(_fileName, FileMode.Create, FileAccess.Write)))
                {
                    stream.Write(json);
                }
            }
        }
    }
}
