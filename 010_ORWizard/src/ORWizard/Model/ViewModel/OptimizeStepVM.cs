/*
 * Drives a multi-step wizard that sets up an optimization run. It reads signal inputs and
 * algorithm settings from an optimizer manager, lets the user pick classic, walk-forward or matrix
 * mode, and writes the edited values back page by page. Inputs, OptMethod, CriterionsModel,
 * OptimizeWFOModel and RbManager are created lazily, filled from the same manager in Init, and
 * saved by SaveToContainer according to the current Step. Navigation skips pages depending on the
 * chosen mode. Derived values such as InputsStepCount, OverallCombinations, IsEnableStep and
 * RunVisual are computed on read, and child change events re-announce them to the view. Dispose
 * unhooks the handlers and releases the cached COM interface references.
 */
using Microsoft.CSharp.RuntimeBinder;
using OptimizeManager.interop;
using ORWizard.Model;
using ORWizard.Robustness.ViewModel;
using BrineLia;
using SimplesNet.Model;
using BrineLia;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using BugSlayerClientNET;

namespace ORWizard.ViewModel
{
    public class OptimizeStepVM : BaseViewModel
    {
        #region Values

        /// <summary>
        /// Current wizard page, starting at 1; NextStepCommand and PrevStepCommand move it between
        /// 1 and 6 with jumps that depend on the mode.
        /// </summary>
        int _step = 1;
        /// <summary>
        /// Cache for OverallCombinations; any negative value means not yet computed, so RunVisual
        /// and IsEnableStep reset it to -1 to force a recount.
        /// </summary>
        decimal _overallCombinations = -1;
        /// <summary>
        /// Filled lazily from IOptManager by the IOptAlgProps and IGAOptAlgProps getters and
        /// released in Dispose.
        /// </summary>
        IOptAlgorithmProps _iOptAlgProps = null;
        IGAOptAlgorithmPropertiesSelector _iGAOptAlgProps = null;
        bool _isErrorCombinationsLimit = false;
        bool _isSelectOptimize = true;
        bool _isSelectWFO = false;
        bool _isSelectClusterWFO = false;
        /// <summary>
        /// True while an Init overload runs, so the mode setters update flags and type without
        /// executing NextStepCommand.
        /// </summary>
        bool isInitialize;

        OptimizeMethod _optMethod;
        Criterions _criterionsModel;
        OptimizeWFO _optimizeWFOModel;
        RobustnessManager _rbManager;

        #endregion Values

        #region Properties

        public string Title
        {
            get
            {
                return Properties.Resources.TitleWizard;
            }
        }

        /// <summary>
        /// Set by Init(ref ...); the algorithm interfaces below are obtained from it by casting, so
        /// they stay null until then.
        /// </summary>
        IOptimizeManager IOptManager { get; set; }

        /// <summary>
        /// Returns the manager as IOptAlgorithmProps, or null if it does not implement it; a null
        /// result is not cached, so the cast is tried again on the next read.
        /// </summary>
        IOptAlgorithmProps IOptAlgProps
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
        /// Same lazy cast for the GA properties interface; while it is null, GA verification and
        /// the optimal-parameter calculation are skipped.
        /// </summary>
        IGAOptAlgorithmPropertiesSelector IGAOptAlgProps
        {
            get
            {
                if (_iGAOptAlgProps == null)
                {
                    _iGAOptAlgProps = IOptManager as IGAOptAlgorithmPropertiesSelector;
                }

                return _iGAOptAlgProps;
            }
        }

        public int Step
        {
            get
            {
                return _step;
            }

            set
            {
                _step = value;
                // Changing the page can change whether Next is possible, whether the page is valid
                // and what the run text says, so all of these are announced together with Step.
                OnPropertyChanged(() => Step);
                OnPropertyChanged(() => IsNextStep);
                OnPropertyChanged(() => IsEnableStep);
                OnPropertyChanged(() => RunVisual);
            }
        }

        /// <summary>
        /// True while the chosen mode still has a later page: classic mode ends at step 2,
        /// walk-forward allows Next below step 4 (step 3 jumps to 6), and matrix mode allows it
        /// below step 6.
        /// </summary>
        public bool IsNextStep
        {
            get
            {
                return
                    (IsSelectOptimize && (Step < 2)) ||
                    (IsSelectWFO && Step < 4) ||
                    (IsSelectClusterWFO && Step < 6);
            }
        }

