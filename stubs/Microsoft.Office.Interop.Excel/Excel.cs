// Stand-in for Excel's primary interop assembly, which no package registry here serves: only the
// members that EnvChecker.excelInterop calls, as Excel's own COM interfaces called through
// IDispatch. Excel answers them on Windows; Mono has no COM, so there CheckExcel returns its error.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("000208D5-0000-0000-C000-000000000046")]
    public interface Application
    {
        Workbooks Workbooks { get; }
        string Version { get; }
        bool DisplayAlerts { get; set; }
        bool ScreenUpdating { get; set; }
        bool Visible { get; set; }
        bool UserControl { get; set; }
        bool Interactive { get; set; }
        string Caption { get; set; }
        bool IgnoreRemoteRequests { get; set; }
        void Quit();
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("000208DB-0000-0000-C000-000000000046")]
    public interface Workbooks
    {
        Workbook Add(object Template);
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("000208DA-0000-0000-C000-000000000046")]
    public interface Workbook
    {
        void Close(object SaveChanges, object Filename, object RouteWorkbook);
    }
}
