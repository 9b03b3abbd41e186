/*
 * Searches the Windows uninstall registry entries for the first one whose display name and
 * publisher match, and reads one named value from that entry.
 */
using Microsoft.Win32;
using System;

namespace RALDAVIK.Common
{
    public static class RegistryHelper
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// The value valueName of the uninstall entry whose DisplayName and Publisher match, looked
        /// up in HKLM's 64-bit and 32-bit views, then in HKCU. Null when no entry matches.
        /// </summary>
        public static string GetUninstallValue(string displayName, string publisher, string valueName)
        {
            // The order decides which entry wins when several match: 64-bit HKLM first, then
            // 32-bit HKLM, then the current user's default view.
            var roots = new[]
            {
                Tuple.Create(RegistryHive.LocalMachine, RegistryView.Registry64),
                Tuple.Create(RegistryHive.LocalMachine, RegistryView.Registry32),
                Tuple.Create(RegistryHive.CurrentUser, RegistryView.Default)
            };
            foreach (var root in roots)
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(root.Item1, root.Item2))
                using (RegistryKey uninstall = baseKey.OpenSubKey(UninstallKey))
                {
                    // A hive without the uninstall key is skipped rather than treated as a
                    // failure.
                    if (uninstall == null)
                    {
                        continue;
                    }
                    foreach (string name in uninstall.GetSubKeyNames())
                    {
                        using (RegistryKey entry = uninstall.OpenSubKey(name))
                        {
                            // Values that are missing or not strings compare as null, so a null
                            // argument matches entries that lack that value; the comparison is
                            // ordinal and case-sensitive.
                            if (entry != null && entry.GetValue("DisplayName") as string == displayName && entry.GetValue("Publisher") as string == publisher)
                            {
                                // The first match ends the search even when it has no valueName,
                                // and the result is then null.
                                return entry.GetValue(valueName)?.ToString();
                            }
                        }
                    }
                }
            }
            return null;
        }
    }
}
