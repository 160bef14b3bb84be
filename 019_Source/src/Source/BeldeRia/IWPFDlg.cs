/*
 * A WPF dialog driven through COM. SetObjects passes an IUnknown object and SetObjectsValue passes
 * a VARIANT value under an index; ShowDialog returns an int, while Show returns nothing.
 */
namespace torlelio.interop
{
    using System;
    using System.Runtime.InteropServices;

    [ComImport, TypeIdentifier, Guid("D5A10F95-71AF-4F69-AA5F-CBD6884B4955")]
    public interface IWPFDlg
    {
        void SetObjects([In] uint idx, [In, MarshalAs(UnmanagedType.IUnknown)] object ppUnk);
        void SetObjectsValue([In] uint idx, [In, MarshalAs(UnmanagedType.Struct)] object ppUnk);
        int ShowDialog([In] long parent);
        void Show([In] long parent);
    }
}
