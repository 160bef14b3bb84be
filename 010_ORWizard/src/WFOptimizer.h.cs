/*
 * Embedded COM interop view of an optimizer settings interface, with dispatch ids on every member.
 * It carries read-write interval, segment, sizing, anchoring and run-count settings, and a string
 * of robustness settings marshaled as a BSTR. It also has a call that reports the time range of
 * the base series.
 */
using System;
using System.Runtime.InteropServices;

namespace OptimizeManager.interop
{
    [ComImport, Guid("6FE89B33-8178-4753-88FB-5CDD5CB52A15")]
    [TypeIdentifier]
    public interface IWFOptimizer
    {
        [DispId(2)]
        EWFIntervalType IntervalType { get; [param: In] set; }

        [DispId(3)]
        uint OOS_size { get; [param: In] set; }

        [DispId(4)]
        uint IS_size { get; [param: In] set; }

        [DispId(5)]
        int IntervalTypesList { get; }

        [DispId(6)]
        bool Anchored { get; [param: In] set; }

        [DispId(7)]
        EWFOOSSizelType OOS_size_type { get; [param: In] set; }

        [DispId(8)]
        EWFSegmentType SegmentType { get; [param: In] set; }

        [DispId(9)]
        uint NumOfRuns { get; [param: In] set; }

        /// <summary>
        /// Start and end come back through out parameters. PreserveSig is not set, so the int is
        /// the method's return value and a failing HRESULT surfaces as an exception.
        /// </summary>
        [DispId(10)]
        int GetBaseSeriaInfo([Out] out DateTime start_time, [Out] out DateTime end_time);

        [DispId(11)]
        string RobustnessSettings
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get;

            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
