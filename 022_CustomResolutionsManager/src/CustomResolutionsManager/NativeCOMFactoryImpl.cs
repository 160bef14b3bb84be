/*
 * Creates a COM object from a native DLL without going through registration. The constructor scans
 * the DLL's type library for a coclass that implements the requested interface and loads the DLL.
 * It then binds the exported DllGetClassObject, which supplies an IClassFactory for that CLSID.
 * CreateInstance asks that class factory for the interface and returns it or null. If any
 * constructor step fails, the delegate stays null and every CreateInstance call returns null.
 */
using System;
using System.IO;
using System.Reflection;

using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;


using System.Windows;

namespace CustomResolutionsManager
{
    class NativeCOMFactoryImpl
    {
        // Types
        /// <summary>
        /// PInvoke delegate
        /// </summary>
        /// <param name="ClassId">Reference of clsid class</param>
        /// <param name="InterfaceId">Reference of IClassFactory</param>
        /// <param name="ppunk">Reference of IClassFactory interface</param>
        /// <returns>0 - success</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int DllGetClassObject([In] ref System.Guid ClassId,
            [In]  ref System.Guid InterfaceId, [Out, MarshalAs(UnmanagedType.Interface)] out object ppunk);

        // Fields
        /// <summary>
        /// Guid : Interface id
        /// </summary>
        private Guid m_Interface;

        /// <summary>
        /// Class id
        /// </summary>
        private Guid m_clsid;

        /// <summary>
        /// File path
        /// </summary>
        private string m_FilePath;

        /// <summary>
        /// Pointer to dll proc
        /// </summary> 
        private DllGetClassObject m_pDelegate;

        /// <summary>
        /// Pointer to loaded library
        /// </summary> 
        private IntPtr m_Library;

        // Methods
        public NativeCOMFactoryImpl(string FilePath, Guid _iface)
        {
            m_FilePath = m_FilePath;
            m_Interface = _iface;

            // The lookup reads m_Interface, so _iface must be stored first; the library is loaded
            // only after a matching coclass is found.
            if (GetClsidFromDllByInterface(FilePath, out m_clsid))
            {
                m_Library = NativeWin32Methods.LoadLibrary(FilePath);
                if (m_Library != IntPtr.Zero)
                {
                    IntPtr function = NativeWin32Methods.GetProcAddress(m_Library, "DllGetClassObject");
                    if (function != IntPtr.Zero)
                    {
                        // Wraps the exported function pointer in a managed StdCall delegate so
                        // that it can be called like a method.
                        m_pDelegate = (DllGetClassObject)Marshal.GetDelegateForFunctionPointer(
                                                                function, typeof(DllGetClassObject));
                    }
                }
            }
        }

        /// <summary>
        /// Creates the object via the dll's class factory; the CLSID is taken from the type library
        /// </summary>
        /// <returns>Requested interface or null</returns>
        public object CreateInstance()
        {
            object iface = null;

            if (m_pDelegate != null)
            {
                object factory = null;
                Guid guid = typeof(IClassFactory).GUID;
                // Requests IClassFactory for the stored CLSID; success is judged by whether
                // factory comes back non-null.
                m_pDelegate(ref m_clsid, ref guid, out factory);

                if (factory != null)
                {
                    IClassFactory icf = factory as IClassFactory;
                    if (icf != null)
                    {
                        // Copied into a local because CreateInstance takes the GUID by ref;
                        // passing null as the outer object asks for an object without aggregation.
                        Guid guid2 = m_Interface;
                        icf.CreateInstance(null, ref guid2, out iface);
                        icf = null;
                    }
                }
            }
            return iface;
        }

        /// <summary>
        /// Loads the type library from FilePath and walks every type info. For each coclass it
        /// checks each implemented interface and returns that coclass's GUID for the first
        /// interface whose GUID equals m_Interface. Returns false with Guid.Empty when loading
        /// fails or nothing matches.
        /// </summary>
        private bool GetClsidFromDllByInterface(string FilePath, out Guid clsid)
        {
            ITypeLib typelib;

            int result = NativeWin32Methods.LoadTypeLib(FilePath, out typelib);
            if (result == 0)
            {
                int nCount = typelib.GetTypeInfoCount();
                for (int i = 0; i < nCount; ++i)
                {
                    System.Runtime.InteropServices.ComTypes.TYPEKIND kind;
                    typelib.GetTypeInfoType(i, out kind);
                    if (kind == System.Runtime.InteropServices.ComTypes.TYPEKIND.TKIND_COCLASS)
                    {
                        ITypeInfo typeinfo;
                        typelib.GetTypeInfo(i, out typeinfo);
                        IntPtr pTypeAttr = IntPtr.Zero;
                        typeinfo.GetTypeAttr(out pTypeAttr);
                        System.Runtime.InteropServices.ComTypes.TYPEATTR typeattr = (System.Runtime.InteropServices.ComTypes.TYPEATTR)Marshal.PtrToStructure(pTypeAttr, typeof(System.Runtime.InteropServices.ComTypes.TYPEATTR));

                        // The count and CLSID are read out before ReleaseTypeAttr, since pTypeAttr
                        // is no longer valid after the release and is reused inside the loop.
                        short nCount2 = typeattr.cImplTypes;
                        Guid clsid0 = typeattr.guid;

                        typeinfo.ReleaseTypeAttr(pTypeAttr);

                        for (short j = 0; j < nCount2; ++j)
                        {
                            int href;
                            // Each implemented interface is reached in two steps, first its href
                            // and then the referenced type info, whose TYPEATTR holds the
                            // interface GUID.
                            typeinfo.GetRefTypeOfImplType(j, out href);

                            ITypeInfo typeinfo2;
                            typeinfo.GetRefTypeInfo(href, out typeinfo2);
                            typeinfo2.GetTypeAttr(out pTypeAttr);
                            System.Runtime.InteropServices.ComTypes.TYPEATTR typeattr2 = (System.Runtime.InteropServices.ComTypes.TYPEATTR)Marshal.PtrToStructure(pTypeAttr, typeof(System.Runtime.InteropServices.ComTypes.TYPEATTR));
                            Guid guid = typeattr2.guid;
                            typeinfo2.ReleaseTypeAttr(pTypeAttr);
                            if (guid == m_Interface)
                            {
                                clsid = clsid0;
                                return true;
                            }
                        }
                    }
                }
            }
            clsid = Guid.Empty;
            return false;
        }
    }
}
