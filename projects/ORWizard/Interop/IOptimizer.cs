// Declaration from the platform core's optimizer type library (OptManager, typelib 3CBD37ED-...): the classic optimizer's
// own interface; the wizard only queries and releases it.
using System.Runtime.InteropServices;

namespace OptimizeManager.interop
{
    [ComImport]
    [Guid("F31F6182-E9C2-4630-8AA8-58F2C4E494B7")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOptimizer
    {
    }
}
