// Stand-in for Excel's primary interop assembly, which no package registry here serves: only the
// members that EnvChecker.excelInterop calls. Excel itself is reached through COM, which Mono
// lacks, so nothing here implements them.
namespace Microsoft.Office.Interop.Excel
{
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

    public interface Workbooks
    {
        Workbook Add(object Template);
    }

    public interface Workbook
    {
        void Close(object SaveChanges, object Filename, object RouteWorkbook);
    }
}
