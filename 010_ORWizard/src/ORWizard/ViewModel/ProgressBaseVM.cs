/*
 * Drives an optimization progress window over a COM optimizer manager. Init(ref manager) reads the
 * CPU limits, algorithm group, criterion and enabled inputs, calls Execute, then starts a
 * background thread running JobProgress. JobProgress polls the optimizer every 200 ms and copies
 * case counts, times, the current value and best-input indexes into bindable properties, then
 * closes the window once IsFinished reports true. Pause, Resume, Brake and Dispose reach the
 * optimizer under the same syncProgressEntity lock, and IsClosing under syncClosing lets only the
 * first close request act. Defining TRACE keeps the Trace.TraceError calls compiled in.
 */
#define TRACE

using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using BugSlayerClientNET;
using OptimizeManager.interop;
using ORWizard.Model;
using BrineLia;
using ORWizard.Properties;
using BrineLia;

namespace ORWizard.ViewModel
{
    /// <summary>
    /// Bindable state and commands for the progress view; properties raise change notifications
    /// through the base class, including for properties derived from them.
    /// </summary>
    public class ProgressBaseVM : BaseViewModel
    {
        /// <summary>
        /// Assigned by Init(ref) and set to null by Dispose; the interface getters below are all
        /// obtained by casting from this manager or from its ClassicOptimizer.
        /// </summary>
        protected IOptimizeManager IOptManager { get; set; }

        protected IOptimizableEntity _progressEntity;
        /// <summary>
        /// Lazily casts ClassicOptimizer to IOptimizableEntity. While the manager is null or the
        /// cast fails, the field stays null and the cast is retried on every read; once set, the
        /// field is kept until Dispose releases it.
        /// </summary>
        protected virtual IOptimizableEntity ProgressEntity
        {
            get
            {
                if (_progressEntity == null && IOptManager != null)
                {
                    _progressEntity = IOptManager.ClassicOptimizer as IOptimizableEntity;
                }
                return _progressEntity;
            }
        }
        protected IProgressInfo _progressInfo;
        /// <summary>
        /// Queries the same ClassicOptimizer object for a second interface, cached the same way as
        /// ProgressEntity.
        /// </summary>
        protected virtual IProgressInfo ProgressInfo
        {
            get
            {
                if (_progressInfo == null && IOptManager != null)
                {
                    _progressInfo = IOptManager.ClassicOptimizer as IProgressInfo;
                }
                return _progressInfo;
            }
        }

        private IOptAlgorithmProps _iOptAlgProps;
        /// <summary>
        /// Cast from the manager itself, not from ClassicOptimizer; with a null manager the cast
        /// yields null, so the cast is tried again on the next read.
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

        private IOptCriteries _iOptCrit;
        /// <summary>
        /// Gives the criterion kind, category and name that Init(ref) uses to build OptCriterion;
        /// cached like IOptAlgProps.
        /// </summary>
        private IOptCriteries IOptCrit
        {
            get
            {
                if (_iOptCrit == null)
                {
                    _iOptCrit = IOptManager as IOptCriteries;
                }
                return _iOptCrit;
            }
        }

        /// <summary>
        /// syncProgressEntity serializes every call into the optimizer between the UI thread and
        /// the polling thread; syncWeightTime guards TimeAtNormalWeight and isJobBoldWeightTime for
        /// the bold-flash thread.
        /// </summary>
        protected object syncProgressEntity = new object();
        protected object syncWeightTime = new object();

        private bool _isPaused;
        public bool IsPaused
        {
            get
            {
                return _isPaused;
            }
            set
            {
                // Title depends on this flag, so both notifications are raised together.
                _isPaused = value;
                OnPropertyChanged(() => IsPaused);
                OnPropertyChanged(() => Title);
            }
        }

        public virtual string Title
        {
            get
            {
                if (!IsPaused)
                {
                    return ORWizard.Properties.Resources.TitleOptProgress;
                }
                else
                {
                    return ORWizard.Properties.Resources.TitleOptPaused;
                }
            }
        }

