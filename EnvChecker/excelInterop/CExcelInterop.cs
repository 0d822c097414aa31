/*
 * Probes whether Excel can be automated through COM: it starts Excel, checks its version and that
 * a workbook can be added, then shuts Excel down and reports an error message, or null on success.
 * CheckExcel runs DoCheckExcel on a dedicated STA background thread and blocks until that thread
 * ends, then returns the message the worker stored. DoCheckExcel calls OpenExcel, which registers
 * a MessageFilter, creates Excel from its CLSID, switches the thread to en-US, and throws if the
 * version or operability check fails. DoCheckExcel's finally block quits and releases Excel,
 * forces garbage collection, restores the culture and unregisters the filter on the same thread
 * that registered it.
 */
using System;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using Microsoft.Office.Interop.Excel;

namespace EnvChecker.excelInterop
{
    public class CExcelInterop
    {
        /// <summary>
        /// Null after a successful probe; otherwise "Error communicating with Excel: " followed by
        /// the exception message caught in DoCheckExcel.
        /// </summary>
        public string errorMsg;
        /// <summary>
        /// Blocks the caller with no timeout until the worker thread finishes, then returns the
        /// worker's errorMsg, which is null when Excel opened and passed every check.
        /// </summary>
        public static string CheckExcel()
        {
            CExcelInterop myTest = new CExcelInterop();
            // The thread runs an instance method so the result lands in myTest.errorMsg, which is
            // read after the thread ends.
            Thread t = new Thread(myTest.DoCheckExcel);
            // A background thread does not keep the process alive if the application exits while
            // the probe is still running.
            t.IsBackground = true;

            t.Name = "Excel Test Worker Thread";
            // The new thread starts with the caller's cultures, so the culture that
            // ExcelCultureInfoUtils saves on this thread (its saved value is per thread and starts
            // out null here) and restores later is the caller's culture, not a default.
            t.CurrentCulture = Thread.CurrentThread.CurrentCulture;
            t.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;

            // CoRegisterMessageFilter, used by the MessageFilter constructor, works only in a
            // single-threaded apartment; on an MTA thread it fails, the constructor throws, and
            // the probe reports that failure as its error.
            t.SetApartmentState(ApartmentState.STA);
            t.Start();

            // Polls every 100 ms rather than blocking in a single wait; the loop ends only when
            // DoCheckExcel has returned, including its finally block.
            while (t.IsAlive)
            {
                Thread.Sleep(100);
            }
            
            return myTest.errorMsg;
        }
        public void DoCheckExcel()
        {
            // Cleared first so a run that completes without an exception reports null.
            this.errorMsg = null;
			Microsoft.Office.Interop.Excel.Application oExcel = null;
			Microsoft.Office.Interop.Excel.Workbooks workbooks = null;
			Microsoft.Office.Interop.Excel.Workbook aWorkbook = null;
            MessageFilter messageFilter = null;

            try
            {
                int excelVersion;

                // interact false hides Excel and turns off alerts, user control and interactivity;
                // ignoreRemoteRequests true and usedForWriting true also set IgnoreRemoteRequests
                // and turn off ScreenUpdating. If OpenExcel throws, oExcel stays null here.
                oExcel = OpenExcel(false, out excelVersion, out messageFilter, true, true);

            }
            catch (Exception ex)
            {
                // Catches every failure from OpenExcel, including its "Not a valid Microsoft Excel
                // version." and "Excel is not operable." exceptions and a MessageFilter
                // registration failure.
                this.errorMsg = "Error communicating with Excel: " + ex.Message;
            }
            finally
            {
                if (aWorkbook != null)
                {
                    try
                    {
                        aWorkbook.Close(false, Type.Missing, Type.Missing);
                    }
                    catch
                    {
                        //ignore all errors
                    }
                    try
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(aWorkbook);
                        aWorkbook = null;
                    }
                    catch
                    {
                        //ignore all errors
                    }
                }
                if (workbooks != null)
                {
                    try
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(workbooks);
                        workbooks = null;
                    }
                    catch
                    {
                        //ignore all errors
                    }
                }
                // Non-null only when OpenExcel returned normally; on its failure paths OpenExcel
                // has already quit and released its own instance.
                if (oExcel != null)
                {
                    try
                    {
                        // Each shutdown step has its own try so that a failure in one still lets
                        // Quit and the release run.
                        oExcel.IgnoreRemoteRequests = false;
                    }
                    catch
                    {
                        //ignore all errors
                    }
                    try
                    {
                        oExcel.Quit();
                    }
                    catch
                    {
                        //ignore all errors
                    }
                    try
                    {
                        // Releases the runtime callable wrapper so the process no longer holds
                        // Excel's COM reference.
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(oExcel);
                        oExcel = null;
                    }
                    catch
                    {
                        //ignore all errors
                    }
                }
                //Call the Garbage Collector to remove really the COM Object using the Garbage Collector will sometimes cause Excel to hang around
                GC.Collect();
                // The first collection queues finalizers for unreachable COM wrappers, waiting
                // lets them run, and the second pass collects whatever those finalizers freed.
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();

