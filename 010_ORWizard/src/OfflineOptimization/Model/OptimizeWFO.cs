/*
 * Keeps the walk-forward and matrix optimization settings in step between two linked views: a runs
 * view (number of runs and OOS percent) and an interval view (in-sample and out-of-sample sizes in
 * bars or days). Init reads the current values from the optimizer COM interfaces and derives the
 * other view. After that, property setters and Input change events call ReCalcWFOParams, which
 * converts one view into the other and clamps values the series cannot hold. The IDataErrorInfo
 * indexer repeats the same correction on copies of the values and reports any difference as an
 * error. SaveToContainer writes the values back only when no error is set.
 */
using OptimizeManager.interop;
using ORWizard.Extensions;
using ORWizard.Template;
using System;
using System.Linq;
using ORWizard.Properties;
using System.ComponentModel;
using BrineLia;
using BrineLia;
using ORWizard.Enums;

namespace ORWizard.Model
{
    /// <summary>
    /// Bindable model with validation; it subscribes to its two Input objects and holds COM
    /// references, so Dispose must be called to unsubscribe and release them.
    /// </summary>
    public class OptimizeWFO : Notify, IDisposable, IDataErrorInfo
    {
        private bool _ByRuns = true;
        private bool _anchored;
        /// <summary>
        /// Default bar count used until Init reads the real series size from the optimizer.
        /// </summary>
        private int _countBars = 3887;
        private int _maxStepCount = 20;
        private int _selectedCalcTypeIS;
        private int _selectedCalcTypeOOS;
        private int _calcItemIS;
        private int _calcItemOOS;
        private string[] _WFOCalcTypeIS = { Resources.WFOBars, Resources.WFODays };
        private bool _isIntervalTypeAll = true;
        private string[] _WFOCalcTypeOOS = { Resources.WFOPercOfFirstRun, Resources.WFOSameAsIS };
        /// <summary>
        /// The default date range is used only until Init replaces it with the series' own range.
        /// </summary>
        private DateTime _seriesDTFrom = DateTime.Now.AddDays(-3.1);
        private DateTime _seriesDTTo = DateTime.Now;
        private IOptAlgorithmProps _iOptAlgProps;
        private IWFOptimizer _iWFOOpt;
        private IMOOptimizer _iMOOpt;
        private bool _isMO;
        /// <summary>
        /// True while Init copies values from the optimizer; ReCalcWFOParams returns at once while
        /// it is set, and SaveToContainer writes nothing.
        /// </summary>
        private bool _isInitialization;

        /// <summary>
        /// Set by Init and cleared by Dispose; the lazy interface getters below depend on it.
        /// </summary>
        private IOptimizeManager IOptManager { get; set; }

        /// <summary>
        /// Casts the manager on first use and caches the result; a null result is not cached, so
        /// the cast is tried again on the next access.
        /// </summary>
        private IOptAlgorithmProps IOptAlgProps
        {
            get
            {
                if (_iOptAlgProps == null)
                {
                    _iOptAlgProps = IOptManager as IOptAlgorithmProps;
                }
                return _iOptAlgProps;
            }
        }

        /// <summary>
        /// Cached walk-forward interface read from the algorithm properties; stays null until
        /// IOptAlgProps is available.
        /// </summary>
        private IWFOptimizer IWFOOpt
        {
            get
            {
                if (IOptAlgProps != null && _iWFOOpt == null)
                {
                    _iWFOOpt = IOptAlgProps.WFOptimizerProp as IWFOptimizer;
                }
                return _iWFOOpt;
            }
        }

        /// <summary>
        /// Cached matrix (MO) interface read the same way as IWFOOpt.
        /// </summary>
        private IMOOptimizer IMOOpt
        {
            get
            {
                if (IOptAlgProps != null && _iMOOpt == null)
                {
                    _iMOOpt = IOptAlgProps.MOOptimizerProp as IMOOptimizer;
                }
                return _iMOOpt;
            }
        }

        public bool Anchored { get { return _anchored; } set { _anchored = value; OnPropertyChanged(() => Anchored); } }
        /// <summary>
        /// Changing the mode only raises notifications for every dependent view flag and value; it
        /// does not call ReCalcWFOParams itself.
        /// </summary>
        public bool ByRuns
        {
            get { return _ByRuns; }
            set
            {
                _ByRuns = value;
                OnPropertyChanged(() => ByRuns);
                OnPropertyChanged(() => IsOOSProc);
                OnPropertyChanged(() => IsViewProcOOS);
                OnPropertyChanged(() => IsViewDateInterval);
                OnPropertyChanged(() => IsViewRoundMethod);
                OnPropertyChanged(() => CalcItemIS);
                OnPropertyChanged(() => CalcItemOOS);
                OnPropertyChanged(() => CalcRuns);
                OnPropertyChanged(() => CalcOOS);
            }
        }

        /// <summary>
        /// 0 means bars and 1 means days. Passing true to ReCalcWFOParams forces the
        /// runs-to-interval direction, so the sizes are rebuilt from the runs and OOS percent in
        /// the new unit.
        /// </summary>
        public int SelectedCalcTypeIS
        {
            get { return _selectedCalcTypeIS; }
            set
            {
                _selectedCalcTypeIS = value;
                OnPropertyChanged(() => SelectedCalcTypeIS);
                OnPropertyChanged(() => IsViewDateInterval);
                OnPropertyChanged(() => IsRoundBars);
                OnPropertyChanged(() => CalcItemIS);
                OnPropertyChanged(() => CalcItemOOS);
                OnPropertyChanged(() => CalcRuns);
                OnPropertyChanged(() => CalcOOS);
                ReCalcWFOParams(true);
            }
        }

