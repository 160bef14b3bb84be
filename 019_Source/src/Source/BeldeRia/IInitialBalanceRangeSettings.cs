/*
 * Range settings built on IStickElement, holding on/off, Width, color and size, one Extension line
 * and four numbered IBR extension blocks. All five child members are read-only, so callers change
 * their fields through the returned objects. The member order defines the COM slots, so it must
 * stay unchanged.
 */
namespace torlelio.interop
{
    using System;
    using System.Runtime.InteropServices;
    
    [ComImport, TypeIdentifier, Guid("ACEA3841-CEEB-4015-AD9B-3B0426E21F0F")]
    public interface IInitialBalanceRangeSettings : IStickElement
    {
        bool Active { get; [param: In] set; }
        int Width { get; [param: In] set; }
        int color { get; [param: In] set; }
        int size { get; [param: In] set; }
        IColoredLineElement Extension { [return: MarshalAs(UnmanagedType.Interface)] get; }
        IIBRExtensionSettings IBRExtension1 { [return: MarshalAs(UnmanagedType.Interface)] get; }
        IIBRExtensionSettings IBRExtension2 { [return: MarshalAs(UnmanagedType.Interface)] get; }
        IIBRExtensionSettings IBRExtension3 { [return: MarshalAs(UnmanagedType.Interface)] get; }
        IIBRExtensionSettings IBRExtension4 { [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
