/*
 * Hosts a WPF control in a native window. Objects are handed in by index, the control's window
 * handle is requested for a parent at a given position and size, and Close takes an apply flag and
 * returns an int.
 */
namespace torlelio.interop
{
    using System;
    using System.Runtime.InteropServices;
    
    [ComImport, TypeIdentifier, Guid("966F163C-ECCB-41B3-8694-32FEA8DCE28E")]
    public interface IWPFControlHostDlg
    {
        void SetObjects([In] uint idx, [In, MarshalAs(UnmanagedType.IUnknown)] object ppUnk);
        long GetWPFControlHwnd([In] long parent, [In] int x, [In] int y, [In] int Width, [In] int height);
        void KillFocus();
        void SetActive();
        int Close([In] int apply);
    }
}