        /// <summary>
        /// 0 means OOS as a percent of the first run, and 1 means an absolute size in the IS unit.
        /// </summary>
        public int SelectedCalcTypeOOS
        {
            get { return _selectedCalcTypeOOS; }
            set
            {
                _selectedCalcTypeOOS = value;
                OnPropertyChanged(() => SelectedCalcTypeOOS);
                OnPropertyChanged(() => IsViewProcOOS);
                OnPropertyChanged(() => IsOOSProc);
                OnPropertyChanged(() => CalcItemIS);
                OnPropertyChanged(() => CalcItemOOS);
                OnPropertyChanged(() => CalcRuns);
                OnPropertyChanged(() => CalcOOS);
                ReCalcWFOParams();
            }
        }

        /// <summary>
        /// True in runs mode, or in interval mode when OOS is a percent.
        /// </summary>
        public bool IsOOSProc { get { return ByRuns || (!ByRuns && SelectedCalcTypeOOS == 0); } }

        public int CountBars { get { return _countBars; } set { _countBars = value; OnPropertyChanged(() => CountBars); } }
        public int MaxStepCount { get { return _maxStepCount; } set { _maxStepCount = value; OnPropertyChanged(() => MaxStepCount); } }
        public int CalcItemIS
        {
            get
            {
                return _calcItemIS;
            }
            // Both item properties are notified because each one's validation message depends on
            // the other.
            set { _calcItemIS = value; OnPropertyChanged(() => CalcItemIS); OnPropertyChanged(() => CalcItemOOS); ReCalcWFOParams(); }
        }
        public int CalcItemOOS
        {
            get
            {
                return _calcItemOOS;
            }
            set { _calcItemOOS = value; OnPropertyChanged(() => CalcItemOOS); OnPropertyChanged(() => CalcItemIS); ReCalcWFOParams(); }
        }

        /// <summary>
        /// Reads and writes RunsNumber.CurrentValue; the getter falls back to 1 when RunsNumber is
        /// null, and in that case the setter does nothing.
        /// </summary>
        public int CalcRuns
        { get { return (RunsNumber == null ? 1 : (int)RunsNumber.CurrentValue); } set { if (RunsNumber != null) { RunsNumber.CurrentValue = value; OnPropertyChanged(() => CalcRuns); OnPropertyChanged(() => CalcOOS); ReCalcWFOParams(); } } }
        /// <summary>
        /// Reads and writes OutOfSample.CurrentValue, falling back to 50 percent when it is null.
        /// </summary>
        public int CalcOOS
        { get { return (OutOfSample == null ? 50 : (int)OutOfSample.CurrentValue); } set { if (OutOfSample != null) { OutOfSample.CurrentValue = value; OnPropertyChanged(() => CalcOOS); OnPropertyChanged(() => CalcRuns); ReCalcWFOParams(); } } }
        public string[] WFOCalcTypeIS { get { return _WFOCalcTypeIS; } set { _WFOCalcTypeIS = value; OnPropertyChanged(() => WFOCalcTypeIS); } }
        /// <summary>
        /// The getter reports false for series shorter than two days whatever was stored. Setting
        /// false also switches the IS unit to bars through SelectedCalcTypeIS.
        /// </summary>
        public bool IsIntervalTypeAll { get { return (SeriesDTTo - SeriesDTFrom).TotalDays >= 2 ? _isIntervalTypeAll : false; } set { _isIntervalTypeAll = value; if (!value) SelectedCalcTypeIS = 0; OnPropertyChanged(() => IsIntervalTypeAll); OnPropertyChanged(() => IsViewRoundMethod); } }
        public bool IsViewRoundMethod { get { return false; } }
        public string[] WFOCalcTypeOOS { get { return _WFOCalcTypeOOS; } set { _WFOCalcTypeOOS = value; OnPropertyChanged(() => WFOCalcTypeOOS); } }
        public bool IsViewProcOOS { get { return ByRuns || SelectedCalcTypeOOS == 0; } }
        /// <summary>
        /// The date interval view is shown in runs mode or when the IS unit is days.
        /// </summary>
        public bool IsViewDateInterval
        {
            get
            {
                return ByRuns || SelectedCalcTypeIS == 1;
            }
        }
        /// <summary>
        /// Maps the bars/days index to a bool; setting it goes through SelectedCalcTypeIS, so it
        /// recalculates as well.
        /// </summary>
        public bool IsRoundBars { get { return SelectedCalcTypeIS == 0 ? true : false; } set { SelectedCalcTypeIS = value ? 0 : 1; } }

        /// <summary>
        /// In WFO mode these Inputs supply CurrentValue; in MO mode their start, end and step
        /// define the ranges, and the rest of the class reads them without null checks.
        /// </summary>
        public Input OutOfSample { get; set; }
        public Input RunsNumber { get; set; }