        private ulong _totalCase = 1;
        public ulong TotalCase
        {
            get
            {
                return _totalCase;
            }
            set
            {
                // A ulong cannot be negative, so this catches only zero and stores 1, which keeps
                // the divisor in ProgressPercentInfo nonzero.
                if (value <= 0)
                {
                    _totalCase = 1;
                }
                else
                {
                    _totalCase = value;
                }
                OnPropertyChanged(() => TotalCase);
            }
        }

        private ulong _currentCase;
        public ulong CurrentCase
        {
            get
            {
                return _currentCase;
            }
            set
            {
                _currentCase = value;
                OnPropertyChanged(() => CurrentCase);
                // Both text properties are computed from CurrentCase, so they are re-announced
                // whenever it changes.
                OnPropertyChanged(() => ProgressTextInfo);
                OnPropertyChanged(() => ProgressPercentInfo);
            }
        }

        /// <summary>
        /// Starts at 1 until Init(ref) reads the real maximum; IsViewCPUInterface depends on it.
        /// </summary>
        private uint _maxCPUUse = 1;
        public uint MaxCPUUse
        {
            get
            {
                return _maxCPUUse;
            }
            set
            {
                _maxCPUUse = value;
                OnPropertyChanged(() => MaxCPUUse);
                OnPropertyChanged(() => IsViewCPUInterface);
            }
        }

        private uint _currentCPUUse = 1;
        public uint CurrentCPUUse
        {
            get
            {
                return _currentCPUUse;
            }
            set
            {
                // The bold flash starts before clamping, so a request that differs from the stored
                // value flashes even if it clamps back to the same number (stored 4, max 4,
                // request 5).
                if (_currentCPUUse != value)
                {
                    JobBoldWeightTime();
                }

                // Clamps to the range 1..MaxCPUUse, e.g. with a maximum of 4, a request of 9
                // becomes 4 and a request of 0 becomes 1.
                _currentCPUUse = value;
                if (_currentCPUUse > MaxCPUUse)
                {
                    _currentCPUUse = MaxCPUUse;
                }
                else if (_currentCPUUse < 1)
                {
                    _currentCPUUse = 1;
                }
                // The clamped value is written to the optimizer only when it differs from its
                // CpuUsage; failures are traced, so the binding update still completes and the
                // property is announced.
                lock (syncProgressEntity)
                {
                    try
                    {
                        if (ProgressEntity != null)
                        {
                            if (_currentCPUUse <= MaxCPUUse && _currentCPUUse != ProgressEntity.CpuUsage)
                            {
                                ProgressEntity.CpuUsage = _currentCPUUse;
                            }
                        }
                    }
                    catch (Exception Ex)
                    {
                        Trace.TraceError(Ex.Message);
                    }
                }
                OnPropertyChanged(() => CurrentCPUUse);
            }
        }

        public string ProgressTextInfo
        {
            get
            {
                // Uses N0 grouping from the current culture, e.g. 1234 and 5000 give "1,234 <Of>
                // 5,000" with the localized word between them.
                return string.Format("{0} {1} {2}", CurrentCase.ToString("N0"), ORWizard.Properties.Resources.Of, TotalCase.ToString("N0"));
            }
        }

        public string ProgressPercentInfo
        {
            get
            {
                // Math.Round uses banker's rounding here: 1 of 3 gives 33.33, shown as "33%"; 1 of
                // 8 gives 12.5, shown as "12%".
                return string.Format("{0}%", TotalCase > 0 ? Math.Round((double)CurrentCase / TotalCase * 100).ToString() : "0");
            }
        }

        /// <summary>
        /// Deadline at which the time text returns to normal weight; each CPU change pushes it
        /// _secondsWeightTimeBold (3) seconds past the moment of the change.
        /// </summary>
        private DateTime TimeAtNormalWeight = DateTime.Now;
        private int _secondsWeightTimeBold = 3;
        private FontWeight _fontWeightTime = FontWeights.Normal;
        public FontWeight FontWeightTime
        {
            get
            {
                return _fontWeightTime;
            }
            set
            {
                _fontWeightTime = value;
                OnPropertyChanged(() => FontWeightTime);
            }
        }

