using System;
using Microsoft.Win32;

namespace PritaRo
{
    /// <summary>
    /// Opens a registry key in the 32-bit or 64-bit view of the registry, whatever the bitness of
    /// the process.
    /// </summary>
    public static class RegistryWow64
    {
        public enum RegWow64Options
        {
            None = 0,
            KEY_WOW64_64KEY = 0x0100,
            KEY_WOW64_32KEY = 0x0200
        }

        /// <summary>
        /// parentKey must be one of the base keys (Registry.CurrentUser, Registry.LocalMachine, ...);
        /// gives null when the sub key does not exist.
        /// </summary>
        public static RegistryKey OpenSubKey(RegistryKey parentKey, string subKeyName, bool writable, RegWow64Options options)
        {
            RegistryView view = RegistryView.Default;
            if (options == RegWow64Options.KEY_WOW64_64KEY)
            {
                view = RegistryView.Registry64;
            }
            else if (options == RegWow64Options.KEY_WOW64_32KEY)
            {
                view = RegistryView.Registry32;
            }
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(GetHive(parentKey), view))
            {
                return baseKey.OpenSubKey(subKeyName, writable);
            }
        }

        private static RegistryHive GetHive(RegistryKey key)
        {
            switch (key.Name)
            {
                case "HKEY_CLASSES_ROOT": return RegistryHive.ClassesRoot;
                case "HKEY_CURRENT_USER": return RegistryHive.CurrentUser;
                case "HKEY_LOCAL_MACHINE": return RegistryHive.LocalMachine;
                case "HKEY_USERS": return RegistryHive.Users;
                case "HKEY_CURRENT_CONFIG": return RegistryHive.CurrentConfig;
                default: throw new ArgumentException(key.Name, "parentKey");
            }
        }
    }
}
