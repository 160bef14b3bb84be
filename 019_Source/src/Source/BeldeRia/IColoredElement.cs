/*
 * Adds an on/off switch and an int color to the base IElement for a drawable setting.
 */
namespace torlelio.interop
{
    using System;
    using System.Runtime.InteropServices;
    
    [ComImport, TypeIdentifier, Guid("EF18A2D6-7470-493E-A3CA-F61EDD54DCB6")]
    public interface IColoredElement : IElement
    {
        bool Active { get; [param: In] set; }
        int color { get; [param: In] set; }
    }
}
