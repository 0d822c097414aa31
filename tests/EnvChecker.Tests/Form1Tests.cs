/*
 * Drives Form1 end to end. The constructor writes registry values for .NET Framework 4.8 and a
 * 14.0 x64 Visual C++ runtime, installs a Windows Forms synchronization context and creates the
 * form. The tests show the window, pump its messages until a run ends, and read the rows and
 * summary back out of the control tree. Find, Rows and Summary therefore depend on the control
 * names and the nesting that the form builds. Dispose frees the form before putting back the
 * thread's earlier context.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace EnvChecker.Tests
{
    public class Form1Tests : TestRegistry, IDisposable
    {
        /// <summary>
        /// Captured before the constructor replaces it, so Dispose can restore whatever context the
        /// test runner had, even null.
        /// </summary>
        readonly SynchronizationContext context = SynchronizationContext.Current;
        readonly Form1 form;

        public Form1Tests()
        {
            // Release 528040 is what CTaskNetFW reports as v4.8, so the .NET row succeeds.
            Set(Registry.LocalMachine, @"Software\Microsoft\NET Framework Setup\NDP\v4\Full", "Install", 1);
            Set(Registry.LocalMachine, @"Software\Microsoft\NET Framework Setup\NDP\v4\Full", "Release", 528040);
            // This runtime entry gives the "VCR 2015 or newer is installed" row that the first
            // test expects.
            Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\x64", "Installed", 1);
            Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\x64", "Version", "v14.24.28127.04");
            // The window's worker reports to this thread, as it does on the program's UI thread.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            // A fixed size lets the wrapping check measure labels at a known width.
            form = new Form1() { Width = 700, Height = 700 };
        }

        public void Dispose()
        {
            form.Dispose();
            SynchronizationContext.SetSynchronizationContext(context);
        }

        Control Find(string name)
        {
            // Searches the whole tree, and Single throws unless exactly one control has the name,
            // so a renamed or duplicated control fails the test at once.
            return form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Pumps the window's messages until done holds or the time is up; returns done.
        /// </summary>
        bool Pump(Func<bool> done, int milliseconds = 60000)
        {
            // Checks done between message pumps. DoEvents lets the worker's posted reports run on
            // this thread, and the 10 ms sleep keeps the loop from spinning. done is read once
            // more after the deadline, so a condition that came true on the last pass still
            // counts.
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return done();
        }

        static IEnumerable<Control> All(Control parent)
        {
            // Depth first, each control before its children: a panel P with child L yields P, then
            // L, then L's own children.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        void RunToTheEnd()
        {
            // The Check Again button becoming visible is taken as the sign that the run has ended;
            // after 60 seconds without it, the assert fails.
            Assert.True(Pump(() => Find("ButtonCheckAgain").Visible));
        }

        /// <summary>
        /// Each row as shown from the top: its title, then its download links with their URLs.
        /// </summary>
        List<string> Rows()
        {
            // Rows and their spacers are docked to the top, the newest at index 0.
            return Find("DataPanel").Controls.Cast<Control>().Reverse()
                .Where(line => line.Controls.Count > 0)
                .Select(line =>
                {
                    // Each row line holds one item. The item's second child holds the title label,
                    // and its first child holds the download labels in the reverse of their shown
                    // order. A row with one download reads "title | Downloads: | name url", with
                    // the URL taken from the link's Tag.
                    Control item = line.Controls[0];
                    string row = item.Controls[1].Controls[0].Text;
                    foreach (Control label in item.Controls[0].Controls.Cast<Control>().Reverse())
                        if (label is LinkLabel)
                            row += " | " + label.Text + " " + label.Tag;
                        else if (label.Text == "Downloads:")
                            row += " | Downloads:";
                    return row;
                }).ToList();
        }

        Label Summary()
        {
            // Single also asserts that the summary panel holds exactly one control.
            return (Label)Find("PanelSummary").Controls.Cast<Control>().Single();
        }

        [Fact]
        public void RunShowsARowPerCheckAndTheSummary()
        {
            form.Show();
            RunToTheEnd();

            // Rows come out top to bottom, so this array also fixes the order in which the window
            // lists the checks.
            Assert.Equal(new[]
            {
                "The method or operation is not implemented.",
                "The following issues with IIS found:",
                "Microsoft .NET Framework v4.7.2 or newer is installed on your machine.",
                "VCR 2015 or newer is installed on your machine.",
                "Access Database Engine is NOT installed on your machine. | Downloads: | Access Database Engine 2016 https://www.microsoft.com/en-us/download/details.aspx?id=54920",
                "Microsoft SQL Server is not installed on your machine. You must install Microsoft SQL Server to be able to use Enhanced BI. | Downloads: | Microsoft SQL Server Express Edition http://www.microsoft.com/express/Database/",
                "No Microsoft Excel version seem to be installed on your machine.",
                "No Microsoft Access version seem to be installed on your machine. You will not be able to run MS Access macros using EBI.",
            }, Rows());
            // Long titles wrap: every label is as high as its text at its width.
            foreach (Label label in All(Find("DataPanel")).OfType<Label>())
                Assert.True(label.Height >= label.GetPreferredSize(new Size(label.Width, 0)).Height, label.Text);
            // Since some checks fail with these registry values, the summary is red and says
            // installation cannot go on; the end of the run swaps Cancel for Check Again and Exit.
            Assert.Equal("There are some crucial prerequisites missing.\r\nYou cannot install JALLELIX right now.", Summary().Text);
            Assert.Equal(Color.Red, Summary().ForeColor);
            Assert.True(Find("ButtonCheckAgain").Visible);
            Assert.True(Find("ButtonExit").Visible);
            Assert.False(Find("ButtonCancel").Visible);
        }

        [Fact]
        public void CancelEndsTheRun()
        {
            form.Show();
            // The animation shows while a run is going.
            Assert.True(Pump(() => Find("pictureBox1").Visible));
            // Counted before Cancel; the final assert shows that no row is added after cancelling.
            int rows = Rows().Count;
            ((Button)Find("ButtonCancel")).PerformClick();
            // done never holds, so this pumps for a full two seconds, giving any late report from
            // the worker time to arrive.
            Pump(() => false, 2000);

            Assert.Equal("Environment checking has been completed", Find("HeaderLabel").Text);
            Assert.Equal("You have cancelled the checking process.", Summary().Text);
            Assert.Equal(rows, Rows().Count);
        }

        [Fact]
        public void RecheckReplacesTheRowsAndTheSummary()
        {
            form.Show();
            RunToTheEnd();
            List<string> rows = Rows();
            ((Button)Find("ButtonCheckAgain")).PerformClick();
            // Check Again clears the rows at once, before any message is pumped.
            Assert.Empty(Rows());
            RunToTheEnd();

            // The registry is unchanged, so the second run must give exactly the same rows.
            Assert.Equal(rows, Rows());
            Assert.StartsWith("There are some crucial prerequisites missing.", Summary().Text);
        }

        [Fact]
        public void RecheckRightAfterCancelShowsOnlyTheNewRun()
        {
            form.Show();
            RunToTheEnd();
            List<string> rows = Rows();
            ((Button)Find("ButtonCheckAgain")).PerformClick();
            // Waits until the new run has shown at least one row, so Cancel lands in the middle of
            // the run.
            Assert.True(Pump(() => Rows().Count > 0));
            // The cancelled worker still finishes the check it is in.
            ((Button)Find("ButtonCancel")).PerformClick();
            ((Button)Find("ButtonCheckAgain")).PerformClick();
            RunToTheEnd();

            // Matching the first full run shows that no row from the cancelled worker mixes into
            // the new run.
            Assert.Equal(rows, Rows());
        }

        [Fact]
        public void ExitClosesTheWindow()
        {
            form.Show();
            RunToTheEnd();
            ((Button)Find("ButtonExit")).PerformClick();
            // Pumps messages until the form stops being visible.
            Assert.True(Pump(() => !form.Visible));
        }
    }
}