        public ObservableCollection<Input> Inputs { get; set; }

        /// <summary>
        /// Multiplies the step counts of inputs that are ranges and not categories; a null list or
        /// no such inputs gives 1. For example, step counts 11 and 3 give 33. If the product
        /// exceeds ulong.MaxValue, or anything throws, the result is -1, which callers treat as the
        /// limit-reached state.
        /// </summary>
        public decimal InputsStepCount
        {
            get
            {
                decimal values = 1;

                try
                {
                    if (Inputs != null)
                    {
                        foreach (Input input in Inputs)
                        {
                            if (!input.IsCategory && input.IsRange)
                            {
                                values *= input.StepCount;
                                if (values > ulong.MaxValue)
                                {
                                    throw new Exception("Combinations limited");
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    values = -1;
                }

                return values;
            }
        }

        public string InputsStepCountView
        {
            get
            {
                // Reading this property also sets IsErrorCombinationsLimit, so the error flag
                // reflects the count as of the last read of this text.
                decimal valuesView = InputsStepCount;
                string stepsView =
                    string.Format("{0} {1}",
                                    Properties.Resources.ofCombinations,
                                    valuesView.ToString("N0"));

                IsErrorCombinationsLimit = (valuesView < 0);
                // When the count is over the limit, custom GA shows no text at all. Other methods
                // show the limit message with ulong.MaxValue, and GA methods also add that
                // auto-configuration is unavailable.
                if (IsErrorCombinationsLimit)
                {
                    if (OptMethod.UsingGA &&
                        OptMethod.IsGenetic_Custom)
                    {
                        stepsView = string.Empty;
                    }
                    else
                    {
                        stepsView = string.Format(Properties.Resources.CombinationsLimitReachedInfo,
                                                    ulong.MaxValue.ToString("N0"));

                        if (OptMethod.UsingGA)
                        {
                            stepsView = string.Format("{0} {1}",
                                                    stepsView,
                                                    Properties.Resources.AutoConfigGAUnavailable);
                        }
                    }
                }

                return stepsView;
            }
        }

        public bool IsErrorCombinationsLimit
        {
            get
            {
                return _isErrorCombinationsLimit;
            }

            set
            {
                _isErrorCombinationsLimit = value;
                OnPropertyChanged(() => IsErrorCombinationsLimit);
            }
        }

        public decimal OverallCombinations
        {
            get
            {
                // The value is computed once and kept until a caller resets the cache to -1. A
                // result of -1 from InputsStepCount is stored as that same sentinel, so it is
                // recomputed on every read.
                if (_overallCombinations < 0)
                {
                    decimal values = 1;
                    try
                    {
                        values *= InputsStepCount;
                        // Classic mode, and counts of 0 or 1, use InputsStepCount unchanged; a -1
                        // count also passes through here.
                        if ((values > 1) &&
                            !IsSelectOptimize)
                        {
                            if (IsSelectWFO)
                            {
                                // Walk-forward multiplies the input combinations by the current
                                // number of runs; for example, 100 combinations and 5 runs give
                                // 500.
                                values = InputsStepCount *
                                            (decimal)OptimizeWFOModel.RunsNumber.CurrentValue;
                            }
                            else
                            {
                                // Matrix mode adds InputsStepCount times each run count once per
                                // out-of-sample step. With 100 combinations, run counts 5 and 10
                                // and 3 out-of-sample steps, the sum is 3*500 + 3*1000 = 4500.
                                // InputsStepCount is re-read in every iteration.
                                values = 0;
                                for (uint i = 0; i < OptimizeWFOModel.RunsNumber.StepCount; ++i)
                                {
                                    for (int j = 0; j < OptimizeWFOModel.OutOfSample.StepCount; ++j)
                                    {
                                        values += InputsStepCount *
                                                (decimal)OptimizeWFOModel.RunsNumber.GetBestValueByIndex(i);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception, such as decimal overflow, yields decimal.MaxValue, which
                        // passes the > 1 and >= 1 checks used by isEnableRun and RunVisual.
                        values = decimal.MaxValue;
                    }

                    _overallCombinations = values;
                }

                return _overallCombinations;
            }
        }

        public string RunVisual
        {
            get
            {
                // Before the last page of the chosen mode (step 2 for classic, step 6 otherwise),
                // no run text is shown.
                if ((IsSelectOptimize && (Step < 2)) || ((Step < 6) && !IsSelectOptimize))
                {
                    return string.Empty;
                }

                _overallCombinations = -1; //force recalculate Overall Combinations
                // isEnableRun reads the freshly reset count, and its change is announced so that
                // bindings to it refresh along with this text.
                OnPropertyChanged(() => isEnableRun);
                if (isEnableRun)
                {
                    // With at least one combination, the text names the action and the count.
                    // Otherwise walk-forward and matrix show just Analyze and classic just
                    // Optimize, a case reached only through custom GA.
                    if (OverallCombinations >= 1)
                    {
                        return string.Format("{0} {1} {2}",
                                    IsSelectOptimize ? Properties.Resources.Optimize : Properties.Resources.Analyze,
                                    OverallCombinations.ToString("N0"),
                                    Properties.Resources.Combinations);
                    }
                    else if (!IsSelectOptimize)
                    {
                        return Properties.Resources.Analyze;
                    }

                    return Properties.Resources.Optimize;
                }

                // When running is not possible, a non-negative count shows the no-combinations
                // text and -1 shows the limit text.
                if (OverallCombinations >= 0)
                {
                    return Properties.Resources.NoCombinations;
                }

                return Properties.Resources.CombinationsLimitReached;
            }
        }

        public bool isEnableRun
        {
            get
            {
                // Running needs more than one combination, or custom GA, which ignores the count,
                // together with a valid current page.
                return (((OverallCombinations > 1) || (OptMethod.UsingGA && OptMethod.IsGenetic_Custom)) &&
                            IsEnableStep);
            }
        }

        public bool IsEnableStep
        {
            get
            {
                // Step 2 checks the inputs and the combination count, steps 3 to 5 use the WFO
                // model's error flags, and any other step is always valid.
                switch (Step)
                {
                    case 2:
                        {
                            // Outside classic mode the WFO settings feed into OverallCombinations,
                            // so the cache is dropped before it is read.
                            if (!IsSelectOptimize)
                            {
                                _overallCombinations = -1; //force recalculate Overall Combinations
                            }

                            if (Inputs != null)
                            {
                                // An empty input list passes All, which leaves the decision to the
                                // combination count.
                                if (Inputs.All(i => (!i.GetHasErrors())))
                                {
                                    return (OverallCombinations > 1) || (OptMethod.UsingGA && OptMethod.IsGenetic_Custom);
                                }
                            }

                            return false;
                        }
                    case 3:
                        return !OptimizeWFOModel.IsHasErrorsWFO;
                    case 4:
                        return !OptimizeWFOModel.IsHasErrorsMORuns;
                    case 5:
                        return !OptimizeWFOModel.IsHasErrorsMOOOS;

                    default:
                        return true;
                }
            }
        }

        public bool IsSelectOptimize
        {
            get
            {
                return _isSelectOptimize;
            }

            set
            {
                // Selecting classic mode clears the other two flags and turns the WFO model's IsMO
                // off; only matrix mode turns IsMO on.
                if (_isSelectOptimize != value)
                {
                    if (OptimizeWFOModel.IsMO != !value)
                    {
                        OptimizeWFOModel.IsMO = !value;
                    }

                    _isSelectOptimize = value;
                    _isSelectWFO = !value;
                    _isSelectClusterWFO = !value;
                }

                if (value &&
                    IOptAlgProps != null &&
                    (IOptAlgProps.OptimizationType != EOptimizationType.eOT_Classic))
                {
                    IOptAlgProps.OptimizationType = EOptimizationType.eOT_Classic;
                }

                // After the flags and run text are announced, picking a mode outside Init also
                // moves the wizard on to the next page.
                if (value)
                {
                    OnChangeOptimizeType();

                    if (!isInitialize)
                    {
                        NextStepCommand.Execute(null);
                    }
                }
            }
        }

        public bool IsSelectWFO
        {
            get
            {
                return _isSelectWFO;
            }

            set
            {
                // Same pattern as IsSelectOptimize, with the walk-forward type and IsMO off.
                if (_isSelectWFO != value)
                {
                    if (OptimizeWFOModel.IsMO != !value)
                    {
                        OptimizeWFOModel.IsMO = !value;
                    }

                    _isSelectWFO = value;
                    _isSelectOptimize = !value;
                    _isSelectClusterWFO = !value;
                }

                if (value &&
                    IOptAlgProps != null &&
                    (IOptAlgProps.OptimizationType != EOptimizationType.eOT_WalkForward))
                {
                    IOptAlgProps.OptimizationType = EOptimizationType.eOT_WalkForward;
                }

                if (value)
                {
                    OnChangeOptimizeType();

                    if (!isInitialize)
                    {
                        NextStepCommand.Execute(null);
                    }
                }
            }
        }

        public bool IsSelectClusterWFO
        {
            get
            {
                return _isSelectClusterWFO;
            }

            set
            {
                // Matrix mode is the only one that sets IsMO to true, and it maps to the
                // eOT_Matrix optimization type.
                if (_isSelectClusterWFO != value)
                {
                    if (OptimizeWFOModel.IsMO != value)
                    {
                        OptimizeWFOModel.IsMO = value;
                    }

                    _isSelectClusterWFO = value;
                    _isSelectOptimize = !value;
                    _isSelectWFO = !value;
                }

                if (value &&
                    IOptAlgProps != null &&
                    (IOptAlgProps.OptimizationType != EOptimizationType.eOT_Matrix))
                {
                    IOptAlgProps.OptimizationType = EOptimizationType.eOT_Matrix;
                }

                if (value)
                {
                    OnChangeOptimizeType();

                    if (!isInitialize)
                    {
                        NextStepCommand.Execute(null);
                    }
                }
            }
        }

        /// <summary>
        /// Announces all three mode flags and RunVisual together, since one setter changes all
        /// three backing fields.
        /// </summary>
        private void OnChangeOptimizeType()
        {
            OnPropertyChanged(() => IsSelectOptimize);
            OnPropertyChanged(() => IsSelectWFO);
            OnPropertyChanged(() => IsSelectClusterWFO);
            OnPropertyChanged(() => RunVisual);
        }

        /// <summary>
        /// Created on first use with this view model as its owner; CriterionsModel is built on top
        /// of it.
        /// </summary>
        public OptimizeMethod OptMethod
        {
            get
            {
                if (_optMethod == null)
                {
                    _optMethod = new OptimizeMethod(this);
                }

                return _optMethod;
            }
        }

        public Criterions CriterionsModel
        {
            get
            {
                if (_criterionsModel == null)
                {
                    _criterionsModel = new Criterions(this, OptMethod);
                }

                return _criterionsModel;
            }
        }

        /// <summary>
        /// Created on first use; the constructor subscribes to its RunsNumber, OutOfSample and own
        /// change events.
        /// </summary>
        public OptimizeWFO OptimizeWFOModel
        {
            get
            {
                if (_optimizeWFOModel == null)
                {
                    _optimizeWFOModel = new OptimizeWFO();
                }

                return _optimizeWFOModel;
            }
        }

        public RobustnessManager RbManager
        {
            get
            {
                if (_rbManager == null)
                {
                    _rbManager = new RobustnessManager();
                }

                return _rbManager;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Inputs gets its CollectionChanged handler before any Init adds items, so every Input is
        /// hooked to OptimizeVM_PropertyChanged as it is added. The other handlers keep step
        /// validity and run text in line with the method and WFO settings.
        /// </summary>
        public OptimizeStepVM() : base(null)
        {
            BSClientNET.Activate();
            this.PropertyChanged += OptimizeStepVM_PropertyChanged;

            Inputs = new ObservableCollection<Input>();
            Inputs.CollectionChanged += Inputs_CollectionChanged;
            OptMethod.PropertyChanged += OptMethod_PropertyChanged;
            OptimizeWFOModel.RunsNumber.PropertyChanged += OptimizeWFOVM_PropertyChanged;
            OptimizeWFOModel.OutOfSample.PropertyChanged += OptimizeWFOVM_PropertyChanged;
            OptimizeWFOModel.PropertyChanged += OptimizeWFOVM_PropertyChanged;
        }

        /// <summary>
        /// Fills the list with four fixed Bollinger Bands inputs that have no container (null,
        /// index 0) and no manager, then refreshes the counts; nothing is read from or written to
        /// an optimizer.
        /// </summary>
        public void Init()
        {
            isInitialize = true;
            IOptimazableInputContainer iContainerTmp = null;

            Inputs.Add(new Input("Bollinger Bands LE", "Length", 20, 10, 20, 1, true, false, false, ref iContainerTmp, 0));
            Inputs.Add(new Input("Bollinger Bands LE", "NumDevsDn", 2, 2, 2, 1, true, true, false, ref iContainerTmp, 0));
            Inputs.Add(new Input("Bollinger Bands SE", "Length", 20, 10, 20, 1, true, false, false, ref iContainerTmp, 0));
            Inputs.Add(new Input("Bollinger Bands SE", "NumDevsDn", 2, 2, 2, 1, true, true, false, ref iContainerTmp, 0));

            OnPropertyChanged(() => RunVisual);
            OnPropertyChanged(() => InputsStepCount);
            OnPropertyChanged(() => InputsStepCountView);
            isInitialize = false;
        }

        /// <summary>
        /// Reads the whole wizard state from the manager: first the mode from its optimization
        /// type, then every signal's inputs, then the child models.
        /// </summary>
        public void Init(ref IOptimizeManager iOptManager)
        {
            isInitialize = true;
            IOptManager = iOptManager;

            // The mode is selected while isInitialize is true, so it sets flags and type without
            // advancing Step; an unknown type falls back to classic.
            if (IOptAlgProps != null)
            {
                switch (IOptAlgProps.OptimizationType)
                {
                    case EOptimizationType.eOT_Classic:
                        this.IsSelectOptimize = true;
                        break;
                    case EOptimizationType.eOT_WalkForward:
                        this.IsSelectWFO = true;
                        break;
                    case EOptimizationType.eOT_Matrix:
                        this.IsSelectClusterWFO = true;
                        break;

                    default:
                        this.IsSelectOptimize = true;
                        break;
                }

                //The container can be null
                IOptimizableSignalContainer signalContainer = (IOptimizableSignalContainer)IOptManager.SignalContainerOpt;
                if (signalContainer != null)
                {
                    //Get Signals
                    for (uint i = 0; i < signalContainer.SignalCount; ++i)
                    {
                        string signalName = signalContainer[i];
                        IOptimazableInputContainer iContainer = signalContainer.get_SignalInputs(i);

                        //Get Inputs for Signals
                        if (iContainer != null)
                        {
                            for (uint j = 0; j < iContainer.InputCount; j++)
                            {
                                // Only entries whose type code is 1 become wizard inputs; all
                                // others are skipped.
                                var type = iContainer[j];
                                if (type == 1)
                                {
                                    int inputValueType = iContainer.get_InputValueType(j);
                                    string inputName = iContainer.get_InputName(j);
                                    string min, max, step;
                                    iContainer.GetInputValues(j, out min, out max, out step);
                                    string currentLocal = iContainer.get_LocalCurrentValue(j);
                                    double dcurrentLocal, dmin, dmax, dstep;

                                    // Values arrive as strings and are parsed with the current
                                    // culture. If any of the four fails to parse, Init stops with
                                    // an exception and no later inputs or signals are read.
                                    if (double.TryParse(currentLocal, out dcurrentLocal) &&
                                        double.TryParse(min, out dmin) &&
                                        double.TryParse(max, out dmax) &&
                                        double.TryParse(step, out dstep))
                                    {
                                        // The optimizable flag and value type code 2 are passed as
                                        // booleans, and the container and index j let the Input
                                        // write its values back later.
                                        Inputs.Add(new Input
                                                        (
                                                        signalName,
                                                        inputName,
                                                        dcurrentLocal,
                                                        dmin,
                                                        dmax,
                                                        dstep,
                                                        (iContainer.get_IsInputOptimizable(j) == 1),
                                                        (inputValueType == 2),
                                                        false,
                                                        ref iContainer,
                                                        j)
                                        );
                                    }
                                    else
                                    {
                                        throw new Exception("Not parse inputs");
                                    }
                                }
                            }
                        }
                    }
                    // The signal container is released once all its inputs are read; the
                    // per-signal input containers have been handed to the Inputs.
                    COMUtils.ReleaseComRef(signalContainer);
                }

                // On a fresh view model Step is still 1 here, so the save inside writes nothing
                // before the optimal GA parameters are calculated.
                GACalculateOptimalParamsAndSet();
            }

            // The child models are initialised even when the manager lacks IOptAlgorithmProps.
            CriterionsModel.Init(ref iOptManager);
            OptMethod.Init(ref iOptManager);
            OptimizeWFOModel.Init(ref iOptManager);
            RbManager.Init(ref iOptManager);
            OnPropertyChanged(() => RunVisual);
            OnPropertyChanged(() => InputsStepCount);
            OnPropertyChanged(() => InputsStepCountView);
            isInitialize = false;
        }

        /// <summary>
        /// Detaches every handler attached by the constructor and Inputs_CollectionChanged,
        /// disposes the children and releases the two cached interface references. Inputs becomes
        /// null, so the view model cannot be used afterwards.
        /// </summary>
        public override void Dispose()
        {
            this.PropertyChanged -= OptimizeStepVM_PropertyChanged;
            foreach (Input item in Inputs)
            {
                if (item.isPropertyChanged)
                {
                    item.PropertyChanged -= OptimizeVM_PropertyChanged;
                }

                item.Dispose();
            }
            Inputs.CollectionChanged -= Inputs_CollectionChanged;
            Inputs.Clear();
            Inputs = null;

            OptMethod.PropertyChanged -= OptMethod_PropertyChanged;
            OptMethod.Dispose();
            CriterionsModel.Dispose();

            if (OptimizeWFOModel.RunsNumber.isPropertyChanged)
            {
                OptimizeWFOModel.RunsNumber.PropertyChanged -= OptimizeWFOVM_PropertyChanged;
            }

            if (OptimizeWFOModel.OutOfSample.isPropertyChanged)
            {
                OptimizeWFOModel.OutOfSample.PropertyChanged -= OptimizeWFOVM_PropertyChanged;
            }

            if (OptimizeWFOModel.isPropertyChanged)
            {
                OptimizeWFOModel.PropertyChanged -= OptimizeWFOVM_PropertyChanged;
            }

            OptimizeWFOModel.Dispose();
            RbManager.Dispose();

            IOptManager = null;

            COMUtils.ReleaseComRef(_iOptAlgProps);
            _iOptAlgProps = null;

            COMUtils.ReleaseComRef(_iGAOptAlgProps);
            _iGAOptAlgProps = null;
        }

        /// <summary>
        /// Applies only to a non-exhaustive method with GA properties. The GA settings are flushed
        /// and checked, and even a valid set is rejected when there are fewer than 9 input
        /// combinations; for example, 8 gives the GA combinations error. Any message is shown in a
        /// box and false is returned; otherwise the result is true.
        /// </summary>
        public bool VerifyParamsAndMessageError(Window window)
        {
            string msgError = "";
            if ((IGAOptAlgProps != null) &&
                (OptMethod != null) &&
                !OptMethod.IsExhaustive)
            {
                if (IGAOptAlgProps.FlushAndVerifyParams(out msgError) &&
                    (InputsStepCount >= 0) &&
                    (InputsStepCount < 9))
                {
                    msgError = Properties.Resources.ErrorGACombinations;
                }

                if (!string.IsNullOrWhiteSpace(msgError))
                {
                    MessageBox.Show(window, msgError, Title);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Writes back only what the current page edits: inputs, method and criteria on step 2, WFO
        /// settings on steps 3 to 5 and robustness on step 6, while step 1 writes nothing.
        /// isApplyInitValues reaches the inputs, method and criteria only.
        /// </summary>
        public void SaveToContainer(bool isApplyInitValues)
        {
            switch (Step)
            {
                case 2:
                    foreach (Input input in Inputs)
                    {
                        input.SaveToContainer(isApplyInitValues);
                    }

                    OptMethod.SaveToContainer(isApplyInitValues);
                    CriterionsModel.SaveToContainer(isApplyInitValues);
                    break;
                case 3:
                case 4:
                case 5:
                    OptimizeWFOModel.SaveToContainer();
                    break;
                case 6:
                    RbManager.SaveToContainer();
                    break;
            }
        }

        #region HELPERS

        /// <summary>
        /// Recalculates GA parameters only for the optimal genetic method with at least 9
        /// combinations, after saving the current page without init values. InitDefParams runs only
        /// when the calculation reports success.
        /// </summary>
        void GACalculateOptimalParamsAndSet()
        {
            if ((IGAOptAlgProps != null) &&
                OptMethod.IsGenetic_Optimal &&
                (InputsStepCount >= 9))
            {
                this.SaveToContainer(false);
                if (OptMethod.CalculateOptimalParams())
                {
                    OptMethod.InitDefParams();
                }
            }
        }

        #endregion HELPERS

        #region EVENTS PARENT

        /// <summary>
        /// Entering step 6 through the Step setter activates the robustness page.
        /// </summary>
        private void OptimizeStepVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender != null &&
                sender == this &&
                e.PropertyName == Notify.GetPropertyName(() => this.Step) &&
                Step == 6 &&
                RbManager != null)
            {
                RbManager.ActivateFromWizard();
            }
        }

        #endregion EVENTS PARENT

        #region EVENTS CHILDRENS

        /// <summary>
        /// Only added items are handled here; Dispose unhooks the inputs still in the list.
        /// </summary>
        private void Inputs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    (item as Input).PropertyChanged += OptimizeVM_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// A CurrentValue change or the InputAllChange notification reruns the GA parameter
        /// calculation, but only InputAllChange refreshes the counts, run text and step validity.
        /// </summary>
        private void OptimizeVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Input currentInput = sender as Input;
            if (currentInput != null)
            {
                if ((e.PropertyName == Notify.GetPropertyName(() => currentInput.CurrentValue)) ||
                    (e.PropertyName == "InputAllChange"))
                {
                    GACalculateOptimalParamsAndSet();
                }

                if (e.PropertyName == "InputAllChange")
                {
                    OnPropertyChanged(() => RunVisual);
                    OnPropertyChanged(() => InputsStepCount);
                    OnPropertyChanged(() => InputsStepCountView);
                    OnPropertyChanged(() => IsEnableStep);
                }
            }
        }

        /// <summary>
        /// Shared by RunsNumber, OutOfSample and the WFO model. A change in any of the three WFO
        /// error flags refreshes IsEnableStep for steps 3 to 5.
        /// </summary>
        private void OptimizeWFOVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Input currentInput = sender as Input;
            if (currentInput != null)
            {
                if ((e.PropertyName == Notify.GetPropertyName(() => currentInput.IsRange)) ||
                    (e.PropertyName == Notify.GetPropertyName(() => currentInput.CurrentValue)) ||
                    (e.PropertyName == Notify.GetPropertyName(() => "InputAllChange")))
                {
                    OnPropertyChanged(() => RunVisual);
                }
            }

            OptimizeWFO wfoModel = sender as OptimizeWFO;
            if (wfoModel != null)
            {
                if ((e.PropertyName == Notify.GetPropertyName(() => wfoModel.IsHasErrorsWFO)) ||
                    (e.PropertyName == Notify.GetPropertyName(() => wfoModel.IsHasErrorsMORuns)) ||
                    (e.PropertyName == Notify.GetPropertyName(() => wfoModel.IsHasErrorsMOOOS)))
                {
                    OnPropertyChanged(() => IsEnableStep);
                }
            }
        }

        /// <summary>
        /// Switching to the optimal genetic method recalculates GA parameters. Population size, GA
        /// use and custom GA affect the run text, combination display and step validity, so those
        /// are announced again.
        /// </summary>
        private void OptMethod_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Notify.GetPropertyName(() => OptMethod.IsGenetic_Optimal))
            {
                GACalculateOptimalParamsAndSet();
            }

            if (e.PropertyName == Notify.GetPropertyName(() => OptMethod.PopulationSize) ||
                e.PropertyName == Notify.GetPropertyName(() => OptMethod.UsingGA) ||
                e.PropertyName == Notify.GetPropertyName(() => OptMethod.IsGenetic_Custom))
            {
                OnPropertyChanged(() => RunVisual);
                OnPropertyChanged(() => InputsStepCount);
                OnPropertyChanged(() => InputsStepCountView);
                OnPropertyChanged(() => IsEnableStep);
            }
        }

        #endregion EVENTS CHILDRENS

        #region Commands

        /// <summary>
        /// Each read returns a new command. It saves with init values applied, verifies the GA
        /// settings, and closes the window with DialogResult true. If setting DialogResult throws,
        /// as WPF does for a window not shown as a dialog, the window is simply closed.
        /// </summary>
        public ICommand RunCommand
        {
            get
            {
                return new BaseCommand((x) =>
                {
                    SaveToContainer(true);
                    if (!VerifyParamsAndMessageError(x as Window))
                    {
                        return;
                    }

                    Window window = x as Window;
                    if (window != null)
                    {
                        try
                        {
                            window.DialogResult = true;
                        }
                        catch (Exception)
                        {
                            window.Close();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Advances when a later page exists and the current page is valid; on the last page it
        /// runs instead, if running is enabled.
        /// </summary>
        public ICommand NextStepEnterCommand
        {
            get
            {
                return new BaseCommand((x) =>
                {
                    if (IsNextStep && IsEnableStep)
                    {
                        NextStepCommand.Execute(x);
                    }
                    else if (!IsNextStep && isEnableRun)
                    {
                        RunCommand.Execute(x);
                    }
                });
            }
        }

        /// <summary>
        /// Saves the page first and blocks leaving step 2 when verification fails. Matrix mode
        /// jumps from 2 to 4 and walk-forward from 3 to 6, so walk-forward visits pages 1, 2, 3 and
        /// 6 and matrix mode visits 1, 2, 4, 5 and 6.
        /// </summary>
        public ICommand NextStepCommand
        {
            get
            {
                return new BaseCommand((x) =>
                {
                    SaveToContainer(true);
                    int plusStep = 1;
                    if (Step == 2 && !VerifyParamsAndMessageError(x as Window))
                    {
                        return;
                    }

                    if (IsSelectClusterWFO && Step == 2)
                    {
                        plusStep = 2;
                    }

                    if (Step == 3 && !IsSelectClusterWFO)
                    {
                        plusStep = 3;
                    }

                    Step += plusStep;
                });
            }
        }

        /// <summary>
        /// Mirrors NextStepCommand: step 4 goes back to 2 and, outside matrix mode, step 6 goes
        /// back to 3. The command is disabled on step 1.
        /// </summary>
        public ICommand PrevStepCommand
        {
            get
            {
                return new BaseCommand(() =>
                {
                    int minusStep = 1;
                    if (Step == 4)
                    {
                        minusStep = 2;
                    }

                    if (Step == 6 && !IsSelectClusterWFO)
                    {
                        minusStep = 3;
                    }

                    if (Step > 1)
                    {
                        Step -= minusStep;
                    }
                }, () =>
                {
                    return Step > 1;
                });
            }
        }

        /// <summary>
        /// Reverts and saves the original values of the inputs, method and criteria, leaving WFO
        /// and robustness settings as they are. It then closes the window with DialogResult false,
        /// or with Close if that throws.
        /// </summary>
        public ICommand CancelStepCommand
        {
            get
            {
                return new BaseCommand((x) =>
                {
                    foreach (Input input in Inputs)
                    {
                        input.RevertToInitValues(false);
                        input.SaveToContainer(false);
                    }

                    OptMethod.RevertToInitValues(false);
                    OptMethod.SaveToContainer(false);

                    CriterionsModel.RevertToInitValues(false);
                    CriterionsModel.SaveToContainer(false);

                    Window window = x as Window;
                    if (window != null)
                    {
                        try
                        {
                            window.DialogResult = false;
                        }
                        catch (Exception)
                        {
                            window.Close();
                        }
                    }
                });
            }
        }

        #endregion Commands

        #endregion Methods
    }
}
