/*
 * Adds run flags, project and debug database paths, reboot permission and a password to the shared
 * settings. Its strings start empty, and Global starts true.
 */
using System;

namespace Cyronor.Base.Abstractions
{
    public class DuCmdSettings : DuCmdSettingsBase
    {
        public bool Console { get; set; }

        public bool LogOnly { get; set; }

        public string Project { get; set; } = "";

        public string ProjectDb { get; set; } = "";

        public string DebugDb { get; set; } = "";

        public bool Global { get; set; } = true;

        public bool AllowAutomaticReboot { get; set; }
        public string Password { get; set; }
    }
}
