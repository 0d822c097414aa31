/*
 * Checks CTaskAspRegisteredInIIS on the RootVer value under SOFTWARE\Microsoft\ASP.NET. Version
 * 4.0.30319.0 succeeds, any other version warns, and both results report the version in their
 * details. With no RootVer the check fails and tells the user to run aspnet_regiis.
 */
using Microsoft.Win32;
using Xunit;

namespace EnvChecker.Tests
{
    public class AspNetTests : TestRegistry
    {
        [Theory]
        [InlineData("4.0.30319.0", "success", "ASP.NET is registered with IIS")]
        [InlineData("2.0.40000.0", "warning", "ASP.NET is registered with IIS, but the ASP.NET version differ from the expected one.")]
        public void RegisteredVersionIsChecked(string rootVer, string result, string title)
        {
            Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\ASP.NET", "RootVer", rootVer);
            CTaskAspRegisteredInIIS task = new CTaskAspRegisteredInIIS();
            task.DoCheck();
            // The result is compared by its enum name, so the InlineData strings must match
            // CResult's member names exactly.
            Assert.Equal(result, task.result.ToString());
            Assert.Equal(title, task.doneTitle);
            Assert.Equal("Registered ASP.NET version: " + rootVer, task.doneDetails);
        }

        [Fact]
        public void NotRegisteredFails()
        {
            CTaskAspRegisteredInIIS task = new CTaskAspRegisteredInIIS();
            task.DoCheck();
            Assert.Equal(CTask.CResult.failure, task.result);
            Assert.StartsWith("Please run \"aspnet_regiis -i\"", task.doneDetails);
        }
    }
}
