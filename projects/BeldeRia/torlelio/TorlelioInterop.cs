// The platform core's "torlelio" type library as this assembly embeds it (NoPIA copies, like the first commit's
// Source/BeldeRia/*.cs): the settings objects the core hands to the pages. The interfaces and enums below are the
// ones those copies and the pages use but the first commit does not carry; only the members the pages call.
// The core's IIDs of these are not in this repository: the Guids of the "C..." coclass interfaces repeat their
// default interface's as tlbimp does; the rest are this assembly's own.
namespace torlelio.interop
{
    using System;
    using System.Runtime.InteropServices;

    public enum EMarketProfileStyle
    {
        Letters = 0,
        Blocks = 1,
        Bars = 2
    }

    public enum EBlockSize
    {
        Intraday = 0,
        Day = 1,
        Week = 2,
        Month = 3
    }

    public enum ECalculationMethod
    {
        ByCotracts = 0,
        ByVolumes = 1
    }

    public enum EMarkerType
    {
        Arrow = 0,
        Chevron = 1
    }

    public enum EMarkerAlignment
    {
        byPrice = 0,
        ToTimeLine = 1
    }

    public enum EVolumeProfileOrientation
    {
        Left = 0,
        Right = 1
    }

    public enum EMarketPosSyncDlgShowMode
    {
        eMPSDSM_ShowDlg = 0,
        eMPSDSM_ShowDlgAlways = 1,
        eMPSDSM_DontShowDlg_UseFlat = 2,
        eMPSDSM_DontShowDlg_UseChartMP = 3,
        eMPSDSM_DontShowDlg_GetBrokerMP = 4
    }

    [ComImport, TypeIdentifier, Guid("5C1B6A10-3F0E-4C55-9E61-0A6F1B2E7D01")]
    public interface IElement
    {
    }

    [ComImport, TypeIdentifier, Guid("5C1B6A10-3F0E-4C55-9E61-0A6F1B2E7D02")]
    public interface IValueElement : IElement
    {
    }

    [ComImport, TypeIdentifier, Guid("5C1B6A10-3F0E-4C55-9E61-0A6F1B2E7D03")]
    public interface IPriceTool
    {
    }

    [ComImport, TypeIdentifier, Guid("5C1B6A10-3F0E-4C55-9E61-0A6F1B2E7D04")]
    public interface IBarsSettings
    {
        int Background { get; [param: In] set; }
        IColoredElement Border { [return: MarshalAs(UnmanagedType.Interface)] get; }
        int Width { get; [param: In] set; }
    }

    [ComImport, TypeIdentifier, Guid("5C1B6A10-3F0E-4C55-9E61-0A6F1B2E7D05")]
    public interface ILettersSettings
    {
        bool UseCAS { get; [param: In] set; }
        string CASId { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        bool ApplyCASToBackground { get; [param: In] set; }
        int color { get; [param: In] set; }
        IColoredElement Background { [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [ComImport, TypeIdentifier, Guid("5C1B6A10-3F0E-4C55-9E61-0A6F1B2E7D05")]
    public interface CLettersSettings : ILettersSettings
    {
    }

    [ComImport, TypeIdentifier, Guid("5C1B6A10-3F0E-4C55-9E61-0A6F1B2E7D06")]
    public interface IForcePriceIncrementElement
    {
        bool Active { get; [param: In] set; }
        long Value64 { get; [param: In] set; }
    }

    [ComImport, TypeIdentifier, Guid("5C1B6A10-3F0E-4C55-9E61-0A6F1B2E7D06")]
    public interface CForcePriceIncrementElement : IForcePriceIncrementElement
    {
    }

    [ComImport, TypeIdentifier, Guid("5C1B6A10-3F0E-4C55-9E61-0A6F1B2E7D07")]
    public interface ICASSettings
    {
        string DefaultContent { [return: MarshalAs(UnmanagedType.BStr)] get; }
        void Update([In, MarshalAs(UnmanagedType.BStr)] string fileName);
    }

    [ComImport, TypeIdentifier, Guid("5C1B6A10-3F0E-4C55-9E61-0A6F1B2E7D07")]
    public interface CCASSettings : ICASSettings
    {
    }

    [ComImport, TypeIdentifier, Guid("5C1B6A10-3F0E-4C55-9E61-0A6F1B2E7D08")]
    public interface IValueAreaBoxSettings
    {
        bool Active { get; [param: In] set; }
        IColoredElement Background { [return: MarshalAs(UnmanagedType.Interface)] get; }
        ILineElement LeftBracket { [return: MarshalAs(UnmanagedType.Interface)] get; }
        ILineElement RightBracket { [return: MarshalAs(UnmanagedType.Interface)] get; }
        ILineElement Extension { [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [ComImport, TypeIdentifier, Guid("5C1B6A10-3F0E-4C55-9E61-0A6F1B2E7D08")]
    public interface CValueAreaBoxSettings : IValueAreaBoxSettings
    {
    }

    [ComImport, TypeIdentifier, Guid("BC92E858-38AE-465D-9337-A0CD24BCEE3F")]
    public interface CMarketProfileSettings : IMarketProfileSettings
    {
    }

    [ComImport, TypeIdentifier, Guid("3956626A-2B4F-405B-82CD-3EC6B5079619")]
    public interface CValueAreaSettings : IValueAreaSettings
    {
    }

    [ComImport, TypeIdentifier, Guid("ACEA3841-CEEB-4015-AD9B-3B0426E21F0F")]
    public interface CInitialBalanceRangeSettings : IInitialBalanceRangeSettings
    {
    }

    [ComImport, TypeIdentifier, Guid("8D3D3060-5C57-46FC-935B-133328479C82")]
    public interface CPOCSettings : IPOCSettings
    {
    }

    [ComImport, TypeIdentifier, Guid("CF09473F-0C16-4738-AC6C-D8B3992DC8F1")]
    public interface CMidpointSettings : IMidpointSettings
    {
    }

    [ComImport, TypeIdentifier, Guid("D2641ADB-F30F-4DBA-9296-4928B7556451")]
    public interface CVolumeProfileSettings : IVolumeProfileSettings
    {
    }

    [ComImport, TypeIdentifier, Guid("5C1B6A10-3F0E-4C55-9E61-0A6F1B2E7D09"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAutoTradingProperty
    {
        void IsPluginHaveSettings();
    }
}
