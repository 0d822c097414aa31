/*
 * Tests that EnvChecker.Program's private LoadDllFromResource lets EnvInfo resolve in an AppDomain
 * whose base folder lacks EnvInfo.dll. The test copies this run's folder, without that file, to a
 * temp folder and runs LoadEnvInfo in a new domain rooted there. The callback passes its result
 * back as a string in the domain's data slot.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace EnvChecker.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void LoadsEnvInfoFromTheExeWhenItIsNotBesideIt()
        {
            // A domain whose folder holds everything of this run but EnvInfo.dll, as beside the exe.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                if (Path.GetFileName(file) != "EnvInfo.dll")
                    File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            // With the copy as ApplicationBase, the usual probe cannot find EnvInfo.dll.
            AppDomain domain = AppDomain.CreateDomain("EnvChecker", null, new AppDomainSetup { ApplicationBase = dir });
            try
            {
                domain.DoCallBack(LoadEnvInfo);
                // An assembly loaded from bytes has no location.
                Assert.Equal("EnvInfo at ", domain.GetData("EnvInfo"));
            }
            finally
            {
                // The domain is unloaded before its folder is deleted.
                AppDomain.Unload(domain);
                Directory.Delete(dir, true);
            }
        }

        static void LoadEnvInfo()
        {
            // The method is private and static, so it is reached by reflection and called before
            // EnvInfo is first asked for.
            typeof(Form1).Assembly.GetType("EnvChecker.Program")
                .GetMethod("LoadDllFromResource", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            // Passing true makes the callback throw if EnvInfo still cannot be resolved.
            Assembly envInfo = Type.GetType("EnvInfo.EnvInfoUtil, EnvInfo", true).Assembly;
            AppDomain.CurrentDomain.SetData("EnvInfo", envInfo.GetName().Name + " at " + envInfo.Location);
        }
    }
}
