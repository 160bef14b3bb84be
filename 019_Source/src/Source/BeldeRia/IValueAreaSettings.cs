/*
 * Value area settings with on/off, color, an int size and a CalculationMethod choice, plus a
 * get-only BoxSettings child that is edited in place.
 */
namespace torlelio.interop
{
    using System;
    using System.Runtime.InteropServices;
    
    [ComImport, Guid("3956626A-2B4F-405B-82CD-3EC6B5079619"), TypeIdentifier]
    public interface IValueAreaSettings : IColoredElement, IElement
    {
        bool Active { get; [param: In] set; }
        int color { get; [param: In] set; }
        int size { get; [param: In] set; }
        ECalculationMethod CalculationMethod { get; [param: In] set; }
        CValueAreaBoxSettings BoxSettings { [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
