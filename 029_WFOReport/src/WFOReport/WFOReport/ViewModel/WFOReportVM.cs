/*
 * Turns WFO run results into an ordered list of typed columns and a DataTable for a report grid,
 * and computes the derived figures and commands around that grid. Results arrive from an
 * IWFOResultsHelper (directly, or through FromFile), from CSV text or from a stream. Each loader
 * builds WFOColumn objects tagged with a TypeWFOData kind and ends in init, which refreshes
 * summary and robustness state, clears cached values and rebuilds WFOTable. Derived values are
 * computed on first read from non-forecast column values and cached until their setters reset
 * them. Display flags load lazily from the registry and are saved back in Dispose.
 */
#region using

using ORWizard.Checks3;
using ORWizard.Helper;
using ORWizard.Helper.Commands;
using ORWizard.Model;
using ORWizard.Robustness.Enums;
using ORWizard.Robustness.Model;
using ORWizard.Robustness.ViewModel;
using Optimization;
using OptimizeManager.interop;
using ORVProxyInterface.Interop;
using ProductPathInfo;
using BrineLia;
using BrineLia.SimplesWinForms;
using BrineLia.SyraRia;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using WFOReport.Enums;
using WFOReport.Helper;
using WFOReport.Model;
using WFOReport.Properties;
using WFOReport.View;
using COMUtils = BrineLia.COMUtils;
using MessageBox = System.Windows.MessageBox;
using RegHelpers = BrineLia.RegHelpers;

#endregion using

namespace WFOReport.ViewModel
{
    /// <summary>
    /// Kept out of COM exposure; the COM references this model holds are released in Dispose.
    /// </summary>
    [ComVisible(false)]
    public class WFOReportVM : BaseViewModel, ICustomDataGridView
    {
        #region private fields
        /// <summary>
        /// Ordered columns of the report. The order carries meaning: the helper loader fills values
        /// by a running column index, and the CSV and stream loaders fill them by field position.
        /// Columns and values must therefore be added in the same sequence.
        /// </summary>
        private ObservableCollection<WFOColumn> _wfoItems;
        /// <summary>
        /// Empty or whitespace means Title rebuilds itself from _cInfo on its next read. An
        /// explicit title passed to InitFromIWFOResults is kept as given.
        /// </summary>
        private string _title = "";

        /// <summary>
        /// Null until first read; the getters then load the value from the registry and cache it,
        /// and Dispose writes the current values back.
        /// </summary>
        private bool? _isShowIS;
        private bool? _isShowOOS;
        private bool? _isShowSingleInput;
        private bool? _isShowSummary;
        private bool? _isShowDates;

        /// <summary>
        /// Chart context that InitFromIWFOResults reads by reflection from a report file; it feeds
        /// Title and the default save file name.
        /// </summary>
        private ContextInfo _cInfo = new ContextInfo();
        /// <summary>
        /// Set only when InitFromIWFOResults reads context from an existing file and no explicit
        /// title was given; ShowSettings saves the report back to this path.
        /// </summary>
        private string _filePath = string.Empty;
        /// <summary>
        /// True for reports opened from a file. It makes IsPortfolio and IsForecastApply false and
        /// stops ShowSettings from saving back.
        /// </summary>
        private bool _isFileMode;

        /// <summary>
        /// Position and run metadata passed in by the matrix constructor; in this class they are
        /// only stored and announced through property change.
        /// </summary>
        private uint _indexCol;
        private uint _indexRow;
        private uint _plainCountRuns;
        private uint _plainSizeOOS;

        /// <summary>
        /// Backing field for RBManager. The property setter manages the PropertyChanged
        /// subscription, so assignments should go through the property.
        /// </summary>
        private RobustnessManager _rbManager;

        private string _strategyInfo;
        private string _robustnessInfo;

        /// <summary>
        /// Results source set by InitFromIWFOResults; null for CSV and stream loads. Released as a
        /// COM reference in Dispose.
        /// </summary>
        private IWFOResultsHelper _iWFOResultHelper;
        /// <summary>
        /// Cached result of casting _iWFOResultHelper to IReportContainer, filled by the
        /// ReportContainer getter.
        /// </summary>
        private IReportContainer _report_Container;

        /// <summary>
        /// Caches for the recommended-parameter texts. Empty or whitespace means rebuild on the
        /// next read, and the setters force that by assigning empty strings.
        /// </summary>
        private string _recomendedParamsShort = null;
        private string _recomendedParamsLong = null;
        private string _recomendedParamsToolTip = null;

        /// <summary>
        /// Null means not yet computed. The getters compute on demand, and the setters clear the
        /// value back to null.
        /// </summary>
        private double? _annualizedPL;
        private double? _postOptimizationRisk;

        /// <summary>
        /// Defaults shown before any summary item is selected: no text, a NaN value and an overall
        /// result of Pass.
        /// </summary>
        private string _selectedCriterionTextFormat = Resources.None;
        private double _selectedCriterionValue = Double.NaN;
        private string _overallRobustnessResult = Resources.Pass;
        #endregion private fields

        #region public properties

        #region _title
        /// <summary>
        /// Get title of main window
        /// </summary>
        public string Title
        {
            // Built once and then served from the cache. Segments are joined with " - " and
            // skipped when blank, and the resolution needs both size and name. Example: product P,
            // window title R, symbol ABC, resolution 5 and Minute, feed F gives "P - R - ABC - 5
            // Minute - F".
            get
            {
                if (string.IsNullOrWhiteSpace(_title))
                {
                    var builder = new StringBuilder();
                    builder.Append(ProductPathInfo.ProductPathInfo.ProductName)
                           .Append(" - ");
                    builder.Append(Resources.TitleMainWFOWindow);

                    if (_cInfo != null)
                    {
                        if (!string.IsNullOrWhiteSpace(_cInfo.Symbol))
                        {
                            builder.Append(" - ");
                            builder.Append(_cInfo.Symbol);
                        }

                        if (!string.IsNullOrWhiteSpace(_cInfo.ResolutionSizeId) &&
                            !string.IsNullOrWhiteSpace(_cInfo.ResolutionName))
                        {
                            builder.Append(" - ");
                            builder.Append(_cInfo.ResolutionSizeId)
                                   .Append(" ").Append(_cInfo.ResolutionName);
                        }

                        if (!string.IsNullOrWhiteSpace(_cInfo.DataFeed))
                        {
                            builder.Append(" - ");
                            builder.Append(_cInfo.DataFeed);
                        }
                    }
                    _title = builder.ToString().Trim();
                }
                return _title;
            }
        }
        #endregion _title

        /// <summary>
        /// Список данных
        /// </summary>
        public ObservableCollection<WFOColumn> WFOItems
        {
            get { return _wfoItems; }
            set
            {
                // Replacing the collection only notifies bindings. WFOTable is rebuilt by init,
                // not here.
                _wfoItems = value;
                OnPropertyChanged(() => WFOItems);
            }
        }

        /// <summary>
        /// Таблица данных таблицы
        /// </summary>
        public DataTable WFOTable { set; get; }

        /// <summary>
        /// Представление данных таблицы
        /// </summary>
        public DataView WFOView
        {
            // Reflects whatever WFOTable currently holds. init raises WFOView after assigning a
            // new table so bindings pick up the new view.
            get { return WFOTable.DefaultView; }
        }

        public bool IsShowIS
        {
            get
            {
                // The first read loads the ShowIS registry value with false as the default.
                // Boolean.TryParse sets tmp to false on text it cannot parse. Dispose writes
                // "True" or "False", which parse back.
                if (!_isShowIS.HasValue)
                {
                    bool tmp = false;
                    string pathRegName = Settings.Default.RegMain;

                    string sValue = tmp.ToString();
                    RegHelpers.ReadRegistryString(pathRegName, "ShowIS", ref sValue, sValue, false, null);
                    Boolean.TryParse(sValue, out tmp);

                    _isShowIS = tmp;
                }
                return _isShowIS.Value;
            }
            set
            {
                // Hiding IS forces OOS on, so at least one of the two metric groups stays visible.
                // The field is set directly, so no registry read happens for OOS here.
                // OnChangedShow then raises all four flags because the partner flag may have
                // changed.
                _isShowIS = value;
                if (!value)
                {
                    if (!_isShowOOS.HasValue || !_isShowOOS.Value)
                    {
                        _isShowOOS = true;
                    }
                }
                OnChangedShow();
            }
        }

        public bool IsShowOOS
        {
            get
            {
                // Same lazy registry load as IsShowIS but with true as the default. Unparsable
                // text still yields false, because TryParse overwrites tmp on failure.
                if (!_isShowOOS.HasValue)
                {
                    bool tmp = true;
                    string pathRegName = Settings.Default.RegMain;

                    string sValue = tmp.ToString();
                    RegHelpers.ReadRegistryString(pathRegName, "ShowOOS", ref sValue, sValue, false, null);
                    Boolean.TryParse(sValue, out tmp);

                    _isShowOOS = tmp;
                }
                return _isShowOOS.Value;
            }
            set
            {
                // Mirror of the IsShowIS setter: hiding OOS forces IS on.
                _isShowOOS = value;
                if (!value)
                {
                    if (!_isShowIS.HasValue || !_isShowIS.Value)
                    {
                        _isShowIS = true;
                    }
                }
                OnChangedShow();
            }
        }

        public bool IsShowSingleInput
        {
            get
            {
                // Lazily loaded from the ShowSingleInput registry value, with false as the
                // default.
                if (!_isShowSingleInput.HasValue)
                {
                    bool tmp = false;
                    string pathRegName = Settings.Default.RegMain;

                    string sValue = tmp.ToString();
                    RegHelpers.ReadRegistryString(pathRegName, "ShowSingleInput", ref sValue, sValue, false, null);
                    Boolean.TryParse(sValue, out tmp);

                    _isShowSingleInput = tmp;
                }
                return _isShowSingleInput.Value;
            }
            set
            {
                // RecomendedParamsDescription is raised as well, because its getter returns the
                // long or the short text depending on this flag.
                _isShowSingleInput = value;
                OnPropertyChanged(() => RecomendedParamsDescription);
                OnChangedShow();
            }
        }

        public bool IsShowSummary
        {
            get
            {
                if (!_isShowSummary.HasValue)
                {
                    bool tmp = false;
                    string pathRegName = Settings.Default.RegMain;

                    string sValue = tmp.ToString();
                    RegHelpers.ReadRegistryString(pathRegName, "ShowSummary", ref sValue, sValue, false, null);
                    Boolean.TryParse(sValue, out tmp);

                    _isShowSummary = tmp;
                }
                return _isShowSummary.Value;
            }
            set
            {
                // Unlike the other flags, this one raises only its own notification and does not
                // invoke ChangeShow.
                _isShowSummary = value;
                OnPropertyChanged(() => IsShowSummary);
            }
        }

        public bool IsShowDates
        {
            get
            {
                // Lazily loaded from the ShowDates registry value, with false as the default.
                // Loaders make date columns visible only when this flag and the matching IS or OOS
                // flag are both on.
                if (!_isShowDates.HasValue)
                {
                    bool tmp = false;
                    string pathRegName = Settings.Default.RegMain;

                    string sValue = tmp.ToString();
                    RegHelpers.ReadRegistryString(pathRegName, "ShowDates", ref sValue, sValue, false, null);
                    Boolean.TryParse(sValue, out tmp);

                    _isShowDates = tmp;
                }
                return _isShowDates.Value;
            }
            set
            {
                _isShowDates = value;
                OnChangedShow();
            }
        }

        /// <summary>
        /// Callback that OnChangedShow invokes after IS, OOS, single-input or date visibility
        /// changes; it may be null.
        /// </summary>
        public Action ChangeShow{set;get;}

        public bool IsPortfolio
        {
            // True only for a live helper that is not an IReportContainer, outside matrix and file
            // mode. Reading ReportContainer here caches the cast as a side effect. A true value
            // limits the save dialog to CSV and makes IsForecastApply false.
            get { return !IsMatrixReport && !_isFileMode && _iWFOResultHelper != null && ReportContainer == null; }
        }

