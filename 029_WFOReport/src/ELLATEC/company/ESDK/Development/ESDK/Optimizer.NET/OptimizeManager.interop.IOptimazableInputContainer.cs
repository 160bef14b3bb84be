/*
 * Declares the COM contract for a signal's inputs, each addressed by a uint index: the count,
 * names, value types, current values, start/stop/step ranges and optimizable flags, with all text
 * passed as BSTR strings.
 */
namespace OptimizeManager.interop
{
    #region Using directives

    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    #endregion

    /// <summary>
    /// This is a default dual interface, so its vtable follows declaration order and members must
    /// keep their order.
    /// </summary>
    [ComImport, Guid("77AC5D57-ECE3-4650-81AF-96584AB0299C"), TypeIdentifier]
    public interface IOptimazableInputContainer
    {
        // Properties
        [IndexerName("IsSupportOptimization")]
        int this[[In] uint index] { [DispId(1)] get; }

        [DispId(2)]
        void GetInputValues([In] uint index, [MarshalAs(UnmanagedType.BStr)] out string start,
                            [MarshalAs(UnmanagedType.BStr)] out string stop, [MarshalAs(UnmanagedType.BStr)] out string step);
        /// <summary>
        /// These SpecialName get_ and set_ methods stand in for indexed COM properties: the
        /// IsInputOptimizable pair shares DispId 6, and the LocalCurrentValue pair shares DispId 7.
        /// </summary>
        [SpecialName, DispId(5)]
        int get_InputValueType([In] uint ulPos);
        [SpecialName, DispId(6)]
        int get_IsInputOptimizable([In] uint index);
        [DispId(6), SpecialName]
        void set_IsInputOptimizable([In] uint index, [In] int flag);
        [DispId(7), SpecialName]
        void set_LocalCurrentValue([In] uint ulPos,
                                   [In, MarshalAs(UnmanagedType.BStr)] string pVal);

        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(7), SpecialName]
        string get_LocalCurrentValue([In] uint ulPos);

        uint InputCount
        {
            [DispId(8)]
            get;
        }
        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(9), SpecialName]
        string get_InputName([In] uint ulPos);
    }
}