        /// <summary>
        /// Changing either date changes countDays in both correction methods, so it recalculates
        /// from the runs side.
        /// </summary>
        public DateTime SeriesDTFrom
        {
            get { return _seriesDTFrom; }
            set
            {
                _seriesDTFrom = value;
                OnPropertyChanged(() => SeriesDTFrom);
                ReCalcWFOParams(true);
            }
        }
        public DateTime SeriesDTTo
        {
            get { return _seriesDTTo; }
            set
            {
                _seriesDTTo = value;
                OnPropertyChanged(() => SeriesDTTo);
                ReCalcWFOParams(true);
            }
        }

        /// <summary>
        /// Switches both Inputs between single value and range. OptimizeVM_PropertyChanged
        /// recalculates on IsRange changes, so turning this on moves the correction to the range
        /// bounds in RunsToTimeSpan.
        /// </summary>
        public bool IsMO
        {
            get { return _isMO; }
            set
            {
                _isMO = value;
                RunsNumber.IsRange = _isMO;
                OutOfSample.IsRange = _isMO;
            }
        }

        /// <summary>
        /// Set by ReCalcWFOParams from GetHasErrors and checked by SaveToContainer before it writes
        /// walk-forward values.
        /// </summary>
        private bool _isHasErrorsWFO;
        public bool IsHasErrorsWFO
        {
            get { return _isHasErrorsWFO; }
            set { _isHasErrorsWFO = value; OnPropertyChanged(() => IsHasErrorsWFO); }
        }

        /// <summary>
        /// Neither MO error flag is assigned inside this class; they are public and are only read
        /// by SaveToContainer for the matrix case.
        /// </summary>
        private bool _isHasErrorsMORuns;
        public bool IsHasErrorsMORuns
        {
            get { return _isHasErrorsMORuns; }
            set { _isHasErrorsMORuns = value; OnPropertyChanged(() => IsHasErrorsMORuns); }
        }

        private bool _isHasErrorsMOOOS;
        public bool IsHasErrorsMOOOS
        {
            get { return _isHasErrorsMOOOS; }
            set { _isHasErrorsMOOOS = value; OnPropertyChanged(() => IsHasErrorsMOOOS); }
        }

        /// <summary>
        /// Builds both Inputs with no container and subscribes to their changes, then runs a first
        /// recalculation with the default bar count and dates.
        /// </summary>
        public OptimizeWFO()
        {
            IOptimazableInputContainer p = null;
            // OOS percent is limited to 1 through 99 so that neither segment gets a zero or
            // negative share in the correction formulas.
            OutOfSample = new Input("", Resources.OOSPercentOfFirstRun, 20, 5, 30, 5, false, false, true, ref p, 0) { MinValue = 1, MaxValue = 99 };
            OutOfSample.PropertyChanged += OptimizeVM_PropertyChanged;
            RunsNumber = new Input("", Resources.NumberOfRuns, 15, 10, 20, 2, false, false, true, ref p, 0) { MinValue = 1 };
            RunsNumber.PropertyChanged += OptimizeVM_PropertyChanged;
            ReCalcWFOParams();
        }

        /// <summary>
        /// Copies the optimizer state into this model. _isInitialization stops every setter below
        /// from recalculating, so each value is set without cascades, and the other view is derived
        /// explicitly at the end.
        /// </summary>
        public void Init(ref IOptimizeManager iOptManager)
        {
            _isInitialization = true;
            IOptManager = iOptManager;
            // Both interfaces are needed; if either is missing, the model keeps its defaults.
            if (IWFOOpt != null && IMOOpt != null)
            {
                Anchored = IWFOOpt.Anchored;
                DateTime dtFrom, dtTo;
                CountBars = IWFOOpt.GetBaseSeriaInfo(out dtFrom, out dtTo);
                SeriesDTFrom = dtFrom;
                SeriesDTTo = dtTo;
                // Days are offered only when the optimizer reports IntervalTypesList as 1 and the
                // series covers at least two days. This runs before SelectedCalcTypeIS is set,
                // because setting false forces the unit to bars.
                if (IWFOOpt.IntervalTypesList == 1)
                {
                    if ((dtTo - dtFrom).TotalDays >= 2)
                    {
                        IsIntervalTypeAll = true;
                    }
                    else
                    {
                        IsIntervalTypeAll = false;
                    }
                }
                else
                {
                    IsIntervalTypeAll = false;
                }
                // Any interval type other than 0 is shown as days.
                SelectedCalcTypeIS = (int)IWFOOpt.IntervalType == 0 ? 0 : 1;
                SelectedCalcTypeOOS = IWFOOpt.OOS_size_type == EWFOOSSizelType.eWFOOS_AsPercentOfFirstRun ? 0 : 1;
                // Runs mode always works in bars here, so the IS unit is reset after the mode is
                // read.
                ByRuns = IWFOOpt.SegmentType == EWFSegmentType.eWFST_NumOfRuns;
                if (ByRuns)
                {
                    SelectedCalcTypeIS = 0;
                }
                // MO ranges are copied whatever the optimization type, so switching IsMO later has
                // values to work on.
                RunsNumber.StartValue = IMOOpt.NumOfRunsFrom;
                RunsNumber.EndValue = IMOOpt.NumOfRunsTo;
                RunsNumber.Step = IMOOpt.NumOfRunsStep;
                OutOfSample.StartValue = IMOOpt.OSSPercentFrom;
                OutOfSample.EndValue = IMOOpt.OSSPercentTo;
                OutOfSample.Step = IMOOpt.OSSPercentStep;
               
                // The stored side is loaded and the other side is derived directly, because
                // ReCalcWFOParams is still blocked by the flag.
                if (ByRuns)
                {
                    CalcRuns = (int)IWFOOpt.NumOfRuns;
                    CalcOOS = (int)IWFOOpt.OOS_size;
                    RunsToTimeSpan();
                }
                else
                {
                    CalcItemIS = (int)IWFOOpt.IS_size;
                    CalcItemOOS = (int)IWFOOpt.OOS_size;
                    TimeSpanToRuns();
                }
            }
            // From here on, setters recalculate normally.
            _isInitialization = false;
        }