        /// <summary>
        /// Метод, реализующий кратковременное выделене жирным начертанием временных данных
        /// </summary>
        private void JobBoldWeightTime()
        {
            // Each call starts a thread that, under the lock, moves the deadline to now plus 3 s.
            // If a flashing thread is already running, the new thread returns after moving the
            // deadline, so only one thread sets the weights. Changes at t=0 s and t=2 s keep the
            // text bold until about t=5 s.
            new System.Threading.Thread(() =>
            {
                lock (syncWeightTime)
                {
                    TimeAtNormalWeight = DateTime.Now.AddSeconds(_secondsWeightTimeBold);
                    if (!isJobBoldWeightTime)
                        isJobBoldWeightTime = true; 
                    else
                        return;
                }

                FontWeightTime = FontWeights.Bold;
                DateTime timeNormalWeight = DateTime.MinValue;
                do
                {
                    // Polls every 250 ms, so the return to normal can lag the deadline by up to
                    // that long.
                    System.Threading.Thread.Sleep(250);
                    lock (syncWeightTime)
                    {
                        timeNormalWeight = TimeAtNormalWeight;
                    }
                }
                while (timeNormalWeight > DateTime.Now);
                FontWeightTime = FontWeights.Normal;

                lock (syncWeightTime)
                {
                    // Cleared under the lock so the next CPU change starts a fresh flashing
                    // thread.
                    isJobBoldWeightTime = false;
                }
            }).Start();
        }
        /// <summary>
        /// True while a flashing thread runs; read and written only under syncWeightTime.
        /// </summary>
        private bool isJobBoldWeightTime;


        public bool IsViewCPUInterface
        {
            get
            {
                // CPU controls are shown only when more than one CPU may be used.
                return MaxCPUUse > 1;
            }
        }

        private string _remainingTime = "";
        public string RemainingTime
        {
            get
            {
                return _remainingTime;
            }
            set
            {
                _remainingTime = value;
                OnPropertyChanged(() => RemainingTime);
            }
        }

        private string _elapsedTime = "";
        public string ElapsedTime
        {
            get
            {
                return _elapsedTime;
            }
            set
            {
                _elapsedTime = value;
                OnPropertyChanged(() => ElapsedTime);
            }
        }

        private string _estimatedTime = "";
        public string EstimatedTime
        {
            get
            {
                return _estimatedTime;
            }
            set
            {
                _estimatedTime = value;
                OnPropertyChanged(() => EstimatedTime);
            }
        }

        /// <summary>
        /// Counts consecutive failures reading IsFinished from the optimizer; a successful read
        /// resets it to 0.
        /// </summary>
        private int _exceptionCall = 0;
        public bool IsFinished
        {
            get
            {
                bool result = true;
                // Reports finished when there is no optimizer or no Window, which ends the polling
                // loop. After a failed read, the first ten consecutive failures (counter 0..9)
                // report false, and the eleventh onward report true; at one poll per 200 ms that
                // is about two seconds of errors.
                lock (syncProgressEntity)
                {
                    if (ProgressEntity != null)
                    {
                        if (Window != null)
                        {
                            try
                            {
                                result = ProgressEntity.IsFinished;
                                _exceptionCall = 0;
                            }
                            catch (Exception Ex)
                            {
                                result = _exceptionCall >= 10;
                                _exceptionCall++;
                                Trace.TraceError(Ex.Message);
                            }
                        }
                        else
                        {
                            result = true;
                        }
                    }
                    else
                    {
                        result = true;
                    }
                }
                return result;
            }
        }

        public virtual String MsgBreak
        {
            get
            {
                return ORWizard.Properties.Resources.MsgBreakOptimization;
            }
        }

        public virtual String MsgNotDataToRun
        {
            get
            {
                return ORWizard.Properties.Resources.MsgNotDataToRunOptimization;
            }
        }

