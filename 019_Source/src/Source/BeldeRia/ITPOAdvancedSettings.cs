/*
 * Root of the advanced profile settings. Every child, from the market profile and value areas to
 * POC, midpoint and volume profile, is get-only and changed through the returned object, and
 * UIState is the only writable value. Several children are typed by C-prefixed classes, yet each
 * is marshaled as a COM interface pointer.
 */
namespace torlelio.interop
{
    using System;
    using System.Runtime.InteropServices;
    
    [ComImport, Guid("CD981A47-6DC6-4D23-8A84-1DA9390144F7"), TypeIdentifier]
    public interface ITPOAdvancedSettings
    {
        CMarketProfileSettings MarketProfile { [return: MarshalAs(UnmanagedType.Interface)] get; }
        CValueAreaSettings ValueArea { [return: MarshalAs(UnmanagedType.Interface)] get; }
        IColoredElement Counts { [return: MarshalAs(UnmanagedType.Interface)] get; }
        CInitialBalanceRangeSettings IBR { [return: MarshalAs(UnmanagedType.Interface)] get; }
        IStickElement OR { [return: MarshalAs(UnmanagedType.Interface)] get; }
        CPOCSettings POC { [return: MarshalAs(UnmanagedType.Interface)] get; }
        IOpenCloseSettings Open { [return: MarshalAs(UnmanagedType.Interface)] get; }
        IOpenCloseSettings Close { [return: MarshalAs(UnmanagedType.Interface)] get; }
        CMidpointSettings Midpoint { [return: MarshalAs(UnmanagedType.Interface)] get; }
        CVolumeProfileSettings VolumeProfile { [return: MarshalAs(UnmanagedType.Interface)] get; }
        int UIState { get; [param: In] set; }
        /// <summary>
        /// ValueArea2 has the same type as ValueArea and sits last, after UIState, which fixes its
        /// slot position.
        /// </summary>
        CValueAreaSettings ValueArea2 { [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
