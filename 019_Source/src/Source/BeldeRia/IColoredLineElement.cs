/*
 * A line setting with an on/off switch, an int Width and an int color, built on ILineElement.
 */
namespace torlelio.interop
{
    using System;
    using System.Runtime.InteropServices;
    
    [ComImport, TypeIdentifier, Guid("E0B02BCE-D5E3-477F-B00C-D092938A3343")]
    public interface IColoredLineElement : ILineElement
    {
        bool Active { get; [param: In] set; }
        int Width { get; [param: In] set; }
        int color { get; [param: In] set; }
    }
}