        public uint IndexCol
        {
            get { return _indexCol; }
            // The private setters are called only from the matrix constructor.
            private set
            {
                _indexCol = value;
                OnPropertyChanged(() => IndexCol);
            }
        }

        public uint IndexRow
        {
            get { return _indexRow; }
            private set
            {
                _indexRow = value;
                OnPropertyChanged(() => IndexRow);
            }
        }

        public uint PlainCountRuns
        {
            get { return _plainCountRuns; }
            private set
            {
                _plainCountRuns = value;
                OnPropertyChanged(() => PlainCountRuns);
            }
        }

        public uint PlainSizeOOS
        {
            get { return _plainSizeOOS; }
            private set
            {
                _plainSizeOOS = value;
                OnPropertyChanged(() => PlainSizeOOS);
            }
        }

        #region MatrixReport

        /// <summary>
        /// A non-null value makes this a matrix report: RBManager events are not subscribed, init
        /// does not load SummaryInfo, and the save and settings commands delegate to the matrix
        /// model.
        /// </summary>
        private MatrixWFOReportVM _matrixVM { get; set; }

        public bool IsMatrixReport
        {
            get { return _matrixVM != null; }
        }
        #endregion MatrixReport

        /// <summary>
        /// InitFromIWFOResults may replace this with null; init then creates a new
        /// ManagerSummaryInfo before anything reads it.
        /// </summary>
        public ManagerSummaryInfo SummaryInfo { get; set; }

        #region _selectedCriterionTextFormat
        public string SelectedCriterionTextFormat
        {
            get { return _selectedCriterionTextFormat; }
            // Set together with SelectedCriterionValue by SummaryInfo_PropertyChanged when the
            // selected summary item changes.
            set
            {
                _selectedCriterionTextFormat = value;
                OnPropertyChanged(() => SelectedCriterionTextFormat);
            }
        }
        #endregion _selectedCriterionTextFormat

        #region _selectedCriterionValue
        public double SelectedCriterionValue
        {
            get { return _selectedCriterionValue; }
            set
            {
                _selectedCriterionValue = value;
                OnPropertyChanged(() => SelectedCriterionValue);
            }
        }
        #endregion _selectedCriterionValue

        #region RobustnessManager
        public RobustnessManager RBManager
        {
            get { return _rbManager; }
            set
            {
                // The old manager is unsubscribed before replacement, so handlers do not stack up
                // on repeated assignment. Matrix reports neither subscribe nor unsubscribe.
                // _matrixVM is set in the constructor before any RBManager assignment, so both
                // checks see the same mode.
                if (_rbManager != null && !IsMatrixReport)
                {
                    _rbManager.PropertyChanged -= RBManager_PropertyChanged;
                }
                _rbManager = value;
                if (_rbManager != null && !IsMatrixReport)
                {
                    _rbManager.PropertyChanged += RBManager_PropertyChanged;
                }
                OnPropertyChanged(() => RBManager);
            }
        }
        #endregion RobustnessManager

        #region StrategyInfo
        public string StrategyInfo
        {
            get { return _strategyInfo; }
            // IsStrategyInfo is derived from this text, so both properties are raised.
            set
            {
                _strategyInfo = value;
                OnPropertyChanged(() => StrategyInfo);
                OnPropertyChanged(() => IsStrategyInfo);
            }
        }

        public bool IsStrategyInfo
        {
            get { return !string.IsNullOrWhiteSpace(StrategyInfo); }
        }
        #endregion StrategyInfo

        #region RobustnessInfo
        public string RobustnessInfo
        {
            get { return _robustnessInfo; }
            set
            {
                _robustnessInfo = value;
                OnPropertyChanged(() => RobustnessInfo);
                OnPropertyChanged(() => IsRobustnessInfo);
            }
        }

        public bool IsRobustnessInfo
        {
            get { return !string.IsNullOrWhiteSpace(RobustnessInfo); }
        }
        #endregion RobustnessInfo

        public bool IsDataNull
        {
            // Only the first column is checked: the result is true when there are no columns or
            // the first column has no values.
            get { return WFOItems == null || !WFOItems.Any() || WFOItems.First().Values == null || !WFOItems.First().Values.Any(); }
        }

        #region _overallRobustnessResult
        /// <summary>
        /// Get or set OverallRobustnessResult
        /// </summary>
        public string OverallRobustnessResult
        {
            get { return _overallRobustnessResult; }
            set
            {
                _overallRobustnessResult = value;
                OnPropertyChanged(() => OverallRobustnessResult);
            }
        }
        #endregion _overallRobustnessResult

        /// <summary>
        /// Casts the helper lazily and keeps the result once it is non-null. With no helper it
        /// returns null and tries again on the next read.
        /// </summary>
        private IReportContainer ReportContainer
        {
            get
            {
                if (_report_Container == null)
                {
                    _report_Container = _iWFOResultHelper as IReportContainer;
                }
                return _report_Container;
            }
        }

        public string RecomendedParamsDescription
        {
            get
            {
                // Both texts are rebuilt when either cache is empty. The long text lists each
                // SingleInput column with its first forecast value, separated by commas. The short
                // text uses the first forecast value of the Allinputs column, which holds the
                // inputs joined by ';'. Example: inputs "S Len"=10 and "S Mult"=2.5 give "<label>
                // S Len: 10, S Mult: 2.5" and "<label> 10;2.5". With no columns both texts stay
                // empty, so they are rebuilt on every read.
                if (string.IsNullOrWhiteSpace(_recomendedParamsShort)
                    || string.IsNullOrWhiteSpace(_recomendedParamsLong))
                {
                    var builderShort = new StringBuilder();
                    var builderLong = new StringBuilder();
                    if (WFOItems != null && WFOItems.Any())
                    {
                        builderShort.Append(Resources.RecommendedParameters).Append(" ");
                        builderLong.Append(Resources.RecommendedParameters).Append(" ");
                        var singles = WFOItems.Where(c => c.TypeWFOData == TypeWFOData.SingleInput);
                        // singles is a deferred query that runs again on each Count and ElementAt
                        // call. The separator is appended after every item except the last.
                        for (int i = 0; i < singles.Count(); i++)
                        {
                            var single = singles.ElementAt(i);
                            builderLong.Append(String.Format("{0}: {1}", single.Name, single.DoubleValuesForecast.FirstOrDefault()));
                            if (i < singles.Count() - 1)
                            {
                                builderLong.Append(", ");
                            }
                        }
                        // The Allinputs column is the one each loader appends last, holding one
                        // joined input string per run.
                        var col = WFOItems.Where(c => c.TypeWFOData == TypeWFOData.Allinputs).FirstOrDefault();
                        builderShort.Append(String.Format("{0}", col.ValuesForecast.FirstOrDefault())); 
                    }
                    _recomendedParamsLong = builderLong.ToString().Trim();
                    _recomendedParamsShort = builderShort.ToString().Trim();
                    
                    // IsForecastApply is raised on rebuild, because the caches are only cleared
                    // when new data arrives through init.
                    OnPropertyChanged(() => IsForecastApply);
                }

                // The flag only chooses which cached text is returned; switching it does not
                // trigger a rebuild.
                if (IsShowSingleInput)
                {
                    return _recomendedParamsLong;
                }
                else
                {
                    return _recomendedParamsShort; 
                }


            }
            set
            {
                // The assigned value is ignored. Assignment just clears both caches so the next
                // read rebuilds them from WFOItems, which is why init assigns "".
                _recomendedParamsLong = string.Empty;
                _recomendedParamsShort = string.Empty;
                OnPropertyChanged(() => RecomendedParamsDescription);
            }
        }

        public string RecomendedParamsToolTip
        {
            get
            {
                // Same rebuild-on-empty rule as the description, but with one line per SingleInput
                // column and no label; Trim drops the final line break.
                if (string.IsNullOrWhiteSpace(_recomendedParamsToolTip))
                {
                    var builderTT = new StringBuilder();
                    if (WFOItems != null && WFOItems.Any())
                    {
                        var singles = WFOItems.Where(c => c.TypeWFOData == TypeWFOData.SingleInput);
                        for (int i = 0; i < singles.Count(); i++)
                        {
                            var single = singles.ElementAt(i);
                            builderTT.AppendLine(String.Format("{0}: {1}", single.Name, single.DoubleValuesForecast.FirstOrDefault()));
                        }
                        var col = WFOItems.Where(c => c.TypeWFOData == TypeWFOData.Allinputs).FirstOrDefault();
                    }
                    _recomendedParamsToolTip = builderTT.ToString().Trim();
                }
                return _recomendedParamsToolTip;
            }
            set
            {
                // Assignment ignores the value and only clears the cache.
                _recomendedParamsToolTip = string.Empty;
                OnPropertyChanged(() => RecomendedParamsToolTip);
            }
        }

        public bool IsForecastApply
        {
            get
            {
                // Requires a forecast value in the first column. In the helper loader that column
                // is the IS begin date, whose values carry each run's IsForecast flag. The CSV and
                // stream loaders store every value as non-forecast, so the result is false after
                // those loads.
                return !IsPortfolio && !_isFileMode 
                    && WFOItems != null && WFOItems.Any()
                    && WFOItems.First().ValuesForecast.Any();
            }
        }

        public double AnnualizedPL
        {
            get
            {
                // Computed once as the OOS net profit Sum scaled from the total OOS days of
                // non-forecast runs to a 365-day year. Example: two runs of 30 OOS days each and a
                // Sum of 600 give 600 * 365 / 60 = 3650. Missing dates count as DateTime.MinValue,
                // so a run with both dates missing adds 0 days. With no columns the cache stays
                // null and 0 is returned without being stored.
                if (!_annualizedPL.HasValue)
                {
                    if (WFOItems != null && WFOItems.Any())
                    {
                        WFOColumn wfOOSNetProfit = WFOItems.SingleOrDefault(wfI => wfI.TypeWFOData == TypeWFOData.OOS &&
                            wfI.TypeBaseFunction == TypeBaseFunctions.NetProfit);
                        DateTime[] dateOOSBegin = WFOItems.SingleOrDefault(wfI => wfI.TypeWFOData == TypeWFOData.DateOOSBegin).ValuesNonForecast.Select(v => (v == null) ? DateTime.MinValue : (DateTime)v).ToArray();
                        DateTime[] dateOOSEnd = WFOItems.SingleOrDefault(wfI => wfI.TypeWFOData == TypeWFOData.DateOOSEnd).ValuesNonForecast.Select(v => (v == null) ? DateTime.MinValue : (DateTime)v).ToArray();

                        if (wfOOSNetProfit != null && dateOOSBegin != null && dateOOSEnd != null)
                        {
                            double allDays = 0;
                            for (int i = 0; i < wfOOSNetProfit.DoubleValuesNonForecast.Count(); i++)
                            {
                                allDays += (dateOOSEnd[i] - dateOOSBegin[i]).TotalDays;
                            }

                            // Zero total days would divide by zero, so the result is set to 0
                            // instead.
                            if (allDays != 0)
                            {
                                _annualizedPL = wfOOSNetProfit.Sum * (365 / allDays);
                            }
                            else
                            {
                                _annualizedPL = 0;
                            }

                        }
                        else
                        {
                            _annualizedPL = 0;
                        }
                    }
                }
                return _annualizedPL.HasValue ? _annualizedPL.Value : 0;
            }
            set
            {
                // Assignment ignores the value and clears the cache; init assigns 0 so the value
                // is recomputed for new data.
                _annualizedPL = null;
                OnPropertyChanged(() => AnnualizedPL);
            }
        }

        public double PostOptimizationRisk
        {
            get
            {
                // Average OOS max intraday drawdown times 1.5, cached, with the sign of the
                // average kept. Example: an Avg of -200 gives -300. A missing column gives 0.
                if (!_postOptimizationRisk.HasValue)
                {
                    if (WFOItems != null && WFOItems.Any())
                    {
                        WFOColumn wfOOSMaxIntradayDrawdown = WFOItems.SingleOrDefault(wfI => wfI.TypeWFOData == TypeWFOData.OOS &&
                            wfI.TypeBaseFunction == TypeBaseFunctions.MaxIntradayDrawdown);

                        if (wfOOSMaxIntradayDrawdown != null)
                        {
                            _postOptimizationRisk = wfOOSMaxIntradayDrawdown.Avg * 1.5;
                        }
                        else
                        {
                            _postOptimizationRisk = 0;
                        }
                    }
                }
                return _postOptimizationRisk.HasValue ? _postOptimizationRisk.Value : 0;
            }
            set
            {
                _postOptimizationRisk = null;
                OnPropertyChanged(() => PostOptimizationRisk);
            }
        }
        #endregion public properties

