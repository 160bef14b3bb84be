/*
 * Loads a native COM DLL, looks up its self-registration or self-unregistration export, calls that
 * export through a marshalled stdcall delegate and reports the outcome through Trace. Register
 * returns true only when the library loads, the export is found and the call returns zero.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace CustomResolutionsManager
{
    class NativeCOMRegistrator
    {
        /// <summary>
        /// Registers/Un-registers a COM Dll
        /// </summary>
        /// <param name="FilePath">Path to COM Dll</param>
        /// <param name="bRegistration">true for registration, false for Un-registration</param>
        public static bool Register(string FilePath, bool bRegistration)
        {
            // LoadLibrary gives IntPtr.Zero when the DLL cannot be loaded, and the method then
            // returns false before any export lookup.
            IntPtr pLib = NativeWin32Methods.LoadLibrary(FilePath);
            if (pLib == IntPtr.Zero)
            {
                Trace.TraceInformation("Unable to load DLL : {0:S}.", FilePath);
                return false;
            }


            IntPtr pRegFunc = IntPtr.Zero;

            // The flag selects which of the two standard COM entry points is looked up; both take
            // no arguments, which is the signature DllRegUnRegAPI declares.
            if (bRegistration)
            {
                pRegFunc = NativeWin32Methods.GetProcAddress(pLib, "DllRegisterServer");
            }
            else
            {
                pRegFunc = NativeWin32Methods.GetProcAddress(pLib, "DllUnregisterServer");
            }

            if (pRegFunc == IntPtr.Zero)
            {
                Trace.TraceInformation("Unable to get required API from DLL.");
                return false;
            }

            // specify delegate for the entry point

            DllRegUnRegAPI pDelegate = (DllRegUnRegAPI)Marshal.GetDelegateForFunctionPointer(pRegFunc, typeof(DllRegUnRegAPI));

            // invoke the entry point

            uint output = pDelegate();

            // check for the output

            if (output == 0)
            {
                if (bRegistration)
                {
                    Trace.TraceInformation("Registration Successful.");
                }
                else
                {
                    Trace.TraceInformation("Unregistration Successful.");
                }
            }
            else
            {
                // A nonzero result is printed in hexadecimal, so a return of 255 is logged as FF.
                Trace.TraceInformation("Error occurred : {0:X}.", output);
                return false;
            }

            // unload library

            NativeWin32Methods.FreeLibrary(pLib);
            pLib = IntPtr.Zero;
            return true;
        }

        // delegate to Registration functions
        /// <summary>
        /// PInvoke delegate
        /// </summary>
        /// <returns>0 - success</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate uint DllRegUnRegAPI();
    }
}
