/*
 * Converts feed text into numbers, dates, tick-based prices and futures month codes, packs
 * DateTime values into integer forms, and models a weekly trading schedule in minutes since Sunday
 * 00:00. Sessions parses its schedule string into Region objects. MakeDockMapping then fills two
 * 10080-entry tables: for every minute of the week, the minute it docks to (itself inside a
 * session, otherwise a session boundary) and its trading state. MaketoString builds the display
 * text. Both run in the constructor, so AdjustInSession and AdjustStartFinish read finished
 * tables, while GetRegion and GetNextOpenTime scan the regions directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IxteTo.DataFeeds;
using System.Globalization;

namespace DataFeed {
    class ParseUtils {
        /// <summary>
        /// Requires exactly 14 digits, read as year, month, day, hour, minute and second; any other
        /// text makes ParseExact throw FormatException.
        /// </summary>
        public static DateTime Todatetime(string _str) {
            IFormatProvider _culture = new CultureInfo("zh-TW", true);
            //Convert
            return DateTime.ParseExact(_str, "yyyyMMddHHmmss", _culture);
        }
        /// <summary>
        /// Returns 0 when the text is null, empty or not a valid integer, so a real 0 and a failed
        /// parse look the same. The short, double and float versions below behave likewise.
        /// </summary>
        public static int Toint(string _str) {
            int r = 0;
            int.TryParse(_str, out r);
            return r;
        }
        public static short Toshort(string _str) {
            short r = 0;
            short.TryParse(_str, out r);
            return r;
        }
        public static double Todouble(string _str) {
            double r = 0;
            double.TryParse(_str, out r);
            return r;
        }

        public static float Tofloat(string _str) {
            float r = 0;
            float.TryParse(_str, out r);
            return r;
        }

        /// <summary>
        /// When the tick size is not 1 and the data comes from the server, the digits after the dot
        /// count ticks rather than forming a decimal fraction. They are right-padded with zeros to
        /// _tpplength, read as an integer, multiplied by _tpp and added to the integer part. For
        /// "12.3" with _tpp 0.25 and _tpplength 1: 12 + 3 × 0.25 = 12.75. For "12.5" with _tpp 0.01
        /// and _tpplength 2: 12 + 50 × 0.01 = 12.5.
        /// </summary>
        public static double ExtractPrice(string _str, double _tpp, int _tpplength, bool _isfromserver) {
            if (_tpp == 1) {
                return ParseUtils.Todouble(_str); //如果最小跳動點為1，傳回原值
            }
            string[] _sa = _str.Split('.');
            // Text without a dot, or not from the server, is parsed as an ordinary number. Only
            // the first two dot-separated parts are used, and a fraction longer than _tpplength is
            // not shortened.
            if (_sa.Length > 1 & _isfromserver) {
                return Toint(_sa[0].ToString()) + Toint(_sa[1].ToString().PadRight(_tpplength, '0')) * _tpp;  //伺服器給的資料切割為整數部份與小數部份，需轉換，小數多補0到正確長度
            }
            else {
                return ParseUtils.Todouble(_str);
            }
        }
        /// <summary>
        /// Treats the price as server data.
        /// </summary>
        public static double ExtractPrice(string _str, double _tpp, int _tpplength) {
            return ExtractPrice(_str, _tpp, _tpplength, true);
        }

        /// <summary>
        /// Codes A to D give the divisor for 4 down to 1 implied decimal places, and E gives 1.
        /// Codes F to Y give 0 instead of a divisor, and any other code gives 1.
        /// </summary>
        public static double PriceScaleCodes2Double(PriceScaleCodes _code) {
            switch (_code) {
                case PriceScaleCodes.BASECODE_A:    //0.0001=万分之一
                    return 10000;
                case PriceScaleCodes.BASECODE_B:    //0.001=千分之一
                    return 1000;
                case PriceScaleCodes.BASECODE_C:    //0.01=百分之一
                    return 100;
                case PriceScaleCodes.BASECODE_D:    //0.1=十分之一
                    return 10;
                case PriceScaleCodes.BASECODE_E:    //正常
                    return 1;
                case PriceScaleCodes.BASECODE_F:    //分数
                    return 0;
                case PriceScaleCodes.BASECODE_G:    //分数
                    return 0;
                case PriceScaleCodes.BASECODE_H:    //分数
                    return 0;
                case PriceScaleCodes.BASECODE_I:    //分数
                    return 0;
                case PriceScaleCodes.BASECODE_J:    //分数
                    return 0;
                case PriceScaleCodes.BASECODE_K:    //分数
                    return 0;
                case PriceScaleCodes.BASECODE_L:    //分数
                    return 0;
                case PriceScaleCodes.BASECODE_M:    //分数
                    return 0;
                case PriceScaleCodes.BASECODE_N:    //分数
                    return 0;
                case PriceScaleCodes.BASECODE_O:    //分数
                    return 0;
                case PriceScaleCodes.BASECODE_P:    //分数
                    return 0;
                case PriceScaleCodes.BASECODE_Q:    //分数
                    return 0;
                case PriceScaleCodes.BASECODE_R:    //分数
                    return 0;
                case PriceScaleCodes.BASECODE_S:    //分数
                    return 0;
                case PriceScaleCodes.BASECODE_T:    //分数
                    return 0;
                case PriceScaleCodes.BASECODE_U:    //分数
                    return 0;
                case PriceScaleCodes.BASECODE_V:    //分数
                    return 0;
                case PriceScaleCodes.BASECODE_W:    //分数
                    return 0;
                case PriceScaleCodes.BASECODE_X:    //分数
                    return 0;
                case PriceScaleCodes.BASECODE_Y:    //分数
                    return 0;
                default:
                    return 1;   //預設正常
            }
        }
        /// <summary>
        /// 轉換分母並轉換成價格刻度
        /// </summary>
        /// <param name="Denominator"></param>
        /// <returns></returns>
        public static PriceScaleCodes DenominatorToPriceScaleCode(int Denominator) {
            // Only the listed denominators get their own code; every other value, including 0 and
            // negatives, falls back to BASECODE_E, the same as denominator 1. Codes do not follow
            // numeric order: 128 and 256 map to Q and R, after 100000 maps to P.
            switch (Denominator) {
                case 1:
                    return PriceScaleCodes.BASECODE_E;
                case 2:
                    return PriceScaleCodes.BASECODE_F;
                case 4:
                    return PriceScaleCodes.BASECODE_G;
                case 8:
                    return PriceScaleCodes.BASECODE_H;
                case 10:
                    return PriceScaleCodes.BASECODE_I;
                case 16:
                    return PriceScaleCodes.BASECODE_J;
                case 32:
                    return PriceScaleCodes.BASECODE_K;
                case 64:
                    return PriceScaleCodes.BASECODE_L;
                case 100:
                    return PriceScaleCodes.BASECODE_M;
                case 1000:
                    return PriceScaleCodes.BASECODE_N;
                case 10000:
                    return PriceScaleCodes.BASECODE_O;
                case 100000:
                    return PriceScaleCodes.BASECODE_P;
                case 128:
                    return PriceScaleCodes.BASECODE_Q;
                case 256:
                    return PriceScaleCodes.BASECODE_R;
                default:
                    return PriceScaleCodes.BASECODE_E;
            }
        }


/// <summary>
/// 轉換2401為F24
/// </summary>
/// <param name="_value"></param>
/// <returns></returns>
        public static string yymm2xyy(string _value) {
            // The characters after the first two must form a two-digit month. That month is turned
            // into the standard futures month letter and placed before the first two characters,
            // so a month part "03" gives "H" followed by the first two characters. Longer input or
            // an unknown month is returned unchanged, and input shorter than two characters
            // throws.
            switch (_value.Substring(2)) {
                case "01":
                    return string.Format("{0}{1}", "F", _value.Substring(0, 2));
                case "02":
                    return string.Format("{0}{1}", "G", _value.Substring(0, 2));
                case "03":
                    return string.Format("{0}{1}", "H", _value.Substring(0, 2));
                case "04":
                    return string.Format("{0}{1}", "J", _value.Substring(0, 2));
                case "05":
                    return string.Format("{0}{1}", "K", _value.Substring(0, 2));
                case "06":
                    return string.Format("{0}{1}", "M", _value.Substring(0, 2));
                case "07":
                    return string.Format("{0}{1}", "N", _value.Substring(0, 2));
                case "08":
                    return string.Format("{0}{1}", "Q", _value.Substring(0, 2));
                case "09":
                    return string.Format("{0}{1}", "U", _value.Substring(0, 2));
                case "10":
                    return string.Format("{0}{1}", "V", _value.Substring(0, 2));
                case "11":
                    return string.Format("{0}{1}", "X", _value.Substring(0, 2));
                case "12":
                    return string.Format("{0}{1}", "Z", _value.Substring(0, 2));
                default:
                    return _value;
            }
        }
 /// <summary>
 /// 轉換F24為2401
 /// </summary>
 /// <param name="_value"></param>
 /// <returns></returns>
        public static string xyy2yymm(string _value) {
            // The first character is the month letter, and the next two are written before the
            // two-digit month number, so "H" plus two digits gives those digits followed by "03".
            // Characters after the third are dropped. An unknown letter, or input of two
            // characters or fewer, is returned unchanged.
            if (_value.Length > 2) {
                switch (_value.Substring(0, 1)) {
                    case "F":
                        return string.Format("{1}{0}", "01", _value.Substring(1, 2));
                    case "G":
                        return string.Format("{1}{0}", "02", _value.Substring(1, 2));
                    case "H":
                        return string.Format("{1}{0}", "03", _value.Substring(1, 2));
                    case "J":
                        return string.Format("{1}{0}", "04", _value.Substring(1, 2));
                    case "K":
                        return string.Format("{1}{0}", "05", _value.Substring(1, 2));
                    case "M":
                        return string.Format("{1}{0}", "06", _value.Substring(1, 2));
                    case "N":
                        return string.Format("{1}{0}", "07", _value.Substring(1, 2));
                    case "Q":
                        return string.Format("{1}{0}", "08", _value.Substring(1, 2));
                    case "U":
                        return string.Format("{1}{0}", "09", _value.Substring(1, 2));
                    case "V":
                        return string.Format("{1}{0}", "10", _value.Substring(1, 2));
                    case "X":
                        return string.Format("{1}{0}", "11", _value.Substring(1, 2));
                    case "Z":
                        return string.Format("{1}{0}", "12", _value.Substring(1, 2));
                    default:
                        return _value;
                }
            }
            return _value;
        }
    }

    /// <summary>
    /// Converts between DateTime and the integer forms used in this file: OLE Automation day/second
    /// pairs, packed date and time integers, and minutes since the start of the week.
    /// </summary>
    public class DateTimeKit {
        public static void DT2JD(
            DateTime adSource,
            out Int32 jd,
            out Int32 jt) {
            // jd is the whole-day part of the OLE Automation date, truncated toward zero; jt is
            // the seconds since midnight, with milliseconds dropped.
            jd = (int)adSource.ToOADate();
            jt = (int)adSource.TimeOfDay.TotalSeconds;
        }

        public static DateTime JD2DT(int _Date, int _Time) {
            // Inverse of DT2JD: the seconds become a fraction of an 86400-second day, so _Time
            // 43200 adds half a day. Milliseconds dropped by DT2JD are not restored.
            return DateTime.FromOADate(_Date + (double)_Time / 86400.0);
        }

        public static string toYMDHmSs(System.DateTime dt) {
            return dt.ToString("yyyy/MM/dd HH:mm:ss.fff");
        }

        public static int ToYYYYMMDD(System.DateTime dt) {
            // Packs the date as year × 10000 + month × 100 + day, so the decimal digits read
            // yyyyMMdd and the values sort in date order.
            return (dt.Year * 10000 + dt.Month * 100 + dt.Day);
        }

        public static int ToHHMMSSfff(System.DateTime dt) {
            // Packs the time as hhmmssfff: 23:59:59.999 gives 235959999, which still fits in an
            // int.
            return (dt.Hour * 10000000 + dt.Minute * 100000 + dt.Second * 1000 + dt.Millisecond);
        }

        public static int ToWeekMinute(DateTime dateTime) {
            // Counts minutes from Sunday 00:00 of the same week (DayOfWeek numbers Sunday as 0),
            // giving 0 to 10079 with seconds truncated. Monday 09:30:45 gives 1440 + 570 = 2010.
            DateTime sunday = dateTime.Date - new TimeSpan((int)dateTime.DayOfWeek, 0, 0, 0);
            return (int)(dateTime - sunday).TotalMinutes;
        }

        public static DateTime AdjustWeekMinute(DateTime dateTime, int newWeekMinute) {
            // Keeps the week of dateTime but sets the time to newWeekMinute minutes after that
            // Sunday's midnight, so seconds become zero. 2010 gives Monday 09:30:00, and values of
            // 10080 or more fall into the next week.
            DateTime sunday = dateTime.Date - new TimeSpan((int)dateTime.DayOfWeek, 0, 0, 0);
            TimeSpan minute = new TimeSpan(0, newWeekMinute, 0);
            return sunday + minute;
        }
    }


    /// <summary>
    /// Parses "count:region;region;..." and needs at least count regions after the colon; any
    /// extras are ignored. Anything else throws ArgumentException.
    /// </summary>
    public class Sessions {
        public Sessions(string data) {
            this.Data = data;
            string[] temp = data.Split(':');
            int count;
            if (temp.Length >= 2 && int.TryParse(temp[0], out count)) {
                var gg = temp[1].Split(
                    new char[] { ';' },
                    StringSplitOptions.RemoveEmptyEntries
                    );
                if (gg.Length >= count) {
                    this.Regions_ = new Region[count];
                    for (int i = 0; i < count; ++i) {
                        Regions_[i] = new Region(gg[i]);
                    }
                    this.MakeDockMapping();
                    this.MaketoString();
                    return;
                }
            }
            throw new ArgumentException(string.Format("Sessions format invalid! [{0}]", data), "data");
        }

        public class Region {
            /// <summary>
            /// Needs at least five comma-separated fields. The first, second and fifth become
            /// Start, End and IsClose; the third and fourth are not read. IsClose is true only when
            /// the fifth field is exactly 1.
            /// </summary>
            public Region(string data) {
                var gg = data.Split(',');
                int open, close, init;
                if (gg.Length >= 5
                    && int.TryParse(gg[0], out open)
                    && int.TryParse(gg[1], out close)
                    && int.TryParse(gg[4], out init)
                    ) {
                    this.Start = open;
                    this.End = close;
                    this.IsClose = init == 1 ? true : false;
                    return;
                }
                throw new ArgumentException(string.Format("Region format invalid! [{0}]", data), data);
            }
            public int Start { get; private set; }
            public int End { get; private set; }
            public bool IsClose { get; private set; }
        }

        private Region[] Regions_;
        public string Data { get; private set; }
        private int[] DockMapping_;

        public enum StateEnum {
            SE_NULL, SE_NOOPEN, SE_OPENING, SE_CLOSED
        }

        /// <summary>
        /// Seven day-long regions from Sunday (0–1439) to Saturday (8640–10079), each one closing
        /// its own session.
        /// </summary>
        public static string Week24h7d = "7:0,1439,0,0,1;1440,2879,0,0,1;2880,4319,0,0,1;4320,5759,0,0,1;5760,7199,0,0,1;7200,8639,0,0,1;8640,10079,0,0,1";

        /// <summary>
        /// Finds the first region, in array order, with Start ≤ week minute ≤ End. Without
        /// toIsClose that region is returned. With it, the scan continues to the first region whose
        /// IsClose is set, so a minute in an earlier part of a split session yields the region that
        /// closes it. Null means no region contains the minute or no closing region follows.
        /// </summary>
        public Region GetRegion(DateTime dateTime, bool toIsClose) {
            if (Regions_ != null) {
                int weekMinute = DateTimeKit.ToWeekMinute(dateTime);
                bool flag = false;
                foreach (var ai in Regions_) {
                    if (!flag) {
                        if (ai.Start <= weekMinute && weekMinute <= ai.End) {
                            if (!toIsClose) {
                                return ai;
                            }
                            flag = true;
                            if (ai.IsClose) {
                                return ai;
                            }
                        }
                    }
                    else if (ai.IsClose) {
                        return ai;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Picks the first region, in array order, whose Start is at or after the week minute and
        /// whose End is later. It returns that Start in the same week with seconds zeroed; the
        /// array is scanned as given, not sorted.
        /// </summary>
        public DateTime GetNextOpenTime(DateTime time) {
            Region region = null;
            int weekMinute = DateTimeKit.ToWeekMinute(time);
            if (Regions_ != null) {
                bool found = false;
                foreach (var ai in Regions_) {
                    if (!found && weekMinute <= ai.Start && weekMinute < ai.End) {
                        region = ai;
                        break;
                    }
                }
            }

            // When no region starts later this week, the first region's Start is used in the week
            // of time plus four days. For Saturday 23:00 (minute 9960) and a first region starting
            // Monday 08:45 (minute 1965), time plus four days is Wednesday, so the result is the
            // following Monday 08:45:00.
            if (region == null) {
                region = Regions_[0];//never is null
                return DateTimeKit.AdjustWeekMinute(time.AddDays(4), region.Start);
            }
            return DateTimeKit.AdjustWeekMinute(time, region.Start);
        }

        public DateTime AdjustInSession(
                            IxteTo.DataFeeds.Resolution resl
                            , DateTime dateTime
                            , out StateEnum se) {

            // se reports the state of the original minute: SE_OPENING inside a session, SE_CLOSED
            // at a close or up to 65 minutes after one that it docks to, and SE_NOOPEN otherwise.
            int weekMinute = DateTimeKit.ToWeekMinute(dateTime);
            se = StateMapping_[weekMinute];
            int adjust = DockMapping_[weekMinute];
            DateTime result = dateTime;
            // A minute outside every session docks to a session boundary, and moving there zeroes
            // the seconds.
            if (weekMinute != adjust)
            {//將時間改到可用的時間內(如星期日某時調整為週一開市時間、調整時分秒都是0)
                result = DateTimeKit.AdjustWeekMinute(dateTime, adjust);
            }

            //已經收市的話，倒退一 msec
            if (StateMapping_[adjust] == StateEnum.SE_CLOSED) {
                result = DateTimeKit.AdjustWeekMinute(dateTime, adjust);
                result = result.AddMilliseconds(-1);
            }


            switch (resl) {
                case IxteTo.DataFeeds.Resolution.eR_MINUTE:
                case IxteTo.DataFeeds.Resolution.eR_DAY:  //分K線、天K線開盤的判別
                    foreach (var ai in Regions_) {
                        // For minute and day bars, a result whose dock minute is a region's
                        // opening minute gets one more second; a Sunday evening time docked to a
                        // Monday 08:45 open becomes 08:45:01.
                        if (ai.Start == adjust) //開盤
                        {
                            result = result.AddSeconds(1); //開盤 秒數加上1sec
                            break;
                        }
                    }
                    break;
                case IxteTo.DataFeeds.Resolution.eR_TICK:
                    break;
                case IxteTo.DataFeeds.Resolution.eR_HOUR:
                    break;
                case IxteTo.DataFeeds.Resolution.eR_SECOND:
                    break;
            }

            return result;
        }

        public void AdjustStartFinish(
                           ref DateTime start,
                           int start_forward_buffer,
                           ref DateTime end,
                           int end_backward_buffer) {
            // Moves start earlier, by up to start_forward_buffer minutes, while the earlier
            // minutes dock to the same minute as start. Minutes inside a session dock to
            // themselves, so only a start at an opening minute or in the gap before one moves. A
            // start at an 08:45 open with buffer 15 becomes 08:30:00 if 08:30–08:44 dock to 08:45.
            // Minutes before Sunday 00:00 are skipped.
            if (start_forward_buffer > 0) {
                int weekMinute = DateTimeKit.ToWeekMinute(start);
                int nv = -1;
                for (int i = 1; i <= start_forward_buffer; ++i) {
                    int newMinute = weekMinute - i;
                    if (newMinute >= 0) {
                        if (DockMapping_[newMinute] != DockMapping_[weekMinute]) {
                            break;
                        }
                        nv = newMinute;
                    }
                }
                if (nv != -1) {
                    start = DateTimeKit.AdjustWeekMinute(start, nv);
                }
            }
            // Does the same for end in the other direction: it moves later while the following
            // minutes share end's dock minute. An end at a 13:45 close with buffer 15 can become
            // 14:00:00, and the week's last minute is not passed.
            if (end_backward_buffer > 0) {
                int weekMinute = DateTimeKit.ToWeekMinute(end);
                int nv = -1;
                for (int i = 1; i <= end_backward_buffer; ++i) {
                    int newMinute = weekMinute + i;
                    if (newMinute < DockMapping_.Length) {
                        if (DockMapping_[newMinute] != DockMapping_[weekMinute]) {
                            break;
                        }
                        nv = newMinute;
                    }
                }
                if (nv != -1) {
                    end = DateTimeKit.AdjustWeekMinute(end, nv);
                }
            }
        }

        /// <summary>
        /// A probe that walks from a region boundary (Value) one minute per round in direction
        /// Step, claiming unmapped minutes for that boundary.
        /// </summary>
        private class seeker {
            public seeker(int value, int step) {
                this.Value = value;
                this.Index = value;
                this.Step = step;
            }
            public int Value { get; private set; } //對應到的時間
            public int Step { get; private set; } //Index遞增或遞減
            public int Index; //每次的判別指數
        }

        private void MakeDockMapping() {
            // 10080 is the number of minutes in a week (7 × 1440); both tables are indexed by week
            // minute.
            DockMapping_ = new int[10080];
            StateMapping_ = new StateEnum[10080];
            for (int i = 0; i < DockMapping_.Length; ++i) {
                //預設為未對應
                DockMapping_[i] = -1;
                StateMapping_[i] = StateEnum.SE_NULL;
            }
            List<seeker> List_seeker = new List<seeker>();

            foreach (var ai in Regions_) {
                int open = ai.Start;
                int close = ai.End;
                // A region whose End comes before its Start wraps past Saturday night, so its
                // minutes are marked modulo 10080.
                if (open > close) {
                    close += 10080;
                }
                // Session minutes dock to themselves and are SE_OPENING, except the End minute,
                // which is SE_CLOSED.
                for (int i = open; i <= close; ++i) {
                    DockMapping_[i % 10080] = i % 10080;
                    StateMapping_[i % 10080] = StateEnum.SE_OPENING;
                    if (i == close) {
                        StateMapping_[i % 10080] = StateEnum.SE_CLOSED;
                    }
                }
                // Each region sends one probe backward from its Start and one forward from its End
                // to fill the gaps between sessions.
                List_seeker.Add(new seeker(ai.Start, -1));
                List_seeker.Add(new seeker(ai.End, +1));
            }

            List<int> RemovedList = new List<int>();

            // All probes advance one minute per round, so each gap is split by distance between
            // the boundaries on either side. A probe stops when it leaves the week or meets a
            // claimed minute. With an End at 1740 and the next Start at 1800, minutes 1741–1770
            // dock to 1740 and 1771–1799 to 1800: when regions are listed in order, the End probe
            // comes first in the list and claims 1770.
            while (List_seeker.Count > 0) {
                int i = 0;
                foreach (var ai in List_seeker) {
                    ai.Index += ai.Step;
                    if (ai.Index < 0 || ai.Index >= 10080) {
                        RemovedList.Add(i);
                    }
                    else {
                        if (DockMapping_[ai.Index] != -1) {
                            RemovedList.Add(i);
                        }
                        else {
                            DockMapping_[ai.Index] = ai.Value;

                            // Minutes after a close are SE_CLOSED for up to 65 minutes and
                            // SE_NOOPEN beyond that; minutes reached from a Start are SE_NOOPEN.
                            if (ai.Step > 0) {
                                if (ai.Index - ai.Value <= 65) {
                                    StateMapping_[ai.Index] = StateEnum.SE_CLOSED;
                                }
                                else {
                                    this.StateMapping_[ai.Index] = StateEnum.SE_NOOPEN;
                                }
                            }
                            else {
                                this.StateMapping_[ai.Index] = StateEnum.SE_NOOPEN;
                            }
                        }
                    }
                    ++i;
                }
                // Indices were collected in ascending order, so removing from the last one first
                // keeps the others valid.
                if (RemovedList.Count > 0) {
                    for (int j = RemovedList.Count - 1; j >= 0; --j) {
                        List_seeker.RemoveAt(RemovedList[j]);
                    }
                    RemovedList.Clear();
                }
            }

        }

        private StateEnum[] StateMapping_;

        /// <summary>
        /// Indexed by day of the week with Sunday first, matching the week minutes used here.
        /// </summary>
        private string[] week_name = {"日","一","二","三","四","五","六"}; 

        private string toString_;



        /// <summary>
        /// Builds the ToString text once. Each session is a bracketed group of HHmm-HHmm spans
        /// joined by ";" and closed at the region whose IsClose is set. The day name is written at
        /// the start of each group and again only when the day changes. For Week24h7d the text
        /// begins "[日0000-2359][一0000-2359]".
        /// </summary>
        private void MaketoString() {
            StringBuilder sb = new StringBuilder(256);
            bool hasstart = false;
            int lastday = -1;
            for (int i = 0; i < Regions_.Length; ++i) {
                Region region = Regions_[i];
                if (!hasstart) {
                    hasstart = true;
                    sb.Append("[");
                }
                int firstday = region.Start / 1440 ;
                if (firstday != lastday) {
                    lastday = firstday;
                    sb.Append(week_name[firstday]);
                }
                int remain = region.Start - firstday * 1440;
                sb.AppendFormat("{0:D2}{1:D2}-", remain / 60, remain % 60);

                firstday = region.End / 1440;
                if (firstday != lastday) {
                    lastday = firstday;
                    sb.Append(week_name[firstday]);
                }
                remain = region.End - firstday * 1440;
                sb.AppendFormat("{0:D2}{1:D2}", remain / 60, remain % 60);
                if (region.IsClose) {
                    sb.Append("]");
                    hasstart = false;
                    lastday = -1;
                }
                else {
                    sb.Append(";");
                }
            }
            this.toString_ = sb.ToString();
        }
        /// <summary>
        /// 顯示交易時段說明
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            return this.toString_;
        }
    }
}
