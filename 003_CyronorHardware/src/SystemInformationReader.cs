/*
 * Collects a one-time snapshot of the machine: operating system, version and build, board and BIOS
 * details, CPU architecture, installation state and a pending-operation marker. The constructor
 * starts DoRead on the thread pool and keeps the task, so every Read shares one result or one
 * cached failure. DoRead fills each field from WMI queries, the registry, a native call and a tag
 * file, then logs the whole object as indented JSON.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading.Tasks;
using Cyronor.Base;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Errors;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace Cyronor.Hardware
{
    public class SystemInformationReader : ISystemInformationReader
    {
        readonly IWmic _wmic;
        readonly IInstallationChecker _installationChecker;
        readonly ILogger<SystemInformationReader> _log;
        private Task<SystemInformationEx> _systemInformationExTask;

        private const int PROCESSOR_ARCHITECTURE_AMD64 = 9;
        private const int PROCESSOR_ARCHITECTURE_INTEL = 0;

        [DllImport("kernel32.dll")]
        private static extern void GetNativeSystemInfo(ref SYSTEM_INFO lpSystemInfo);

        /// <summary>
        /// This struct is passed by reference to GetNativeSystemInfo, so its field order and sizes
        /// must match the native structure. Only the architecture field is read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SYSTEM_INFO
        {
            public short wProcessorArchitecture;
            public short wReserved;
            public int dwPageSize;
            public IntPtr lpMinimumApplicationAddress;
            public IntPtr lpMaximumApplicationAddress;
            public IntPtr dwActiveProcessorMask;
            public int dwNumberOfProcessors;
            public int dwProcessorType;
            public int dwAllocationGranularity;
            public short wProcessorLevel;
            public short wProcessorRevision;
        }

        public SystemInformationReader(IWmic wmic, IInstallationChecker installationChecker, ILogger<SystemInformationReader> log)
        {
            _wmic = wmic;
            _installationChecker = installationChecker;
            _log = log;

            // Reading begins as soon as the object is built. The dependencies are assigned first
            // because DoRead uses them on another thread.
            _systemInformationExTask = Task.Run<SystemInformationEx>(DoRead);
        }

        public Task<SystemInformationEx> Read()
        {
            return _systemInformationExTask;
        }

        SystemInformationEx DoRead()
        {
            _log.LogDebug("Starting to retrieve system information");

            var windowsVersion = _wmic.Query("Win32_OPERATINGSYSTEM", "Version");
            var windowsCaption = _wmic.Query("Win32_OPERATINGSYSTEM", "Caption");

            var operatingSystem = MapVersion(windowsVersion, windowsCaption);

            // Windows 10 and 11 report the registry release id. Older versions report the service
            // pack name, or "RTM" when there is none.
            var versionInfo = operatingSystem == "W10" || operatingSystem == "W11"
                ? GetWindows10ReleaseId()
                : string.IsNullOrEmpty(Environment.OSVersion.ServicePack) ? "RTM" : Environment.OSVersion.ServicePack;

            // The build number is the third dot-separated part of the version, so "10.0.12345"
            // yields "12345". It is null when the version is null or has fewer parts.
            var sysInfo = new SystemInformationEx
            {
                Board = _wmic.Query("WIN32_BASEBOARD", "Product"),
                Manufacturer = _wmic.Query("WIN32_BASEBOARD", "Manufacturer"),
                MarketingName = _wmic.Query("WIN32_COMPUTERSYSTEM", "Model"),
                OS = operatingSystem,
                Version = versionInfo,
                BuildNumber = windowsVersion?.Split('.').Skip(2).FirstOrDefault(),
                Architecture = GetProcessorArchitecture(),
                SerialNumber = _wmic.Query("Win32_BIOS", "SerialNumber"),
                IsInstalled = _installationChecker.IsInstalled,
                IsOperationPending = CheckOperationPending(),
                BiosReleaseDate = ConvertBiosReleaseDate(_wmic.Query("WIN32_BIOS","ReleaseDate")),
                BiosReleaseFromSmbios = GetBiosReleaseFromSmbios()
            };
            
            _log.LogInformation("System information: " + JsonConvert.SerializeObject(sysInfo, Formatting.Indented));

            return sysInfo;
        }

        DateTime ConvertBiosReleaseDate(string value)
        {
            // The culture's general date parsing is tried first, with the WMI datetime layout as
            // the fallback.
            if (!DateTime.TryParse(value, out var result))
            {
                return TryParseDefaultReleaseFormat(value);
            }
            return result;
        }
        
        /// <summary>
        /// Characters 0–3 are read as the year, 4–5 as the month and 6–7 as the day, ignoring the
        /// time and offset. Null, short or non-numeric input, or an impossible date, returns the
        /// fixed year-1700 value.
        /// </summary>
        DateTime TryParseDefaultReleaseFormat(string value)
        {
            try //20130516000000.000000+000
            {
                var year = int.Parse(value.Substring(0, 4));
                var month = int.Parse(value.Substring(4, 2));
                var day = int.Parse(value.Substring(6, 2));
                
                return new DateTime(year, month, day);
            }
            catch (Exception)
            {
                return new DateTime(1700, 1, 1);
            }
        }

        /// <summary>
        /// Cuts the SMBIOS version text at the first " for ", takes the last space-separated word
        /// and strips its leading non-digits. For example, "Version R1.05 for Board" gives "1.05",
        /// and a null query result gives an empty string.
        /// </summary>
        string GetBiosReleaseFromSmbios()
        {
            var rawValue = _wmic.Query("WIN32_BIOS", "SMBIOSBIOSVersion") ?? "";
            var index = rawValue.IndexOf(" for ", StringComparison.InvariantCultureIgnoreCase);
            if (index >= 0)
            {
                rawValue = rawValue.Substring(0, index);
            }

            var parts = rawValue.Trim().Split(' ');
            var result = parts[parts.Length - 1];

            while (result.Length > 0 && !Char.IsNumber(result[0]))
            {
                result = result.Substring(1);
            }

            return result;
        }

        /// <summary>
        /// The tag file is deleted when found, so each file reports a pending operation once. A
        /// failed delete throws instead of returning a result.
        /// </summary>
        private bool CheckOperationPending()
        {
            var tagFile = Environment.ExpandEnvironmentVariables(@"%PROGRAMDATA%\Pelvitia\DeskUpdate\PendingOperation.tag");

            if (File.Exists(tagFile))
            {
                try
                {
                    File.Delete(tagFile);
                }
                catch (Exception e)
                {
                    throw ErrorCodes.FailedToDeleteFile(tagFile, e);
                }

                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Registry.GetValue returns null only when the key itself is missing, which throws here. A
        /// missing ReleaseId value returns the empty default instead.
        /// </summary>
        string GetWindows10ReleaseId()
        {
            var keyValue = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ReleaseId", "")?.ToString();
            if (keyValue == null) throw ErrorCodes.FailedToReadReleaseId();
            return keyValue;
        }

        /// <summary>
        /// Version 10.0 becomes W11 when the caption contains "Windows 11 " and W10 otherwise.
        /// Versions 6.3, 6.2 and 6.1 map to W81, W8 and W7, and any other prefix throws.
        /// </summary>
        static string MapVersion(string version, string caption)
        {
            if (version == null) throw new ArgumentNullException(nameof(version));

            if (version.StartsWith("10.0"))
            {
                return caption.IndexOf("Windows 11 ",  StringComparison.InvariantCultureIgnoreCase) >= 0 ? "W11" : "W10";
            }
            if (version.StartsWith("6.3")) return "W81";
            if (version.StartsWith("6.2")) return "W8";
            if (version.StartsWith("6.1")) return "W7"; 
                
            throw new Exception("Unknown operating system version " + version);
        }
        
        /// <summary>
        /// GetNativeSystemInfo reports the operating system's architecture even to a 32-bit process
        /// on 64-bit Windows. Only x86 and AMD64 are accepted, and others throw.
        /// </summary>
        static string GetProcessorArchitecture()
        {
            var nativeSystemInfo = new SYSTEM_INFO();
            GetNativeSystemInfo(ref nativeSystemInfo);
            
            switch (nativeSystemInfo.wProcessorArchitecture)
            {
                case PROCESSOR_ARCHITECTURE_INTEL:
                    return "x86";
                case PROCESSOR_ARCHITECTURE_AMD64:
                    return "AMD64";
                default:
                    throw new Exception("Unsupported CPU architecture");
            }
        }
    }
}
