/*
 * Declares P/Invoke entry points for loading a type library and for loading a native DLL, looking
 * up an export in it and unloading it.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace CustomResolutionsManager {
    class NativeWin32Methods {
        [DllImport("oleaut32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern int LoadTypeLib(String fileName, out ITypeLib typeLib);

        /// <summary>
        /// The library name is marshalled as an ANSI string, not as UTF-16.
        /// </summary>
        [DllImport("Kernel32.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPStr)] string strLibraryName);

        [DllImport("kernel32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// GetProcAddress takes export names as ANSI strings, which is why this parameter uses
        /// LPStr.
        /// </summary>
        [DllImport("Kernel32.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern IntPtr GetProcAddress(IntPtr hModule, [MarshalAs(UnmanagedType.LPStr)] string lpProcName);
    }
}
