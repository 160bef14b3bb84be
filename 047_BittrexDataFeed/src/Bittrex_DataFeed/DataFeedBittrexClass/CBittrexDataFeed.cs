/*
 * Static helpers for the feed: release COM references, convert between DateTime and a day-number
 * plus seconds-of-day pair, and classify requests and modes. The day number is the truncated OLE
 * Automation date. For times of day, DateTime2JulianDate and JulianDate2DateTime reverse each
 * other to the whole second; milliseconds are dropped.
 */
namespace BittrexDataFeed
{
    using BittrexDataFeedProxy.interop;
    using System;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Collections.Concurrent;
    using System.Runtime.InteropServices.ComTypes;
    using IxteTo.DataFeeds;
    using IxteTo.SymbolInfos;
    using IxteTo.ReqInfos;

    public class Utils
    {
        /// <summary>
        /// Releases the object, then sets the caller's variable to default so it no longer points
        /// at the released object.
        /// </summary>
        public static void ReleaseComRef<T>(ref T _ptr)
        {
            ReleaseComRef<T>(_ptr);
            _ptr = default(T);
        }

        public static void ReleaseComRef<T>(T _ptr)
        {
            if (_ptr != null)
            {
                Marshal.ReleaseComObject(_ptr);
            }
        }

        public static void DateTime2JulianDate(DateTime adSource, out int jd, out int jt)
        {
            // Truncation keeps only the whole day; the time of day is rebuilt from its fields,
            // e.g. 12:30:15 gives jt 45015.
            jd = (int)adSource.ToOADate();
            jt = (adSource.Hour * 3600) + (adSource.Minute * 60) + adSource.Second;
        }

        /// <summary>
        /// перевод в DateTime
        /// </summary>
        public static DateTime JulianDate2DateTime(Int32 _Date, Int32 _Time)
        {
            return DateTime.FromOADate(_Date + _Time / (3600d * 24));
        }

        public static bool IsHistoryRequest(DateTime _from, DateTime _to)
        {
            // Only the end bound is compared: any range ending at or before the current UTC time
            // counts as history, whatever _from is.
            return _to <= DateTime.UtcNow;
        }

        public static bool IsRTMode(int _Mode)
        {
            return _Mode == 1;
        }
    }
}