        #region Ctor

        /// <summary>
        /// Parameterless path: a default RobustnessManager, then init with no items, which leaves
        /// an empty column list and an empty table.
        /// </summary>
        public WFOReportVM()
            : base(null)
        {
            RBManager = new RobustnessManager(true, false, false);

            init(null);
        }

        public WFOReportVM(IWFOResultsHelper helper, MatrixWFOReportVM matrixVM, bool isFileMode, RobustnessManager robustnessManager = null,
            ManagerSummaryInfo summaryInfo = null, uint plainCountRuns = 0, uint plainSizeOOS = 0,
            uint indexCol = 0, uint indexRow = 0, string title = "", string strategyInfo = "")
            : base(null)
        {
            // Fields are reset before loading. _matrixVM must be set before InitFromIWFOResults
            // runs, so that the RBManager setter and init see a matrix report and skip
            // subscription and summary loading.
            _title = "";
            _cInfo = new ContextInfo();
            _filePath = string.Empty;
            _selectedCriterionTextFormat = Resources.None;
            _selectedCriterionValue = Double.NaN;
            _overallRobustnessResult = Resources.Pass;

            _matrixVM = matrixVM;
            OnPropertyChanged(() => IsMatrixReport);

            _isFileMode = isFileMode;
            PlainCountRuns = plainCountRuns;
            PlainSizeOOS = plainSizeOOS;
            IndexCol = indexCol;
            IndexRow = indexRow;

            // The file path is empty here, so the title comes from the title argument or is built
            // from an empty context.
            InitFromIWFOResults(helper, String.Empty, robustnessManager, summaryInfo, title, strategyInfo);
        }

        public WFOReportVM(IWFOResultsHelper helper, string filePath, bool isFileMode)
            : base(null)
        {
            // The file path lets InitFromIWFOResults read the chart context that builds the title.
            _isFileMode = isFileMode;

            InitFromIWFOResults(helper, filePath);
        }
        #endregion Ctor

        #region Methods

        private void init(ObservableCollection<WFOColumn> wfoItems)
        {
            // Final step shared by all loaders. Order matters: WFOItems must be set before
            // robustness info and the table are computed from it, and RBManager and SummaryInfo
            // must exist before OnChangeRobustnessInfo reads them.
            if (wfoItems == null)
            {
                WFOItems = new ObservableCollection<WFOColumn>();
            }
            else
            {
                WFOItems = wfoItems;
            }

            if (RBManager == null)
            {
                RBManager = new RobustnessManager(true, false, false);
            }

            if (SummaryInfo == null)
            {
                SummaryInfo = new ManagerSummaryInfo();
            }

            if (!IsMatrixReport)
            {
                // Matrix reports skip this and keep the SummaryInfo passed in. The function list
                // includes None, which comes from the date and input columns.
                SummaryInfo.LoadBaseFunctions(WFOItems.Select(i => i.TypeBaseFunction).Distinct().ToArray<TypeBaseFunctions>());
                SummaryInfo.LoadRobustness(RBManager.AllUserCriterionsIsSelected);
            }

            // Computes the robustness text and the overall Pass or Fail from the new columns
            // through UpdateSelectedCriterion.
            OnChangeRobustnessInfo();
            // These assignments clear the cached values rather than store zero; see the setters.
            AnnualizedPL = 0;
            PostOptimizationRisk = 0;

            // Column names must be unique here, because DataTable rejects a duplicate column name
            // when the table is built.
            WFOTable = GetTableByWFOItems();
            OnPropertyChanged(() => WFOView);

            // Clears the recommended-parameter caches so they are rebuilt from the new columns.
            RecomendedParamsDescription = "";
            RecomendedParamsToolTip = "";

            OnPropertyChanged(() => IsDataNull);
        }