        private bool _isGA;
        public bool IsGA
        {
            get
            {
                return _isGA;
            }
            set
            {
                _isGA = value;
                OnPropertyChanged(() => IsGA);
            }
        }

        private string _optCriterion;
        public string OptCriterion
        {
            get
            {
                return _optCriterion;
            }
            set
            {
                _optCriterion = value;
                OnPropertyChanged(() => OptCriterion);
            }
        }

        /// <summary>
        /// NaN means no value has been reported yet; the getter rounds other values to two
        /// decimals, e.g. 3.14159 reads as 3.14.
        /// </summary>
        private double _currentValue = double.NaN;
        public double CurrentValue
        {
            get
            {
                if (!double.IsNaN(_currentValue))
                {                   
                    return Math.Round(_currentValue, 2);
                }
                return _currentValue;
            }
            set
            {
                _currentValue = value;
                OnPropertyChanged(() => CurrentValue);
                OnPropertyChanged(() => CurrentValueView);
            }
        }

        public string CurrentValueView
        {
            get
            {
                // Shows "-" until a numeric value arrives.
                return !double.IsNaN(CurrentValue) ? CurrentValue.ToString() : "-";
            }
        }

        private string _inputsInfo;
        public string InputsInfo
        {
            get { return _inputsInfo; }
            set 
            {
                _inputsInfo = value;
                OnPropertyChanged(() => InputsInfo);
            }
        }

        private string _inputsBestValuesInfo;
        public string InputsBestValuesInfo
        {
            get { return _inputsBestValuesInfo; }
            set
            {
                _inputsBestValuesInfo = value;
                OnPropertyChanged(() => InputsBestValuesInfo);
            }
        }

        private bool _isViewInputsInfo;
        public bool IsViewInputsInfo
        {
            get { return _isViewInputsInfo; }
            set 
            {
                _isViewInputsInfo = value;
                OnPropertyChanged(() => IsViewInputsInfo); 
            }
        }

        /// <summary>
        /// Every change to this collection rebuilds InputsInfo through Inputs_CollectionChanged.
        /// </summary>
        public ObservableCollection<Input> Inputs { get; set; }

        public ProgressBaseVM()
            : base(null)
        {
            BSClientNET.Activate();
            Inputs = new ObservableCollection<Input>();
            // Subscribed before Init so the entries it adds already fill InputsInfo.
            Inputs.CollectionChanged += Inputs_CollectionChanged;
            Init();
        }

        /// <summary>
        /// Fills Inputs with four fixed Bollinger Bands entries for two signals, all with a null
        /// container and index 0; the list is shown until Init(ref) clears and refills it.
        /// </summary>
        public void Init()
        {
            Inputs.Clear();
            IOptimazableInputContainer bandsInputs = null;
            //Bollinger Bands (LE) - Length, NumDevsDn
            Inputs.Add(new Input("Bollinger Bands LE", "Length", 20, 10, 20, 1, true, false, false, ref bandsInputs, 0));
            Inputs.Add(new Input("Bollinger Bands LE", "NumDevsDn", 2, 2, 2, 1, true, true, false, ref bandsInputs, 0));

            //Bollinger Bands (SE) - Length, NumDevsDn
            Inputs.Add(new Input("Bollinger Bands SE", "Length", 20, 10, 20, 1, true, false, false, ref bandsInputs, 0));
            Inputs.Add(new Input("Bollinger Bands SE", "NumDevsDn", 2, 2, 2, 1, true, true, false, ref bandsInputs, 0));
        }

