/*
 * An extension setting with on/off and an int size. It exposes separate up and down line elements
 * that callers adjust in place, since both are get-only.
 */
namespace torlelio.interop
{
    using System;
    using System.Runtime.InteropServices;
    
    [ComImport, TypeIdentifier, Guid("212DF1C7-272A-4B13-9E8D-E8038463E78F")]
    public interface IIBRExtensionSettings : IElement
    {
        bool Active { get; [param: In] set; }
        int size { get; [param: In] set; }
        IColoredLineElement UpExtension { [return: MarshalAs(UnmanagedType.Interface)] get; }
        IColoredLineElement DownExtension { [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
