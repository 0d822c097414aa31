/*
 * Checks the Office tasks. CTaskExcel and CTaskAccess take the version from the application's
 * CurVer ProgID and the bitness from Office's Outlook key. CTaskPdfAddIn2007 looks through the
 * installer products of the LocalSystem SID. The Excel interop helpers are called directly. The
 * compatibility-pack test builds a temporary Office folder, points Excel's LocalServer32 at it,
 * and deletes the folder afterwards.
 */
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace EnvChecker.Tests
{
    public class OfficeTests : TestRegistry
    {
        /// <summary>
        /// Runs the matching task, so each theory shares one body for both applications.
        /// </summary>
        static CTask Check(string app)
        {
            CTask task = app == "Excel" ? (CTask)new CTaskExcel() : new CTaskAccess();
            task.DoCheck();
            return task;
        }

        [Theory]
        [InlineData("Excel", 16, "x64", "Excel 2016/2019/2021+/365 (64-bit)")]
        [InlineData("Excel", 14, null, "Excel 2010")]
        [InlineData("Access", 16, "x86", "Access 2016 (32-bit)")]
        [InlineData("Access", 13, null, "Access 2010")]
        public void FindsTheVersionOfCurVer(string app, int version, string bitness, string name)
        {
            // CurVer's default value names the current version: Excel.Application.16 gives 16, and
            // an x64 Bitness under Office\16.0\Outlook makes the name end in (64-bit).
            Set(Registry.ClassesRoot, app + @".Application\CurVer", "", app + ".Application." + version);
            if (bitness != null)
                Set(Registry.LocalMachine, @"Software\Microsoft\Office\" + version + @".0\Outlook", "Bitness", bitness);
            CTask task = Check(app);
            Assert.Equal(CTask.CResult.success, task.result);
            // Each found version is written into the details followed by \r\n.
            Assert.Equal("The following MS " + app + " version is installed: " + name + "\r\n", task.doneDetails);
        }

        [Theory]
        [InlineData("Excel", null)]
        [InlineData("Excel", "Excel.Application.12")]
        [InlineData("Access", "Access.Application.12")]
        public void VersionsBelow13AreIgnored(string app, string curVer)
        {
            // A null curVer leaves CurVer unset, which gives the same warning as a version below
            // 13.
            if (curVer != null)
                Set(Registry.ClassesRoot, app + @".Application\CurVer", "", curVer);
            CTask task = Check(app);
            Assert.Equal(CTask.CResult.warning, task.result);
            Assert.StartsWith("No Microsoft " + app + " version seem to be installed on your machine.", task.doneTitle);
            // Details stay null when no version is found.
            Assert.Null(task.doneDetails);
        }

        /// <summary>
        /// Installer product keys for the LocalSystem account (S-1-5-18); each test adds its
        /// products under this key.
        /// </summary>
        const string products = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\";

        /// <summary>
        /// Writes the same Publisher and URLInfoAbout each time, so products differ only in product
        /// code and DisplayName.
        /// </summary>
        static void SetInstallProperties(string product, string displayName)
        {
            Set(Registry.LocalMachine, products + product + @"\InstallProperties", "Publisher", "Microsoft Corporation");
            Set(Registry.LocalMachine, products + product + @"\InstallProperties", "URLInfoAbout", "http://www.microsoft.com/support");
            Set(Registry.LocalMachine, products + product + @"\InstallProperties", "DisplayName", displayName);
        }

        [Fact]
        public void FindsThePdfAddIn()
        {
            // The Office suite entry sits beside the add-in, so the task has to pick the add-in
            // out of several products.
            SetInstallProperties("00002109020090400000000000F01FEC", "Microsoft Office Professional Plus 2007");
            SetInstallProperties("00002109030000000000000000F01FEC", "Microsoft Save as PDF or XPS Add-in for 2007 Microsoft Office programs");
            CTaskPdfAddIn2007 task = new CTaskPdfAddIn2007();
            task.DoCheck();
            Assert.Equal(CTask.CResult.success, task.result);
            Assert.Equal("Add-in name: Microsoft Save as PDF or XPS Add-in for 2007 Microsoft Office programs", task.doneDetails);
        }

        [Fact]
        public void OtherProductsAreNotThePdfAddIn()
        {
            SetInstallProperties("00002109020090400000000000F01FEC", "Microsoft Office Professional Plus 2007");
            CTaskPdfAddIn2007 task = new CTaskPdfAddIn2007();
            task.DoCheck();
            Assert.Equal(CTask.CResult.warning, task.result);
            Assert.StartsWith("Microsoft Office 2007 PDF add-in is not installed.", task.doneTitle);
        }

        [Fact]
        public void NoInstallerUserDataWarnsWithTheError()
        {
            // With no Products key at all, the check catches the error and reports it in a warning
            // title.
            CTaskPdfAddIn2007 task = new CTaskPdfAddIn2007();
            task.DoCheck();
            Assert.Equal(CTask.CResult.warning, task.result);
            Assert.StartsWith("Error occurred during the checking of Microsoft Office 2007 PDF add-in on your machine: ", task.doneTitle);
        }

        [Fact]
        public void FindsTheCompatibilityPackBesideAnExcelWhosePathHasSpaces()
        {
            // Placing the folder under a random name ending in "Microsoft Office" puts a space in
            // the path, which is why LocalServer32 quotes the executable before " /automation".
            string office = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "Microsoft Office");
            Directory.CreateDirectory(Path.Combine(office, "Office16"));
            Directory.CreateDirectory(Path.Combine(office, "Office12"));
            File.WriteAllText(Path.Combine(office, "Office16", "EXCEL.EXE"), "");
            // The converter goes in Office12, beside the Office16 folder that holds EXCEL.EXE.
            File.WriteAllText(Path.Combine(office, "Office12", "excelcnv.exe"), "");
            const string clsid = "{00024500-0000-0000-C000-000000000046}";
            // Excel.Application.16's CLSID leads to the CLSID key whose LocalServer32 gives
            // Excel's command line.
            Set(Registry.LocalMachine, @"SOFTWARE\Classes\Excel.Application.16\CLSID", "", clsid);
            Set(Registry.LocalMachine, @"SOFTWARE\Classes\CLSID\" + clsid + @"\LocalServer32", "", "\"" + Path.Combine(office, "Office16", "EXCEL.EXE") + "\" /automation");
            try
            {
                Assert.True(excelInterop.ExcelCompatibilityPackWorker.Check());
            }
            finally
            {
                // Deletes the random parent folder, removing the whole tree even when the assert
                // fails.
                Directory.Delete(Path.GetDirectoryName(office), true);
            }
        }

        [Fact]
        public void CheckExcelReturnsWhyExcelCannotBeUsed()
        {
            // Excel is started through COM, which Mono lacks.
            Assert.StartsWith("Error communicating with Excel: ", excelInterop.CExcelInterop.CheckExcel());
        }
    }
}
