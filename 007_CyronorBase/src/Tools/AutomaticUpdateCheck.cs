/*
 * Turns automatic update checking on or off for the whole machine. It first creates, deletes or
 * leaves alone a status file, then writes a 1 or 0 flag under a fixed HKLM key in the 64-bit
 * registry view. Finally it adds the notifier executable to the machine-wide Run key, or removes
 * it from there, so that it starts at logon. Each registry stage catches and logs its own failure,
 * so one failed stage does not stop the other. The file stage catches only IOException.
 */
using System;
using System.IO;
using Microsoft.Extensions.Logging;

using Microsoft.Win32;
using Cyronor.Base.Abstractions;

namespace Cyronor.Base.Tools
{
    public class AutomaticUpdateCheck
    {
        private readonly ILogger<AutomaticUpdateCheck> _log;
        private readonly string _webDat;
        private readonly string _progPath;
        private const string regKeyName = @"SOFTWARE\Pelvitia\DeskUpdate";
        private const string regValueName = "AutomaticUpdateCheckEnabled";
        private const string autoRunName = "DeskUpdateNotifier";

        /// <summary>
        /// webDat - path to the web status file
        /// progPath - path to the notifier executable
        /// </summary>
        public AutomaticUpdateCheck(ILogger<AutomaticUpdateCheck> log, string webDat, string progPath)
        {
            _log = log;
            _webDat = webDat;
            _progPath = progPath;
        }

        /// <summary>
        /// Writing under HKLM normally needs an elevated process; without elevation the registry
        /// failures are only logged, and the caller gets no error.
        /// </summary>
        public void SetAutomaticUpdateCheck(bool enable, WebStatusDatHandling createWebStatusDat )
        {
            CreateWebStatusDatFile(createWebStatusDat);
            try
            {
                // Registry64 picks the 64-bit view even from a 32-bit process, so the value does
                // not end up in the WOW6432Node copy.
                using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                using RegistryKey key = baseKey.CreateSubKey(regKeyName);
                if (null == key)
                {
                    throw new System.Exception(@"Failed to create registry key SOFTWARE\Pelvitia\DeskUpdate");
                }
                // Stored as a DWORD: 1 when enabled, 0 when disabled.
                key.SetValue(regValueName, enable ? 1 : 0);
            }
            catch (System.Exception e)
            {
                _log.LogError(e, @"Failed to set SOFTWARE\Pelvitia\DeskUpdate\AutomaticUpdateCheckEnabled");
            }
            try
            {
                using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                using RegistryKey key = baseKey.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");
                if (null == key)
                {
                    throw new System.Exception(@"Failed to create registry key for run");
                }
                if (enable)
                {
                    key.SetValue(autoRunName, _progPath);

                }
                else
                {
                    // DeleteValue with one argument throws when the entry is absent, so disabling
                    // twice ends in the catch below and logs a warning.
                    key.DeleteValue(autoRunName);
                }
            }
            catch (System.Exception e)
            {
                _log.LogWarning(e, "Failed to add notifier to autostart");
            }
        }

        private void CreateWebStatusDatFile(WebStatusDatHandling enable)
        {
            try
            {
                // GetDirectoryName returns null for a root path; CreateDirectory then throws, and
                // only a warning is logged.
                var webPath = Path.GetDirectoryName(_webDat);
                try
                {
                    Directory.CreateDirectory(webPath);
                }
                catch (Exception)
                {
                    _log.LogWarning("Failed to create " + webPath);
                }

                switch (enable)
                {
                    case WebStatusDatHandling.Create:
                        // OpenOrCreate does not truncate, so only the first byte of an existing
                        // file is overwritten with 1 and any bytes after it remain.
                        using (BinaryWriter writer = new BinaryWriter(File.Open(_webDat, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read)))
                        {
                            writer.Write((byte)1);
                            writer.Close();
                        }
                        break;
                    case WebStatusDatHandling.Delete:
                        if (File.Exists(_webDat))
                        {
                            File.Delete(_webDat);
                        }
                        break;
                    case WebStatusDatHandling.DontTouch:
                        break;
                }
            }
            catch (IOException e)
            {
                _log.LogInformation("Could not write '" + _webDat + "'.", e);
            }
        }
    }
}
