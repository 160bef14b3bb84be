/*
 * Controls whether blocks are grouped by columns and whether each column shows an open marker,
 * with that marker's int color.
 */
namespace torlelio.interop
{
    using System;
    using System.Runtime.InteropServices;
    
    [ComImport, TypeIdentifier, Guid("C3CE7195-AC58-4CDF-859B-418585BCB889")]
    public interface IGroupColumnSettings
    {
        bool GroupBlocksByColumns { get; [param: In] set; }
        bool ShowColumnOpenMarker { get; [param: In] set; }
        int ColumnOpenMarkerColor { get; [param: In] set; }
    }
}
