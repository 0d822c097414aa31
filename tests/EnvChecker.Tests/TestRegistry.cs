using System;
using Microsoft.Win32;
using Xunit;

// The registry is shared by every test: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EnvChecker.Tests
{
    /// <summary>
    /// Each test starts on an empty registry: that of this run, which MONO_REGISTRY_PATH points
    /// at a fresh folder.
    /// </summary>
    public abstract class TestRegistry
    {
        protected TestRegistry()
        {
            if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
                throw new InvalidOperationException("Run the tests with MONO_REGISTRY_PATH set to a fresh folder.");
            foreach (RegistryKey hive in new[] { Registry.LocalMachine, Registry.ClassesRoot })
                foreach (string name in hive.GetSubKeyNames())
                    hive.DeleteSubKeyTree(name);
        }

        protected static void Set(RegistryKey hive, string key, string name, object value)
        {
            using (RegistryKey k = hive.CreateSubKey(key))
                k.SetValue(name, value);
        }

        /// <summary>
        /// Windows 10 and later: version 10.0 and a build; productType is "WinNT" or "ServerNT".
        /// </summary>
        protected static void SetWindows(string build, string productType)
        {
            Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMajorVersionNumber", 10);
            Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMinorVersionNumber", 0);
            Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentBuild", build);
            Set(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Control\ProductOptions", "ProductType", productType);
        }
    }
}