        private object syncReCalc = new object();
        private bool isReCalcing;
        /// <summary>
        /// Converts between the two views in one direction and refreshes IsHasErrorsWFO. The
        /// CalcItem and CalcRuns setters it reaches call back into this method; the isReCalcing
        /// flag makes those nested calls return at once.
        /// </summary>
        private void ReCalcWFOParams(bool isChangeType = false)
        {
            // The lock covers only the check and set of isReCalcing; the calculation runs outside
            // it.
            lock (syncReCalc)
            {
                if (_isInitialization){ return; } else { if (!isReCalcing) { isReCalcing = true; } else { return; } }
            }
            // In runs mode, or after a unit or date change, the runs and OOS percent are the
            // source. Otherwise the interval sizes are the source.
            if (ByRuns|| isChangeType)
            {
                RunsToTimeSpan();
            }
            else
            {
                TimeSpanToRuns();
            }
            // Validates after the values are written, so the flag matches what the bindings will
            // show.
            IsHasErrorsWFO = GetHasErrors();
            isReCalcing = false;
        }

        /// <summary>
        /// Derives IS and OOS sizes from the runs view and writes them to CalcItemIS and
        /// CalcItemOOS. In MO mode it instead corrects the start and end bounds of both ranges in
        /// place.
        /// </summary>
        private void RunsToTimeSpan()
        {
            double calcRuns = CalcRuns;
            double calcOOS = CalcOOS;
            int calcItemIS = 0;
            int calcItemOOS = 0;
            // In single-value mode, only the item sizes are written back; any correction of runs
            // or OOS is left for the indexer to report.
            if (!IsMO)
            {

                RunsToTimeSpanCorrect(ref calcRuns, ref calcOOS, out calcItemIS, out calcItemOOS);
                CalcItemIS = calcItemIS;
                CalcItemOOS = calcItemOOS;
            }
            else
            {
                // Each range bound is corrected on its own. A bound is written back only when the
                // correction changed it, which avoids extra change events.
                calcRuns = RunsNumber.StartValue;
                calcOOS = OutOfSample.StartValue;
                RunsToTimeSpanCorrect(ref calcRuns, ref calcOOS, out calcItemIS, out calcItemOOS);
                if (RunsNumber.StartValue != calcRuns)
                {
                    RunsNumber.StartValue = calcRuns;
                }
                if (OutOfSample.StartValue != calcOOS)
                {
                    OutOfSample.StartValue = calcOOS;
                }
                calcRuns = RunsNumber.EndValue;
                calcOOS = OutOfSample.EndValue;
                RunsToTimeSpanCorrect(ref calcRuns, ref calcOOS, out calcItemIS, out calcItemOOS);
                if (RunsNumber.EndValue != calcRuns)
                {
                    RunsNumber.EndValue = calcRuns;
                }
                if (OutOfSample.EndValue != calcOOS)
                {
                    OutOfSample.EndValue = calcOOS;
                }
            }
        }