                // Puts back the culture saved by SetEnglishCulture; if Excel was never created,
                // nothing was saved and this does nothing.
                ExcelCultureInfoUtils.SetLocalCulture();
                // messageFilter is assigned before Excel is created, so the filter is unregistered
                // even when OpenExcel threw after registering it.
                if (messageFilter != null) messageFilter.Dispose();
            }
        }

        #region Helper functions

        //Open excel
        private Microsoft.Office.Interop.Excel.Application OpenExcel(bool interact, out int excelVersion
            , out MessageFilter messageFilter, bool ignoreRemoteRequests, bool usedForWriting)
        {
            Microsoft.Office.Interop.Excel.Application oExcel = null;
            // Registered first so every later COM call to Excel on this thread goes through the
            // retry logic. It is passed out before anything else can fail, so the caller can
            // dispose it even if this method throws.
            messageFilter = new MessageFilter();

            //Define Excel CLSID GUID
            string clsId = "00024500-0000-0000-C000-000000000046";

            //Create Excel Type
            Type excelType = Marshal.GetTypeFromCLSID(new Guid(clsId));

            //Create an instance of Excel
            oExcel = (Microsoft.Office.Interop.Excel.Application)
                System.Activator.CreateInstance(excelType);

            //Set the culture to en-US so we don't run into trouble later setting the cell formulas and other functions
            ExcelCultureInfoUtils.SetEnglishCulture(ref oExcel);

            //check the version of excel
            int? excelVersionNullable = GetExcelVersion(oExcel);

            //check for compatibilty with office 2007
            if (!CheckOffice2007Compatibility(excelVersionNullable))
            {
                // On a failed version check, Excel is quit and released and the culture restored
                // before throwing, because the caller never receives this instance.
                if (oExcel != null)
                {
                    try
                    {
                        oExcel.Quit();
                    }
                    catch
                    {
                        //ignore all errors
                    }
                    try
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(oExcel);
                        oExcel = null;
                    }
                    catch
                    {
                        //ignore all errors
                    }
                    ExcelCultureInfoUtils.SetLocalCulture();
                }
                throw new Exception("Not a valid Microsoft Excel version.");
            }

            // CheckOffice2007Compatibility returns true only when the nullable has a value, so
            // Value is defined here.
            excelVersion = excelVersionNullable.Value;

            // Each property is set in its own try, so one setter failing neither stops the others
            // nor aborts the open.
            try { oExcel.DisplayAlerts = interact; }
            catch { }

            if (usedForWriting)
            {
                try { oExcel.ScreenUpdating = false; }
                catch { }
            }

            try { oExcel.Visible = interact; }
            catch { }
            try { oExcel.UserControl = interact; }
            catch { }
            try { oExcel.Interactive = interact; }
            catch { }

            // Gives the Excel window an uppercase GUID caption that is new on every run.
            try { oExcel.Caption = Guid.NewGuid().ToString().ToUpper(); }
            catch { }

            try { oExcel.IgnoreRemoteRequests = ignoreRemoteRequests; }
            catch { }

            // Adding a workbook is the test: an instance that cannot add one is quit, released and
            // reported as not operable.
            if (!CheckExcelOperability(oExcel))
            {
                if (oExcel != null)
                {
                    try
                    {
                        oExcel.Quit();
                    }
                    catch
                    {
                        //ignore all errors
                    }
                    try
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(oExcel);
                        oExcel = null;
                    }
                    catch
                    {
                        //ignore all errors
                    }
                    ExcelCultureInfoUtils.SetLocalCulture();
                }
                throw new Exception("Excel is not operable.");
            }

            return oExcel;
        }

        //check if the office version is 12 or newer, or the compatibility pack is installed
        private bool CheckOffice2007Compatibility(int? excelVersionNullable)
        {
            // Check if Excel version is greater than 11
            if (excelVersionNullable.HasValue
                && (excelVersionNullable.Value > 11 || ExcelCompatibilityPackWorker.Check()))
                return true;

            // For example, version 16 passes at once, version 11 passes only if the compatibility
            // pack is found, and a null version fails without the pack check running, because &&
            // short-circuits.
            return false;
        }

        //Get the Excel Version
        private int? GetExcelVersion(Microsoft.Office.Interop.Excel.Application oExcel)
        {
            //Get the version of Excel
            string[] versionStrs = oExcel.Version.Split(new char[] { '.', ',' });
            // Splits on dots and commas, so "16.0" and "16,0" both give 16; a first part that is
            // not an integer, such as an empty string, gives null.
            int ver;
            if (versionStrs.Length > 0 && int.TryParse(versionStrs[0], out ver))
                return ver;

            //Return null if an unexpected version string was encountered
            return null;
        }

        //Check the operability of Excel
        private bool CheckExcelOperability(Microsoft.Office.Interop.Excel.Application oExcel)
        {
            // Both objects are kept outside the try so the finally block can close and release
            // whatever was created before a failure.
            Workbooks oBooks = null;
            Microsoft.Office.Interop.Excel.Workbook oBook = null;

            try
            {
                //Create the Workbooks object
                oBooks = oExcel.Workbooks;

                //Create an instance of a new Workbook
                oBook = oBooks.Add(Type.Missing);

                // The finally block still closes and releases the test workbook before this true
                // reaches the caller.
                return true;

            }
            catch
            {
                // Any exception while getting Workbooks or adding a workbook counts as not
                // operable.
                return false;
            }
            finally
            {
                // The workbook is released before its Workbooks collection, reversing the order in
                // which they were obtained.
                if (oBook != null)
                {
                    try
                    {
                        // Closes without saving, so the test workbook leaves no file behind.
                        oBook.Close(false, Type.Missing, Type.Missing);
                    }
                    catch
                    {
                        //ignore all errors because they dont matter
                    }
                    try
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(oBook);
                        oBook = null;
                    }
                    catch
                    {
                        //ignore all errors because they dont matter
                    }
                }
                //release other com objects
                if (oBooks != null)
                {
                    try
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(oBooks);
                        oBooks = null;
                    }
                    catch
                    {
                        //ignore all errors because they dont matter
                    }
                }
            }
        }
        #endregion
    }
}