        public void InitFromIWFOResults(IWFOResultsHelper helper, string filePath,
            RobustnessManager robustnessManager = null,
            ManagerSummaryInfo summaryInfo = null, string title = "", string strategyInfo = "")
        {
            // Title precedence: an explicit title wins and the file is not read. Otherwise an
            // existing file supplies the chart context and _title is cleared so Title rebuilds
            // from it. A null helper returns right after this title step without reloading
            // columns.
            if (!string.IsNullOrWhiteSpace(title))
            {
                _title = title;
            }
            else if (!string.IsNullOrWhiteSpace(filePath) && File.Exists(filePath))
            {
                _filePath = filePath;
                _cInfo = new ContextInfo();
                // Opens the report file storage and walks into the MCReport and
                // WFOptimizationReport contexts, where the chart and strategy properties are read.
                NetStgManaged.StrorageFactory factory = new NetStgManaged.StrorageFactory();
                NetStgInterfaces.IFileStorage fileStorage = factory.CreateFileStorage();
                try
                {
                    fileStorage.OpenFile(filePath);
                    NetStgInterfaces.IContext context = fileStorage.CreateContext();
                    NetStgInterfaces.IStorage storage = fileStorage as NetStgInterfaces.IStorage;
                    context.EnterContext("MCReport");
                    context.EnterContext("WFOptimizationReport");

                    String[] cInfo1 = { "Chart_0", "Series_0", "DataSeries", "Request" };
                    String[] cInfo2 = { "Strategy", "StrategyHelper", "StrategyProperties" };


                    // A second context is taken with Clone before context descends along the chart
                    // path, so the strategy path below is entered on it independently.
                    NetStgInterfaces.IContext cInfoContext = context.Clone("ChartContext");

                    context.EnterContext("ChartContext");
                    foreach (string param in cInfo1)
                    {
                        context.EnterContext(param);
                    }
                    // Each public property of ContextInfo is loaded by its own name from the chart
                    // request context and converted to the property's type. Properties with no
                    // stored value keep their defaults.
                    PropertyInfo[] properies = _cInfo.GetType().GetProperties();

                    Object value9 = null;
                    foreach (PropertyInfo property in properies)
                    {
                        storage.LoadProperty(context, property.Name, out value9);
                        if (value9 != null)
                        {
                            property.SetValue(_cInfo, Convert.ChangeType(value9, property.PropertyType), null);
                        }
                    }

                    foreach (String param in cInfo2)
                    {
                        cInfoContext.EnterContext(param);
                    }

                    // Currency is read from the strategy properties path. When present it is
                    // stored in the shared GlobalSettings instance, so it affects more than this
                    // report.
                    storage.LoadProperty(cInfoContext, "Currency", out value9);

                    {
                        int code;
                        if (value9 != null)
                        {
                            code = (int)Convert.ChangeType(value9, typeof(int));
                            GlobalSettings.Instance.CurrencyCode = code;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are only traced. _cInfo keeps whatever was loaded before the failure,
                    // and the finally block closes the file either way.
                    Trace.TraceError("{0}\r{1}", ex.Message, ex.StackTrace);
                }
                finally
                {
                    fileStorage.CloseFile();
                }
                // Cleared so the Title getter rebuilds from the freshly loaded context.
                _title = string.Empty;
            }

            OnPropertyChanged(() => Title);

            _iWFOResultHelper = helper;

            if (_iWFOResultHelper == null)
            {
                return;
            }

            // Without a supplied manager, one is built from the robustness parameters stored in
            // the helper.
            RBManager = robustnessManager;
            if (RBManager == null)
            {
                RBManager = new RobustnessManager(_iWFOResultHelper.RobustnessParams, false, true, false, false);
            }

            // A null summary is accepted here; init creates a new one.
            SummaryInfo = summaryInfo;

            if (!string.IsNullOrWhiteSpace(strategyInfo))
            {
                StrategyInfo = strategyInfo;
            }
            else
            {
                // The helper may also implement IOptimizableSignalContainer. If it does not, the
                // as-cast yields null and GetStrategyInfo returns an empty string.
                StrategyInfo = GetStrategyInfo(helper as IOptimizableSignalContainer);
            }

            // Column layout: four date columns, then an IS and an OOS column for each helper data
            // column, then one SingleInput column per signal input, then the Allinputs column
            // last. The per-run fill loop below walks this exact order with iCol.
            var items = new ObservableCollection<WFOColumn>();

            items.Add(new WFOColumn(Resources.WFOReportVM_InitFromIWFOResults_Begin_Sample_,
                                    TypeBaseFunctions.None,
                                    TypeWFOData.DateISBegin)
                          {
                              IsVisible = IsShowIS && IsShowDates
                          });
            items.Add(new WFOColumn(Resources.WFOReportVM_InitFromIWFOResults_End_In_Sample_,
                                    TypeBaseFunctions.None,
                                    TypeWFOData.DateISEnd)
                          {
                              IsVisible = IsShowIS && IsShowDates
                          });
            items.Add(new WFOColumn(Resources.WFOReportVM_InitFromIWFOResults_Begin_Out_Sample_,
                                    TypeBaseFunctions.None,
                                    TypeWFOData.DateOOSBegin)
                          {
                              IsVisible = IsShowOOS && IsShowDates
                          });
            items.Add(new WFOColumn(Resources.WFOReportVM_InitFromIWFOResults_End_Out_Sample_,
                                    TypeBaseFunctions.None,
                                    TypeWFOData.DateOOSEnd)
                          {
                              IsVisible = IsShowOOS && IsShowDates
                          });
            // Each data column caption maps to a base function type. The IS and OOS columns built
            // from it share that type and differ only in their prefix label.
            for (uint i = 0; i < _iWFOResultHelper.DataColumnCount; i++)
            {
                string captionDataColumn = _iWFOResultHelper.get_DataColumnCaption(i);
                TypeBaseFunctions baseFunc = BaseFunctionHelper.GetTypeFunction(captionDataColumn);

                items.Add(new WFOColumn(
                    String.Format("{0} {1}", Resources.WFOReportVM_InitFromIWFOResults_IS_, BaseFunctionHelper.GetNameFunction(baseFunc, captionDataColumn)),
                    baseFunc,
                    TypeWFOData.IS) { IsVisible = IsShowIS });

                items.Add(new WFOColumn(
                    String.Format("{0} {1}", Resources.WFOReportVM_InitFromCSV_OOS_, BaseFunctionHelper.GetNameFunction(baseFunc, captionDataColumn)),
                    baseFunc,
                    TypeWFOData.OOS) { IsVisible = IsShowOOS });
            }

            for (uint sig = 0; sig < _iWFOResultHelper.SignalsCount; sig++)
            {
                for (uint inp = 0; inp < _iWFOResultHelper.get_SignalInputsCount(sig); inp++)
                {
                    string inputName = String.Format("{0} {1}", _iWFOResultHelper.get_SignalName(sig), _iWFOResultHelper.get_SignalInputName(sig, inp));
                    string colName = inputName;

                    // Input names are made unique by appending a counter: if "S Len" exists, the
                    // next one becomes "S Len 1", then "S Len 2". This matters because the
                    // DataTable, GetBackColor and the table fill look columns up by name.
                    int i = 1;
                    while (items.Any(n => n.Name == colName))
                    {
                        colName = String.Format("{0} {1}", inputName, i);
                        i++;
                    }
                    items.Add(new WFOColumn(String.Format("{0}", colName),
                                            TypeBaseFunctions.None,
                                            TypeWFOData.SingleInput) { IsVisible = IsShowSingleInput });
                }
            }
            items.Add(new WFOColumn(Resources.WFOReportVM_InitFromIWFOResults_Inputs_All,
                                     TypeBaseFunctions.None,
                                     TypeWFOData.Allinputs) { IsVisible = !IsShowSingleInput });

            var builder = new StringBuilder();
            // One row per sample. Samples that are not IWFORunResult add no values at all, so the
            // columns stay the same length.
            for (uint j = 0; j < _iWFOResultHelper.SamplesCount; j++)
            {
                var runRes = _iWFOResultHelper[j] as IWFORunResult;
                if (runRes != null)
                {
                    // iCol walks the columns in the creation order above, so each run adds exactly
                    // one value to every column in that order.
                    int iCol = 0;
                    object val = null, val1 = null;
                    runRes.IS_DateInterval(out val, out val1);
                    // Dates are stored only when both are non-null; otherwise both columns get
                    // null, which later readers treat as DateTime.MinValue.
                    if (val != null && val1 != null)
                    {
                        items.ElementAt(iCol++).AddValue((DateTime)val, runRes.IsForecast);
                        items.ElementAt(iCol++).AddValue((DateTime)val1, runRes.IsForecast);
                    }
                    else
                    {
                        items.ElementAt(iCol++).AddValue(null, runRes.IsForecast);
                        items.ElementAt(iCol++).AddValue(null, runRes.IsForecast);
                    }
                    runRes.OOS_DateInterval(out val, out val1);
                    if (val != null && val1 != null)
                    {
                        items.ElementAt(iCol++).AddValue((DateTime)val, runRes.IsForecast);
                        items.ElementAt(iCol++).AddValue((DateTime)val1, runRes.IsForecast);
                    }
                    else
                    {
                        items.ElementAt(iCol++).AddValue(null, runRes.IsForecast);
                        items.ElementAt(iCol++).AddValue(null, runRes.IsForecast);
                    }
                    // The IS value comes from the run indexer and the OOS value from
                    // get_OOS_StrategyPerf, in the same IS-then-OOS pairing as the columns.
                    for (uint i = 0; i < _iWFOResultHelper.DataColumnCount; i++)
                    {
                        val = runRes[i];
                        val1 = runRes.get_OOS_StrategyPerf(i);
                        items.ElementAt(iCol++).AddValue(val, runRes.IsForecast);
                        items.ElementAt(iCol++).AddValue(val1, runRes.IsForecast);
                    }
                    // Inputs are also joined with ';' into one string for the Allinputs column;
                    // for example, inputs 10 and 2.5 give "10;2.5".
                    builder.Clear();
                    for (uint sig = 0; sig < _iWFOResultHelper.SignalsCount; sig++)
                    {
                        for (uint inp = 0; inp < _iWFOResultHelper.get_SignalInputsCount(sig); inp++)
                        {
                            val = runRes.get_Input(sig, inp);
                            builder.Append(String.Format("{0}{1}", (builder.Length > 0) ? ";" : "", val));
                            items.ElementAt(iCol++).AddValue(val, runRes.IsForecast);
                        }
                    }
                    items.Last().AddValue(builder.ToString(), runRes.IsForecast);
                }
            }
            // init replaces WFOItems and rebuilds the table. IsPortfolio is raised afterwards
            // because the helper changed.
            init(items);
            OnPropertyChanged(() => IsPortfolio);
        }

        /// <summary>
        /// Чтение файла CSV
        /// </summary>
        /// <param name="file">File CSV</param>
        public void InitFromCSV(string file)
        {
            // The whole file is read once and split on '\r' only, so a following '\n' stays at the
            // start of the next piece. The first piece is taken as the header that builds the
            // columns, and later non-blank pieces supply one value per column by position.
            ObservableCollection<WFOColumn> items = new ObservableCollection<WFOColumn>();

            var builder = new StringBuilder();
            using (StreamReader sr = new StreamReader(file))
            {
                string[] strings = sr.ReadToEnd().Split('\r');
                // The field separator is the character just before the first occurrence of the OOS
                // label in the header, which matches files written by SaveAsCSV with the culture
                // list separator. Example: a header "...;<OOS label> Net Profit" gives ';'. The
                // header must contain that label after at least one character.
                char charSep = strings[0].Substring(strings[0].IndexOf(Resources.WFOReportVM_InitFromCSV_OOS_) - 1, 1)[0];
                for (int i = 0; i < strings.Length; i++)
                {
                    if (!String.IsNullOrWhiteSpace(strings[i]))
                    {
                        string[] vals = strings[i].Split(charSep);
                        string colName = "";
                        builder.Clear();
                        for (int j = 0; j < vals.Length; j++)
                        {
                            colName = vals[j];
                            // Header classification: the four date labels must match exactly,
                            // while IS and OOS are found by Contains with a trailing space, IS
                            // being tested first. Anything else becomes a SingleInput column.
                            if (i == 0)
                            {
                                bool isVis = IsShowSingleInput;
                                TypeWFOData typeData = TypeWFOData.SingleInput;
                                if (colName == Resources.WFOReportVM_InitFromIWFOResults_Begin_Sample_)
                                {
                                    typeData = TypeWFOData.DateISBegin;
                                    isVis = IsShowIS && IsShowDates;
                                }
                                else if (colName == Resources.WFOReportVM_InitFromIWFOResults_End_In_Sample_)
                                {
                                    typeData = TypeWFOData.DateISEnd;
                                    isVis = IsShowIS && IsShowDates;
                                }
                                else if (colName == Resources.WFOReportVM_InitFromIWFOResults_Begin_Out_Sample_)
                                {
                                    typeData = TypeWFOData.DateOOSBegin;
                                    isVis = IsShowOOS && IsShowDates;
                                }
                                else if (colName == Resources.WFOReportVM_InitFromIWFOResults_End_Out_Sample_)
                                {
                                    typeData = TypeWFOData.DateOOSEnd;
                                    isVis = IsShowOOS && IsShowDates;
                                }
                                else if (colName.Contains(Resources.WFOReportVM_InitFromIWFOResults_IS_ + " "))
                                {
                                    typeData = TypeWFOData.IS;
                                    isVis = IsShowIS;
                                }
                                else if (colName.Contains(Resources.WFOReportVM_InitFromCSV_OOS_ + " "))
                                {
                                    typeData = TypeWFOData.OOS;
                                    isVis = IsShowOOS;
                                }
                                // Only IS and OOS metric columns get a function type, which is
                                // derived from the column name.
                                TypeBaseFunctions typefunc = (typeData == TypeWFOData.IS || typeData == TypeWFOData.OOS)
                                                                 ? BaseFunctionHelper.GetTypeFunction(colName)
                                                                 : TypeBaseFunctions.None;
                                items.Add(new WFOColumn(colName, typefunc, typeData) { IsVisible = isVis });
                            }
                            else
                            {
                                // Data fields map to columns by position j, so a row must not have
                                // more fields than the header.
                                WFOColumn item = items.ElementAt<WFOColumn>(j);

                                object value = null;
                                if (item.TypeWFOData == TypeWFOData.DateISBegin ||
                                    item.TypeWFOData == TypeWFOData.DateISEnd ||
                                    item.TypeWFOData == TypeWFOData.DateOOSBegin ||
                                    item.TypeWFOData == TypeWFOData.DateOOSEnd)
                                {
                                    // Parsing first tries the current culture. If that fails,
                                    // TryParse has already set dt to DateTime.MinValue, and a
                                    // fallback splits on space, '/' and ':' to read day/month/year
                                    // hour:minute as integers. Numbers that do not form a valid
                                    // date make the DateTime constructor throw
                                    // ArgumentOutOfRangeException. If the fallback's shape checks
                                    // fail, the value stays DateTime.MinValue.
                                    DateTime dt = DateTime.Now;
                                    if (!DateTime.TryParse(vals[j].ToString(), out dt))
                                    {
                                        string[] stDateTime = vals[j].ToString().Split(' ');

                                        if (stDateTime.Length == 2)
                                        {
                                            string[] stDate = stDateTime[0].Split('/');
                                            string[] stTime = stDateTime[1].Split(':');

                                            if (stDate.Length == 3 && stTime.Length == 2)
                                            {
                                                int d;
                                                int m;
                                                int y;
                                                int h = 0;
                                                int min = 0;

                                                if (Int32.TryParse(stDate[0], out d)
                                                    && Int32.TryParse(stDate[1], out m)
                                                    && Int32.TryParse(stDate[2], out y)
                                                    && Int32.TryParse(stTime[0], out h)
                                                    && Int32.TryParse(stTime[1], out min))
                                                {
                                                    dt = new DateTime(y, m, d, h, min, 0);
                                                }
                                            }
                                        }
                                    }
                                    value = dt;
                                }

                                // Metric and input fields go through StringToDoubleStringFormat
                                // and become NaN when they still do not parse.
                                if (item.TypeWFOData == TypeWFOData.IS
                                    || item.TypeWFOData == TypeWFOData.OOS
                                    || item.TypeWFOData == TypeWFOData.SingleInput)
                                {
                                    double val = Double.NaN;
                                    if (!Double.TryParse(StringToDoubleStringFormat(vals[j]), out val))
                                    {
                                        val = Double.NaN;
                                    }
                                    value = val;
                                }

                                // CSV rows carry no forecast flag, so every value is stored as
                                // non-forecast.
                                item.AddValue(value, false);

                                // Fields from position 43 onward are also joined with ';' into the
                                // row's Allinputs string, with no separator after the final field.
                                if (j >= 43)
                                {
                                    builder.Append(String.Format("{0}{1}", vals[j], (j < vals.Length - 1) ? ";" : ""));
                                }
                            }
                        }
                        // The Allinputs column is appended after the header fields, so its index
                        // equals the header field count and no data field reaches it by position.
                        // Rows fill it from builder instead.
                        if (i == 0)
                        {
                            items.Add(new WFOColumn(Resources.WFOReportVM_InitFromIWFOResults_Inputs_All,
                                     TypeBaseFunctions.None,
                                     TypeWFOData.Allinputs) { IsVisible = !IsShowSingleInput });
                        }
                        else
                        {
                            items.Last().AddValue(builder.ToString(), false);
                        }
                    }
                }
            }
            init(items);
        }

        public void InitFromStream(StreamReader sr, RobustnessManager robustnessManager = null)
        {
            // The manager is replaced first, and a null argument yields a default one. The setter
            // moves the PropertyChanged subscription.
            RBManager = robustnessManager;
            if (RBManager == null)
            {
                RBManager = new RobustnessManager(true, false, false);
            }

            ObservableCollection<WFOColumn> items = new ObservableCollection<WFOColumn>();

            StringBuilder builder = new StringBuilder();
            // Rewinds the underlying stream, so the stream must be seekable. The content is split
            // on '\r' into lines and on ',' into fields.
            sr.BaseStream.Position = 0;
            string[] strings = sr.ReadToEnd().Split('\r');
            for (int i = 0; i < strings.Length; i++)
            {
                string[] vals = strings[i].Split(',');
                string colName = "";
                // The second line (index 1) is skipped entirely, and field 0 of every other line
                // is ignored, so field j maps to column j-1.
                if (i != 1)
                {
                    builder.Clear();
                    for (int j = 1; j < vals.Length; j++)
                    {
                        colName = vals[j];
                        if (i == 0)
                        {
                            TypeWFOData typeData = TypeWFOData.SingleInput;
                            bool isVis = true;
                            // Fields 1-2 are the IS date pair and fields 3-4 the OOS pair. Both
                            // names in a pair are built from the pair's first field; for example,
                            // field 1 "X" gives "Begin X" and "End X".
                            if (j == 1 || j == 2)
                            {
                                typeData = (j == 1) ? TypeWFOData.DateISBegin : TypeWFOData.DateISEnd;

                                isVis = IsShowIS && IsShowDates;

                                colName = String.Format("{0} {1}", (j == 1) ? "Begin" : "End", (j == 1) ? vals[j] : vals[j - 1]);

                            }
                            else if (j == 3 || j == 4)
                            {
                                typeData = (j == 3) ? TypeWFOData.DateOOSBegin : TypeWFOData.DateOOSEnd;

                                isVis = IsShowOOS && IsShowDates;

                                colName = String.Format("{0} {1}", (j == 3) ? "Begin" : "End", (j == 3) ? vals[j] : vals[j - 1]);

                            }
                            else if (j < 43)
                            {
                                // Up to field 42, a non-blank header cell names an IS metric and a
                                // blank cell names the OOS metric of the previous cell. Example:
                                // "Net Profit" followed by "" gives "<IS label> Net Profit" and
                                // "<OOS label> Net Profit".
                                if (String.IsNullOrWhiteSpace(colName))
                                {
                                    typeData = TypeWFOData.OOS;
                                    isVis = IsShowOOS;

                                    colName = String.Format(Resources.WFOReportVM_InitFromCSV_OOS_ + " {0}", vals[j - 1]);
                                }
                                else
                                {
                                    typeData = TypeWFOData.IS;
                                    isVis = IsShowIS;

                                    colName = String.Format(Resources.WFOReportVM_InitFromIWFOResults_IS_ + " {0}", colName);
                                }
                            }
                            else
                            {
                                // Fields from 43 onward remain SingleInput columns, visible by the
                                // single-input flag.
                                isVis = IsShowSingleInput;
                            }
                            TypeBaseFunctions typefunc = (typeData == TypeWFOData.IS ||
                                                          typeData == TypeWFOData.OOS)
                                                             ? BaseFunctionHelper.GetTypeFunction(colName)
                                                             : TypeBaseFunctions.None;
                            items.Add(new WFOColumn(colName, typefunc, typeData) { IsVisible = isVis });
                        }
                        else
                        {
                            // Values use the same date and number parsing as InitFromCSV.
                            WFOColumn item = items.ElementAt<WFOColumn>(j - 1);

                            object value = null;
                            if (item.TypeWFOData == TypeWFOData.DateISBegin ||
                                item.TypeWFOData == TypeWFOData.DateISEnd ||
                                item.TypeWFOData == TypeWFOData.DateOOSBegin ||
                                item.TypeWFOData == TypeWFOData.DateOOSEnd)
                            {
                                DateTime dt = DateTime.Now;
                                if (!DateTime.TryParse(vals[j].ToString(), out dt))
                                {
                                    string[] stDateTime = vals[j].ToString().Split(' ');

                                    if (stDateTime.Length == 2)
                                    {
                                        string[] stDate = stDateTime[0].Split('/');
                                        string[] stTime = stDateTime[1].Split(':');

                                        if (stDate.Length == 3 && stTime.Length == 2)
                                        {
                                            int d;
                                            int m;
                                            int y;
                                            int h = 0;
                                            int min = 0;

                                            if (Int32.TryParse(stDate[0], out d)
                                                && Int32.TryParse(stDate[1], out m)
                                                && Int32.TryParse(stDate[2], out y)
                                                && Int32.TryParse(stTime[0], out h)
                                                && Int32.TryParse(stTime[1], out min))
                                            {
                                                dt = new DateTime(y, m, d, h, min, 0);
                                            }
                                        }
                                    }
                                }
                                value = dt;
                            }

                            if (item.TypeWFOData == TypeWFOData.IS
                                || item.TypeWFOData == TypeWFOData.OOS
                                || item.TypeWFOData == TypeWFOData.SingleInput)
                            {
                                double val = Double.NaN;
                                if (!Double.TryParse(StringToDoubleStringFormat(vals[j]), out val))
                                {
                                    val = Double.NaN;
                                }
                                value = val;
                            }

                            item.AddValue(value, false);

                            // As in InitFromCSV, fields from 43 onward also form the row's
                            // ';'-joined Allinputs string.
                            if (j >= 43)
                            {
                                builder.Append(String.Format("{0}{1}", vals[j], (j < vals.Length - 1) ? ";" : ""));
                            }
                        }
                    }
                    // The header line appends the Allinputs column; later lines add their joined
                    // string to it.
                    if (i == 0)
                    {
                        items.Add(new WFOColumn(Resources.WFOReportVM_InitFromIWFOResults_Inputs_All,
                                 TypeBaseFunctions.None,
                                 TypeWFOData.Allinputs) { IsVisible = !IsShowSingleInput });
                    }
                    else
                    {
                        items.Last().AddValue(builder.ToString(), false);
                    }
                }
            }

            init(items);
        }

        public static WFOReportVM FromFile(string filePath)
        {
            // Only extensions containing "mcreport", compared in lower case, are handled; any
            // other file yields null.
            var ext = Path.GetExtension(filePath).ToLowerInvariant();

            if (ext.Contains("mcreport"))
            {
                // The results object is created through COM by class id, loads the report file,
                // and is wrapped in a file-mode view model so the title comes from the file's
                // chart context. If the object does not implement IWFOResultsHelper, the as-cast
                // gives null and the model stays empty.
                Type type = Type.GetTypeFromCLSID(new Guid("FCBA0E6A-D860-42F0-B7AA-B47DAB5B09F1"));
                CWFOptimizationResults optimizationResults = (CWFOptimizationResults)Activator.CreateInstance(type);
                optimizationResults.LoadMCReport(filePath);
                return new WFOReportVM(optimizationResults as IWFOResultsHelper, filePath, true);
            }
            return null;
        }

        #region UpdateSelectedCriterion
        public void UpdateSelectedCriterion(out double criterionValue, out string criterionTextFormat, SummaryInfoItem sII = null)
        {
            // Outputs default to the None text and NaN. The item defaults to the current selection
            // and must belong to SummaryInfo.Items; otherwise the defaults are returned.
            criterionTextFormat = Resources.None;
            criterionValue = Double.NaN;

            if (sII == null)
            {
                sII = SummaryInfo.SelectedItem;
            }

            if (WFOItems != null && SummaryInfo.Items != null && sII != null && SummaryInfo.Items.Contains(sII))
            {
                // Base function items show the average of the matching OOS column, formatted by
                // that column.
                if (sII.TypeSummaryInfoItem == TypeSummaryInfoItems.BaseFunction)
                {
                    var wfOOSCol = WFOItems.SingleOrDefault(wfI => wfI.TypeWFOData == TypeWFOData.OOS &&
                        wfI.TypeBaseFunction == (TypeBaseFunctions)sII.Tag);

                    if (wfOOSCol != null)
                    {
                        criterionValue = wfOOSCol.Avg;
                        criterionTextFormat = wfOOSCol.GetValueToStringFormat(criterionValue);
                    }
                }
                else if (sII.TypeSummaryInfoItem == TypeSummaryInfoItems.RobustnessCriterion)
                {
                    // Criteria are matched by Description equal to the item's Name, and no match
                    // counts as Fail. The value is 1 for Pass and 0 for Fail.
                    bool res = GetIsPassedRobustness(RBManager.AllUserCriterionsIsSelected
                        .SingleOrDefault(r => r.Description == (string)sII.Name));

                    criterionValue = res ? 1 : 0;
                    criterionTextFormat = res ? Resources.Pass : Resources.Fail;
                }
                else if (sII.TypeSummaryInfoItem == TypeSummaryInfoItems.OverallRobustness)
                {
                    // The overall result passes only if every robustness criterion item in the
                    // summary passes, stopping at the first failure. With no criterion items it is
                    // Pass.
                    bool res = true;
                    foreach (var item in SummaryInfo.Items.Where(si => si.TypeSummaryInfoItem == TypeSummaryInfoItems.RobustnessCriterion))
                    {
                        bool rPass = GetIsPassedRobustness(RBManager.AllUserCriterionsIsSelected
                            .SingleOrDefault(r => r.Description == (string)item.Name));

                        if (!rPass)
                        {
                            res = false;
                            break;
                        }
                    }
                    criterionValue = res ? 1 : 0;
                    criterionTextFormat = res ? Resources.Pass : Resources.Fail;
                }
            }
        }

        /// <summary>
        /// Builds the lookup key from the criterion, its operand and its selected input, fetches
        /// the computed values, and lets the criterion judge them. A null criterion fails.
        /// </summary>
        private Boolean GetIsPassedRobustness(RobustnessUserCriterion userCriterion)
        {
            Boolean result = false;
            if (userCriterion != null)
            {
                result = userCriterion.GetIsPassedRobustness(
                    GetValuesByTypeCriterion(new RBTypesHelper
                    {
                        Criterion = userCriterion.Criterion,
                        Operand = userCriterion.Operand.Operand,
                        Input = userCriterion.Operand.SelectedParam.Input
                    })
                    );
            }
            return result;
        }

        /// <summary>
        /// Computed criterion values, keyed by RBTypesHelper and found with Compare rather than
        /// dictionary equality. Only non-empty results are stored, so criteria without data are
        /// recomputed on each call.
        /// </summary>
        private Dictionary<RBTypesHelper, Double[]> CacheValues { get; set; }

        private Double[] GetValuesByTypeCriterion(RBTypesHelper helper)
        {
            if (CacheValues == null)
            {
                CacheValues = new Dictionary<RBTypesHelper, double[]>();
            }

            // The lookup is a linear scan with Compare. A key is added only when none compares
            // equal, so at most one match exists and SingleOrDefault does not throw.
            var key = CacheValues.Keys.SingleOrDefault(k => k.Compare(helper));
            if (key != null)
            {
                return CacheValues[key];
            }

            var vals = new List<Double>();

            switch (helper.Criterion)
            {
                // Net profit criterion: the OOS net profit average, computed only for the Money
                // operand.
                case ERobustnessCriterion.StrategyNetProfit:
                    {
                        var wfOOSCol = WFOItems.SingleOrDefault(wfI => wfI.TypeWFOData == TypeWFOData.OOS &&
                                                                       wfI.TypeBaseFunction ==
                                                                       TypeBaseFunctions.NetProfit);
                        if (wfOOSCol != null && helper.Operand == ERobustnessOperand.Money)
                        {
                            vals.Add(wfOOSCol.Avg);
                        }
                        break;
                    }
                // Efficiency per run: IS profit is scaled to the OOS length as IS profit / IS
                // seconds * OOS seconds, and OOS profit is taken as a percentage of that figure.
                // The result is the mean over runs. Example: 1000 IS profit over 100 days with a
                // 25-day OOS span gives 250, and an OOS profit of 200 gives 80.
                case ERobustnessCriterion.Efficiency:
                    {
                        WFOColumn wfBeginISCol = WFOItems.SingleOrDefault(wfI => wfI.TypeWFOData == TypeWFOData.DateISBegin);
                        WFOColumn wfEndISCol = WFOItems.SingleOrDefault(wfI => wfI.TypeWFOData == TypeWFOData.DateISEnd);
                        WFOColumn wfOOSBeginCol = WFOItems.SingleOrDefault(wfI => wfI.TypeWFOData == TypeWFOData.DateOOSBegin);
                        WFOColumn wfOOSEndCol = WFOItems.SingleOrDefault(wfI => wfI.TypeWFOData == TypeWFOData.DateOOSEnd);

                        WFOColumn wfISNetProfit = WFOItems.SingleOrDefault(wfI => wfI.TypeWFOData == TypeWFOData.IS &&
                            wfI.TypeBaseFunction == TypeBaseFunctions.NetProfit);

                        WFOColumn wfOOSNetProfit = WFOItems.SingleOrDefault(wfI => wfI.TypeWFOData == TypeWFOData.OOS &&
                            wfI.TypeBaseFunction == TypeBaseFunctions.NetProfit);

                        if (wfBeginISCol != null && wfEndISCol != null && wfOOSBeginCol != null
                            && wfOOSEndCol != null && wfISNetProfit != null
                            && wfOOSNetProfit != null)
                        {
                            DateTime[] dateISBegin = wfBeginISCol.ValuesNonForecast.Select(v => (v == null) ? DateTime.MinValue : (DateTime)v).ToArray();
                            DateTime[] dateISEnd = wfEndISCol.ValuesNonForecast.Select(v => (v == null) ? DateTime.MinValue : (DateTime)v).ToArray();
                            DateTime[] dateOOSBegin = wfOOSBeginCol.ValuesNonForecast.Select(v => (v == null) ? DateTime.MinValue : (DateTime)v).ToArray();
                            DateTime[] dateOOSEnd = wfOOSEndCol.ValuesNonForecast.Select(v => (v == null) ? DateTime.MinValue : (DateTime)v).ToArray();


                            // The loop length comes from the IS net profit column. The date arrays
                            // hold one entry per non-forecast run, because the loaders give every
                            // column one value per run.
                            for (int i = 0; i < wfISNetProfit.ValuesNonForecast.Count(); i++)
                            {
                                TimeSpan tsIS = dateISEnd[i] - dateISBegin[i];
                                TimeSpan tsOOS = dateOOSEnd[i] - dateOOSBegin[i];

                                // Runs with a zero scaled IS profit are skipped. A NaN profit
                                // passes this check and makes the mean NaN.
                                double forecastSum = (wfISNetProfit.DoubleValuesNonForecast.ElementAt(i) / tsIS.TotalSeconds) * tsOOS.TotalSeconds;

                                if (forecastSum != 0)
                                {
                                    vals.Add((wfOOSNetProfit.DoubleValuesNonForecast.ElementAt(i) / forecastSum) * 100);
                                }
                            }

                            if (vals.Any())
                            {
                                double val = vals.Sum() / vals.Count;
                                vals.Clear();
                                vals.Add(val);
                            }
                        }
                        break;
                    }
                // Profitable runs: the count of OOS net profit values above zero with NaN
                // excluded, or that count as a percentage of all non-forecast runs including NaN
                // ones. Example: 3 of 4 runs give 3, or 75.
                case ERobustnessCriterion.NumOfProfitableRuns:
                    {
                        WFOColumn wfCol = WFOItems.SingleOrDefault(wfI => wfI.TypeWFOData == TypeWFOData.OOS &&
                            wfI.TypeBaseFunction == TypeBaseFunctions.NetProfit);

                        if (wfCol != null)
                        {
                            if (helper.Operand == ERobustnessOperand.Number)
                            {
                                vals.Add(wfCol.DoubleValuesNonForecast.Where(v => !Double.IsNaN(v) && v > 0).Count());
                            }
                            else if (helper.Operand == ERobustnessOperand.Percent)
                            {
                                if (wfCol.DoubleValuesNonForecast.Count() > 0)
                                {
                                    vals.Add(((double)(wfCol.DoubleValuesNonForecast.Where(v => !Double.IsNaN(v) && v > 0).Count()) / wfCol.DoubleValuesNonForecast.Count()) * 100);
                                }
                            }
                        }
                        break;
                    }
                // Each run's share of the column Sum in percent, one value per run rather than an
                // average. NaN runs count as 0, and a zero Sum gives 0 for every run. TotalProfit
                // uses the OOS net profit column and ProfitableRunTotal the OOS winning trades
                // column. Example: 100 and 300 give 25 and 75.
                case ERobustnessCriterion.SingleRunContribution:
                    {
                        WFOColumn wfCol = null;
                        if (helper.Input == ERobustnessInput.TotalProfit)
                        {
                            wfCol = WFOItems.SingleOrDefault(wfI => wfI.TypeWFOData == TypeWFOData.OOS &&
                                wfI.TypeBaseFunction == TypeBaseFunctions.NetProfit);
                        }
                        else if (helper.Input == ERobustnessInput.ProfitableRunTotal)
                        {
                            wfCol = WFOItems.SingleOrDefault(wfI => wfI.TypeWFOData == TypeWFOData.OOS &&
                                wfI.TypeBaseFunction == TypeBaseFunctions.WinningTrades);
                        }

                        if (wfCol != null)
                        {
                            var sum = wfCol.Sum;
                            if (!Double.IsNaN(sum))
                            {
                                vals.AddRange(wfCol.DoubleValuesNonForecast.Select(v => (sum != 0) ? (Double.IsNaN(v) ? 0 : v / sum) * 100 : 0));
                            }
                        }
                        break;
                    }
                // For each run, the absolute OOS drawdown as a percentage of OOS net profit; runs
                // with non-positive profit give NaN. Example: a drawdown of -50 with a profit of
                // 200 gives 25. This applies only to PercentInput with NetProfit.
                case ERobustnessCriterion.MaxDDAnySingleRun:
                    {
                        if (helper.Operand == ERobustnessOperand.PercentInput
                            && helper.Input == ERobustnessInput.NetProfit)
                        {
                            WFOColumn wfMDCol = WFOItems.SingleOrDefault(wfI => wfI.TypeWFOData == TypeWFOData.OOS &&
                                wfI.TypeBaseFunction == TypeBaseFunctions.MaxIntradayDrawdown);

                            WFOColumn wfMPCol = WFOItems.SingleOrDefault(wfI => wfI.TypeWFOData == TypeWFOData.OOS &&
                                wfI.TypeBaseFunction == TypeBaseFunctions.NetProfit);

                            if (wfMDCol != null && wfMPCol != null)
                            {
                                for (int k = 0; k < wfMDCol.DoubleValuesNonForecast.Count(); k++)
                                {
                                    double draw = wfMDCol.DoubleValuesNonForecast.ElementAt(k);
                                    double prf = wfMPCol.DoubleValuesNonForecast.ElementAt(k);

                                    draw = Double.IsNaN(draw) ? 0 : draw;
                                    prf = Double.IsNaN(prf) ? 0 : prf;

                                    if (prf > 0)
                                    {
                                        vals.Add((Math.Abs(draw) / prf) * 100);
                                    }
                                    else
                                    {
                                        vals.Add(Double.NaN);
                                    }
                                }
                            }
                        }
                        break;
                    }
                // Mean of the OOS custom fitness values for the Number operand; a NaN value makes
                // the mean NaN.
                case ERobustnessCriterion.CustomFitnessFunction:
                    {
                        WFOColumn wfFCol = WFOItems.SingleOrDefault(wfI => wfI.TypeWFOData == TypeWFOData.OOS &&
                            wfI.TypeBaseFunction == TypeBaseFunctions.CustomFitnessValue);

                        if (wfFCol != null && helper.Operand == ERobustnessOperand.Number)
                        {
                            vals.AddRange(wfFCol.DoubleValuesNonForecast);
                            if (vals.Any())
                            {
                                double val = vals.Sum() / vals.Count;
                                vals.Clear();
                                vals.Add(val);
                            }
                        }
                        break;
                    }
                // Average OOS profit factor for the Number operand.
                case ERobustnessCriterion.ProfitFactor:
                    {
                        WFOColumn wfPFCol = WFOItems.SingleOrDefault(wfI => wfI.TypeWFOData == TypeWFOData.OOS &&
                            wfI.TypeBaseFunction == TypeBaseFunctions.ProfitFactor);

                        if (wfPFCol != null && helper.Operand == ERobustnessOperand.Number)
                        {
                            vals.Add(wfPFCol.Avg);
                        }
                        break;
                    }
                // Mean absolute OOS drawdown with NaN counted as 0, for the Money operand.
                // Example: -100 and -300 give 200.
                case ERobustnessCriterion.MaxDrawDown:
                    {
                        WFOColumn wfPFCol = WFOItems.SingleOrDefault(wfI => wfI.TypeWFOData == TypeWFOData.OOS &&
                            wfI.TypeBaseFunction == TypeBaseFunctions.MaxIntradayDrawdown);

                        if (wfPFCol != null && helper.Operand == ERobustnessOperand.Money)
                        {
                            vals.AddRange(wfPFCol.DoubleValuesNonForecast.Select(v => Double.IsNaN(v) ? 0 : Math.Abs(v)));
                            if (vals.Any())
                            {
                                double val = vals.Sum() / vals.Count;
                                vals.Clear();
                                vals.Add(val);
                            }
                        }
                        break;
                    }
                // Mean trades per run, as winning plus losing OOS trades with NaN counted as 0.
                // Both columns must hold the same number of runs.
                case ERobustnessCriterion.NumberOfTrades:
                    {
                        var wfCol = WFOItems.SingleOrDefault(wfI => wfI.TypeWFOData == TypeWFOData.OOS &&
                            wfI.TypeBaseFunction == TypeBaseFunctions.WinningTrades);

                        var wfLosCol = WFOItems.SingleOrDefault(wfI => wfI.TypeWFOData == TypeWFOData.OOS &&
                            wfI.TypeBaseFunction == TypeBaseFunctions.LosingTrades);

                        if (wfCol != null && wfLosCol != null && wfLosCol.DoubleValuesNonForecast.Count() == wfCol.DoubleValuesNonForecast.Count()
                            && helper.Operand == ERobustnessOperand.Number)
                        {
                            for (int k = 0; k < wfCol.DoubleValuesNonForecast.Count(); k++)
                            {
                                var win = wfCol.DoubleValuesNonForecast.ElementAt(k);
                                var los = wfLosCol.DoubleValuesNonForecast.ElementAt(k);

                                vals.Add((Double.IsNaN(win) ? 0 : win) + (Double.IsNaN(los) ? 0 : los));
                            }
                            if (vals.Any())
                            {
                                double val = vals.Sum() / vals.Count;
                                vals.Clear();
                                vals.Add(val);
                            }
                        }
                        break;
                    }
                // Criteria not listed produce no values.
                default:
                    {
                        break;
                    }
            }

            // Empty results are returned uncached. Non-empty ones are stored and read back through
            // the same helper instance that was just added.
            if (vals.Count > 0)
            {
                CacheValues.Add(helper, vals.ToArray());
            }
            else
            {
                return vals.ToArray();
            }
            return CacheValues[helper];
        }
        #endregion UpdateSelectedCriterion

        /// <summary>
        /// Pearson correlation between each run's IS value scaled to the OOS length and its OOS
        /// value, with NaN treated as 0. It returns 1 when a date column is missing, the two
        /// columns differ in function type, or either series has zero variance. Example: scaled IS
        /// values 1, 2, 3 against OOS values 2, 4, 6 give 1.
        /// </summary>
        public double GetCorrelationISOOS(WFOColumn colIs, WFOColumn colOOS)
        {
            double correlation = 1;

            WFOColumn wfBeginISCol = WFOItems.SingleOrDefault(wfI => wfI.TypeWFOData == TypeWFOData.DateISBegin);
            WFOColumn wfEndISCol = WFOItems.SingleOrDefault(wfI => wfI.TypeWFOData == TypeWFOData.DateISEnd);
            WFOColumn wfOOSBeginCol = WFOItems.SingleOrDefault(wfI => wfI.TypeWFOData == TypeWFOData.DateOOSBegin);
            WFOColumn wfOOSEndCol = WFOItems.SingleOrDefault(wfI => wfI.TypeWFOData == TypeWFOData.DateOOSEnd);

            if (wfBeginISCol != null && wfEndISCol != null && wfOOSBeginCol != null
                && wfOOSEndCol != null && colIs != null
                && colOOS != null && colIs.TypeBaseFunction == colOOS.TypeBaseFunction)
            {
                DateTime[] dateISBegin = wfBeginISCol.ValuesNonForecast.Select(v => (v == null) ? DateTime.MinValue : (DateTime)v).ToArray();
                DateTime[] dateISEnd = wfEndISCol.ValuesNonForecast.Select(v => (v == null) ? DateTime.MinValue : (DateTime)v).ToArray();
                DateTime[] dateOOSBegin = wfOOSBeginCol.ValuesNonForecast.Select(v => (v == null) ? DateTime.MinValue : (DateTime)v).ToArray();
                DateTime[] dateOOSEnd = wfOOSEndCol.ValuesNonForecast.Select(v => (v == null) ? DateTime.MinValue : (DateTime)v).ToArray();
                double maxIS = colIs.Max;
                double maxOOS = colOOS.Max;

                // The arrays are sized by the IS column's non-forecast count, so the OOS and date
                // columns must hold at least that many runs.
                double[] forecasts = new double[colIs.ValuesNonForecast.Count()];
                double[] oosV = new double[colIs.ValuesNonForecast.Count()];

                for (int i = 0; i < forecasts.Length; i++)
                {
                    TimeSpan tsIS = dateISEnd[i] - dateISBegin[i];
                    TimeSpan tsOOS = dateOOSEnd[i] - dateOOSBegin[i];

                    var v = colIs.DoubleValuesNonForecast.ElementAt(i);
                    if (Double.IsNaN(v))
                    {
                        v = 0;
                    }

                    var oos = colOOS.DoubleValuesNonForecast.ElementAt(i);
                    if (Double.IsNaN(oos))
                    {
                        oos = 0;
                    }

                    forecasts[i] = (v / tsIS.TotalSeconds) * tsOOS.TotalSeconds;
                    oosV[i] = oos;
                }

                // With no runs the means are NaN but the product of variances is 0, so the result
                // stays 1.
                double midX = forecasts.Sum() / forecasts.Length;
                double midY = oosV.Sum() / oosV.Length;

                double[] it2 = new double[colIs.ValuesNonForecast.Count()];
                double[] sq1 = new double[colIs.ValuesNonForecast.Count()];
                double[] sq2 = new double[colIs.ValuesNonForecast.Count()];

                for (int i = 0; i < forecasts.Length; i++)
                {
                    double sOX = forecasts[i] - midX;
                    double sOY = oosV[i] - midY;
                    it2[i] = sOX * sOY;

                    sq1[i] = sOX * sOX;
                    sq2[i] = sOY * sOY;
                }

                // The denominator is the square root of the product of the two sums of squares.
                // Zero means a constant series, and the default of 1 is kept.
                double value = Math.Sqrt(sq1.Sum() * sq2.Sum());

                if (value != 0)
                {
                    correlation = it2.Sum() / value;
                }
            }
            return correlation;
        }

        /// <summary>
        /// Removes spaces and maps both '.' and ',' to the current culture's decimal separator
        /// before Double.TryParse. Example: "1 234.5" becomes "1234,5" in a comma-decimal culture.
        /// A value with both a grouping comma and a decimal point, such as "1,234.5", ends up with
        /// two separators and fails to parse, so callers store NaN.
        /// </summary>
        private string StringToDoubleStringFormat(string val)
        {
            val = val.Replace(" ", "");
            val = val.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
            val = val.Replace(",", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
            return val;
        }

        /// <summary>
        /// Raises all four flags because the IS and OOS setters can change each other's value, then
        /// lets the owner refresh through ChangeShow.
        /// </summary>
        private void OnChangedShow()
        {
            OnPropertyChanged(() => IsShowIS);
            OnPropertyChanged(() => IsShowOOS);
            OnPropertyChanged(() => IsShowSingleInput);
            OnPropertyChanged(() => IsShowDates);

            if(ChangeShow != null)
            {
                ChangeShow.Invoke();
            }
        }

        /// <summary>
        /// Creates one DataTable column per WFOColumn, named by the column name. Metric and input
        /// columns are double, date columns DateTime and Allinputs string; any other kind keeps
        /// DataTable's default string type. Only non-forecast values become rows.
        /// </summary>
        public DataTable GetTableByWFOItems()
        {
            var tmp = new DataTable();

            foreach (WFOColumn item in WFOItems)
            {
                var col = tmp.Columns.Add(item.Name);
                if (item.TypeWFOData == TypeWFOData.IS ||
                    item.TypeWFOData == TypeWFOData.OOS ||
                    item.TypeWFOData == TypeWFOData.SingleInput)
                {
                    col.DataType = typeof(double);
                }
                else if (item.TypeWFOData == TypeWFOData.DateISBegin ||
                         item.TypeWFOData == TypeWFOData.DateISEnd ||
                         item.TypeWFOData == TypeWFOData.DateOOSBegin ||
                         item.TypeWFOData == TypeWFOData.DateOOSEnd)
                {
                    col.DataType = typeof(DateTime);
                }
                else if (item.TypeWFOData == TypeWFOData.Allinputs)
                {
                    col.DataType = typeof(String);
                }
            }

            if (WFOItems.Any())
            {
                // The row count comes from the first column, so every column needs at least that
                // many non-forecast values. Nulls become DateTime.MinValue, NaN or "-" according
                // to the column type.
                for (int i = 0; i < WFOItems.First().ValuesNonForecast.Count(); i++)
                {
                    var row = tmp.NewRow();
                    for (int j = 0; j < WFOItems.Count; j++)
                    {
                        if (tmp.Columns[WFOItems[j].Name].DataType == typeof(DateTime))
                        {
                            row[WFOItems[j].Name] = (WFOItems[j].ValuesNonForecast.ElementAt(i) != null) ? WFOItems[j].ValuesNonForecast.ElementAt(i) : DateTime.MinValue;
                        }
                        if (tmp.Columns[WFOItems[j].Name].DataType == typeof(Double))
                        {
                            row[WFOItems[j].Name] = (WFOItems[j].ValuesNonForecast.ElementAt(i) != null) ? WFOItems[j].ValuesNonForecast.ElementAt(i) : Double.NaN;
                        }
                        if (tmp.Columns[WFOItems[j].Name].DataType == typeof(String))
                        {
                            row[WFOItems[j].Name] = (WFOItems[j].ValuesNonForecast.ElementAt(i) != null) ? WFOItems[j].ValuesNonForecast.ElementAt(i) : "-";
                        }
                    }
                    tmp.Rows.Add(row);
                }
            }

            return tmp;
        }

        public void Copy2ClipBoardAsText(System.Windows.Forms.DataGridView grid)
        {
            // Builds tab-separated text from the visible grid columns: a header line, then one
            // line per row. It then appends the counts of winning and losing OOS runs and the
            // winning percentage.
            if (grid != null)
            {
                var builder = new StringBuilder();

                var builderT = new StringBuilder();
                foreach (System.Windows.Forms.DataGridViewColumn item in grid.Columns)
                {
                    if (item.Visible)
                    {
                        builderT.Append(String.Format("{0}{1}",
                                                      (builderT.Length > 0) ? "\t" : "", item.HeaderText));
                    }
                }
                builder.AppendLine(builderT.ToString());

                foreach (System.Windows.Forms.DataGridViewRow item in grid.Rows)
                {
                    builderT.Clear();
                    foreach (System.Windows.Forms.DataGridViewColumn col in grid.Columns)
                    {
                        if (col.Visible)
                        {
                            builderT.Append(String.Format("{0}{1}",
                                              (builderT.Length > 0) ? "\t" : "", grid[col.DisplayIndex, item.Index].Value.ToString()));
                        }
                    }
                    builder.AppendLine(builderT.ToString());
                }

                var netProfitCol = WFOItems.SingleOrDefault(i => i.TypeWFOData == TypeWFOData.OOS && i.TypeBaseFunction == TypeBaseFunctions.NetProfit);
                if (netProfitCol != null && netProfitCol.DoubleValuesNonForecast.Any())
                {
                    // Here a zero net profit counts as a winning run, and NaN runs are skipped.
                    // Example: 3 winning and 1 losing runs give 75 percent; with only NaN values
                    // the percentage is 0/0, which is NaN.
                    int wc = 0;
                    int lc = 0;
                    foreach (var item in netProfitCol.DoubleValuesNonForecast)
                    {
                        double d = (double)item;
                        if (!Double.IsNaN(d))
                        {
                            if (d >= 0)
                            {
                                wc++;
                            }
                            else
                            {
                                lc++;
                            }
                        }
                    }
                    builder.AppendLine();
                    builder.AppendLine(String.Format(Resources.TxtInfo_NumProfitRuns, wc));
                    builder.AppendLine(String.Format(Resources.TxtInfo_NumLosRuns, lc));
                    builder.AppendLine();
                    builder.AppendLine(String.Format(Resources.TxtInfo_PercentWinning, Math.Round((((double)wc) / ((double)(wc + lc))) * 100, 2)));
                }

                System.Windows.Clipboard.SetText(builder.ToString());
            }
        }

        public static string MakeDefaultFileName(ContextInfo cInfo)
        {
            // The name is the window title resource, then feed, symbol, exchange and resolution
            // where present, then a yyyyMMdd-HHmmss timestamp, with the characters listed below
            // removed.
            var builder = new StringBuilder();
            builder.Append(Resources.TitleMainWFOWindow)
                   .Append(" ");

            if (cInfo != null)
            {
                if (!string.IsNullOrWhiteSpace(cInfo.DataFeed))
                {
                    builder.Append(cInfo.DataFeed).Append(" ");
                }
                if (!string.IsNullOrWhiteSpace(cInfo.Symbol))
                {
                    builder.Append(cInfo.Symbol).Append(" ");
                }
                if (!string.IsNullOrWhiteSpace(cInfo.Exchange))
                {
                    builder.Append(cInfo.Exchange).Append(" ");
                }
                if (!string.IsNullOrWhiteSpace(cInfo.ResolutionSizeId) &&
                    !string.IsNullOrWhiteSpace(cInfo.ResolutionName))
                {
                    builder.Append(cInfo.ResolutionSizeId)
                           .Append(" ").Append(cInfo.ResolutionName).Append(" ");
                }
            }
            builder.Append(DateTime.Now.ToString("yyyyMMdd-HHmmss"));

            //prohibited characters from the file name: * | \/ : " < > ?
            return builder.ToString().Trim().Replace("*", "").Replace("|", "")
                .Replace("\\", "").Replace(":", "").Replace("\"", "")
                .Replace("<", "").Replace(">", "").Replace("?", "")
                .Replace("/", "");
        }

        /// <summary>
        /// Диалоговое окно сохранения
        /// </summary>
        public void SaveContent_Executed()
        {
            // Non-portfolio reports offer MCReport first and CSV second, while portfolio reports
            // offer CSV only; they have no IReportContainer, so SaveAsMCReport would do nothing
            // for them. The chosen FilterIndex maps back to a format: index 1 is MCReport unless
            // the report is a portfolio, and CSV otherwise.
            var squareDialog = new Microsoft.Win32.SaveFileDialog();
            squareDialog.FileName = MakeDefaultFileName(_cInfo);

            squareDialog.Filter = "";
            if (!IsPortfolio)
            {
                squareDialog.Filter = String.Format("{0}|*.MCReport", Resources.FileFilter_MCReport);
            }
            squareDialog.Filter += (!IsPortfolio ? "|" : "") + String.Format("{0}|*.csv", Resources.FileFilter_csv);
            squareDialog.DefaultExt = !IsPortfolio ? ".MCReport" : ".csv";

            UseDefaultExtAsFilterIndex(squareDialog);

            squareDialog.AddExtension = true;

            bool? result = squareDialog.ShowDialog();
            if (result == true)
            {
                if (squareDialog.FilterIndex == 1 && !IsPortfolio)
                {
                    SaveAsMCReport(squareDialog.FileName);
                }
                else
                    if ((squareDialog.FilterIndex == 1 && IsPortfolio) || squareDialog.FilterIndex == 2)
                    {
                        SaveAsCSV(squareDialog.FileName);
                    }
            }
        }

        /// <summary>
        /// Sets the dialog's FilterIndex to the filter
        /// that matches the dialog's DefaultExt
        /// </summary>
        public static void UseDefaultExtAsFilterIndex(Microsoft.Win32.FileDialog dialog)
        {
            // Patterns sit at the odd positions of the split filter, and the pattern at position i
            // maps to FilterIndex (i + 1) / 2. Example: filter "A|*.MCReport|B|*.csv" with
            // DefaultExt "csv" matches items[3] and sets FilterIndex 2. With no match the index is
            // left unchanged.
            string defaultExtAsPattern = "*." + dialog.DefaultExt;
            string filter = dialog.Filter;
            string[] items = filter.Split('|');
            for (Int32 i = 1; i < items.Length; i += 2)
            {
                if (items[i] == defaultExtAsPattern)
                {
                    dialog.FilterIndex = 1 + (i - 1) / 2; // = 1, 2, 3, ...
                    return;
                }
            }
        }

        public void SaveAsMCReport(string fileName)
        {
            // Does nothing when the helper is not an IReportContainer, which covers portfolio, CSV
            // and stream loads.
            if (ReportContainer != null)
            {
                ReportContainer.SaveMCReport(fileName);
            }
        }

        public void SaveAsCSV(string fileName)
        {
            // Writes every table column except the last, which is the Allinputs column in tables
            // built by the loaders, separated by the culture's list separator. InitFromCSV
            // rebuilds that column and detects the separator from the header. Values use their
            // default string form, and any failure is reported in a message box.
            try
            {
                using (StreamWriter outfile = new StreamWriter(fileName))
                {
                    var builder = new StringBuilder();
                    for (int i = 0; i < WFOTable.Columns.Count - 1; i++)
                    {
                        builder.Append(String.Format("{0}{1}",
                                               (i > 0) ? CultureInfo.CurrentCulture.TextInfo.ListSeparator : "",
                                               WFOTable.Columns[i].ColumnName));
                    }
                    outfile.WriteLine(builder.ToString());
                    for (int i = 0; i < WFOTable.Rows.Count; i++)
                    {
                        builder.Clear();
                        for (int j = 0; j < WFOTable.Columns.Count - 1; j++)
                        {
                            builder.Append(String.Format("{0}{1}",
                                                   (j > 0) ? CultureInfo.CurrentCulture.TextInfo.ListSeparator : "", WFOTable.Rows[i][j]));
                        }
                        outfile.WriteLine(builder.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// IS columns and their dates get light green, OOS columns and their dates light blue, and
        /// all other columns and unknown names white.
        /// </summary>
        public System.Drawing.Color GetBackColor(string columnName)
        {
            System.Drawing.Color result = System.Drawing.Color.White;
            var col = WFOItems.SingleOrDefault(item => item.Name == columnName);

            if (col != null)
            {
                if (col.TypeWFOData == TypeWFOData.IS ||
                            col.TypeWFOData == TypeWFOData.DateISBegin ||
                            col.TypeWFOData == TypeWFOData.DateISEnd)
                {
                    result = System.Drawing.Color.LightGreen;
                }
                else if (col.TypeWFOData == TypeWFOData.OOS ||
                    col.TypeWFOData == TypeWFOData.DateOOSBegin ||
                    col.TypeWFOData == TypeWFOData.DateOOSEnd)
                {
                    result = System.Drawing.Color.LightBlue;
                }
            }

            return result;
        }

        /// <summary>
        /// Lists optimizable inputs one per line, for inputs whose indexer value and optimizable
        /// flag are both 1. The current value and the three strings from GetInputValues must all
        /// parse as doubles, or the input is skipped. When the first and second values differ, the
        /// line reads "signal input (first...second, third)"; otherwise it reads "signal input
        /// (first)".
        /// </summary>
        public static String GetStrategyInfo(IOptimizableSignalContainer optContainer)
        {
            String result = "";

            if (optContainer != null)
            {
                var builder = new StringBuilder();
                for (uint sigN = 0; sigN < optContainer.SignalCount; sigN++)
                {
                    var name = optContainer[sigN];

                    IOptimazableInputContainer sig = optContainer.get_SignalInputs(sigN);
                    if (sig != null)
                    {
                        IOptimazableInputContainer paramsInputs_ = sig;
                        if (paramsInputs_ != null)
                        {
                            for (uint inpN = 0; inpN < paramsInputs_.InputCount; inpN++)
                            {
                                var boolVT = paramsInputs_[inpN];
                                if (boolVT == 1 && paramsInputs_.get_IsInputOptimizable(inpN) == 1)
                                {
                                    var inpType = paramsInputs_.get_InputValueType(inpN);
                                    var inpName = paramsInputs_.get_InputName(inpN);

                                    String preset, lowBound, highBound;
                                    paramsInputs_.GetInputValues(inpN, out preset, out lowBound, out highBound);

                                    String currentValue = paramsInputs_.get_LocalCurrentValue(inpN);

                                    double val0;
                                    double val1;
                                    double val2;
                                    double val3;

                                    if (double.TryParse(currentValue, out val3) &&
                                        double.TryParse(preset, out val0) &&
                                        double.TryParse(lowBound, out val1) &&
                                        double.TryParse(highBound, out val2))
                                    {
                                        if (builder.Length > 0)
                                        {
                                            builder.AppendLine();
                                        }
                                        if (val0 != val1)
                                        {
                                            builder.Append(String.Format("{0} {1} ({2}...{3}, {4})",
                                                               name,
                                                               inpName, val0, val1, val2));
                                        }
                                        else
                                        {
                                            builder.Append(String.Format("{0} {1} ({2})",
                                                               name,
                                                               inpName, val0));
                                        }
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                            }
                        }
                    }
                }
                result = builder.ToString().Trim();
            }
            return result;
        }

        public void OnChangeRobustnessInfo()
        {
            // Refreshes both robustness displays from SummaryInfo and RBManager; init and the
            // manager's change handler call it.
            RobustnessInfo = GetRobustnessInfo();
            OverallRobustnessResult = GetOverallRobustnessResult();
        }

        public string GetOverallRobustnessResult()
        {
            // Pass when the summary has no overall robustness item; otherwise the overall Pass or
            // Fail text from UpdateSelectedCriterion.
            var r = Resources.Pass;

            SummaryInfoItem sII = SummaryInfo.Items.SingleOrDefault(sI => sI.TypeSummaryInfoItem == TypeSummaryInfoItems.OverallRobustness);

            if (sII != null)
            {
                double crV;
                UpdateSelectedCriterion(out crV, out r, sII);
            }

            return r;
        }

        private string GetRobustnessInfo()
        {
            // Produces one line per robustness criterion item that matches a selected user
            // criterion, in the form "Name (MiniDescription) = Pass" or Fail.
            var builder = new StringBuilder();
            double criterionValue;
            string criterionTextFormat;

            foreach (var si in SummaryInfo.Items.Where(i => i.TypeSummaryInfoItem == TypeSummaryInfoItems.RobustnessCriterion))
            {
                criterionTextFormat = "";
                var rI = RBManager.AllUserCriterionsIsSelected
                    .SingleOrDefault(r => r.Description == (string)si.Name);
                if (rI != null)
                {
                    UpdateSelectedCriterion(out criterionValue, out criterionTextFormat, si);
                    if (!string.IsNullOrWhiteSpace(criterionTextFormat))
                    {
                        builder.AppendLine(String.Format("{0} ({2}) = {1}", si.Name, criterionTextFormat, rI.MiniDescription));
                    }
                }
            }

            return builder.ToString().Trim();
        }

        private void ShowSettings(Window owner, int tabSelect)
        {
            // The criteria are captured as a string before the dialog so that a cancelled dialog
            // can restore them. A confirmed dialog writes them into the helper and saves the
            // report back to _filePath, but only for a non-file report container with a known
            // path.
            string str = RBManager.Save(RBManager.AllUserCriterionsIsSelected);
            var settingsView = new SettingsView(new SettingsVM(this)) { Owner = owner, TabSelected = tabSelect };
            bool? res = settingsView.ShowDialog();
            if (res == null || !res.Value)
            {
                RBManager.LoadByStringFormat(str, false, true);
            }
            else
            {
                if (!_isFileMode && !String.IsNullOrWhiteSpace(_filePath)
                    && _iWFOResultHelper != null
                    && ReportContainer != null)
                {
                    _iWFOResultHelper.RobustnessParams = RBManager.Save(RBManager.AllUserCriterionsIsSelected);
                    ReportContainer.SaveMCReport(_filePath);
                }
            }
        }
        #endregion Methods

        #region events handler

        private void SummaryInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only to SelectedItem changes, recomputing the selected criterion's text and
            // value.
            var sInfo = sender as ManagerSummaryInfo;
            if (sInfo != null && e.PropertyName == Notify.GetPropertyName(() => sInfo.SelectedItem))
            {
                string str;
                double val;
                UpdateSelectedCriterion(out val, out str);
                SelectedCriterionTextFormat = str;
                SelectedCriterionValue = val;
            }
        }

        private void RBManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // On any manager property change, reloads robustness items into the summary and
            // refreshes the texts; matrix reports skip this.
            if (!IsMatrixReport)
            {
                SummaryInfo.LoadRobustness(RBManager.AllUserCriterionsIsSelected);
                OnChangeRobustnessInfo();
            }
        }

        #endregion events handler

        #region Команды

        public ICommand CopyContentCommand
        {
            get
            {
                // Each read of a command property creates a new BaseCommand. Copy acts only when
                // the parameter is a CustomGridView, and it copies from that view's inner grid.
                return new BaseCommand(
                    control =>
                    {
                        if (control is CustomGridView)
                        {
                            Copy2ClipBoardAsText((control as CustomGridView).CustomDgv);
                        }
                    }, null);
            }
        }

        public ICommand SaveContentCommand
        {
            get
            {
                return new BaseCommand(
                          () =>
                          {
                              // Matrix reports save through the matrix model when its command can
                              // execute; otherwise this model's own save dialog opens.
                              if (_matrixVM != null && _matrixVM.SaveContentCommand.CanExecute(null))
                              {
                                  _matrixVM.SaveContentCommand.Execute(null);
                              }
                              else
                              {
                                  SaveContent_Executed();
                              }
                          },
                null);

            }
        }

        public ICommand ApplyWFOCommand
        {
            get { return new BaseCommand(() =>
            {
                // Applies only when a helper exists and the first column has forecast values. The
                // message uses the cached short description, which is filled when
                // RecomendedParamsDescription is read. Failures are traced, not shown.
                if(_iWFOResultHelper!=null && WFOItems != null && WFOItems.Any() && WFOItems.First().ValuesForecast.Any() )
                    {
                        try
                        {
                            _iWFOResultHelper.ApplyForecast();
                            MessageBox.Show(String.Format(Resources.ParametersApplied, _recomendedParamsShort),
                                Title, MessageBoxButton.OK);
                        }
                        catch (Exception e)
                        {
                            Trace.TraceError("{0}\r{1}", e.Message, e.StackTrace);
                        }
                    }
            }, null); }
        }

        public ICommand ShowSettingsCommand
        {
            get
            {
                return
                    new BaseCommand(
                        x =>
                        {
                            // Non-matrix reports open the settings dialog on tab 0 with the
                            // parameter as the owner window, while matrix reports delegate.
                            // CanExecute follows the same split.
                            if (!IsMatrixReport)
                            {
                                ShowSettings(x as Window, 0);
                            }
                            else if (_matrixVM != null && _matrixVM.ShowSettingsCommand.CanExecute(x))
                            {
                                _matrixVM.ShowSettingsCommand.Execute(x);
                            }
                        },
                        () => !IsMatrixReport || (_matrixVM != null && _matrixVM.ShowSettingsCommand.CanExecute(null)));
            }
        }
        public ICommand ShowSettingsTabRobustnessCommand
        {
            get
            {
                return
                    new BaseCommand(
                        x =>
                        {
                            // Non-matrix reports open the same dialog as ShowSettingsCommand;
                            // matrix reports run the matrix model's robustness-tab command.
                            if (!IsMatrixReport)
                            {
                                ShowSettings(x as Window, 0);
                            }
                            else if (_matrixVM != null && _matrixVM.ShowSettingsCommand.CanExecute(x))
                            {
                                _matrixVM.ShowSettingsTabRobustnessCommand.Execute(x);
                            }
                        },
                        () => !IsMatrixReport || (_matrixVM != null && _matrixVM.ShowSettingsTabRobustnessCommand.CanExecute(null)));
            }
        }
        #endregion Команды

        #region IDisposable

        public override void Dispose()
        {
            // Saves the display flags as "True" or "False" strings that the getters parse on the
            // next load. Reading a flag that was never set loads it from the registry first, so it
            // is written back unchanged.
            string pathRegName = Settings.Default.RegMain;
            RegHelpers.SaveRegistryString(pathRegName, "ShowIS", IsShowIS.ToString(), false, null);
            RegHelpers.SaveRegistryString(pathRegName, "ShowOOS", IsShowOOS.ToString(), false, null);
            RegHelpers.SaveRegistryString(pathRegName, "ShowSingleInput", IsShowSingleInput.ToString(), false, null);
            RegHelpers.SaveRegistryString(pathRegName, "ShowSummary", IsShowSummary.ToString(), false, null);
            RegHelpers.SaveRegistryString(pathRegName, "ShowDates", IsShowDates.ToString(), false, null);

            // Releases the COM references to the helper and to the cached container cast.
            COMUtils.ReleaseComRef(_iWFOResultHelper);

            COMUtils.ReleaseComRef(_report_Container);

            // Unsubscribes from SummaryInfo only when its isPropertyChanged flag is set.
            if (SummaryInfo.isPropertyChanged)
            {
                SummaryInfo.PropertyChanged -= SummaryInfo_PropertyChanged;
            }

            // Only non-matrix reports dispose their manager here. The null assignment then runs
            // the setter, which unsubscribes RBManager_PropertyChanged.
            if (!IsMatrixReport)
            {
                _rbManager.Dispose();
            }

            RBManager = null;
        }

        #endregion IDisposable
    }
}