        /// <summary>
        /// Splits the series so that one IS segment plus calcRuns OOS segments fill it. For
        /// example, 3887 bars, 15 runs and 20 percent give a divisor of 0.8 + 15 * 0.2 = 3.8, a
        /// window of 1022.9 bars, IS 818 and OOS 204. Then 818.3 + 15 * 204.6 is about 3887. If a
        /// segment falls under one unit, it lowers runs and then moves the OOS percent toward 50
        /// until both fit.
        /// </summary>
        private void RunsToTimeSpanCorrect(ref double calcRuns, ref double calcOOS, out int calcItemIS, out int calcItemOOS)
        {
            // Whole days only; a range of 3.1 days counts as 3.
            double countDays = Math.Floor((SeriesDTTo - SeriesDTFrom).TotalDays);
            // The divisor is at least 1 for runs of 1 or more, and the OOS percent lies within 1
            // to 99.
            double tempbars = CountBars / (1d - calcOOS / 100d + (calcRuns * (calcOOS / 100d)));
            double tempbarsIS = (tempbars / 100d) * (100d - calcOOS);
            double tempbarsOOS = (tempbars / 100d) * calcOOS;
            double tempdate = ((double)countDays) / (1d - calcOOS / 100d + (calcRuns * (calcOOS / 100d)));
            double tempdateIS = (tempdate / 100d) * (100d - calcOOS);
            double tempdateOOS = (tempdate / 100d) * calcOOS;
            bool next = false;
            // Worked case: 10 bars, 15 runs and 20 percent give an OOS of 0.53. Runs are clamped
            // to 10 and then lowered to 6, where the window is 5 bars, IS is 4 and OOS is 1, so
            // the loop stops.
            while (!next)
            {
                switch (SelectedCalcTypeIS)
                {
                    case 0:
                        if (tempbarsIS >= 1 && tempbarsOOS >= 1) { next = true; }
                        else
                        {
                            // With at most one bar, nothing can be split, so it falls back to 1
                            // run and 50 percent and stops.
                            if (CountBars <= 1)
                            {
                                calcRuns = 1;
                                calcOOS = 50;
                                next = true;
                            }
                            else if (calcRuns > 1)
                            {
                                // Runs above the bar count are first cut to the bar count in one
                                // step; after that they drop by one each pass.
                                if (calcRuns > CountBars)
                                {
                                    calcRuns = CountBars;
                                }
                                else
                                {
                                    calcRuns--;
                                }
                            }
                            else if (calcOOS != 50)
                            {
                                // Runs are already 1, so the OOS percent moves one point toward
                                // 50, where both shares are largest. At 50 it gives up.
                                calcOOS += calcOOS > 50 ? -1 : 1;
                            }
                            else
                            {
                                next = true;
                            }
                        }
                        break;
                    case 1:
                        if (tempdateIS >= 1 && tempdateOOS >= 1) { next = true; }
                        else
                        {
                            // Fewer than two whole days cannot be split by days, so the unit
                            // switches to bars through the property, and the next pass uses the
                            // bars branch.
                            if (countDays <= 1)
                            {
                                SelectedCalcTypeIS = 0;
                            }
                            else if (calcRuns > 1)
                            {
                                if (calcRuns > CountBars)
                                {
                                    calcRuns = CountBars;
                                }
                                else
                                {
                                    calcRuns--;
                                }
                            }
                            else if (calcOOS != 50)
                            {
                                calcOOS += calcOOS > 50 ? -1 : 1;
                            }
                            else
                            {
                                next = true;
                            }
                        }
                        break;
                }

                // Sizes are recomputed from the adjusted runs and percent before the next check.
                tempbars = CountBars / (1 - calcOOS / 100d + (calcRuns * (calcOOS / 100d)));
                tempbarsIS = (tempbars / 100d) * (100d - calcOOS);
                tempbarsOOS = (tempbars / 100d) * calcOOS;
                tempdate = countDays / (1d - calcOOS / 100d + (calcRuns * (calcOOS / 100d)));
                tempdateIS = (tempdate / 100d) * (100d - calcOOS);
                tempdateOOS = (tempdate / 100d) * calcOOS;
            }

            // Sizes are floored, so they never exceed the fitted fraction; the values already
            // checked at 1 or more stay at least 1.
            tempbarsIS = Math.Floor(tempbarsIS);
            tempbarsOOS = Math.Floor(tempbarsOOS);
            tempdateIS = Math.Floor(tempdateIS);
            tempdateOOS = Math.Floor(tempdateOOS);
            switch (SelectedCalcTypeIS)
            {
                case 0: calcItemIS = (int)tempbarsIS; break;
                case 1: calcItemIS = (int)tempdateIS; break;
                default: calcItemIS = 1; break;
            }
            // In percent mode the OOS item is the percent from OutOfSample, not the corrected
            // calcOOS. In absolute mode it is the floored segment size in the current IS unit.
            switch (SelectedCalcTypeOOS)
            {
                case 0: calcItemOOS = (int)Math.Round(OutOfSample.CurrentValue); break;
                case 1:
                    switch (SelectedCalcTypeIS)
                    {
                        case 0: calcItemOOS = (int)tempbarsOOS; break;
                        case 1: calcItemOOS = (int)tempdateOOS; break;
                        default: calcItemOOS = (SelectedCalcTypeOOS == 0 ? 50 : 1); break;
                    }
                    break;
                default: calcItemOOS = (SelectedCalcTypeOOS == 0 ? 50 : 1); break;
            }
        }

        /// <summary>
        /// Derives runs and OOS percent from the interval sizes. They are written back only when
        /// the correction left both sizes unchanged; otherwise the indexer reports the out-of-range
        /// size and the runs view keeps its last valid values.
        /// </summary>
        private void TimeSpanToRuns()
        {
            int calcItemIS = CalcItemIS;
            int calcItemOOS = CalcItemOOS;
            int tempCalcItemIS = calcItemIS;
            int tempCalcItemOOS = calcItemOOS;
            int calcRuns = 1;
            int calcOOS = 1;
            TimeSpanToRunsCorrect(ref calcItemIS, ref calcItemOOS, out calcRuns, out calcOOS);
            if (tempCalcItemIS == calcItemIS && tempCalcItemOOS == calcItemOOS)
            {
                CalcRuns = calcRuns;
                CalcOOS = calcOOS;
            }
        }


