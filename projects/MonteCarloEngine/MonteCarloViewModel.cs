using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using BrineLia;
using BrineLia.SyraRia;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlotExtensions.Series;
using Timer = System.Threading.Timer;

namespace MonteCarloEngine
{
    /// <summary>One row of the shuffled (ABCD) analysis table.</summary>
    public class StatisticRow
    {
        public string Name { get; set; }
        public double Value { get; set; }
    }

    /// <summary>One percentile row of the distributed (AABB) analysis table: the value each statistic reaches at Percent.</summary>
    public class DistributionRow
    {
        public uint Percent { get; set; }
        public double[] Values { get; set; } // by StatisticsType
    }

    /// <summary>
    /// View-model of MonteCarloAnalysisWnd: the base equity curve, the shuffled and distributed simulations (generated
    /// in the background by CurvesStorage and picked up by a timer), their graphs and tables, save and copy.
    /// Holds no WPF type, so the analysis runs where WPF is absent; only PNG/clipboard output reaches WPF.
    /// </summary>
    public class MonteCarloViewModel : Notify
    {
        public enum SaveAsType
        {
            eSaveAsPNG,
            eSaveAsCSV,
            eSaveAsXLS
        }

        public static readonly string[] StatisticsNames =
        {
            "Net Profit", "Avg Trade Profit", "Max Drawdown", "Max Sequential Wins", "Max Sequential Losses",
            "Gross Profit", "Gross Loss", "Profit Factor"
        };

        private const int default_simulations = 1000;
        private const int image_width = 1024;
        private const int image_height = 768;
        private const int check_period_ms = 100;

        private readonly object m_sync = new object();
        private Timer m_timer;
        private EquityCurve m_baseCurve;
        private CurvesStorage m_storageS;
        private CurvesStorage m_storageD;
        private Dictionary<uint, double>[] m_distribution;
        private int m_selectedTab;
        private bool m_graphMode = true;
        private bool m_summaryVisible = true;
        private bool m_runSEnabled = true;
        private bool m_runDEnabled = true;
        private int m_progressS;
        private int m_progressD;
        private List<StatisticRow> m_shuffledRows;
        private List<DistributionRow> m_distributionRows;
        private StatisticsType m_selectedStatistics = StatisticsType.eByProfit;

        public MonteCarloViewModel()
        {
            SettingsS = new AnalysisSettings(default_simulations, 1.0);
            SettingsD = new AnalysisSettings(default_simulations, 1.0);
            Controller = new Chart2DViewController();
            GraphModel = new PlotModel();
            ShuffledModel = new PlotModel();
            DistributedModel = new PlotModel();
        }

        #region *** Properties ***
        public string CurrencySign { get; set; }

        public EquityCurve BaseEquityCurve
        {
            get { return m_baseCurve; }
            set
            {
                // A new base curve redraws the base graph and drops both simulations, which were
                // generated from the previous curve.
                m_baseCurve = value;
                fill_curves(GraphModel, null, "Trade #");
                ResetS();
                ResetD();
                OnPropertyChanged("BaseEquityCurve");
                OnPropertyChanged("CopyEnabled");
            }
        }

        public AnalysisSettings SettingsS { get; private set; }
        public AnalysisSettings SettingsD { get; private set; }

        public PlotController Controller { get; private set; }
        public PlotModel GraphModel { get; private set; }
        public PlotModel ShuffledModel { get; private set; }
        public PlotModel DistributedModel { get; private set; }

        public int SelectedTab
        {
            get { return m_selectedTab; }
            set { m_selectedTab = value; OnPropertyChanged("SelectedTab"); OnPropertyChanged("CopyEnabled"); }
        }

        /// <summary>The analysis tabs show their graph (true) or their table (false).</summary>
        public bool GraphMode
        {
            get { return m_graphMode; }
            set { m_graphMode = value; OnPropertyChanged("GraphMode"); }
        }

        public bool SummaryVisible
        {
            get { return m_summaryVisible; }
            set { m_summaryVisible = value; OnPropertyChanged("SummaryVisible"); }
        }

        public bool RunSEnabled
        {
            get { return m_runSEnabled; }
            set { m_runSEnabled = value; OnPropertyChanged("RunSEnabled"); }
        }

        public bool RunDEnabled
        {
            get { return m_runDEnabled; }
            set { m_runDEnabled = value; OnPropertyChanged("RunDEnabled"); }
        }

        public int ProgressS
        {
            get { return m_progressS; }
            private set { m_progressS = value; OnPropertyChanged("ProgressS"); }
        }

        public int ProgressD
        {
            get { return m_progressD; }
            private set { m_progressD = value; OnPropertyChanged("ProgressD"); }
        }

