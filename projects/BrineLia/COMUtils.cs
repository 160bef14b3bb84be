using System.Runtime.InteropServices;

namespace BrineLia
{
    /// <summary>Releases the runtime callable wrapper of a COM object the core handed over (managed objects are left alone).</summary>
    public static class COMUtils
    {
        public static void ReleaseComRef<T>(this T comObject)
        {
            if (comObject != null && Marshal.IsComObject(comObject))
                Marshal.ReleaseComObject(comObject);
        }
    }
}
