/*
 * Declares the COM contract for one run result: IS and OOS date ranges as VARIANT out parameters,
 * strategy performance by column index for IS (through the indexer) and for OOS, input values by
 * signal and input index, and an IsForecast flag.
 */
namespace ORVProxyInterface.Interop
{
    #region Using directives

    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    #endregion

    /// <summary>
    /// This is an IUnknown-only interface with no DispIds, so calls bind purely by vtable slot and
    /// the declaration order must be kept.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("74ACF822-036C-445C-A590-F806CA74C479"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWFORunResult
    {
        // Methods
        void IS_DateInterval([MarshalAs(UnmanagedType.Struct)] out object pFrom,
                             [MarshalAs(UnmanagedType.Struct)] out object pTo);
        void OOS_DateInterval([MarshalAs(UnmanagedType.Struct)] out object pFrom,
                              [MarshalAs(UnmanagedType.Struct)] out object pTo);

        // Properties
        [IndexerName("IS_StrategyPerf")]
        object this[[In] uint ColumnIdx]
        {
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
        }

        [return: MarshalAs(UnmanagedType.Struct)]
        [SpecialName]
        object get_OOS_StrategyPerf([In] uint ColumnIdx);
        [SpecialName]
        [return: MarshalAs(UnmanagedType.Struct)]
        object get_Input([In] uint SignalIdx, [In] uint InputIdx);

        bool IsForecast
        {
            get;
        }
    }
}
