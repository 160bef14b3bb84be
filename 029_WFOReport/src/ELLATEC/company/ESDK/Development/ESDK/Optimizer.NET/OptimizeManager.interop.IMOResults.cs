/*
 * Declares the COM contract for optimization results: two counts, a report object fetched by run
 * number and OOS step number, and a read-write BSTR string property RobustenssPaprams.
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
    /// not be reordered or inserted between.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("A80B8A37-F918-4C14-9A46-4FCB51AF88C0")]
    public interface IMOResults
    {
        // Properties
        uint NumOfRunCount { [DispId(0x1)] get; }

        uint NumOOSStepsCount { [DispId(2)] get; }

        // Methods
        [return: MarshalAs(UnmanagedType.IUnknown)]
        [DispId(3)]
        object GetFWOReport([In] uint run_number, [In] uint oos_step_number, out uint num_of_runs_in_WFR,
                            out uint oos_size_in_WFR);

        // Properties
        string RobustenssPaprams { [return: MarshalAs(UnmanagedType.BStr)] [DispId(4)] get;
            [DispId(4)] [param: In] [param: MarshalAs(UnmanagedType.BStr)] set; }
    }
}
