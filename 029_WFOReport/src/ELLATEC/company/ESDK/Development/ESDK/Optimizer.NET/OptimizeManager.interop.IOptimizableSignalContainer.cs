/*
 * Declares the COM contract for a set of signals: SignalCount, a name indexer, and
 * get_SignalInputs, which returns each signal's IOptimazableInputContainer.
 */
namespace OptimizeManager.interop
{
    #region Using directives

    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    #endregion

    [ComImport, Guid("5F49445F-77BE-4C38-A3B3-23166979C755"), TypeIdentifier]
    public interface IOptimizableSignalContainer
    {
        // Properties
        int SignalCount { [DispId(1)] get; }

        /// <summary>
        /// IndexerName exposes this indexer to COM under the name SignalName.
        /// </summary>
        [IndexerName("SignalName")]
        string this[[In] uint index] { [return: MarshalAs(UnmanagedType.BStr)] [DispId(2)] get; }

        [return: MarshalAs(UnmanagedType.Interface)]
        [SpecialName, DispId(3)]
        IOptimazableInputContainer get_SignalInputs([In] uint index);
    }
}
