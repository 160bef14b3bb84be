/*
 * Groups the market profile's display settings: a style, font name and size, block size, start
 * point, empty-level visibility and last-price marker color. It also gives read-only child objects
 * for letters, blocks, bars, the forced price increment and CAS. None of the children has a
 * setter, so they are changed through the returned objects.
 */
namespace torlelio.interop
{
    using System;
    using System.Runtime.InteropServices;

    [ComImport, TypeIdentifier, Guid("BC92E858-38AE-465D-9337-A0CD24BCEE3F")]
    public interface IMarketProfileSettings
    {
        EMarketProfileStyle style { get; [param: In] set; }
        CLettersSettings LettersSettings { [return: MarshalAs(UnmanagedType.Interface)] get; }
        IBlocksSettings BlocksSettings { [return: MarshalAs(UnmanagedType.Interface)] get; }
        IBarsSettings BarsSettings { [return: MarshalAs(UnmanagedType.Interface)] get; }
        string FontName { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        int FontSize { get; [param: In] set; }
        CForcePriceIncrementElement ForcePriceIncrement { [return: MarshalAs(UnmanagedType.Interface)] get; }
        /// <summary>
        /// MinFontSize and MaxFontSize can only be read.
        /// </summary>
        int MinFontSize { get; }
        int MaxFontSize { get; }
        EBlockSize BlockSize { get; [param: In] set; }
        int StartPoint { get; [param: In] set; }
        CCASSettings CAS { [return: MarshalAs(UnmanagedType.Interface)] get; }
        bool ShowEmptyLevels { get; [param: In] set; }
        int LastPriceMarkerColor { get; [param: In] set; }
        /// <summary>
        /// LastForcePI is a 64-bit long, unlike the int values around it.
        /// </summary>
        long LastForcePI { get; [param: In] set; }
    }
}
