namespace torlelio.interop
{
    using System;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// Midpoint price-tool settings with on/off, color and a Highlighted flag, plus get-only Marker
    /// and Extension children. Active and color are declared again because a COM interop interface
    /// calls only the members it declares itself.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("CF09473F-0C16-4738-AC6C-D8B3992DC8F1")]
    public interface IMidpointSettings : IPriceTool, IColoredElement, IElement
    {
        bool Active { get; [param: In] set; }
        int color { get; [param: In] set; }
        IMarkerElement Marker { [return: MarshalAs(UnmanagedType.Interface)] get; }
        bool Highlighted { get; [param: In] set; }
        IColoredLineElement Extension { [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
