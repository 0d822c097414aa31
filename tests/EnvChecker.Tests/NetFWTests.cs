/*
 * Checks CTaskNetFW on the Install and Release values under the v4 Full setup key. Release 528040
 * succeeds as v4.8 with no downloads, while 461308 fails and offers the 4.8 download. A server at
 * build 16299 with ReleaseId 1709 is offered 4.7.2 instead.
 */
using Microsoft.Win32;
using Xunit;

namespace EnvChecker.Tests
{
    public class NetFWTests : TestRegistry
    {
        const string ndp = @"Software\Microsoft\NET Framework Setup\NDP\v4\Full";

        [Fact]
        public void FindsNetFramework48()
        {
            Set(Registry.LocalMachine, ndp, "Install", 1);
            Set(Registry.LocalMachine, ndp, "Release", 528040);
            CTaskNetFW task = new CTaskNetFW();
            task.DoCheck();
            Assert.Equal(CTask.CResult.success, task.result);
            Assert.Equal("Installed version of Microsoft .NET Framework: v4.8", task.doneDetails);
            // On success, downloadItems stays null rather than empty.
            Assert.Null(task.downloadItems);
        }

        [Fact]
        public void MissingNetFrameworkFailsWithTheDownloadOf48()
        {
            Set(Registry.LocalMachine, ndp, "Install", 1);
            Set(Registry.LocalMachine, ndp, "Release", 461308);	// 4.7.1
            CTaskNetFW task = new CTaskNetFW();
            task.DoCheck();
            Assert.Equal(CTask.CResult.failure, task.result);
            DownloadItem download = Assert.Single(task.downloadItems);
            Assert.Equal("https://dotnet.microsoft.com/download/dotnet-framework/net48", download.url);
        }

        [Fact]
        public void Server2016Release1709GetsTheDownloadOf472()
        {
            // No .NET values are written, so the framework is not found, and only the offered
            // download is asserted.
            SetWindows("16299", "ServerNT");
            Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ReleaseId", "1709");
            CTaskNetFW task = new CTaskNetFW();
            task.DoCheck();
            DownloadItem download = Assert.Single(task.downloadItems);
            Assert.Equal("Microsoft .NET Framework 4.7.2", download.name);
            Assert.Equal("https://dotnet.microsoft.com/download/dotnet-framework/net472", download.url);
        }
    }
}
