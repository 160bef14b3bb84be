using System;
using System.Runtime.InteropServices;

namespace CustomResolutionsManager
{
    /// <summary>COM class factory that a native DLL's DllGetClassObject hands out.</summary>
    [ComImport, Guid("00000001-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IClassFactory
    {
        void CreateInstance([MarshalAs(UnmanagedType.IUnknown)] object pUnkOuter, ref Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppvObject);

        void LockServer(bool fLock);
    }
}
