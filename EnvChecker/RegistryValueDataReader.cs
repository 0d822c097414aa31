using System.Collections.Generic;
using Microsoft.Win32;

namespace EnvChecker
{
    /// <summary>
    /// Reads a multi-string value in the 64-bit (Wow64) or 32-bit (Wow6432) view of a hive.
    /// </summary>
    class RegistryValueDataReader
    {
        static readonly Dictionary<string, RegistryHive> hives = new Dictionary<string, RegistryHive>
        {
            { Registry.ClassesRoot.Name, RegistryHive.ClassesRoot },
            { Registry.CurrentUser.Name, RegistryHive.CurrentUser },
            { Registry.LocalMachine.Name, RegistryHive.LocalMachine },
            { Registry.Users.Name, RegistryHive.Users },
            { Registry.CurrentConfig.Name, RegistryHive.CurrentConfig }
        };

        /// <summary>
        /// Returns an empty array, not null, when the key or the value is missing.
        /// </summary>
        public string[] ReadRegistryValueData(RegistryHiveWow view, RegistryKey root, string key, string valueName)
        {
            RegistryView registryView = view == RegistryHiveWow.Wow64 ? RegistryView.Registry64 : RegistryView.Registry32;
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hives[root.Name], registryView))
            {
                using (RegistryKey subKey = baseKey.OpenSubKey(key))
                {
                    if (subKey != null)
                    {
                        string[] data = subKey.GetValue(valueName) as string[];
                        if (data != null)
                            return data;
                    }
                }
            }
            return new string[0];
        }
    }
}
