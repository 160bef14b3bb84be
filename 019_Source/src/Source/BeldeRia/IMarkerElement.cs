/*
 * A marker setting that extends IColoredElement with a marker Type and Alignment; Active and color
 * are declared again so this interface exposes them itself.
 */
namespace torlelio.interop
{
    using System;
    using System.Runtime.InteropServices;
    
    [ComImport, TypeIdentifier, Guid("7FADC5AE-8B03-4A40-8BE0-011C1CC61A94")]
    public interface IMarkerElement : IColoredElement
    {
        bool Active { get; [param: In] set; }
        int color { get; [param: In] set; }
        EMarkerType Type { get; [param: In] set; }
        EMarkerAlignment Alignment { get; [param: In] set; }
    }
}