        /// <summary>Drawdown statistics of the shuffled curves (null until they are ready).</summary>
        public List<StatisticRow> ShuffledRows
        {
            get { return m_shuffledRows; }
            private set { m_shuffledRows = value; OnPropertyChanged("ShuffledRows"); OnPropertyChanged("CopyEnabled"); }
        }

        /// <summary>Percentile table of the distributed curves (null until they are ready).</summary>
        public List<DistributionRow> DistributionRows
        {
            get { return m_distributionRows; }
            private set { m_distributionRows = value; OnPropertyChanged("DistributionRows"); OnPropertyChanged("CopyEnabled"); }
        }

        /// <summary>The statistic whose distribution the distributed graph shows.</summary>
        public StatisticsType SelectedStatistics
        {
            get { return m_selectedStatistics; }
            set
            {
                m_selectedStatistics = value;
                // The timer callback replaces m_distribution under m_sync.
                lock (m_sync)
                    fill_distribution_graph();
                OnPropertyChanged("SelectedStatistics");
            }
        }

        public bool CopyEnabled
        {
            get
            {
                // The tab index is read as an AnalysisType value, so the tab order follows that
                // enum.
                switch ((AnalysisType)SelectedTab)
                {
                    case AnalysisType.eShuffled:
                        return ShuffledRows != null;
                    case AnalysisType.eDistributed:
                        return DistributionRows != null;
                    default:
                        return m_baseCurve != null;
                }
            }
        }
        #endregion

        #region *** Analysis ***
        public void ResetS()
        {
            lock (m_sync)
            {
                // The storage is cleared under m_sync so check_progress cannot build rows from the
                // discarded storage. The rows go back to null so the next run's rows get built.
                m_storageS = null;
                fill_curves(ShuffledModel, null, "Trade #");
            }
            ProgressS = 0;
            ShuffledRows = null;
        }

        public void ResetD()
        {
            lock (m_sync)
            {
                m_storageD = null;
                // The distribution is dropped together with its storage, so the graph shows axes
                // only.
                m_distribution = null;
                fill_distribution_graph();
            }
            ProgressD = 0;
            DistributionRows = null;
        }

        /// <summary>Starts the shuffled ("ABCD") simulations: the base trades in random order.</summary>
        public void GenerateShuffled()
        {
            if (m_baseCurve == null)
                return;
            // The storage gets its own settings object, built from the current values of
            // SettingsS.
            lock (m_sync)
                m_storageS = new CurvesStorage(AnalysisType.eShuffled, new AnalysisSettings(SettingsS.NumberOfSimulations, SettingsS.NumberOfTrades), m_baseCurve);
        }

        /// <summary>Starts the distributed ("AABB") simulations: trades drawn from the base trades with replacement.</summary>
        public void GenerateDistributed()
        {
            if (m_baseCurve == null)
                return;
            lock (m_sync)
                m_storageD = new CurvesStorage(AnalysisType.eDistributed, new AnalysisSettings(SettingsD.NumberOfSimulations, SettingsD.NumberOfTrades), m_baseCurve);
        }

        /// <summary>Watches the running simulations; when one is complete, builds its graph and table.</summary>
        public void CheckAnalysisGraphics()
        {
            lock (m_sync)
            {
                // Only one timer exists at a time. It starts at once, runs every check_period_ms
                // on a pool thread, and is disposed by check_progress when nothing is pending, so
                // call this again after each Generate.
                if (m_timer == null)
                    m_timer = new Timer(check_progress, null, 0, check_period_ms);
            }
        }

        /// <summary>
        /// This runs on a timer thread, so the property-change notifications raised here and in the
        /// build methods come from that thread.
        /// </summary>
        private void check_progress(object state)
        {
            int progressS, progressD;
            bool pending = false;
            // Callbacks can overlap when a build outlasts the period. m_sync serializes them, and
            // the null row check means each storage is built only once.
            lock (m_sync)
            {
                progressS = m_storageS != null ? m_storageS.Progress : 0;
                progressD = m_storageD != null ? m_storageD.Progress : 0;
                if (m_storageS != null && m_shuffledRows == null)
                {
                    // A run is complete once Progress reaches NumberOfSimulations.
                    if (progressS >= m_storageS.Settings.NumberOfSimulations)
                        build_shuffled(m_storageS);
                    else
                        pending = true;
                }
                if (m_storageD != null && m_distributionRows == null)
                {
                    if (progressD >= m_storageD.Settings.NumberOfSimulations)
                        build_distributed(m_storageD);
                    else
                        pending = true;
                }
                // "Nothing pending" also covers having no storage at all, so the timer stops until
                // the next CheckAnalysisGraphics.
                if (!pending && m_timer != null)
                {
                    m_timer.Dispose();
                    m_timer = null;
                }
            }
            // Progress is published outside the lock, so these PropertyChanged handlers do not run
            // while m_sync is held.
            ProgressS = progressS;
            ProgressD = progressD;
        }

