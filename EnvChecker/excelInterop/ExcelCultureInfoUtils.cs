using System;
using System.Globalization;
using System.Threading;
using Microsoft.Office.Interop.Excel;
using System.Reflection;
using System.Runtime.InteropServices;

namespace EnvChecker.excelInterop
{
    /// <summary>
    /// Switches the calling thread to en-US while talking to Excel, and restores the culture saved
    /// the first time on that thread.
    /// </summary>
    public class ExcelCultureInfoUtils
    {
      
        /// <summary>
        /// This function sets the culture for excel to US English, because Excel gets confused when the CurrentCultureset to anything
        /// else when trying to parse <!-- CDATA INDICATOR [[--> cell formula <!-- ]] CDATA INDICATOR -->
        /// </summary>
        [ThreadStatic]
        private static CultureInfo orgCultureInfo;//this should hold the original culture must be static for the oExcel pointer to work
        public static void SetEnglishCulture(ref Microsoft.Office.Interop.Excel.Application oExcel)
        {
            //Add Default workbook
            Microsoft.Office.Interop.Excel.Workbooks workBooks = oExcel.Workbooks;

            //Store the current Culture Setting, which reads the regional settings
            if (orgCultureInfo == null)
                orgCultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;

            //Set culture to EN-US
            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

            //Add a default workbook Late binding call
            CultureInfo newCult = new CultureInfo("en-US");
            // Late-bound Add with an explicit en-US culture; this leaves an extra open workbook in
            // the instance that is closed only when Excel quits.
            workBooks.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, workBooks
                       , null, newCult);

            //Release the Office Object
            Marshal.ReleaseComObject(workBooks);
            workBooks = null;

        }
        public static void SetLocalCulture()
        {
            //Reset the culture to the one set in the regional settings
            if (orgCultureInfo != null)
                System.Threading.Thread.CurrentThread.CurrentCulture = orgCultureInfo;
        }
    }
}
