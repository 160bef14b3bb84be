// The data feed's own small types the first-commit files use but do not define (016): log categories, transaction
// kinds and states, the chart-adjustment contract of Symbol/Exchange, and the COM helpers of Fenvivia541.cs.
using System;
using System.Runtime.InteropServices;

namespace DataFeed
{
    /// <summary>Log categories (bits): the host log (MCFlag) and OutputDebugString (ODSFlag) each take a set.</summary>
    [Flags]
    public enum LogFlag
    {
        NOTHING = 0,
        PublicWork = 0x1,
        DetailWork = 0x2,
        MCInterface = 0x4,
        MCListener = 0x8,
        ALL = PublicWork | DetailWork | MCInterface | MCListener,
    }

    /// <summary>What a transaction serves.</summary>
    public enum TransactionMode
    {
        Charts,
        DOM,
        StatusLine,
    }

    /// <summary>Time adjustments a symbol or its exchange makes to requests and bars (sessions, docking of minute bars).</summary>
    public interface IChartAdjustment
    {
        DateTime AdjustInSession(IxteTo.DataFeeds.Resolution resl, DateTime dateTime, out Sessions.StateEnum se);
        void AdjustStartFinish(ref DateTime start, ref DateTime finish);
        DateTime DockDateTime(IxteTo.DataFeeds.Resolution resl, MdcCSApi.DockMode dockMode, DateTime dateTime);
    }

    internal static class Utils
    {
        public static void ReleaseComRef<T>(ref T ptr)
        {
            if (!ReferenceEquals(null, ptr) && Marshal.IsComObject(ptr))
                Marshal.ReleaseComObject(ptr);
            ptr = default(T);
        }

        /// <summary>An enum array as the int array the core reads from the VARIANT answer.</summary>
        public static object Convert<T>(T[] values) where T : struct
        {
            return Array.ConvertAll(values, v => System.Convert.ToInt32(v));
        }
    }
}

namespace DataFeed.ToConMon { }
namespace IxteTo.Structure { }
