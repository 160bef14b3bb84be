/*
 * Declares a COM settings object for profile blocks; callers read and write the CAS flag, the
 * CASId string and Background through it.
 */
namespace torlelio.interop
{
    using System;
    using System.Runtime.InteropServices;

    [ComImport, TypeIdentifier, Guid("F79F082D-D1ED-479F-B346-5F2868370BA3")]
    public interface IBlocksSettings
    {
        bool UseCAS { get; [param: In] set; }
        string CASId { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        int Background { get; [param: In] set; }
        /// <summary>
        /// Border has only a getter, so callers change its fields on the returned element rather
        /// than replacing it.
        /// </summary>
        IColoredElement Border { [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