        private void build_shuffled(CurvesStorage storage)
        {
            var statistics = new MonteCarloStatistics(storage);
            fill_curves(ShuffledModel, storage, "Trade #");
            ShuffledRows = new List<StatisticRow>
            {
                new StatisticRow { Name = "Max Drawdown", Value = statistics.MaxEquityDrawdown },
                new StatisticRow { Name = "Min Drawdown", Value = statistics.MinEquityDrawdown },
                new StatisticRow { Name = "Avg Drawdown", Value = statistics.AvgEquityDrawdown }
            };
        }

        private void build_distributed(CurvesStorage storage)
        {
            // There is one percentile map per statistic, indexed by the StatisticsType value in
            // StatisticsNames order.
            var distribution = new Dictionary<uint, double>[StatisticsNames.Length];
            for (int i = 0; i < distribution.Length; i++)
                distribution[i] = new MonteCarloStatistics((StatisticsType)i, ref storage).GetPoints();
            m_distribution = distribution;
            fill_distribution_graph();
            // Rows take the percentiles of the first statistic. Every other statistic must hold
            // the same keys, or d[k] throws KeyNotFoundException.
            DistributionRows = distribution[0].Keys.OrderBy(k => k)
                .Select(k => new DistributionRow { Percent = k, Values = distribution.Select(d => d[k]).ToArray() })
                .ToList();
        }
        #endregion

        #region *** Graphs ***
        private string value_title(string name)
        {
            return string.IsNullOrEmpty(CurrencySign) ? name : name + " (" + CurrencySign + ")";
        }

