/*
 * Static helpers that release COM references, convert between DateTime and a pair of day number
 * and seconds of the day, and test a request's end time and mode.
 */
using System;
using System.Runtime.InteropServices;
using IxteTo.DataFeeds;

namespace PoloniexDataFeed
{
    public class Utils
    {
        public static void ReleaseComRef<T>(T _ptr)
        {
            if (!object.ReferenceEquals(null, _ptr))
            {
                Marshal.ReleaseComObject(_ptr);
            }
        }
        
        public static void ReleaseComRef<T>(ref T _ptr)
        {
            ReleaseComRef(_ptr);

            _ptr = default(T);
        }

        public static void DateTime2JulianDate(DateTime adSource, out int jd, out int jt)
        {
            // format for datafeed
            jd = (int)adSource.ToOADate();
            // The int cast drops the fraction of the OLE Automation date. Here 12:30:15 gives
            // 12*3600 + 30*60 + 15 = 45015.
            jt = adSource.Hour * 3600 + adSource.Minute * 60 + adSource.Second;
        }

        public static DateTime JulianDate2DateTime(int _Date, int _Time)
        {
            // The seconds become a fraction of a day, so 43200 / 86400 adds 0.5, which is noon.
            double fd = _Date + (double)_Time / (24.0 * 60.0 * 60);
            return DateTime.FromOADate(fd);
        }

        public static bool IsHistoryRequest(DateTime _from, DateTime _to)
        {
            return _to <= DateTime.UtcNow;
        }

        public static bool IsRTMode(int _Mode)
        {
            return (1 == _Mode);
        }
    }
}
