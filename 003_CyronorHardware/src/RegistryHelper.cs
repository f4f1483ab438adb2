/*
 * Converts hand-written registry root and view names into the forms the .NET registry API accepts.
 * Root names match case-insensitively in both short form (HKLM) and full form
 * (HKEY_LOCAL_MACHINE). Key-name translation passes unknown roots through unchanged, while the
 * hive and view lookups throw for unknown input.
 */
using System;
using Cyronor.Base.Errors;
using Microsoft.Win32;

namespace Cyronor.Hardware
{
    public static class RegistryHelper
    {
        public static string TranslateRegistryKey(string registryKeyName)
        {
            if (registryKeyName == null) throw new ArgumentNullException("registryKeyName");

            // Only the first backslash-separated segment is replaced, so "hklm\Software\X" becomes
            // "HKEY_LOCAL_MACHINE\Software\X". A name without backslashes is treated as a bare
            // root.
            string[] parts = registryKeyName.Split(new[] {'\\'});
            var rootName = parts[0];
            string translatedRootKey;

            switch (rootName.ToUpperInvariant())
            {
                case "HKLM":
                    translatedRootKey = "HKEY_LOCAL_MACHINE";
                    break;
                case "HKCR":
                    translatedRootKey = "HKEY_CLASSES_ROOT";
                    break;
                case "HKCU":
                    translatedRootKey = "HKEY_CURRENT_USER";
                    break;
                case "HKU":
                    translatedRootKey = "HKEY_USERS";
                    break;
                case "HKCC":
                    translatedRootKey = "HKEY_CURRENT_CONFIG";
                    break;
                default:
                    // Unrecognised roots, including names already in full form, are kept as
                    // written, so translating a result again leaves it unchanged.
                    translatedRootKey = rootName;
                    break;
            }

            // Update "handmade" registry key name by using the complete registry hive name.
            parts[0] = translatedRootKey;

            // Return the full key name.
            return string.Join("\\", parts);
        }

        public static RegistryHive ToRegistryHive(string rootKey)
        {
            if (rootKey == null) throw new ArgumentNullException("rootKey");

            // Both short and full hive names are accepted, so the root segment of a
            // TranslateRegistryKey result is also valid input here.
            switch (rootKey.ToUpperInvariant())
            {
                case "HKEY_LOCAL_MACHINE":
                case "HKLM":
                    return RegistryHive.LocalMachine;
                case "HKEY_CLASSES_ROOT":
                case "HKCR":
                    return RegistryHive.ClassesRoot;
                case "HKEY_CURRENT_USER":
                case "HKCU":
                    return RegistryHive.CurrentUser;
                case "HKEY_USERS":
                case "HKU":
                    return RegistryHive.Users;
                case "HKEY_CURRENT_CONFIG":
                case "HKCC":
                    return RegistryHive.CurrentConfig;
                default:
                    throw ErrorCodes.UnknownRegistryRoot(rootKey);
            }
        }

        public static RegistryView TranslateRegistryView(string viewString)
        {
            if (viewString == null) throw new ArgumentNullException("viewString");
            
            switch (viewString.ToLowerInvariant())
            {
                case "32":
                    return RegistryView.Registry32;
                case "64":
                    return RegistryView.Registry64;
                // "default" follows the bitness of the running process. "osdefault" picks the
                // 64-bit view on any 64-bit operating system, so a 32-bit process still reads the
                // native view.
                case "default":
                    return RegistryView.Default;
                case "osdefault":
                    return Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
                default:
                    throw ErrorCodes.UnknownRegistryView(viewString);
            }
        }
    }
}
