/*
 * Finds an installed program by its exact display name among the local machine's uninstall
 * entries, looking in the 64-bit registry view first and then the 32-bit one, and reads its
 * display version.
 */
using System;
using Microsoft.Win32;

namespace dmslib
{
    // Versions of installed programs from the uninstall keys of the registry.
    public static class ReadInstalledProgramInfo
    {
        private const string UNINSTALL = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        public static bool ReadVersion(string displayName, ref string version)
        {
            try
            {
                foreach (RegistryView view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
                    using (RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                    using (RegistryKey uninstall = root.OpenSubKey(UNINSTALL))
                    {
                        if (uninstall == null) continue;
                        foreach (string name in uninstall.GetSubKeyNames())
                            using (RegistryKey key = uninstall.OpenSubKey(name))
                            {
                                // The comparison is exact and case-sensitive; the first matching
                                // entry wins.
                                if (key != null && (key.GetValue("DisplayName") as string) == displayName)
                                {
                                    // A match without DisplayVersion still counts as found, with
                                    // an empty version.
                                    version = key.GetValue("DisplayVersion") as string ?? "";
                                    return true;
                                }
                            }
                    }
            }
            catch (Exception) { }
            // Both the not-found case and any registry error end here.
            return false;
        }

        // Version as "major.minor.build" ("" when not installed).
        public static string ReadVersionOLMFormat(string displayName)
        {
            string version = "";
            if (!ReadVersion(displayName, ref version)) return "";
            Version v;
            return Version.TryParse(version, out v) ? v.Major + "." + v.Minor + "." + Math.Max(v.Build, 0) : version;
        }
    }
}
