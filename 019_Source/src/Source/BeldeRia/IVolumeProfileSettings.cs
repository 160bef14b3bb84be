/*
 * Volume profile display settings with on/off, color, Width and an Orientation choice, plus
 * get-only child elements for the border, POC, text info and two value areas. Both value areas use
 * IColoredValueElement, so each carries its own int Value beside its color. The members must keep
 * their order, because that order defines the COM slots.
 */
namespace torlelio.interop
{
    using System;
    using System.Runtime.InteropServices;
    
    [TypeIdentifier, Guid("D2641ADB-F30F-4DBA-9296-4928B7556451"), ComImport]
    public interface IVolumeProfileSettings : IColoredElement, IElement
    {
        bool Active { get; [param: In] set; }
        int color { get; [param: In] set; }
        IColoredElement Border { [return: MarshalAs(UnmanagedType.Interface)] get; }
        int Width { get; [param: In] set; }
        EVolumeProfileOrientation Orientation { get; [param: In] set; }
        IColoredValueElement ValueArea { [return: MarshalAs(UnmanagedType.Interface)] get; }
        IColoredElement POC { [return: MarshalAs(UnmanagedType.Interface)] get; }
        IColoredValueElement ValueArea2 { [return: MarshalAs(UnmanagedType.Interface)] get; }
        IColoredElement TextInfo { [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