        /// <summary>
        /// Inverse of RunsToTimeSpanCorrect. From IS size and OOS (percent or absolute) it forms
        /// one window, shrinks the sizes until the window fits the series, then solves for runs.
        /// For example, IS 800 at 20 percent gives OOS 800 / 80 * 20 = 200 and a window of 1000.
        /// With 3887 bars, runs = (3.887 - 0.8) / 0.2 = 15.4, which truncates to 15, and OOS is 20.
        /// </summary>
        private void TimeSpanToRunsCorrect(ref int calcItemIS, ref int calcItemOOS, out int calcRuns, out int calcOOS)
        {
            double countDays = Math.Floor((SeriesDTTo - SeriesDTFrom).TotalDays);
            // IS is always capped at the bar count, even when the unit is days; absolute OOS is
            // capped the same way.
            if (calcItemIS > CountBars)
            {
                calcItemIS = CountBars;
            }
            if (SelectedCalcTypeOOS == 1 && calcItemOOS > CountBars)
            {
                calcItemOOS = CountBars;
            }
            double tempbarsIS = calcItemIS;
            // A percent OOS is turned into a size in the IS unit so that the window total can be
            // compared with the series length.
            double tempbarsOOS = SelectedCalcTypeOOS == 0 ? (tempbarsIS / (100d - calcItemOOS)) * calcItemOOS : calcItemOOS;
            // An absolute OOS is turned into its percentage share of the window, and the runs
            // formula below uses that share.
            double tempPercentage = SelectedCalcTypeOOS == 0 ? calcItemOOS : (calcItemOOS / ((double)calcItemOOS + (double)calcItemIS)) * 100d;
            double tempTotalcount = tempbarsIS + tempbarsOOS;

            // A percent of 100 or more leaves no room for IS: percent mode stops at 1 run and 99.
            // An absolute OOS with IS 0 is capped at 99 percent and goes on.
            if (tempPercentage >= 100)
            {
                if (SelectedCalcTypeOOS == 0)
                {
                    calcRuns = 1;
                    calcOOS = 99;
                    calcItemOOS = 99;
                    return;
                }
                tempPercentage = 99;
            }
            bool next = false;
            // Shrinks IS first, one unit at a time, then the OOS. A percent OOS moves toward 50,
            // and an absolute OOS goes down by one. It stops once the window fits or nothing can
            // shrink.
            while (!next)
            {

                switch (SelectedCalcTypeIS)
                {
                    case 0:
                        if (tempTotalcount <= CountBars)
                        {
                            next = true;
                        }
                        else
                        {
                            if (CountBars <= 1)
                            {
                                calcRuns = 1;
                                calcOOS = 50;
                                calcItemIS = 1;
                                calcItemOOS = SelectedCalcTypeOOS == 0 ? 50 : 1;
                                next = true;
                            }
                            else if (tempbarsIS > 1)
                            {
                                // Each pass removes one unit, so a large excess takes many
                                // iterations.
                                calcItemIS--;
                            }
                            else if (tempbarsOOS > 1)
                            {
                                if (SelectedCalcTypeOOS == 0)
                                {
                                    calcItemOOS += calcItemOOS > 50 ? -1 : 1;
                                }
                                else { calcItemOOS--; }
                            }
                            else { next = true; }
                        }
                        break;
                    case 1:
                        if (tempTotalcount <= countDays)
                        {
                            next = true;
                        }
                        else
                        {
                            if (countDays <= 1)
                            {
                                SelectedCalcTypeIS = 0;
                            }
                            else if (tempbarsIS > 1)
                            {
                                calcItemIS--;
                            }
                            else if (tempbarsOOS > 1)
                            {
                                if (SelectedCalcTypeOOS == 0)
                                {
                                    calcItemOOS += calcItemOOS > 50 ? -1 : 1;
                                }
                                else { calcItemOOS--; }
                            }
                            else { next = true; }
                        }
                        break;
                }
                // An OOS under one unit is raised again: a percent goes up by one point, and an
                // absolute OOS is set to the IS size, at least 1. Clearing next forces another
                // pass to check the new window.
                if (tempbarsOOS < 1)
                {
                    calcItemOOS = SelectedCalcTypeOOS == 0 ? calcItemOOS + 1 : Math.Max(calcItemIS, 1);
                    next = false;
                }
                tempbarsIS = calcItemIS;
                tempbarsOOS = SelectedCalcTypeOOS == 0 ? (tempbarsIS / (100d - calcItemOOS)) * calcItemOOS : calcItemOOS;
                tempPercentage = SelectedCalcTypeOOS == 0 ? calcItemOOS : ((double)calcItemOOS / ((double)calcItemOOS + (double)calcItemIS)) * 100d;
                tempTotalcount = tempbarsIS + tempbarsOOS;
            }
            switch (SelectedCalcTypeIS)
            {
                case 0:
                    // The inverse of the split formula: runs = (length / window - (1 - p)) / p.
                    // The cast truncates toward zero.
                    calcRuns = (int)(((CountBars / tempTotalcount) - (1 - tempPercentage / 100d)) / (tempPercentage / 100d));
                    break;
                case 1:
                    calcRuns = (int)(((double)countDays / tempTotalcount - (1 - tempPercentage / 100d)) / (tempPercentage / 100d));
                    break;
                default:
                    calcRuns = 1;
                    break;
            }

            // The percent is floored and kept at 1 or more, so the runs view never shows 0
            // percent.
            calcOOS = tempPercentage > 1 ? (int)Math.Floor(tempPercentage) : 1;
        }

