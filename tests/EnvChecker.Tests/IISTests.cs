/*
 * Checks CTaskIIS against the values under Software\Microsoft\InetStp. SetIIS writes the major
 * version, a minor of 0, and a value of 1 for each named component under the Components subkey. A
 * major below 6 fails with no details. Otherwise each missing service or feature is listed,
 * followed by the IIS version and install steps. The steps go through Server Manager on a server
 * and through Control Panel on a workstation.
 */
using Microsoft.Win32;
using Xunit;

namespace EnvChecker.Tests
{
    public class IISTests : TestRegistry
    {
        const string inetStp = @"Software\Microsoft\InetStp";

        /// <summary>
        /// The minor is fixed at 0, so the details read "IIS version: 10.0" for a major of 10.
        /// </summary>
        static void SetIIS(int major, params string[] components)
        {
            Set(Registry.LocalMachine, inetStp, "MajorVersion", major);
            Set(Registry.LocalMachine, inetStp, "MinorVersion", 0);
            foreach (string component in components)
                Set(Registry.LocalMachine, inetStp + @"\Components", component, 1);
        }

        [Fact]
        public void VersionBelow6FailsAtOnce()
        {
            // With a major of 5, the check fails on the version alone and gives no component list.
            SetIIS(5);
            CTaskIIS task = new CTaskIIS();
            task.DoCheck();
            Assert.Equal(CTask.CResult.failure, task.result);
            Assert.Equal("Internet Information Services (IIS Admin) service version 6 or newer is not installed.", task.doneTitle);
            Assert.Null(task.doneDetails);
        }

        [Fact]
        public void MissingFeatureOnAServerListsServerManagerSteps()
        {
            // Build 17763 with ServerNT reads as Windows Server 2019, so the steps given are for
            // Server Manager.
            SetWindows("17763", "ServerNT");
            // StaticContent is left out, so Static Content is the only feature listed as missing,
            // next to the two services.
            SetIIS(10, "Metabase", "ASP", "ASPNET45", "ISAPIFilter", "ISAPIExtensions", "NetFxExtensibility45");
            CTaskIIS task = new CTaskIIS();
            task.DoCheck();
            Assert.Equal(CTask.CResult.failure, task.result);
            Assert.Equal("The following issues with IIS found:", task.doneTitle);
            // Line ends are turned into \n, so the expected text holds whichever newline the task
            // writes.
            Assert.Equal(
                "- The World Wide Web Publishing service is not installed.\n" +
                "- The Internet Information Services (IIS Admin) service is not installed.\n" +
                "- The IIS Static Content feature is not installed.\n" +
                "IIS version: 10.0\n" +
                "To install the missing IIS components by using the Server Manager:\n" +
                "- In the left navigation pane select Server Roles.\n" +
                "- Make sure the Web Server (IIS) role is checked.\n" +
                "- scroll down to \"Web Server (IIS) -> Web Server -> Common HTTP Features\", and:\n" +
                "  - check Static Content\n",
                task.doneDetails.Replace("\r\n", "\n"));
        }

        [Fact]
        public void MissingFeatureOnAWorkstationWithoutNetFw45ListsControlPanelSteps()
        {
            // Windows 7 reads the ASP.NET and .NET Extensibility components without the 45 suffix.
            Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentVersion", "6.1");
            Set(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Control\ProductOptions", "ProductType", "WinNT");
            // Version 6.1 with WinNT is a Windows 7 workstation. Only ASP is left out here, so the
            // Control Panel steps end at Application Development Features.
            SetIIS(7, "Metabase", "ASPNET", "ISAPIFilter", "ISAPIExtensions", "NetFxExtensibility", "StaticContent");
            CTaskIIS task = new CTaskIIS();
            task.DoCheck();
            Assert.Equal(CTask.CResult.failure, task.result);
            Assert.EndsWith(
                "IIS version: 7.0\n" +
                "To install the missing IIS components by using the Control Panel:\n" +
                "- Click Start, click Control Panel, click Programs and Features, and then click Turn Windows features on or off.\n" +
                "- Open Internet Information Services.\n" +
                "- Open World Wide Web Services.\n" +
                "- Open Application Development Features, and:\n" +
                "  - check ASP\n",
                task.doneDetails.Replace("\r\n", "\n"));
            // Because the unsuffixed ASPNET component is set, ASP.NET is not reported as missing.
            Assert.DoesNotContain("ASP.NET feature", task.doneDetails);
        }
    }
}
