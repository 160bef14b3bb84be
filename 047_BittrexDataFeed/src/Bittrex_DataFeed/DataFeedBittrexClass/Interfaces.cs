/*
 * Declares the COM-visible DOM operation codes and the listener interface that receives
 * depth-of-market rows, each batch tagged with a transaction id.
 */
namespace BittrexDataFeedProxy.interop
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    [ComVisible(true)]
    public enum EDOMOperation
    {
        DOMInsert = 1,
        DOMUpdate = 2,
        DOMDelete = 3
    }

    [ComImport]
    [Guid("8C33F618-E08E-4449-B1DC-6579E0C3A5AE")]
    public interface ItsDOMListener
    {
        [DispId(1)]
        void UpdateDOM([In] int TransactionId, [In] SDOMRow[] DOMData);
    }
}
