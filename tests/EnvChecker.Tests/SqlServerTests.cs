/*
 * Tests CTaskSqlServerLocal's check for local SQL Server instances against the registry that
 * TestRegistry empties before each test. One test lists two instance names and expects success
 * with a numbered list: the default MSSQLSERVER shows as the bare machine name, and the named one
 * as machine\SQLEXPRESS. The other test writes nothing and expects a warning with a single
 * download link.
 */
using System;
using Microsoft.Win32;
using Xunit;

namespace EnvChecker.Tests
{
    public class SqlServerTests : TestRegistry
    {
        [Fact]
        public void ListsTheDefaultAndNamedInstances()
        {
            Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\Microsoft SQL Server", "InstalledInstances", new[] { "MSSQLSERVER", "SQLEXPRESS" });
            CTaskSqlServerLocal task = new CTaskSqlServerLocal(false);
            task.DoCheck();
            Assert.Equal(CTask.CResult.success, task.result);
            // Mono reads the same key in the 64-bit and the 32-bit view, so each instance is listed twice.
            string machine = Environment.MachineName;
            // The line endings are normalised to \n, so the expected text holds whichever ending
            // the task writes.
            Assert.Equal(
                "Multiple local instances of SQL Server detected:\n" +
                " 1. " + machine + "\n" +
                " 2. " + machine + "\\SQLEXPRESS\n" +
                " 3. " + machine + "\n" +
                " 4. " + machine + "\\SQLEXPRESS\n",
                task.doneDetails.Replace("\r\n", "\n"));
        }

        [Fact]
        public void NoInstanceWarnsAsTheCheckIsOptional()
        {
            CTaskSqlServerLocal task = new CTaskSqlServerLocal(false);
            task.DoCheck();
            Assert.Equal(CTask.CResult.warning, task.result);
            Assert.StartsWith("Microsoft SQL Server is not installed on your machine.", task.doneTitle);
            Assert.Equal("http://www.microsoft.com/express/Database/", Assert.Single(task.downloadItems).url);
        }
    }
}