        /// <summary>
        /// The manager must be assigned before the checks, because the lazy getters cast from it;
        /// if any of the four interfaces is missing, the window is closed at once without running
        /// anything.
        /// </summary>
        public void Init(ref IOptimizeManager iOptManager)
        {
            IOptManager = iOptManager;
            if (IOptManager != null && ProgressEntity != null && IOptAlgProps != null && IOptCrit != null)
            {
                try
                {
                    // MaxCPUUse must be set first: CurrentCPUUse clamps against it, and with the
                    // default maximum of 1 any reported usage would be cut to 1 and written back.
                    MaxCPUUse = ProgressEntity.MaxNumOfCpuUsage;
                    CurrentCPUUse = ProgressEntity.CpuUsage;
                    IsGA = IOptAlgProps.OptAlgorithmGroup == EAlgorithmGroup.AG_Genetic;
                    ECriterionFunctorType criterionType;
                    // Builds text such as "<Maximal> <criterion name>:" for a Greater functor in
                    // the standard category; any other category uses the CustomCriteria text
                    // instead of a name.
                    uint selOptCriterionID = IOptCrit.GetCurrentOptCriterion(out criterionType);
                    OptCriterion = String.Format("{0} {1}:",
                                                 criterionType == ECriterionFunctorType.eCFT_Greater
                                                        ? ORWizard.Properties.Resources.Maximal
                                                        : ORWizard.Properties.Resources.Minimal,
                                                 IOptCrit.CriteriaCategory == ECriterionCategory.eCC_Standard
                                                        ? IOptCrit.GetCriterionName((uint)selOptCriterionID) 
                                                        : ORWizard.Properties.Resources.CustomCriteria);

                    // A direct cast: a null container is skipped below, while a wrong type throws
                    // and ends in the catch that shows MsgNotDataToRun.
                    IOptimizableSignalContainer signalContainer = (IOptimizableSignalContainer)IOptManager.SignalContainerOpt;
                    IOptimazableInputContainer inputJobject = null;
                    Inputs.Clear();
                    if (signalContainer != null)
                    {
                        // Walks every signal and each of its inputs, adding only those for which
                        // inputs[k] equals 1.
                        for (uint i = 0; i < signalContainer.SignalCount; i++)
                        {
                            String signalName = signalContainer[i];
                            IOptimazableInputContainer inputs = signalContainer.get_SignalInputs(i);
                            if (inputs != null)
                            {
                                for (uint k = 0; k < inputs.InputCount; k++)
                                {
                                    if (inputs[k] == 1)
                                    {
                                        int inputValueType = inputs.get_InputValueType(k);
                                        String inputName = inputs.get_InputName(k);
                                        String inputMin;
                                        String inputStpp;
                                        String inputMax;
                                        // Limits and values arrive as strings and are parsed with
                                        // the current culture; if any of the four fails to parse,
                                        // the exception aborts the whole Init, so Execute is never
                                        // called and the window closes.
                                        inputs.GetInputValues(k, out inputMin, out inputMax, out inputStpp);
                                        String inputCurrentValue = inputs.get_LocalCurrentValue(k);
                                        double currentValue;
                                        double min;
                                        double max;
                                        double stpp;
                                        if (double.TryParse(inputCurrentValue, out currentValue) &&
                                            double.TryParse(inputMin, out min) &&
                                            double.TryParse(inputMax, out max) &&
                                            double.TryParse(inputStpp, out stpp))
                                        {
                                            // The optimizable flag is true when
                                            // get_IsInputOptimizable returns 1, and the next flag
                                            // is true when the value type is 2; k keeps the
                                            // input's position within its signal.
                                            Inputs.Add(new Input(
                                                                    signalName,
                                                                    inputName,
                                                                    currentValue,
                                                                    min,
                                                                    max,
                                                                    stpp,
                                                                    inputs.get_IsInputOptimizable(k) == 1,
                                                                    inputValueType == 2,
                                                                    false,
                                                                    ref inputJobject,
                                                                    k));
                                        }
                                        else
                                        {
                                            throw new Exception("Not parse inputs");
                                        }
                                    }
                                }
                            }
                            // Called once per signal after its inputs are read, whether or not the
                            // container was null.
                            COMUtils.ReleaseComRef<IOptimazableInputContainer>(inputs);
                        }
                        COMUtils.ReleaseComRef<IOptimizableSignalContainer>(signalContainer);
                    }
                    // Execute runs only after Inputs is built. Polling then moves to its own
                    // thread because JobProgress loops until the run finishes and would otherwise
                    // block the caller.
                    ProgressEntity.Execute();

                    new System.Threading.Thread(() =>
                    {
                        JobProgress();
                    }).Start();
                }
                catch (Exception Ex)
                {
                    Trace.TraceError("{0}\r{1}", Ex.Message, Ex.StackTrace);
                    // The message box is owned by this view's Window, or the application's main
                    // window when there is none.
                    Window window = Window;
                    if (window == null && Application.Current.MainWindow != null)
                        window = Application.Current.MainWindow;
                    MessageBox.Show(window, MsgNotDataToRun, ProductPathInfo.ProductPathInfo.ProductName);
                    CloseMainWindow();
                }
            }
            else
            {
                CloseMainWindow();
            }
        }