        private void set_axes(PlotModel model, string xTitle, string yTitle)
        {
            model.Axes.Clear();
            model.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom, Title = xTitle, MajorGridlineStyle = LineStyle.Dot });
            model.Axes.Add(new LinearAxis { Position = AxisPosition.Left, Title = yTitle, MajorGridlineStyle = LineStyle.Dot });
        }

        /// <summary>The simulated curves in grey under the base curve.</summary>
        private void fill_curves(PlotModel model, CurvesStorage storage, string xTitle)
        {
            // Series and axes change under the model's SyncRoot, the lock OxyPlot takes while
            // rendering; the redraw is requested after the lock is released.
            lock (model.SyncRoot)
            {
                model.Series.Clear();
                set_axes(model, xTitle, value_title("Equity"));
                if (storage != null)
                    foreach (EquityCurve curve in storage)
                        curve.AddOnChart(model);
                if (m_baseCurve != null)
                    m_baseCurve.AddOnChart(model, OxyColors.Blue, "Base Equity");
            }
            // The argument is true because the series data changed, so the plot refreshes its data
            // before drawing.
            model.InvalidatePlot(true);
        }

        /// <summary>The selected statistic by percentile, its median marked.</summary>
        private void fill_distribution_graph()
        {
            string name = StatisticsNames[(int)m_selectedStatistics];
            lock (DistributedModel.SyncRoot)
            {
                DistributedModel.Series.Clear();
                // Win and loss counts and the profit factor have no currency, so their axis title
                // gets no currency sign.
                set_axes(DistributedModel, "Percent", m_selectedStatistics == StatisticsType.eByMaxSeqWins ||
                    m_selectedStatistics == StatisticsType.eByMaxSeqLosses || m_selectedStatistics == StatisticsType.eByProfitFactor ? name : value_title(name));
                if (m_distribution != null)
                {
                    var series = new ExtLineSeries { Title = name, Color = OxyColors.Blue };
                    foreach (var point in m_distribution[(int)m_selectedStatistics].OrderBy(p => p.Key))
                    {
                        series.Points.Add(new DataPoint(point.Key, point.Value));
                        // Percentile 50, the median, gets a red dashed marker.
                        if (point.Key == 50)
                            series.PointsSubTotal.Add(new SubTotalExtLineSeries { Point = new DataPoint(point.Key, point.Value), Pen = new OxyPen(OxyColors.Red, 1, LineStyle.Dash) });
                    }
                    DistributedModel.Series.Add(series);
                }
            }
            DistributedModel.InvalidatePlot(true);
        }

        private PlotModel model_of(AnalysisType type)
        {
            switch (type)
            {
                case AnalysisType.eShuffled:
                    return ShuffledModel;
                case AnalysisType.eDistributed:
                    return DistributedModel;
                default:
                    return GraphModel;
            }
        }

        public void ResetScales(AnalysisType type)
        {
            PlotModel model = model_of(type);
            // Only the axes change, so the plot is redrawn without updating its data.
            model.ResetAllAxes();
            model.InvalidatePlot(false);
        }

        public void ResetScaleGrafModel()
        {
            ResetScales(AnalysisType.eBaseCurve);
        }
        #endregion

        #region *** Save and copy ***
        /// <summary>The table of the selected analysis tab: a header row, then rows of numbers.</summary>
        public List<object[]> GetTable()
        {
            var table = new List<object[]>();
            // The table is empty when the selected tab has no ready results; the base-curve tab
            // always gives an empty table.
            if ((AnalysisType)SelectedTab == AnalysisType.eShuffled && ShuffledRows != null)
            {
                table.Add(new object[] { "Statistic", value_title("Value") });
                table.AddRange(ShuffledRows.Select(r => new object[] { r.Name, r.Value }));
            }
            else if ((AnalysisType)SelectedTab == AnalysisType.eDistributed && DistributionRows != null)
            {
                table.Add(new object[] { "Percent" }.Concat(StatisticsNames).ToArray());
                // Percent is written as a double, like the other numeric cells.
                table.AddRange(DistributionRows.Select(r => new object[] { (double)r.Percent }.Concat(r.Values.Cast<object>()).ToArray()));
            }
            return table;
        }

        private string table_text(string separator, CultureInfo culture)
        {
            return string.Join(Environment.NewLine, GetTable().Select(row =>
                string.Join(separator, row.Select(cell => Convert.ToString(cell, culture))))) + Environment.NewLine;
        }

        public void SaveAs(string fileName, SaveAsType type)
        {
            switch (type)
            {
                case SaveAsType.eSaveAsPNG:
                    save_png(fileName);
                    break;
                case SaveAsType.eSaveAsCSV:
                    File.WriteAllText(fileName, table_text(",", CultureInfo.InvariantCulture));
                    break;
                case SaveAsType.eSaveAsXLS:
                    save_excel(fileName);
                    break;
            }
        }

        private void save_png(string fileName)
        {
            OxyPlot.Wpf.PngExporter.Export(model_of((AnalysisType)SelectedTab), fileName, image_width, image_height, OxyColors.White);
        }

        /// <summary>Writes the table through Excel (its presence is what offers .xls/.xlsx): xlWorkbookNormal or xlOpenXMLWorkbook.</summary>
        private void save_excel(string fileName)
        {
            List<object[]> table = GetTable();
            // The column count is that of the longest row, or 0 for an empty table; cells past the
            // end of shorter rows stay null.
            int columns = table.Select(r => r.Length).DefaultIfEmpty(0).Max();
            var cells = new object[table.Count, columns];
            for (int r = 0; r < table.Count; r++)
                for (int c = 0; c < table[r].Length; c++)
                    cells[r, c] = table[r][c];
            // This is late-bound COM: without a registered Excel, GetTypeFromProgID gives null and
            // CreateInstance throws.
            dynamic excel = Activator.CreateInstance(Type.GetTypeFromProgID("Excel.Application"));
            try
            {
                // This keeps SaveAs from prompting when the file already exists.
                excel.DisplayAlerts = false;
                dynamic book = excel.Workbooks.Add();
                dynamic sheet = book.Worksheets[1];
                // An empty table writes no range.
                if (table.Count > 0)
                    sheet.Range(sheet.Cells[1, 1], sheet.Cells[table.Count, columns]).Value2 = cells;
                // A file ending in .xls gets the first format number; any other extension gets the
                // second.
                book.SaveAs(fileName, string.Equals(Path.GetExtension(fileName), ".xls", StringComparison.OrdinalIgnoreCase) ? -4143 : 51);
                book.Close(false);
            }
            finally
            {
                // Excel is asked to quit even when saving fails, so the instance started here is
                // not left running on error.
                excel.Quit();
            }
        }

        public void CopyToClipboard()
        {
            // The WPF clipboard takes the bitmap and the Windows Forms clipboard takes the text;
            // both need an STA thread.
            System.Windows.Clipboard.SetImage(OxyPlot.Wpf.PngExporter.ExportToBitmap(model_of((AnalysisType)SelectedTab), image_width, image_height, OxyColors.White));
        }

        public void CopyToClipboardTable()
        {
            System.Windows.Forms.Clipboard.SetText(table_text("\t", CultureInfo.CurrentCulture));
        }
        #endregion
    }
}
