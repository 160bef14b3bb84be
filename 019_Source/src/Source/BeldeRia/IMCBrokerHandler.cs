/*
 * IUnknown-based broker plugin hooks. The Hwnd passed to ShowTraderProperty travels as a 64-bit
 * ulong whatever the process bitness.
 */
namespace torlelio.interop
{
    using System;
    using System.Runtime.InteropServices;
    
    [ComImport, TypeIdentifier, Guid("97B2A4F5-C55F-40F4-BCCF-B2CE0EC952EE"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMCBrokerHandler
    {
        void IsPluginHaveProperties();
        void ShowTraderProperty([In] ulong Hwnd);
    }
}