        /// <summary>
        /// Writes the model back to the optimizer for the active optimization type. Nothing is
        /// written during Init, when an interface is missing, or while the matching error flags are
        /// set.
        /// </summary>
        public void SaveToContainer()
        {
            if (IWFOOpt != null && IMOOpt != null && !_isInitialization)


                switch (IOptAlgProps.OptimizationType)
                {
                    case EOptimizationType.eOT_WalkForward:
                        if (IWFOOpt != null && !IsHasErrorsWFO)
                        {
                            IWFOOpt.Anchored = Anchored;
                            IWFOOpt.SegmentType = ByRuns ? EWFSegmentType.eWFST_NumOfRuns : EWFSegmentType.eWFST_IntervalTime;
                            IWFOOpt.IntervalType = (SelectedCalcTypeIS == 0 ? EWFIntervalType.eWFIT_Bars : EWFIntervalType.eWFIT_Days);
                            // Runs mode always stores OOS as a percent of the first run and takes
                            // runs and OOS from the Inputs' current values; interval mode stores
                            // the item sizes and their OOS type.
                            if (ByRuns)
                            {
                                IWFOOpt.OOS_size_type = EWFOOSSizelType.eWFOOS_AsPercentOfFirstRun;
                                IWFOOpt.NumOfRuns = (uint)RunsNumber.CurrentValue;
                                IWFOOpt.OOS_size = (uint)OutOfSample.CurrentValue;
                            }
                            else
                            {
                                IWFOOpt.OOS_size_type = SelectedCalcTypeOOS == 0 ? EWFOOSSizelType.eWFOOS_AsPercentOfFirstRun : EWFOOSSizelType.eWFOOS_AsAbsoluteAmmount;
                                IWFOOpt.IS_size = (uint)CalcItemIS;
                                IWFOOpt.OOS_size = (uint)CalcItemOOS;
                            }
                        }
                        break;
                    case EOptimizationType.eOT_Matrix:
                        // The matrix case stores only the unit and the two ranges; single values
                        // and the segment type are not written.
                        if (IMOOpt != null && !IsHasErrorsMORuns && !IsHasErrorsMOOOS)
                        {
                            IMOOpt.Anchored = Anchored;

                            IMOOpt.IntervalType = (SelectedCalcTypeIS == 0 ? EWFIntervalType.eWFIT_Bars : EWFIntervalType.eWFIT_Days);
                            IMOOpt.NumOfRunsFrom = (uint)RunsNumber.StartValue;
                            IMOOpt.NumOfRunsTo = (uint)RunsNumber.EndValue;
                            IMOOpt.NumOfRunsStep = (uint)RunsNumber.Step;
                            IMOOpt.OSSPercentFrom = (uint)OutOfSample.StartValue;
                            IMOOpt.OSSPercentTo = (uint)OutOfSample.EndValue;
                            IMOOpt.OSSPercentStep = (uint)OutOfSample.Step;

                        }
                        break;
                }
        }

        /// <summary>
        /// Counts the values from start to end in steps of step, with a partial last step counted
        /// as one more value. Any input without a range, with step 0, or with an empty direction
        /// yields 1.
        /// </summary>
        public decimal GetStepCount(decimal start, decimal end, decimal step, bool isRange)
        {
            decimal result = 0;
            if (step != 0 && isRange != false)
            {
                if (start < end && step > 0)
                {
                    if (start < 0)
                    {
                        end += Math.Abs(start);
                        start = 0;
                    }
                    else
                    {
                        end -= start;
                        start = 0;
                    }
                    decimal morezero = end / step;
                    // For example, start 10, end 20 and step 2 give 10 / 2 = 5 exactly, so 6
                    // values. Step 3 gives 3.33, so 3 + 2 = 5.
                    result = Math.Floor(morezero) + (morezero - Math.Floor(morezero) == 0 ? 1 : 2);
                }
                else if (start > end && step < 0)
                {
                    if (end < 0)
                    {
                        start += Math.Abs(end);
                        end = 0;
                    }
                    else
                    {
                        start -= end;
                        end = 0;
                    }
                    // A descending range is handled symmetrically, using the absolute step.
                    decimal lowzero = start / Math.Abs(step);
                    result = Math.Floor(lowzero) + (lowzero - Math.Floor(lowzero) == 0 ? 1 : 2);
                }
            }
            else
            {
                result = 1;
            }
            // Ranges with a count of 0, such as start equal to end, are reported as 1.
            result = isRange ? result > 0 ? result : 1 : 1;
            return result;
        }

        /// <summary>
        /// Handles changes raised by either Input; only range, current value and bulk changes
        /// trigger a recalculation.
        /// </summary>
        private void OptimizeVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Input input = sender as Input;
            if (input != null)
            {
                if (e.PropertyName == Notify.GetPropertyName(() => input.IsRange)
                  || e.PropertyName == Notify.GetPropertyName(() => input.CurrentValue)
                  || e.PropertyName == Notify.GetPropertyName(() => "InputAllChange"))
                {
                    ReCalcWFOParams();
                }
            }
        }

