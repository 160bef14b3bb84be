/*
 * Creates COM objects from a native DLL by passing the DLL path and interface GUID to an interop
 * NativeCOMFactory component on each CreateInstance call. The constructor also loads the DLL with
 * LoadLibrary and keeps the handle.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace CustomResolutionsManager
{
    class NativeCOMFactory : ICOMFactory
    {
        #region Members
        /// <summary>
        /// Loaded library
        /// </summary> 
        private IntPtr m_Library;

        /// <summary>
        /// Guid : Interface id
        /// </summary>
        private Guid m_Interface;

        /// <summary>
        /// File path
        /// </summary>
        private string m_FilePath;
        #endregion

        #region Public Methods
        public NativeCOMFactory(string FilePath, Guid _iface)
        {
            Trace.TraceInformation(string.Format("NativeCOMFactory"));

            m_FilePath = FilePath;
            m_Interface = _iface;

            m_Library = NativeWin32Methods.LoadLibrary(m_FilePath);
        }

        /// <summary>
        /// A new interop factory is built for every call. Any exception is traced and null is
        /// returned, so callers must check the result for null.
        /// </summary>
        public object CreateInstance()
        {
            object iface = null;
            global::NativeCOMFactory.interop.INativeCOMFactory NativeCOMFactory = new global::NativeCOMFactory.interop.CNativeCOMFactory();
            try
            {
                NativeCOMFactory.Init(m_FilePath, m_Interface);
                NativeCOMFactory.CreateInstance(out iface);
            }
            catch (Exception exp)
            {
                Trace.TraceError(exp.Message, exp.StackTrace);
            }
            return iface;
        }
        #endregion
    }
}
