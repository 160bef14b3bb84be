// Stand-in for the platform core's native helper COM server (NativeCOMFactory.interop). The real helper loads a native
// custom-resolution plug-in DLL and creates its COM class through DllGetClassObject. No native COM server can be loaded
// on this machine, so Init only checks the file and CreateInstance answers with no object (E_NOINTERFACE), which the
// manager reports as a failed registration.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace NativeCOMFactory.interop
{
    [ComVisible(true), Guid("3A1B6C2E-7D4F-4E9A-8B21-0C5D6E7F8A91")]
    public interface INativeCOMFactory
    {
        void Init(string path, Guid iid);
        void CreateInstance([MarshalAs(UnmanagedType.Interface)] out object instance);
    }

    public class CNativeCOMFactory : INativeCOMFactory
    {
        private string m_path;
        private Guid m_iid;

        public void Init(string path, Guid iid)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("Native plug-in not found", path);
            m_path = path;
            m_iid = iid;
        }

        public void CreateInstance(out object instance)
        {
            instance = null;
            throw new COMException(string.Format("No native COM class for {0} in {1}", m_iid, m_path), unchecked((int)0x80004002));
        }
    }
}
