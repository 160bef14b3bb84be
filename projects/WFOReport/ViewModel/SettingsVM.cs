using BrineLia;
using ORWizard.Robustness.ViewModel;

namespace WFOReport.ViewModel
{
    /// <summary>
    /// Report settings dialog: what the walk-forward report shows (its IsShow* switches) and the robustness criteria of the report.
    /// The dialog edits them in place; the caller restores the criteria when it is cancelled.
    /// </summary>
    public class SettingsVM : Notify
    {
        public SettingsVM(WFOReportVM report)
        {
            Report = report;
            RBManager = report.RBManager;
        }

        public SettingsVM(MatrixWFOReportVM matrixReport)
        {
            RBManager = matrixReport.RBManager;
        }

        /// <summary>The walk-forward report (null for the matrix report).</summary>
        public WFOReportVM Report { get; private set; }

        public RobustnessManager RBManager { get; private set; }
    }
}
