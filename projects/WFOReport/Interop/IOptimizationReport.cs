// Declaration of the report interface the platform core calls on the report COM classes (UUID_DEFINE_IOptimizationReport
// in 010's GUIDS): show the report of the optimization results it hands over, saved in filePath.
using System.Runtime.InteropServices;

namespace OptimizeManager.interop
{
    [ComImport]
    [Guid("70E49CFA-A972-4951-8465-FC43D118F6DF")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOptimizationReport
    {
        bool ShowReport([In] long hWndParent, [In, MarshalAs(UnmanagedType.IUnknown)] object pResults, [In, MarshalAs(UnmanagedType.BStr)] string filePath);
    }
}
