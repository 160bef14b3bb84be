/*
 * POC price-tool settings shaped like the midpoint ones, with on/off, color, Highlighted and
 * get-only Marker and Extension children. The member order defines the COM slots, so it must stay
 * unchanged.
 */
namespace torlelio.interop
{
    using System;
    using System.Runtime.InteropServices;
    
    [ComImport, Guid("8D3D3060-5C57-46FC-935B-133328479C82"), TypeIdentifier]
    public interface IPOCSettings : IPriceTool, IColoredElement, IElement
    {
        bool Active { get; [param: In] set; }
        int color { get; [param: In] set; }
        IMarkerElement Marker { [return: MarshalAs(UnmanagedType.Interface)] get; }
        bool Highlighted { get; [param: In] set; }
        IColoredLineElement Extension { [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
