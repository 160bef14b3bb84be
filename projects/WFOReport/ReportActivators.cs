using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using OptimizeManager.interop;
using WFOReport.View;
using WFOReport.ViewModel;

namespace WFOReport
{
    /// <summary>
    /// Walk-forward report the core opens (CWFOReportCLSID): the report of the IWFOResultsHelper it hands over.
    /// </summary>
    [Guid("f3a29d91-4c73-4531-abaf-66542cb8f075")]
    [ProgId("WFOReport.WFOReport")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class COMWFOReport : IOptimizationReport
    {
        public bool ShowReport(long hWndParent, object pResults, string filePath)
        {
            var helper = pResults as IWFOResultsHelper;
            if (helper == null)
                return false;
            var window = new WFOReportView { DataContext = new WFOReportVM(helper, filePath, false) };
            new WindowInteropHelper(window).Owner = new IntPtr(hWndParent);
            window.Show();
            return true;
        }
    }

    /// <summary>
    /// Matrix (cluster) walk-forward report the core opens (CMatrixWFOReport): the report of the IMOResults it hands over.
    /// </summary>
    [Guid("7e11e764-ac0a-4362-84b7-dd16a97cca7b")]
    [ProgId("WFOReport.MatrixWFOReport")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class COMMatrixWFOReport : IOptimizationReport
    {
        public bool ShowReport(long hWndParent, object pResults, string filePath)
        {
            var results = pResults as IMOResults;
            if (results == null)
                return false;
            var window = new MatrixWFOReportView(results, filePath);
            new WindowInteropHelper(window).Owner = new IntPtr(hWndParent);
            window.Show();
            return true;
        }
    }
}
