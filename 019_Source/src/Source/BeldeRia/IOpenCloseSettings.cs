/*
 * Settings for the open and close price tools: on/off, color, Highlighted and an Overridden flag.
 * The get-only Marker is edited in place, and ITPOAdvancedSettings uses this one type for both
 * Open and Close.
 */
namespace torlelio.interop
{
    using System;
    using System.Runtime.InteropServices;
    
    [ComImport, TypeIdentifier, Guid("1EC0CACB-A19E-4752-86C8-85F8E6E2768D")]
    public interface IOpenCloseSettings : IPriceTool, IColoredElement, IElement
    {
        bool Active { get; [param: In] set; }
        int color { get; [param: In] set; }
        IMarkerElement Marker { [return: MarshalAs(UnmanagedType.Interface)] get; }
        bool Highlighted { get; [param: In] set; }
        bool Overridden { get; [param: In] set; }
    }
}
