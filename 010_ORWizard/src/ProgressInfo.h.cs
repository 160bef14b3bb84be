/*
 * Embedded COM interop view of a progress interface. It exposes two unsigned 64-bit case counters
 * and four VARIANT-valued properties, each addressed by its dispatch id.
 */
using System;
using System.Runtime.InteropServices;

namespace OptimizeManager.interop
{
    [ComImport, Guid("2CED00D1-97C1-48D3-9931-D329B77B948D")]
    [TypeIdentifier]
    public interface IProgressInfo
    {
        [DispId(1)]
        ulong TotalCaseCount { get; }

        [DispId(2)]
        ulong CurrentCase { get; }

        /// <summary>
        /// Struct marshaling returns a VARIANT converted to whatever managed type its variant type
        /// maps to, so callers must check the object's runtime type.
        /// </summary>
        [DispId(3)]
        object ElapsedTime { [return: MarshalAs(UnmanagedType.Struct)] get; }

        [DispId(4)]
        object EstimatedTime { [return: MarshalAs(UnmanagedType.Struct)] get; }

        [DispId(5)]
        object CurrentValue { [return: MarshalAs(UnmanagedType.Struct)] get; }

        [DispId(7)]
        object BestInputIndexes { [return: MarshalAs(UnmanagedType.Struct)] get; }
    }
}
