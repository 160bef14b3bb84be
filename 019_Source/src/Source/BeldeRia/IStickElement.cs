/*
 * Stick-line settings that add size and a get-only Extension line to IColoredLineElement; Active,
 * Width and color repeat the base members in the same order.
 */
namespace torlelio.interop
{
    using System;
    using System.Runtime.InteropServices;
    
    [ComImport, TypeIdentifier, Guid("47791340-E3B4-4C42-961E-BD3D12C2750E")]
    public interface IStickElement : IColoredLineElement
    {
        bool Active { get; [param: In] set; }
        int Width { get; [param: In] set; }
        int color { get; [param: In] set; }
        int size { get; [param: In] set; }
        IColoredLineElement Extension { [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