        /// <summary>
        /// Static, so one lock is shared by all instances, while each instance keeps its own
        /// IsClosing flag.
        /// </summary>
        private static object syncClosing = new object();
        private bool IsClosing;

        /// <summary>
        /// Double-checked flag: only the first caller goes on, and later callers return until
        /// Resume clears the flag. The close is posted through syncContext because it is also
        /// called from the polling thread, and any exception from Post is swallowed.
        /// </summary>
        protected void CloseMainWindow()
        {
            if (!IsClosing)
            {
                lock (syncClosing)
                {
                    if (!IsClosing)
                    {
                        IsClosing = true;
                    }
                    else
                    {
                        return;
                    }
                }
                try
                {
                    syncContext.Post(__ =>
                    {
                        if (Window != null)
                        {
                            Window.Close();
                        }
                    }, null);
                }
                catch (Exception)
                { 
                }
            }
        }

        protected virtual void JobProgress()
        {
            // IsFinished takes syncProgressEntity itself, and the 200 ms sleep happens outside the
            // lock, so Pause, Resume and Brake can get in between polls.
            while (!IsFinished)
            {
                lock (syncProgressEntity)
                {
                    try
                    {
                        // If either interface is gone, for example after Dispose, the loop breaks
                        // and the window is closed.
                        if (ProgressEntity != null && ProgressInfo != null)
                        {
                            TotalCase = ProgressEntity.TotalCaseCount;
                            CurrentCase = ProgressEntity.CurrentCase;
                            ElapsedTime = GetFormatTimeStringByObj(ProgressInfo.ElapsedTime);
                            EstimatedTime = GetFormatTimeStringByObj(ProgressInfo.EstimatedTime);

                            object oCurrentValue;
                            oCurrentValue = ProgressInfo.CurrentValue;
                            // Only a boxed double is accepted; any other type or null becomes NaN
                            // and is shown as "-".
                            CurrentValue = oCurrentValue != null && oCurrentValue is double ? (double)oCurrentValue : double.NaN;

                            // The indexes are expected as a uint[] and copied by position into
                            // Inputs; entries beyond Inputs.Count are ignored, and a failed cast
                            // is traced without stopping the poll.
                            object oBestValue = ProgressInfo.BestInputIndexes;
                            if (oBestValue != null)
                            {
                                // IsViewInputsInfo is written only when it changes, so a
                                // notification is not raised on every poll.
                                if (!IsViewInputsInfo)
                                    IsViewInputsInfo = true;

                                try
                                {
                                    for (int i = 0; i < ((uint[])oBestValue).Length; i++)
                                    {
                                        if(i < Inputs.Count)
                                        {
                                            Inputs[i].IndexBest = ((uint[])oBestValue)[i];
                                        }
                                    }
                                }
                                catch(Exception ex)
                                {
                                    Trace.TraceError(ex.Message);
                                }
                            }
                            else
                            {
                                if (IsViewInputsInfo)
                                    IsViewInputsInfo = false;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    catch (Exception Ex)
                    {
                        Trace.TraceError(Ex.Message);
                    }
                }
                System.Threading.Thread.Sleep(200);
            }
            CloseMainWindow();
        }

        /// <summary>
        /// Acts only while the optimizer exists and is unfinished; IsPaused is set before the
        /// optimizer's Pause call.
        /// </summary>
        public void Pause()
        {
            lock (syncProgressEntity)
            {
                try
                {
                    if (ProgressEntity != null && !ProgressEntity.IsFinished)
                    {
                        IsPaused = true;
                        ProgressEntity.Pause();
                    }
                }
                catch (Exception Ex)
                {
                    Trace.TraceError(Ex.Message);
                }
            }
        }

        /// <summary>
        /// Clears IsClosing first, so that after resuming, a later CloseMainWindow or CloseCommand
        /// can close the window again.
        /// </summary>
        public void Resume()
        {
            if (IsClosing)
            {
                lock (syncClosing)
                {
                    if (IsClosing)
                        IsClosing = false;
                }
            }

            lock (syncProgressEntity)
            {
                try
                {
                    if (ProgressEntity != null && !ProgressEntity.IsFinished)
                    {
                        IsPaused = false;
                        ProgressEntity.Resume();
                    }
                }
                catch (Exception Ex)
                {
                    Trace.TraceError(Ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns true when the run may stop. A finished run returns true without asking. A
        /// running one is paused first and IsFinished is read again, because the run may finish
        /// meanwhile. Yes returns true and leaves the run paused. No on a run that was running
        /// before resumes it unless it has finished, in which case it returns true. No on a run
        /// that was already paused leaves it paused and returns false.
        /// </summary>
        public bool Brake(Window wnd)
        {
            bool res = true;
            if (!IsFinished)
            {
                bool isLastPause = IsPaused;
                if (!isLastPause)
                {
                    Pause();
                }
                if(wnd == null && Window != null)
                    wnd = Window;
                if(wnd == null && Application.Current.MainWindow != null)
                    wnd = Application.Current.MainWindow;
                res = IsFinished;
                if(!res)
                {
                    // No is the default button, so pressing Enter keeps the optimization.
                    MessageBoxResult br = MessageBox.Show(wnd, MsgBreak, ProductPathInfo.ProductPathInfo.ProductName, MessageBoxButton.YesNo, MessageBoxImage.Question,MessageBoxResult.No);
                    res = br == MessageBoxResult.Yes;
                    if (!res && !isLastPause)
                    {
                        res = IsFinished;
                        if(!res)
                        {
                            Resume();
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Метод, который предназначен для приведения объекта к TimeSpan
        /// </summary>
        /// <param name="obj"> double, DateTime, TimeSpan, null
        /// double => TimeSpan
        /// DateTime => Разность даты относительно нулевой даты
        /// TimeSpan
        /// null => any => TimeSpan.MinValue
        /// </param>
        /// <returns>Возвращает время, представленое в формете TimeSpan или TimeSpan.MinValue если объект не может быть определен</returns>
        public TimeSpan GetTimeSpanByObj(object obj)
        {
            // A double counts as days (0.5 gives 12 hours), and NaN or Infinity give a zero span.
            // A DateTime gives its distance from DateTime.MinValue, and a TimeSpan passes through.
            // Null, other types and exceptions such as overflow from huge doubles return
            // TimeSpan.MinValue, which the formatter shows as "-".
            try
            {
                if (obj != null)
                {
                    double oDouble;
                    if (obj is double)
                    {
                        oDouble = (double)obj;
                        return !double.IsInfinity(oDouble) && !double.IsNaN(oDouble) ? TimeSpan.FromDays((double)obj) : new TimeSpan();
                    }
                    else if (obj is DateTime)
                    {
                        return ((DateTime)obj) - DateTime.MinValue;
                    }
                    else if (obj is TimeSpan)
                    {
                        return (TimeSpan)obj;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(String.Format("GetTimeSpanByObj Error: {0}", ex.Message));
            }
            return TimeSpan.MinValue;
        }

        /// <summary>
        /// Метод, который предназначен для приведения объекта к строковом представление в формете (дни если они существуют) часы:минуты:секунды
        /// </summary>
        /// <param name="obj">Object в формете double(days), TimeSpan, DateTime</param>
        /// <returns>Возвращает строку в формате (дни если они существуют) часы:минуты:секунды</returns>
        public string GetFormatTimeStringByObj(object obj)
        {
            return GetFormatTimeStringByTimeSpan(GetTimeSpanByObj(obj));
        }

        /// <summary>
        /// Метод, который предназначен для приведения TimeSpan к строковом представление в формете (дни если они существуют) часы:минуты:секунды
        /// </summary>
        /// <param name="time">Интервал времени</param>
        /// <returns>Возвращает строку в формате (дни если они существуют) часы:минуты:секунды</returns>
        public string GetFormatTimeStringByTimeSpan(TimeSpan time)
        {
            // TimeSpan.MinValue is the marker for an unknown time from GetTimeSpanByObj.
            if (time.Equals(TimeSpan.MinValue))
                return "-";

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // The hh format holds only the 0..23 hour part, so whole days are prefixed separately:
            // 1.5 days gives "1 <Days> 12:00:00", while 0.25 days gives "06:00:00".
            if (Math.Floor(time.TotalDays) > 0)
            {
                sb.Append(String.Format("{0} {1} ", Math.Floor(time.TotalDays), ORWizard.Properties.Resources.Days));
            }
            sb.Append(time.ToString(@"hh\:mm\:ss"));
            return sb.ToString().Trim();
        }

        /// <summary>
        /// Rebuilds the whole text on every change, one "Signal (Input)" line per entry, e.g.
        /// "Bollinger Bands LE (Length)".
        /// </summary>
        private void Inputs_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach(Input input in Inputs)
            {
                sb.AppendLine(String.Format("{0} ({1})", input.SignalName, input.InputName));
            }
            InputsInfo = sb.ToString().Trim();
        }

        /// <summary>
        /// Each read returns a new command. The window is taken from the command parameter, then
        /// this view's Window, then the main window. It is closed synchronously only if IsClosing
        /// was not already set, and setting the flag makes later CloseMainWindow calls do nothing.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                return new BaseCommand(x =>
                    {
                        Window wnd = x as Window;
                        if (wnd == null && Window != null)
                            wnd = Window;
                        if (wnd == null && Application.Current.MainWindow != null)
                            wnd = Application.Current.MainWindow;

                        if (wnd != null)
                        {

                            if (!IsClosing)
                            {
                                lock (syncClosing)
                                {
                                    if (!IsClosing)
                                    {
                                        IsClosing = true;
                                    }
                                    else
                                    {
                                        return;
                                    }
                                }
                            }
                            else
                            {
                                return;
                            }
                            wnd.Close();
                        }
                    });
            }
        }

        public ICommand PauseCommand
        {
            get
            {
                // Enabled only while not paused; ResumeCommand uses the opposite condition, so
                // exactly one of the two is enabled at a time.
                return new BaseCommand(x =>
                {
                    Pause();
                }, () => !IsPaused);
            }
        }

        public ICommand ResumeCommand
        {
            get
            {
                return new BaseCommand(x =>
                {
                    Resume();
                }, () => IsPaused);
            }
        }

        /// <summary>
        /// IOptManager is cleared first so the lazy getters cannot obtain new interfaces. Under the
        /// lock an unfinished run is stopped before the cached COM references are released and
        /// nulled. Afterwards IsFinished reports true, so a running poll loop ends.
        /// </summary>
        public override void Dispose()
        {
            Inputs.CollectionChanged -= Inputs_CollectionChanged;
            IOptManager = null;
            lock (syncProgressEntity)
            {
                if (ProgressEntity != null && !ProgressEntity.IsFinished)
                {
                    ProgressEntity.Brake();
                }
                COMUtils.ReleaseComRef<IOptimizableEntity>(_progressEntity);
                _progressEntity = null;
                COMUtils.ReleaseComRef<IOptAlgorithmProps>(_iOptAlgProps);
                _iOptAlgProps = null;
                COMUtils.ReleaseComRef<IProgressInfo>(_progressInfo);
                _progressInfo = null;
                COMUtils.ReleaseComRef<IOptCriteries>(_iOptCrit);
                _iOptCrit = null;
            }
        }
    }
}
