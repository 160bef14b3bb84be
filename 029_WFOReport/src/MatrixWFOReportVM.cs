/*
 * Shows a grid of walk-forward optimization reports, one for each pair of run count and
 * out-of-sample size, and keeps them in step with shared robustness settings and a shared summary
 * selection. An IMOResults source, usually loaded from an .MCReport file through FromFile, is read
 * index pair by index pair into WFOReportVM children. All children share one RobustnessManager and
 * one ManagerSummaryInfo. Changes travel through event handlers: robustness edits refresh the
 * summary and every report, a new summary selection rebuilds the DataTable and its max/avg/min
 * line, and view toggles on one report are copied to the others. Saving writes either the whole
 * results container or the selected report as CSV.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using BrineLia;
using System.Linq;
using System.Data;
using ProductPathInfo;
using System.IO;

using NetStgManaged;
using NetStgInterfaces;
using ORWizard.Robustness.ViewModel;
using System.Diagnostics;
using WFOReport.View;
using Optimization;
using WFOReport.Model;
using System.Reflection;
using OptimizeManager.interop;


namespace WFOReport.ViewModel
{
    /// <summary>
    /// Owns the child reports, the robustness manager and the summary info, and detaches from and
    /// disposes them in Dispose.
    /// </summary>
    public class MatrixWFOReportVM : BaseViewModel
    {
        /// <summary>
        /// Cached window title; an empty value makes Title rebuild it on the next read.
        /// </summary>
        private string _title = "";
        /// <summary>
        /// Chart request context read from the report file; it stays a default instance when no
        /// file is loaded, so the title and default file name then carry only their fixed parts.
        /// </summary>
        private ContextInfo _cInfo = new ContextInfo();

        public ObservableCollection<WFOReportVM> Reports { get; set; }
        private WFOReportVM _reportSelected;
        public WFOReportVM ReportSelected { 
            get { return _reportSelected; }
            set {
                if (_reportSelected != value) {
                    _reportSelected = value;
                    OnPropertyChanged(() => ReportSelected);

                    // Raising SelectedReportTitle as well keeps the grid caption's run count and
                    // OOS size in line with the new selection.
                    OnPropertyChanged(() => SelectedReportTitle);
                }
            }
        }

        /// <summary>
        /// Built once and cached: product name, window title resource, then symbol, resolution
        /// (only when both id and name are set) and data feed, each joined by " - ". For example,
        /// symbol "AB", resolution "5"/"Minute" and no feed give "&lt;product&gt; - &lt;title&gt; -
        /// AB - 5 Minute".
        /// </summary>
        public string Title
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_title))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(ProductPathInfo.ProductPathInfo.ProductName).Append(" - ");
                    sb.Append(Properties.Resources.TitleMainMatrixWindow);
                    if (_cInfo != null)
                    {
                        if (!string.IsNullOrWhiteSpace(_cInfo.Symbol))
                        {
                            sb.Append(" - ");
                            sb.Append(_cInfo.Symbol);
                        }
                        if (!string.IsNullOrWhiteSpace(_cInfo.ResolutionSizeId) && !string.IsNullOrWhiteSpace(_cInfo.ResolutionName))
                        {
                            sb.Append(" - ");
                            sb.Append(_cInfo.ResolutionSizeId).Append(" ").Append(_cInfo.ResolutionName);
                        }
                        if (!string.IsNullOrWhiteSpace(_cInfo.DataFeed))
                        {
                            sb.Append(" - ");
                            sb.Append(_cInfo.DataFeed);
                        }
                    }

                    _title = sb.ToString().Trim();
                }
                return _title;
            }
        }

        /// <summary>
        /// Fills the MOTableTitle format with the selected report's run count and OOS size, or with
        /// the None resource in parentheses for both when nothing is selected.
        /// </summary>
        public string SelectedReportTitle {
            get {
                string strCountRun = string.Format("({0})", Properties.Resources.None);
                string strSizeOOS = string.Format("({0})", Properties.Resources.None);
                if (ReportSelected != null) {
                    uint countRun = ReportSelected.PlainCountRuns;
                    strCountRun = countRun.ToString();
                    strSizeOOS = ReportSelected.PlainSizeOOS.ToString();
                }
                return string.Format(Properties.Resources.MOTableTitle, strCountRun, strSizeOOS);
            }
        }

        private RobustnessManager _rbManager;
        public RobustnessManager RBManager { 
            get{return _rbManager;}
            // Moving the handler from the old manager to the new one means only the current
            // manager can trigger RBManager_PropertyChanged, and the same handler is never added
            // twice.
            set {
                if (_rbManager != null) {
                    _rbManager.PropertyChanged -= RBManager_PropertyChanged;
                }

                _rbManager = value;

                if (_rbManager != null) {
                    _rbManager.PropertyChanged += RBManager_PropertyChanged;
                }
                OnPropertyChanged(() => RBManager);
            }
        }

        /// <summary>
        /// Shared with every child report; its SelectedItem decides which criterion the grid shows.
        /// </summary>
        public ManagerSummaryInfo SummaryInfo { get; set; }

        /// <summary>
        /// Replaced wholesale by GenerateTableReports, with one column per distinct run count and
        /// one row per distinct OOS size.
        /// </summary>
        private DataTable _viewTableReports;
        public DataTable ViewTableReports
        {
            get { return _viewTableReports;}
            set {
                _viewTableReports = value;
                OnPropertyChanged(() => ViewTableReports);
            }
        }

        

        /// <summary>
        /// NaN until GenerateTableReports finds at least one report with a numeric criterion value;
        /// the Min and Avg values below follow the same rule.
        /// </summary>
        private double _reportsSelectedCriterionMax = Double.NaN;
        public double ReportsSelectedCriterionMax
        {
            get { return _reportsSelectedCriterionMax; }
            set
            {
                _reportsSelectedCriterionMax = value;
                OnPropertyChanged(() => ReportsSelectedCriterionMax);
            }
        }

        private double _reportsSelectedCriterionMin = Double.NaN;
        public double ReportsSelectedCriterionMin
        {
            get { return _reportsSelectedCriterionMin; }
            set
            {
                _reportsSelectedCriterionMin = value;
                OnPropertyChanged(() => ReportsSelectedCriterionMin);
            }
        }

        private double _reportsSelectedCriterionAvg = Double.NaN;
        public double ReportsSelectedCriterionAvg
        {
            get { return _reportsSelectedCriterionAvg; }
            set
            {
                _reportsSelectedCriterionAvg = value;
                OnPropertyChanged(() => ReportsSelectedCriterionAvg);
            }
        }

        /// <summary>
        /// Lowest criterion among the reports whose overall robustness result equals the Pass
        /// resource string; NaN when none of them pass.
        /// </summary>
        private double _reportsSelectedCriterionMinPass = Double.NaN;
        public double ReportsSelectedCriterionMinPass
        {
            get { return _reportsSelectedCriterionMinPass; }
            set
            {
                _reportsSelectedCriterionMinPass = value;
                OnPropertyChanged(() => ReportsSelectedCriterionMinPass);
            }
        }

        /// <summary>
        /// One line of text with MAX, AVG, MIN and, when available, MIN PASS; it is empty when the
        /// summary selection is not a base function.
        /// </summary>
        private string _viewOverallCriterionSumary;
        public string ViewOverallCriterionSumary
        {
            get { return _viewOverallCriterionSumary; }
            set
            {
                _viewOverallCriterionSumary = value;
                OnPropertyChanged(() => ViewOverallCriterionSumary);
            }
        }


        /// <summary>
        /// Set only when InitFromIMOResults gets a path that exists; ShowSettings writes updated
        /// robustness parameters back to that file.
        /// </summary>
        private string _filePath = String.Empty;

        /// <summary>
        /// True when the results were opened as a saved file; ShowSettings then does not write
        /// settings back.
        /// </summary>
        private bool _isFileMode;
        private IMOResults _iMOResults;

        private IReportContainer _report_Container;

        /// <summary>
        /// Lazily cast from the results object and retried while still null; it stays null if the
        /// results do not implement IReportContainer, and saving as MCReport then does nothing.
        /// </summary>
        private IReportContainer ReportContainer {
            get {
                if (_report_Container == null)
                {
                    _report_Container = _iMOResults as IReportContainer;
                }

                return _report_Container;
            }
        }

        /// <summary>
        /// Leaves RBManager unset and Reports empty; InitFromStreamTest or InitFromIMOResults must
        /// run before anything that touches RBManager.
        /// </summary>
        public MatrixWFOReportVM() :
            base(null)
        {
            InitBase();
        }

        /// <summary>
        /// _isFileMode is stored before InitFromIMOResults because each child report receives it
        /// when it is built.
        /// </summary>
        public MatrixWFOReportVM(IMOResults helper, string filePath, bool isFileMode):
            base(null)
        {
            _isFileMode = isFileMode;
            
            InitBase();

            InitFromIMOResults(helper, filePath);
        }

        /// <summary>
        /// The collection and summary are created before their events are hooked, so every report
        /// added later gets its PropertyChanged handler through Reports_CollectionChanged.
        /// </summary>
        private void InitBase()
        {
            Reports = new ObservableCollection<WFOReportVM>();
            Reports.CollectionChanged += Reports_CollectionChanged;

            SummaryInfo = new ManagerSummaryInfo();
            SummaryInfo.PropertyChanged += SummaryInfo_PropertyChanged;
        }

        /// <summary>
        /// Builds a fixed 10 by 10 grid of 100 reports with no IWFOResultsHelper, each reading from
        /// the same reader in turn. Within an outer pass the second numeric argument starts at 25
        /// and grows by 5 per report (25 to 70). Each outer pass raises the first numeric argument
        /// by 5, from 10 to 55.
        /// </summary>
        public void InitFromStreamTest(StreamReader sr)
        {
            RBManager = new RobustnessManager(true, false, false);

            uint count = 10;
            uint start_totalRun = 10;
            uint start_OOS_Steps = 10;
            uint start_OOS_Steps_size = 25;
            for (uint i = 0; i < count; i++)
            {
                uint oos_step_size = start_OOS_Steps_size;
                for (uint j = 0; j < start_totalRun; j++)
                {
                    WFOReportVM report = new WFOReportVM((IWFOResultsHelper)null, this, true, RBManager, SummaryInfo, start_OOS_Steps, oos_step_size, j, i, Title, "");
                    report.InitFromStream(sr,null);
                    Reports.Add(report);

                    oos_step_size += 5;
                }
                start_OOS_Steps += 5;
            }

            // The summary choices are the distinct base functions found in the first report's
            // items.
            if (Reports.Any())
            {
                SummaryInfo.LoadBaseFunctions(Reports.First().WFOItems.Select(i => i.TypeBaseFunction).Distinct().ToArray());
            }
            // Subscribing in the RBManager setter does not run the handler, so it is called
            // directly to push the initial robustness state into the summary and every report.
            RBManager_PropertyChanged(null, null);
            ReportSelected = Reports.FirstOrDefault();
            ViewTableReports = GenerateTableReports();
        }

        /// <summary>
        /// Steps: an optional read of the file context, a robustness manager built from the saved
        /// parameters, one report per (run, OOS step) index pair, then selection, summary choices
        /// and table. A null helper leaves the view model empty.
        /// </summary>
        public void InitFromIMOResults(IMOResults helper, string filePath)
        {
            _iMOResults = helper;

            if (_iMOResults != null)
            {
                
                // The file context is read only when the path exists; otherwise _cInfo and
                // _filePath keep their current values.
                if (!string.IsNullOrWhiteSpace(filePath) && File.Exists(filePath)) {
                    _filePath = filePath;

                    _cInfo = new ContextInfo();

                    StrorageFactory factory = new StrorageFactory();
                    IFileStorage fileStg = factory.CreateFileStorage();

                    try
                    {
                        fileStg.OpenFile(filePath);

                        IContext ctx = fileStg.CreateContext();
                        IStorage istg = fileStg as IStorage;

                        // Walks down to the data series request node, where the ContextInfo values
                        // are stored by property name.
                        ctx.EnterContext("MCReport");
                        ctx.EnterContext("MOOptimizationReport");

                        // Cloned before descending further, so a second walk from the same level
                        // can reach the strategy properties for the currency.
                        IContext ctxChart = ctx.Clone("ChartContext");

                        ctx.EnterContext("ChartContext");
                        ctx.EnterContext("Chart_0");
                        ctx.EnterContext("Series_0");
                        ctx.EnterContext("DataSeries");
                        ctx.EnterContext("Request");

                        object obj = null;

                        // Each public ContextInfo property is loaded by its own name. A value the
                        // file lacks comes back null and leaves the property untouched. A value
                        // that Convert.ChangeType cannot convert throws, which ends the read at
                        // that property.
                        var pInfos = _cInfo.GetType().GetProperties();
                        foreach (var p in pInfos) {
                            istg.LoadProperty(ctx, p.Name, out obj);
                            if (obj != null) {
                                p.SetValue(_cInfo, Convert.ChangeType(obj, p.PropertyType), null);
                            }
                        }

                        ctxChart.EnterContext("Strategy");
                        ctxChart.EnterContext("StrategyHelper");
                        ctxChart.EnterContext("StrategyProperties");

                        // The strategy currency code is written to the process-wide GlobalSettings
                        // instance, not to this view model.
                        istg.LoadProperty(ctxChart, "Currency", out obj);
                        if (obj != null) {
                            int code = (int)Convert.ChangeType(obj, typeof(int));
                            ORWizard.Helper.GlobalSettings.Instance.CurrencyCode = code;
                        }
                    }
                    catch (Exception exc){
                        // Read errors are traced and swallowed; whatever was loaded before the
                        // failure stays in _cInfo, and the file is closed in finally either way.
                        Trace.TraceError("{0}\r{1}", exc.Message, exc.StackTrace);
                    }
                    finally { 
                        fileStg.CloseFile();
                    }

                    // Clearing the cache makes Title rebuild from the new context. This happens
                    // before the reports are created, so each of them receives the updated title.
                    _title = string.Empty;
                    OnPropertyChanged(() => Title);
                }

                // A fresh manager is built from the results' stored robustness parameter string,
                // and the RBManager setter hooks its events.
                RBManager = new RobustnessManager(_iMOResults.RobustenssPaprams, false, true, false, false);

                string strInfo = WFOReportVM.GetStrategyInfo(helper as IOptimizableSignalContainer);

                // The outer index runs over run counts and the inner one over OOS step counts, so
                // for example 3 runs and 4 steps give 12 reports. GetFWOReport also returns the
                // OOS size and start step for each pair.
                for (uint i = 0; i < _iMOResults.NumOfRunCount; i++) {
                    for (uint j = 0; j < _iMOResults.NumOOSStepsCount; j++) {
                        uint sizeOOS;
                        uint start_OOS_Steps = 0;
                        IWFOResultsHelper iWfo = (IWFOResultsHelper)_iMOResults.GetFWOReport((uint)i, (uint)j, out sizeOOS, out start_OOS_Steps);

                        WFOReportVM report = new WFOReportVM(iWfo, this, _isFileMode, RBManager, SummaryInfo, sizeOOS, (uint)start_OOS_Steps, (uint)j, (uint)i, Title, strInfo);
                        Reports.Add(report);
                    }
                }

                // The selection is set first because the summary's base functions are read from
                // the selected report's items.
                ReportSelected = Reports.FirstOrDefault();
                if (ReportSelected != null)
                {
                    SummaryInfo.LoadBaseFunctions(ReportSelected.WFOItems.Select(i => i.TypeBaseFunction).Distinct().ToArray());
                }
                // As in the stream path, the handler is called directly for the initial state. The
                // table is then rebuilt explicitly, because the handler regenerates it only when a
                // summary item is selected.
                RBManager_PropertyChanged(null, null);
                ViewTableReports = GenerateTableReports();
            }
        }

        /// <summary>
        /// Accepts any path whose extension contains "mcreport" in any letter case, loads it into a
        /// new results object and opens it in file mode; any other extension returns null.
        /// </summary>
        public static MatrixWFOReportVM FromFile(string filePath)
        {
            if (Path.GetExtension(filePath).ToLowerInvariant().Contains("mcreport"))
            {
                CMOOptimizationResults res = new CMOOptimizationResults();
                res.LoadMCReport(filePath);

                return new MatrixWFOReportVM(res as IMOResults, filePath, true);
            }

            return null;
        }

        /// <summary>
        /// Each cell lookup uses SingleOrDefault, so every (run count, OOS size) pair must belong
        /// to at most one report; a second match throws. Cells with no report show the None
        /// resource. Each report that is found also has its SelectedCriterionTextFormat and
        /// SelectedCriterionValue refreshed here, and the statistics below read those values.
        /// </summary>
        private DataTable GenerateTableReports()
        {
            DataTable dt = new DataTable();

            if (Reports != null && Reports.Any())
            {
                // For example, run counts {20, 10} and OOS sizes {30, 25} give the columns "10"
                // and "20", and rows for 25 then 30.
                var cols = Reports.Select(r => r.PlainCountRuns).Distinct().OrderBy(r => r).ToArray();
                var rows = Reports.Select(r => r.PlainSizeOOS).Distinct().OrderBy(r => r).ToArray();

                foreach (var col in cols)
                {
                    dt.Columns.Add(string.Format("{0}", col));
                }

                foreach (var oos in rows)
                {
                    DataRow row = dt.NewRow();

                    foreach (var run in cols)
                    {
                        var r = Reports.SingleOrDefault(r1 => r1.PlainCountRuns == run && r1.PlainSizeOOS == oos);
                        string cellValue = Properties.Resources.None;

                        if (r != null)
                        {
                            string val_str = "";
                            double val;

                            r.UpdateSelectedCriterion(out val, out val_str, null);
                            r.SelectedCriterionTextFormat = val_str;
                            r.SelectedCriterionValue = val;
                            cellValue = r.SelectedCriterionTextFormat;
                        }

                        row[string.Format("{0}", run)] = cellValue;
                    }

                    dt.Rows.Add(row);
                }

                // NaN values are skipped so one missing criterion does not turn the max, min and
                // average into NaN; for example 2, NaN and 4 give max 4, min 2 and average 3.
                var arrDouble = Reports.Where(r => !Double.IsNaN(r.SelectedCriterionValue)).Select(r => r.SelectedCriterionValue).ToArray();

                ReportsSelectedCriterionMax = arrDouble.Any() ? arrDouble.Max() : Double.NaN;
                ReportsSelectedCriterionMin = arrDouble.Any() ? arrDouble.Min() : Double.NaN;
                ReportsSelectedCriterionAvg = arrDouble.Any() ? arrDouble.Sum() / arrDouble.Length : Double.NaN;

                // The pass test compares strings with the localized Pass resource.
                if (Reports.Any(r => r.OverallRobustnessResult==Properties.Resources.Pass)) {
                    ReportsSelectedCriterionMinPass = Reports.Where(r => r.OverallRobustnessResult == Properties.Resources.Pass).Select(r => r.SelectedCriterionValue).Min();
                }
                else {
                    ReportsSelectedCriterionMinPass = Double.NaN;
                }
                
                // The first report's OOS column for the selected base function supplies the number
                // format for the summary; without such a column the values are rounded to two
                // decimals.
                WFOReport.Model.WFOColumn col_sel = null;
                if (Reports.Any() && Reports.First().WFOItems.Any() && SummaryInfo.SelectedItem!=null && SummaryInfo.SelectedItem.TypeSummaryInfoItem == WFOReport.Enums.TypeSummaryInfoItems.BaseFunction) {
                    
                    col_sel = Reports.First().WFOItems.SingleOrDefault(wfI => wfI.TypeWFOData == WFOReport.Enums.TypeWFOData.OOS && wfI.TypeBaseFunction == (TypeBaseFunctions)SummaryInfo.SelectedItem.Tag);
                }

                // The MIN PASS part is added only when at least one report passed, so its value is
                // not NaN.
                string sumary = SummaryInfo.SelectedItem==null || SummaryInfo.SelectedItem.TypeSummaryInfoItem!=WFOReport.Enums.TypeSummaryInfoItems.BaseFunction ? 
                    string.Empty :
                    string.Format("{0} {1}     {2} {3}     {4} {5}{6}",
                        Properties.Resources.Max.ToUpperInvariant(), col_sel!=null ? col_sel.GetValueToStringFormat(ReportsSelectedCriterionMax) : Math.Round(ReportsSelectedCriterionMax, 2).ToString(),
                        Properties.Resources.Avg.ToUpperInvariant(), col_sel != null ? col_sel.GetValueToStringFormat(ReportsSelectedCriterionAvg) : Math.Round(ReportsSelectedCriterionAvg, 2).ToString(),
                        Properties.Resources.Min.ToUpperInvariant(), col_sel != null ? col_sel.GetValueToStringFormat(ReportsSelectedCriterionMin) : Math.Round(ReportsSelectedCriterionMin, 2).ToString(),
                        !Double.IsNaN(ReportsSelectedCriterionMinPass) ? string.Format("     {0} {1}", Properties.Resources.MinPass, col_sel != null ? col_sel.GetValueToStringFormat(ReportsSelectedCriterionMinPass) : Math.Round(ReportsSelectedCriterionMinPass, 2).ToString()) : ""
                    );
                // Assigned only when reports exist, so an empty collection leaves the previous
                // summary text in place.
                ViewOverallCriterionSumary = sumary;
            }

            return dt;
        }

        /// <summary>
        /// Joins the window title resource, data feed, symbol, exchange and resolution with spaces
        /// and appends the local time as yyyyMMdd-HHmmss. It then strips * | \ : " &lt; &gt; ? /,
        /// which Windows does not allow in file names. For example, feed "F" and symbol "AB" give
        /// "&lt;title&gt; F AB &lt;timestamp&gt;".
        /// </summary>
        public static string MakeDefaultFileName(ContextInfo cInfo)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Properties.Resources.TitleMainMatrixWindow).Append(" ");
            if (cInfo != null) {
                if (!string.IsNullOrWhiteSpace(cInfo.DataFeed))
                {
                    sb.Append(cInfo.DataFeed).Append(" ");
                }
                if (!string.IsNullOrWhiteSpace(cInfo.Symbol))
                {
                    sb.Append(cInfo.Symbol).Append(" ");
                }

                if (!string.IsNullOrWhiteSpace(cInfo.Exchange))
                {
                    sb.Append(cInfo.Exchange).Append(" ");
                }

                if (!string.IsNullOrWhiteSpace(cInfo.ResolutionSizeId) && !string.IsNullOrWhiteSpace(cInfo.ResolutionName))
                {
                    sb.Append(cInfo.ResolutionSizeId).Append(" ").Append(cInfo.ResolutionName).Append(" ");
                }
            }

            sb.Append(DateTime.Now.ToString("yyyyMMdd-HHmmss"));
            return sb.ToString().Trim().Replace("*", "").Replace("|", "").Replace("\\", "").Replace(":", "").Replace("\"", "").Replace("<", "").Replace(">", "").Replace("?", "").Replace("/", "");
        }

        public void SaveContent_Executed()
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.FileName = MakeDefaultFileName(_cInfo);

            // The filter order fixes the indexes: entry 1 is the MCReport type and entry 2 is CSV,
            // and the FilterIndex tests below rely on this.
            dlg.Filter = "";
            dlg.Filter = string.Format("{0}|*.MCReport", Properties.Resources.FileFilter_MCReport);
            dlg.Filter += string.Format("|{0}|*.csv", Properties.Resources.FileFilter_csv);
            dlg.DefaultExt = ".MCReport";

            UseDefaultExtAsFilterIndex(dlg);

            dlg.AddExtension = true;

            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                // FilterIndex is 1-based and matches the order in which the filter was built
                // above.
                if (dlg.FilterIndex == 1)
                {
                    SaveAsMCReport(dlg.FileName);
                }
                else if (dlg.FilterIndex == 2)
                {
                    // The CSV export covers only the selected report, not the whole grid.
                    SaveAsCSV(dlg.FileName);
                }
            }
        }

        /// <summary>
        /// Reads Filter as alternating description|pattern pairs, so patterns sit at odd positions,
        /// and a match at position i maps to the 1-based FilterIndex 1 + (i - 1) / 2. For example,
        /// "Text|*.txt|Data|*.csv" with DefaultExt "csv" matches "*.csv" at i = 3, giving
        /// FilterIndex 2. No match leaves FilterIndex unchanged.
        /// </summary>
        public static void UseDefaultExtAsFilterIndex(Microsoft.Win32.FileDialog dialog)
        {

            string defaultExt = "*." + dialog.DefaultExt;

            string filter = dialog.Filter;
            string[] filters = filter.Split('|');
            for (int i = 1; i < filters.Length; i += 2)
            {
                if (filters[i] == defaultExt)
                {
                    dialog.FilterIndex = 1 + (i - 1) / 2;

                    return;
                }
            }
        }

        /// <summary>
        /// Saves the whole results container, not only the visible grid.
        /// </summary>
        public void SaveAsMCReport(string fileName)
        {
            if (ReportContainer != null)
            {
                ReportContainer.SaveMCReport(fileName);
            }
        }

        public void SaveAsCSV(string fileName)
        {
            if (ReportSelected != null)
            {
                ReportSelected.SaveAsCSV(fileName);
            }
        }

        /// <summary>
        /// The robustness settings are serialized before the dialog opens, so a cancel can roll
        /// back the edits made live inside it.
        /// </summary>
        private void ShowSettings(Window owner, int tabSelect)
        {
            string strRR = RBManager.Save(RBManager.AllUserCriterionsIsSelected);
            SettingsVM aspVM = new SettingsVM(this);
            SettingsView aspView = new SettingsView(aspVM);
            aspView.Owner = owner;
            aspView.TabSelected = tabSelect;

            bool? showDlg = aspView.ShowDialog();
            if (showDlg != true)
            {
                // The handler is detached during the restore so the refresh does not run from
                // inside the load; a single direct call follows.
                RBManager.PropertyChanged -= RBManager_PropertyChanged;
                RBManager.LoadByStringFormat(strRR, false, true);
                RBManager.PropertyChanged += RBManager_PropertyChanged;

                RBManager_PropertyChanged(null, null);
            }
            else
            {
                // On accept, the settings are written into the source file only for results opened
                // from a path outside file mode.
                if (!_isFileMode && !string.IsNullOrWhiteSpace(_filePath) && _iMOResults != null && ReportContainer != null)
                {
                    _iMOResults.RobustenssPaprams = RBManager.Save(RBManager.AllUserCriterionsIsSelected);
                    ReportContainer.SaveMCReport(_filePath);
                }
            }
        }

        /// <summary>
        /// Only a change of SelectedItem to a non-null item rebuilds the grid; every other property
        /// change is ignored.
        /// </summary>
        private void SummaryInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ManagerSummaryInfo sInfo = sender as ManagerSummaryInfo;

            if (sInfo != null)
            {
                if (e.PropertyName == BrineLia.Notify.GetPropertyName(() => sInfo.SelectedItem))
                {
                    if (sInfo.SelectedItem!=null) {
                        ViewTableReports = GenerateTableReports();
                    }
                }
            }
        }

        /// <summary>
        /// Re-entrance flag for WFOReportVM_PropertyChanged, set while view flags are copied
        /// between reports.
        /// </summary>
        private bool synkReportsChange;
        private void Reports_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Removed reports are detached only when their isPropertyChanged check is true, while
            // added ones are always attached, so every report in Reports forwards its changes
            // here.
            if (e.OldItems != null && e.OldItems.Count > 0)
            {
                foreach (WFOReportVM report in e.OldItems)
                {
                    if (report.isPropertyChanged)
                    {
                        report.PropertyChanged -= WFOReportVM_PropertyChanged;
                    }
                }
            }

            if (e.NewItems != null && e.NewItems.Count > 0)
            {
                foreach (WFOReportVM report in e.NewItems)
                {
                    report.PropertyChanged += WFOReportVM_PropertyChanged;
                }
            }
        }

        private void WFOReportVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Copying a flag to another report raises that report's PropertyChanged, which comes
            // back here; the flag makes those nested calls return at once instead of fanning out
            // again.
            if (synkReportsChange) { return; }

            synkReportsChange = true;

            WFOReportVM report = sender as WFOReportVM;
            if (report != null)
            {
                // Only these five view toggles are mirrored; any other report property change
                // passes through untouched.
                if (e.PropertyName == BrineLia.Notify.GetPropertyName(() => report.IsShowDates) ||
                    e.PropertyName == BrineLia.Notify.GetPropertyName(() => report.IsShowIS) ||
                    e.PropertyName == BrineLia.Notify.GetPropertyName(() => report.IsShowOOS) ||
                    e.PropertyName == BrineLia.Notify.GetPropertyName(() => report.IsShowSingleInput) ||
                    e.PropertyName == BrineLia.Notify.GetPropertyName(() => report.IsShowSummary))
                {
                    foreach (WFOReportVM r in Reports)
                    {
                        if (r != report)
                        {
                            // Values are written only when they differ, so reports that already
                            // match raise no change events.
                            if (r.IsShowDates != report.IsShowDates)
                            {
                                r.IsShowDates = report.IsShowDates;
                            }
                            if (r.IsShowIS != report.IsShowIS)
                            {
                                r.IsShowIS = report.IsShowIS;
                            }
                            if (r.IsShowOOS != report.IsShowOOS)
                            {
                                r.IsShowOOS = report.IsShowOOS;
                            }
                            if (r.IsShowSingleInput != report.IsShowSingleInput)
                            {
                                r.IsShowSingleInput = report.IsShowSingleInput;
                            }
                            if (r.IsShowSummary != report.IsShowSummary)
                            {
                                r.IsShowSummary = report.IsShowSummary;
                            }
                        }
                    }
                }
            }

            synkReportsChange = false;
        }

        /// <summary>
        /// Runs from the manager's events and from direct calls with null arguments; it ignores
        /// both arguments.
        /// </summary>
        private void RBManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // SummaryInfo's handler is detached while the robustness criteria load, so summary
            // changes during the load do not rebuild the grid; one call at the end rebuilds it
            // once for the final selection.
            SummaryInfo.PropertyChanged -= SummaryInfo_PropertyChanged;

            SummaryInfo.LoadRobustness(RBManager.AllUserCriterionsIsSelected);

            foreach (WFOReportVM report in Reports)
            {
                report.OnChangeRobustnessInfo();
            }

            SummaryInfo.PropertyChanged += SummaryInfo_PropertyChanged;

            SummaryInfo_PropertyChanged(SummaryInfo, new PropertyChangedEventArgs(Notify.GetPropertyName<SummaryInfoItem>(() => SummaryInfo.SelectedItem)));
        }

        #region Commands

        public System.Windows.Input.ICommand SaveContentCommand
        {
            // Each read creates a new BaseCommand instance.
            get { return new BaseCommand(() => SaveContent_Executed()); }
        }

        public System.Windows.Input.ICommand ShowSettingsCommand
        {
            // The command parameter is used as the dialog owner window; a parameter that is not a
            // Window gives a null owner.
            get { return new BaseCommand((x) => ShowSettings(x as Window, 0)); }
        }
        public System.Windows.Input.ICommand ShowSettingsTabRobustnessCommand
        {
            get { return new BaseCommand((x) => ShowSettings(x as Window, 0)); }
        }
        #endregion Commands

        /// <summary>
        /// Detaches the collection handler before disposing and clearing the children, disposes the
        /// summary, releases the COM references held for the results and the cast container, and
        /// disposes the robustness manager.
        /// </summary>
        public override void Dispose()
        {
            if (Reports != null) {
                Reports.CollectionChanged -= Reports_CollectionChanged;
                foreach (WFOReportVM r in Reports)
                {
                    r.Dispose();
                }
                Reports.Clear();
            }

            if (SummaryInfo != null) {
                if (SummaryInfo.isPropertyChanged)
                {
                    SummaryInfo.PropertyChanged -= SummaryInfo_PropertyChanged;
                }
                SummaryInfo.Dispose();
            }

            
            BrineLia.COMUtils.ReleaseComRef(_iMOResults);

            BrineLia.COMUtils.ReleaseComRef(_report_Container);

            if (RBManager != null)
            {
                RBManager.Dispose();
            }
        }
    }
}
