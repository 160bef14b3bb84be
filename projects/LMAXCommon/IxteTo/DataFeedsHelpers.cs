// Helpers of the host's data-feed records (IxteTo.DataFeeds family A) that LMAXCommon (038 Packer.cs) and
// LMAXDataFeed (049) use beside 050 Common.cs and projects/BittrexServerProxy/Shared: raw copying of POD arrays and
// the trading sessions the core passes with a history request.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

namespace IxteTo.DataFeeds
{
    internal static class Packer
    {
        public static unsafe byte[] _Some2Bytes(byte* _src, int _size, int _count)
        {
            // The byte count is _size * _count; when it is zero the result is empty and _src is
            // not read.
            var res = new byte[_size * _count];
            if (res.Length > 0)
                Marshal.Copy((IntPtr)_src, res, 0, res.Length);
            return res;
        }

        public static unsafe void memcpy(byte[] _src, byte* _dst)
        {
            if (_src.Length > 0)
                Marshal.Copy(_src, 0, (IntPtr)_dst, _src.Length);
        }
    }

    /// <summary>Trading sessions of a history request.</summary>
    [Serializable]
    public sealed class Sessions
    {
        readonly List<SSessionInfo> m_sessions;

        public Sessions(List<SSessionInfo> _sessions) { m_sessions = _sessions; }

        /// <summary>The end of the session that holds _time (a bar's time stamp).</summary>
        public bool FindSessionEnd(DateTime _time, out DateTime _end)
        {
            int minute = (int)_time.TimeOfDay.TotalMinutes;
            int day = (int)_time.DayOfWeek;
            foreach (var s in m_sessions)
            {
                // Times become minutes since Sunday 00:00, so Monday 09:30 is 1*1440+570 = 2010.
                int start = s.StartDay * 1440 + s.StartSymbol, end = s.EndDay * 1440 + s.EndSymbol, t = day * 1440 + minute;
                // A session that wraps the week end has its end moved a week (10080 minutes)
                // later.
                if (end < start) end += 7 * 1440;
                // A time before the start is tried in the following week, so the wrapped tail of
                // such a session matches.
                if (t < start) t += 7 * 1440;
                if (start <= t && t <= end)
                {
                    // t - minute is midnight of _time's day. Friday 16:00 in a session ending
                    // Saturday 02:00 gives 8760 - 7200 = 1560 minutes, which is Saturday 02:00.
                    _end = _time.Date.AddMinutes(end - (t - minute));
                    return true;
                }
            }
            _end = _time;
            return false;
        }
    }

    public static class SessionsParser
    {
        /// <summary>Sessions as "StartDay StartMinute EndDay EndMinute" groups separated by ';' (days 0 = Sunday);
        /// null when the core passes none. The time-zone information is not used: times are the exchange's.</summary>
        public static Sessions Parse(string _sessions, string _time_zone_information)
        {
            if (string.IsNullOrEmpty(_sessions))
                return null;
            var list = new List<SSessionInfo>();
            foreach (string part in _sessions.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] v = part.Trim().Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (v.Length < 4)
                    throw new FormatException("Bad session: " + part);
                list.Add(new SSessionInfo
                {
                    StartDay = int.Parse(v[0], CultureInfo.InvariantCulture),
                    StartSymbol = int.Parse(v[1], CultureInfo.InvariantCulture),
                    EndDay = int.Parse(v[2], CultureInfo.InvariantCulture),
                    EndSymbol = int.Parse(v[3], CultureInfo.InvariantCulture),
                    Reset = 1,
                });
            }
            return new Sessions(list);
        }
    }
}
