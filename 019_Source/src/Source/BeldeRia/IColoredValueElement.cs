/*
 * A setting that pairs an on/off switch and an int color with an int Value, built on
 * IValueElement.
 */
namespace torlelio.interop
{
    using System;
    using System.Runtime.InteropServices;
    
    [ComImport, TypeIdentifier, Guid("A11B6D04-584D-4C09-B0C8-68C3B7FE28D0")]
    public interface IColoredValueElement : IValueElement
    {
        bool Active { get; [param: In] set; }
        int Value { get; [param: In] set; }
        int color { get; [param: In] set; }
    }
}
