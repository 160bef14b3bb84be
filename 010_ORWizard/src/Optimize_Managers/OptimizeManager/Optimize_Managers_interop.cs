/*
 * Declares the COM contract between the wizard's managed code and a native optimization manager.
 * Its interfaces reach the optimizers, choose genetic-algorithm types, pick criteria, edit the
 * optimizable inputs of signals, configure multi-run ranges, and start or watch an optimization;
 * the enums are the values they exchange. Interfaces without InterfaceType default to dual, so
 * members keep their declaration order and are addressed by DispId for late-bound calls.
 * IOptimizableSignalContainer hands out one IOptimazableInputContainer per signal index.
 * IOptimizeManager exposes the optimizers only as untyped IUnknown objects, which callers cast to
 * a specific interface.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace OptimizeManager.interop
{
    [ComImport]
    [Guid("A1F1089C-53ED-491D-B493-608B5D85DD0F")]
    [TypeIdentifier]
    public interface IOptimizeManager
    {
        /// <summary>
        /// The getter returns a raw IUnknown; casting it to an interface performs a QueryInterface,
        /// which fails if the object does not implement that interface.
        /// </summary>
        [DispId(3)]
        object ClassicOptimizer { [return: MarshalAs(UnmanagedType.IUnknown)]get; }
        [DispId(4)]
        object WFOptimizer { [return: MarshalAs(UnmanagedType.IUnknown)]get; }
        /// <summary>
        /// The setter repeats DispId 7 because a COM property's get and put share one dispatch
        /// identifier.
        /// </summary>
        [DispId(7)]
        object SignalContainerOpt { [return: MarshalAs(UnmanagedType.IUnknown)]get; [DispId(7)][param: In][param: MarshalAs(UnmanagedType.IUnknown)]set; }
        [DispId(9)]
        object MOOptimizer { [return: MarshalAs(UnmanagedType.IUnknown)]get; }
        [DispId(15)]
        uint MaxOffspringNumber { get; }
    }

    [ComImport]
    [Guid("5543018B-A871-40B7-ACCE-251C4F8A0B1B")]
    [TypeIdentifier]
    public interface IGAOptAlgorithmPropertiesSelector
    {
        [DispId(1)]
        EGAAlorithmType CurrentAlgorithm { get; [DispId(1)][param: In]set; }
        /// <summary>
        /// The returned object is untyped and must be cast to the properties interface that matches
        /// the requested algorithm type.
        /// </summary>
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object GetAlgorithmProperties([In] EGAAlorithmType _aType);
        /// <summary>
        /// Both methods report success through the bool result and return their message through an
        /// out BSTR, which the marshaller turns into a managed string.
        /// </summary>
        [DispId(3)]
        bool FlushAndVerifyParams([MarshalAs(UnmanagedType.BStr)] out string err_msg);
        [DispId(4)]
        bool CalculateOptimalParams([MarshalAs(UnmanagedType.BStr)] out string err_msg);
        [DispId(5)]
        bool IsCustomParams { get; [DispId(5)][param: In]set; }
    }

    [ComImport]
    [Guid("D4A4B472-B640-4673-B80D-9BFD95F5AED1")]
    [TypeIdentifier]
    public interface IOptAlgorithmProps
    {
        [DispId(1)]
        EOptimizationType OptimizationType { get; [DispId(1)][param: In]set; }
        [DispId(2)]
        object WFOptimizerProp { [return: MarshalAs(UnmanagedType.IUnknown)]get; }
        [DispId(4)]
        EAlgorithmGroup OptAlgorithmGroup { get; [DispId(4)][param: In]set; }
        [DispId(5)]
        object MOOptimizerProp { [return: MarshalAs(UnmanagedType.IUnknown)]get; }
    }

    [ComImport]
    [Guid("E57F0062-B9D5-445B-8366-785831165CFA")]
    [TypeIdentifier]
    public interface IOptCriteries
    {
        /// <summary>
        /// The criterion index comes back as the return value and its direction through the out
        /// parameter; SetCurrentOptCriterion takes the same pair as inputs.
        /// </summary>
        [DispId(1)]
        uint GetCurrentOptCriterion(out ECriterionFunctorType _ctype);
        [DispId(2)]
        void SetCurrentOptCriterion([In] uint _idx, [In] ECriterionFunctorType _ctype);
        [DispId(3)]
        uint CriteriaCount { get; }
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetCriterionName([In] uint _idx);
        [DispId(5)]
        int Limits { get; [DispId(5)][param: In]set; }
        [DispId(6)]
        bool IsUseLimits { get; [DispId(6)][param: In]set; }
        [DispId(7)]
        ECriterionCategory CriteriaCategory { get; [DispId(7)][param: In]set; }
        /// <summary>
        /// The script text crosses as a BSTR in both directions; VerifyCFF returns its result as a
        /// bool and its error text through _err_text.
        /// </summary>
        [DispId(8)]
        string CFF { [return: MarshalAs(UnmanagedType.BStr)]get; [DispId(8)][param: In][param: MarshalAs(UnmanagedType.BStr)]set; }
        [DispId(9)]
        bool VerifyCFF([In] [MarshalAs(UnmanagedType.BStr)] string _script, [MarshalAs(UnmanagedType.BStr)] out string _err_text);
    }

    [ComImport]
    [Guid("77AC5D57-ECE3-4650-81AF-96584AB0299C")]
    [TypeIdentifier]
    public interface IOptimazableInputContainer
    {
        /// <summary>
        /// IndexerName makes the C# indexer appear to COM as a property named
        /// IsSupportOptimization; it returns an int rather than a bool.
        /// </summary>
        [IndexerName("IsSupportOptimization")]
        [DispId(1)]
        int this[[In] uint index] { get; }
        /// <summary>
        /// Start, stop and step travel as strings in both directions, so any numeric parsing is
        /// left to the caller.
        /// </summary>
        [DispId(2)]
        void GetInputValues([In] uint index, [MarshalAs(UnmanagedType.BStr)] out string start, [MarshalAs(UnmanagedType.BStr)] out string stop, [MarshalAs(UnmanagedType.BStr)] out string step);
        [DispId(3)]
        void PutInputValues([In] uint index, [In] [MarshalAs(UnmanagedType.BStr)] string start, [In] [MarshalAs(UnmanagedType.BStr)] string stop, [In] [MarshalAs(UnmanagedType.BStr)] string step);
        /// <summary>
        /// SpecialName get_ and set_ methods declare indexed COM properties that C# cannot express
        /// as named indexers. A pair shares one DispId, as IsInputOptimizable (6) and
        /// LocalCurrentValue (7) do below.
        /// </summary>
        [SpecialName]
        [DispId(5)]
        int get_InputValueType([In] uint ulPos);
        [SpecialName]
        [DispId(6)]
        int get_IsInputOptimizable([In] uint index);
        [SpecialName]
        [DispId(6)]
        void set_IsInputOptimizable([In] uint index, [In] int flag);
        [SpecialName]
        [DispId(7)]
        void set_LocalCurrentValue([In] uint ulPos, [In] [MarshalAs(UnmanagedType.BStr)] string pVal);
        [SpecialName]
        [DispId(7)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string get_LocalCurrentValue([In] uint ulPos);
        [DispId(8)]
        uint InputCount { get; }
        [SpecialName]
        [DispId(9)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string get_InputName([In] uint ulPos);
    }

    [ComImport]
    [Guid("5F49445F-77BE-4C38-A3B3-23166979C755")]
    [TypeIdentifier]
    public interface IOptimizableSignalContainer
    {
        /// <summary>
        /// SignalCount is an int, while the indexer and get_SignalInputs take a uint index, so
        /// loops over signals need a cast.
        /// </summary>
        [DispId(1)]
        int SignalCount { get; }
        [IndexerName("SignalName")]
        [DispId(2)]
        string this[[In] uint index] { [return: MarshalAs(UnmanagedType.BStr)]get; }
        [SpecialName]
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IOptimazableInputContainer get_SignalInputs([In] uint index);
    }

    [ComImport]
    [Guid("6F666C0B-4D85-451C-B8D9-0E17870CBCAF")]
    [TypeIdentifier]
    public interface IOptimizationWizard
    {
        /// <summary>
        /// The window handle is passed as a 64-bit long, so a managed IntPtr handle has to be
        /// converted before the call.
        /// </summary>
        [DispId(1)]
        bool ShowOptimizationWizard([In] long _hwnd, [In] [MarshalAs(UnmanagedType.IUnknown)] object pOptimizationManager);
    }

    [ComImport]
    [Guid("F0674685-813C-4681-95B9-83D7A17B09E2")]
    [TypeIdentifier]
    public interface IMOOptimizer
    {
        /// <summary>
        /// NumOfRuns and OSSPercent are each set as From, To and Step values; RobustnessSettings
        /// carries its data as one string.
        /// </summary>
        [DispId(1)]
        uint NumOfRunsFrom { get; [DispId(1)][param: In]set; }
        [DispId(2)]
        uint NumOfRunsTo { get; [DispId(2)][param: In]set; }
        [DispId(3)]
        uint NumOfRunsStep { get; [DispId(3)][param: In]set; }
        [DispId(4)]
        uint OSSPercentFrom { get; [DispId(4)][param: In]set; }
        [DispId(5)]
        uint OSSPercentTo { get; [DispId(5)][param: In]set; }
        [DispId(6)]
        uint OSSPercentStep { get; [DispId(6)][param: In]set; }
        [DispId(7)]
        string RobustnessSettings { [return: MarshalAs(UnmanagedType.BStr)]get; [DispId(7)][param: In][param: MarshalAs(UnmanagedType.BStr)]set; }
        [DispId(8)]
        EWFIntervalType IntervalType { get; [DispId(8)][param: In]set; }
        [DispId(9)]
        bool Anchored { get; [DispId(9)][param: In]set; }
    }

    [ComImport]
    [Guid("25C2B4CA-AC34-4A55-91BD-7242FBC97A7E")]
    [TypeIdentifier]
    public interface IOptimizableEntity
    {
        [DispId(1)]
        void Execute();
        [DispId(2)]
        void Brake();
        /// <summary>
        /// TotalCaseCount and CurrentCase are 64-bit unsigned, so large counts don't overflow when
        /// read into a ulong.
        /// </summary>
        [DispId(10)]
        ulong TotalCaseCount { get; }
        [DispId(11)]
        ulong CurrentCase { get; }
        [DispId(13)]
        bool IsFinished { get; }
        [DispId(20)]
        void Pause();
        [DispId(21)]
        void Resume();
        [DispId(22)]
        uint CpuUsage { get; [DispId(22)][param: In]set; }
        [DispId(23)]
        uint MaxNumOfCpuUsage { get; }
    }

    [ComImport]
    [Guid("4C73C56C-DE5A-4AD7-B5D1-C8DEA2FBB278")]
    [TypeIdentifier]
    public interface IMOProgressInfo
    {
        /// <summary>
        /// Both methods return two counters through out parameters instead of a return value, one
        /// indexed by runs and one by out-of-sample size.
        /// </summary>
        [DispId(1)]
        void GetWFRunCount(out uint _idx_by_runs_cnt, out uint _idx_by_oos_size_cnt);
        [DispId(2)]
        void GetCurrentWFRun(out uint _idx_by_runs, out uint _idx_by_oss_size);
    }

    [TypeIdentifier("3CBD37ED-3598-4053-A590-6DB9DE707B42", "OptimizeManager.interop.EAlgorithmGroup")]
    public enum EAlgorithmGroup
    {
        AG_Brutforce,
        /// <summary>
        /// AG_Exhaustive is an alias that shares 0 with AG_Brutforce, so both names compare equal
        /// and ToString may show either; AG_Genetic is 1.
        /// </summary>
        AG_Exhaustive = AG_Brutforce,
        AG_Genetic
    }

    [TypeIdentifier("3CBD37ED-3598-4053-A590-6DB9DE707B42", "OptimizeManager.interop.ECriterionCategory")]
    public enum ECriterionCategory
    {
        eCC_Standard,
        /// <summary>
        /// eCC_Object aliases eCC_Standard at 0, and eCC_Custom follows at 1.
        /// </summary>
        eCC_Object = eCC_Standard,
        eCC_Custom
    }

    [TypeIdentifier("3CBD37ED-3598-4053-A590-6DB9DE707B42", "OptimizeManager.interop.ECriterionFunctorType")]
    public enum ECriterionFunctorType
    {
        eCFT_Less,
        eCFT_Greater
    }

    [TypeIdentifier("3CBD37ED-3598-4053-A590-6DB9DE707B42", "OptimizeManager.interop.EGAAlorithmType")]
    public enum EGAAlorithmType
    {
        GA_TypeBasic,
        GA_TypeIncremental,
        /// <summary>
        /// GA_TypeCount is 2, the number of types declared before it.
        /// </summary>
        GA_TypeCount
    }

    [TypeIdentifier("3CBD37ED-3598-4053-A590-6DB9DE707B42", "OptimizeManager.interop.EOptimizationType")]
    public enum EOptimizationType
    {
        eOT_Classic,
        eOT_WalkForward,
        eOT_Matrix
    }

    [TypeIdentifier("3CBD37ED-3598-4053-A590-6DB9DE707B42", "OptimizeManager.interop.EWFIntervalType")]
    public enum EWFIntervalType
    {
        eWFIT_BarsBack,
        eWFIT_DaysBack,
        /// <summary>
        /// The aliases come after both originals, so eWFIT_Bars is 0 and eWFIT_Days is 1, equal to
        /// BarsBack and DaysBack.
        /// </summary>
        eWFIT_Bars = eWFIT_BarsBack,
        eWFIT_Days = eWFIT_DaysBack
    }

    [TypeIdentifier("3CBD37ED-3598-4053-A590-6DB9DE707B42", "OptimizeManager.interop.EWFOOSSizelType")]
    public enum EWFOOSSizelType
    {
        eWFOOS_AsIS,
        /// <summary>
        /// eWFOOS_AsAbsoluteAmmount shares 0 with eWFOOS_AsIS, so eWFOOS_AsPercentOfFirstRun is 1.
        /// </summary>
        eWFOOS_AsAbsoluteAmmount = eWFOOS_AsIS,
        eWFOOS_AsPercentOfFirstRun
    }

    [TypeIdentifier("3CBD37ED-3598-4053-A590-6DB9DE707B42", "OptimizeManager.interop.EWFSegmentType")]
    public enum EWFSegmentType
    {
        eWFST_NumOfRuns,
        eWFST_TimeSpan,
        /// <summary>
        /// eWFST_IntervalTime shares 1 with eWFST_TimeSpan.
        /// </summary>
        eWFST_IntervalTime = eWFST_TimeSpan
    }

    [ComImport]
    [Guid("F83D8273-760E-4FE4-BCDD-5290EB7EEE8D")]
    [TypeIdentifier]
    public interface IProgressDlg
    {
        /// <summary>
        /// Like ShowOptimizationWizard, Show takes the parent window handle as a long together with
        /// the untyped optimization manager.
        /// </summary>
        [DispId(1)]
        bool Show([In] long hWndParent, [In] [MarshalAs(UnmanagedType.IUnknown)] object pOptimizationManager);
    }
} /*OptimizeManager.interop*/
