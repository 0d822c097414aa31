/*
 * Checks OperatingSystemVersion and OSVersionInfo: reading version, build, product type, service
 * pack and suites from the registry, mapping version, product type and build to a release, and
 * cloning. The last test only asserts that CTaskSystem fails with a title and no details.
 */
using System;
using EnvInfo;
using Microsoft.Win32;
using Xunit;

namespace EnvChecker.Tests
{
    public class OperatingSystemTests : TestRegistry
    {
        const string currentVersion = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        [Fact]
        public void ReadsServerVersionServicePackAndSuitesFromTheRegistry()
        {
            SetWindows("17763", "ServerNT");
            // Unknown names in ProductSuite are skipped, so the result holds just the Terminal and
            // Enterprise flags.
            Set(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Control\ProductOptions", "ProductSuite", new[] { "Terminal Server", "Enterprise", "Unknown" });
            // 0x201 splits into a high byte of 2 and a low byte of 1, the service pack 2.1
            // asserted below.
            Set(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Control\Windows", "CSDVersion", 0x201);
            Set(Registry.LocalMachine, currentVersion, "CSDVersion", "Service Pack 2");

            OperatingSystemVersion os = OperatingSystemVersion.Current;

            Assert.Equal(OSVersion.Win2019, os.OSVersion);
            Assert.Equal(OSProductType.Server, os.OSProductType);
            Assert.Equal(OSSuites.Terminal | OSSuites.Enterprise, os.OSSuiteFlags);
            Assert.Equal(2, os.OSServicePackMajor);
            Assert.Equal(1, os.OSServicePackMinor);
            // Architecture comes from Environment.Is64BitOperatingSystem, not the registry, so
            // this assert expects a 64-bit test host.
            Assert.Equal(OSArchitecture.x64, os.OSArchitecture);
            // Joins the release, product type, CSDVersion text and major.minor.build.
            Assert.Equal("Windows 2019 Server Service Pack 2 v10.0.17763", os.ToString());
        }

        [Fact]
        public void OlderWindowsGiveTheirVersionInCurrentVersion()
        {
            // With no CurrentMajorVersionNumber set, the constructor falls back to splitting the
            // CurrentVersion string "6.1".
            Set(Registry.LocalMachine, currentVersion, "CurrentVersion", "6.1");
            Set(Registry.LocalMachine, currentVersion, "CurrentBuild", "7601");

            OperatingSystemVersion os = new OperatingSystemVersion();

            // Major 6 and minor 1 joined with the build 7601 written to CurrentBuild.
            Assert.Equal("6.1.7601", os.VersionString);
            // Without a ProductType the extended properties are not set, and their getters throw.
            Assert.False(os.ExtendedPropertiesAreSet);
            Assert.Throws<InvalidOperationException>(() => os.OSServicePackMajor);
        }

        [Theory]
        [InlineData(OSProductType.Workstation, 10, 0, "19045", OSVersion.Win10)]
        [InlineData(OSProductType.Workstation, 10, 0, "22000", OSVersion.Win11)]
        [InlineData(OSProductType.Workstation, 6, 3, "9600", OSVersion.Win8_1)]
        [InlineData(OSProductType.Server, 10, 0, "14393", OSVersion.Win2016)]
        [InlineData(OSProductType.Server, 10, 0, "17763", OSVersion.Win2019)]
        [InlineData(OSProductType.Server, 10, 0, "20348", OSVersion.Win2022)]
        [InlineData(OSProductType.Server, 10, 0, "26100", OSVersion.Win2025)]
        [InlineData(OSProductType.Server, 6, 1, "7601", OSVersion.Win2008R2)]
        [InlineData(OSProductType.Workstation, 5, 1, "2600", OSVersion.WinXP)]
        [InlineData(OSProductType.Workstation, 4, 0, "1381", OSVersion.WinNT4)]
        [InlineData(OSProductType.Server, 5, 2, "3790", OSVersion.Win2003)]
        public void MapsVersionProductTypeAndBuildToARelease(OSProductType type, int major, int minor, string build, OSVersion release)
        {
            // The server build is read from the registry, the workstation build from the instance.
            Set(Registry.LocalMachine, currentVersion, "CurrentBuild", build);
            // Major and minor alone do not fix the release: 10.0 on a server becomes 2016, 2019,
            // 2022 or 2025 depending on the build.
            OSVersionInfo os = new OSVersionInfo(OSPlatformId.Win32NT, major, minor, type);
            os.BuildNumber = int.Parse(build);

            Assert.Equal(release, os.OSVersion);
        }

        [Fact]
        public void ACloneKeepsTheEditionAndArchitecture()
        {
            SetWindows("17763", "ServerNT");
            OperatingSystemVersion os = OperatingSystemVersion.Current;
            // The constructor leaves os6Edition unset, so the caller sets it; here Standard Server
            // makes the string read "Standard Server Server".
            os.os6Edition = OS6Edition.PRODUCT_STANDARD_SERVER;

            // Clone returns object, hence the cast; the copy keeps the edition and the
            // architecture.
            OSVersionInfo copy = (OSVersionInfo)os.Clone();

            Assert.Equal("Windows 2019 Standard Server Server v10.0.17763", copy.ToString());
            Assert.Equal(os.OSArchitecture, copy.OSArchitecture);
        }

        [Fact]
        public void SystemCheckEndsAtWmiOnMono()
        {
            SetWindows("17763", "ServerNT");
            CTaskSystem task = new CTaskSystem(true);
            task.DoCheck();
            Assert.Equal(CTask.CResult.failure, task.result);
            Assert.NotNull(task.doneTitle);
            // A failure here comes with a title but no details.
            Assert.Null(task.doneDetails);
        }
    }
}
