/*
 * Tests CTaskVCR's detection of the Visual C++ runtime from registry keys, with each test starting
 * from the registry emptied by TestRegistry. The bundle theory writes an x86 14.24 entry next to
 * the given x64 bundle. The reported version follows the x64 bundle, so 14.24 reads as "2019 or
 * newer" and 14.16 as "2017", even when the x86 entry is newer. Other tests cover a 2015
 * dependency key, a VisualStudio 14.0 runtime key whose v14.16 version reads as 2017, and the
 * warning shown when nothing is found.
 */
using Microsoft.Win32;
using Xunit;

namespace EnvChecker.Tests
{
    public class VCRTests : TestRegistry
    {
        /// <summary>
        /// This creates a fresh task and runs one check against the registry as each test has set
        /// it.
        /// </summary>
        static CTaskVCR Check()
        {
            CTaskVCR task = new CTaskVCR();
            task.DoCheck();
            return task;
        }

        [Theory]
        [InlineData("VC,redist.x64,amd64,14.24,bundle", "2019 or newer")]
        [InlineData("VC,redist.x64,amd64,14.16,bundle", "2017")]
        public void FindsTheBundleInInstallerDependencies(string bundle, string version)
        {
            Set(Registry.ClassesRoot, @"Installer\Dependencies\VC,redist.x86,x86,14.24,bundle\Dependents\{11111111-1111-1111-1111-111111111111}", "", "");
            Set(Registry.ClassesRoot, @"Installer\Dependencies\" + bundle + @"\Dependents\{22222222-2222-2222-2222-222222222222}", "", "");
            CTaskVCR task = Check();
            Assert.Equal(CTask.CResult.success, task.result);
            Assert.Equal("Installed version of VCR: " + version, task.doneDetails);
        }

        [Fact]
        public void FindsThe2015Key()
        {
            Set(Registry.LocalMachine, @"SOFTWARE\Classes\Installer\Dependencies\{d992c12e-cab2-426f-bde3-fb8c53950b0d}", "", "");
            Assert.Equal("Installed version of VCR: 2015", Check().doneDetails);
        }

        [Fact]
        public void FindsTheVisualStudioRuntimeKey()
        {
            Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\x64", "Installed", 1);
            Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\x64", "Version", "v14.16.27012.06");
            Assert.Equal("Installed version of VCR: 2017", Check().doneDetails);
        }

        [Fact]
        public void NoRuntimeWarnsWithTheBundleLink()
        {
            // This is the only test here that sets OS values: a Windows 10 server build, read
            // before the x64 download link is checked.
            SetWindows("17763", "ServerNT");
            CTaskVCR task = Check();
            Assert.Equal(CTask.CResult.warning, task.result);
            Assert.Equal("VCR 2015 or newer is NOT installed on your machine.", task.doneTitle);
            DownloadItem download = Assert.Single(task.downloadItems);
            Assert.Equal("https://aka.ms/vs/16/release/vc_redist.x64.exe", download.url);
        }
    }
}