        #region IDataErrorInfo
        /// <summary>
        /// There is no object-level error; only per-property messages are produced.
        /// </summary>
        public string Error { get { return ""; } }
        /// <summary>
        /// Runs the same correction as ReCalcWFOParams on local copies and reports a message when a
        /// value would change. MO mode produces no messages.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string msgError = string.Empty;
                if (!IsMO)
                {
                    if (ByRuns)
                    {
                        if (columnName == GetPropertyName(() => CalcRuns)
                            || columnName == GetPropertyName(() => CalcOOS))
                        {
                            double calcRuns = CalcRuns;
                            double calcOOS = CalcOOS;
                            int calcItemIS = 0;
                            int calcItemOOS = 0;
                            // Runs are flagged when the correction changed them, and OOS is
                            // flagged as too large or too small depending on the direction of its
                            // change.
                            RunsToTimeSpanCorrect(ref calcRuns, ref calcOOS, out calcItemIS, out calcItemOOS);
                            if (columnName == GetPropertyName(() => CalcRuns))
                            {
                                if (CalcRuns != calcRuns)
                                {
                                    msgError = String.Format(Resources.ErrorSeriesLimitMaxCountAtOOSProc, Resources.Runs, "%", CalcOOS, calcRuns);
                                }
                            }
                            else if (columnName == GetPropertyName(() => CalcOOS))
                            {
                                if (CalcOOS > calcOOS)
                                {
                                    msgError = String.Format(Resources.ErrorSeriesLimitMaxOOSProc, "%", calcOOS);
                                }
                                else if (CalcOOS < calcOOS)
                                {
                                    msgError = String.Format(Resources.ErrorSeriesLimitMinOOSProc, calcOOS);
                                }
                            }
                        }
                    }
                    else if (columnName == GetPropertyName(() => CalcItemIS) || columnName == GetPropertyName(() => CalcItemOOS))
                    {
                        int calcItemIS = CalcItemIS;
                        int calcItemOOS = CalcItemOOS;
                        int calcRuns = 1;
                        int calcOOS = 1;
                        // Only the item the binding asks about is checked, but both copies go
                        // through one correction, so a too-large IS can also change the OOS
                        // result.
                        TimeSpanToRunsCorrect(ref calcItemIS, ref calcItemOOS, out calcRuns, out calcOOS);
                        if (columnName == GetPropertyName(() => CalcItemIS))
                        {
                            if (CalcItemIS != calcItemIS)
                            {
                                msgError = String.Format(Resources.ErrorSeriesLimitMaxCountAtOOSProc, WFOCalcTypeIS[SelectedCalcTypeIS], SelectedCalcTypeOOS == 0 ? "%" : "", CalcItemOOS, calcItemIS);
                            }
                        }
                        else if (columnName == GetPropertyName(() => CalcItemOOS))
                        {
                            if (CalcItemOOS != calcItemOOS)
                            {
                                // A percent OOS above 99 gets its own message; otherwise the
                                // message depends on whether the correction raised or lowered the
                                // value.
                                if (SelectedCalcTypeOOS == 0)
                                {
                                    if (CalcItemOOS > 99)
                                    {
                                        msgError = String.Format(Resources.ErrorMaxOOSProc);
                                    }
                                    else if (CalcItemOOS < calcItemOOS)
                                    {
                                        msgError = String.Format(Resources.ErrorMaxOOSProcAtIS, CalcItemIS, WFOCalcTypeIS[SelectedCalcTypeIS], calcItemOOS);
                                    }
                                    else
                                    {
                                        msgError = String.Format(Resources.ErrorSeriesLimitMaxOOSProc, "%", calcItemOOS);
                                    }
                                }
                                else
                                {
                                    msgError = String.Format(Resources.ErrorSeriesLimitMaxOOSProc, "", calcItemOOS);
                                }
                            }
                        }
                    }
                }
                return msgError;
            }
        }

        /// <summary>
        /// Asks the indexer about all four sizes. In practice only the pair for the current mode
        /// can produce a message.
        /// </summary>
        public bool GetHasErrors()
        {
            var propNames = new[]
            {
                GetPropertyName(() => CalcRuns),
                GetPropertyName(() => CalcOOS),
                GetPropertyName(() => CalcItemIS),
                GetPropertyName(() => CalcItemOOS),
            };
            // Each call runs a full correction loop, so this is as costly as a recalculation.
            return propNames.Any(s => !string.IsNullOrWhiteSpace(this[s]));
        }
        #endregion

        /// <summary>
        /// Unsubscribes from both Inputs and drops the manager, then passes each cached interface
        /// to COMUtils.ReleaseComRef and clears its field.
        /// </summary>
        public void Dispose()
        {
            // The Input's isPropertyChanged flag decides whether the handler is removed.
            if (OutOfSample.isPropertyChanged)
            {
                OutOfSample.PropertyChanged -= OptimizeVM_PropertyChanged;
            }
            if (RunsNumber.isPropertyChanged)
            {
                RunsNumber.PropertyChanged -= OptimizeVM_PropertyChanged;
            }
            IOptManager = null;
            // Only cached interfaces are released; getters that were never read leave null fields
            // here.
            COMUtils.ReleaseComRef<IOptAlgorithmProps>(_iOptAlgProps);
            _iOptAlgProps = null;
            COMUtils.ReleaseComRef<IWFOptimizer>(_iWFOOpt);
            _iWFOOpt = null;
            COMUtils.ReleaseComRef<IMOOptimizer>(_iMOOpt);
            _iMOOpt = null;
        }
    }
}
