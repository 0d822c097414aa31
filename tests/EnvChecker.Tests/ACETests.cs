/*
 * Checks CTaskACE against the Access Database Engine OLE DB ProgIDs under ClassesRoot. When a
 * ProgID is present, the check succeeds and names the engine version that goes with it. When none
 * is set, it warns and offers a single download link.
 */
using Microsoft.Win32;
using Xunit;

namespace EnvChecker.Tests
{
    public class ACETests : TestRegistry
    {
        [Theory]
        [InlineData("Microsoft.ACE.OLEDB.16.0", "2016 or newer")]
        [InlineData("Microsoft.ACE.OLEDB.12.0", "2010")]
        public void FindsTheProvider(string progId, string version)
        {
            // An empty value name stands for the key's default value, which here holds the ProgID
            // itself.
            Set(Registry.ClassesRoot, progId, "", progId);
            CTaskACE task = new CTaskACE();
            task.DoCheck();
            Assert.Equal(CTask.CResult.success, task.result);
            Assert.Equal("Installed version of Access Database Engine: " + version, task.doneDetails);
        }

        [Fact]
        public void NoProviderWarnsWithItsLink()
        {
            CTaskACE task = new CTaskACE();
            task.DoCheck();
            Assert.Equal(CTask.CResult.warning, task.result);
            Assert.Equal("https://www.microsoft.com/en-us/download/details.aspx?id=54920", Assert.Single(task.downloadItems).url);
        }
    }
}
