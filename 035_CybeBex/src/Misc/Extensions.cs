/*
 * Extension helpers for classifying and sizing bar resolutions, locating trading sessions by
 * weekday and time, shading and inverting colors, and comparing dates and prices. The session
 * helpers build on each other: IndexOfSessionForDate scans a session list and uses StartOfSession
 * and EndOfSession to test whether a moment falls inside each session, and SessionForDate turns
 * that index into the session or null. The color helpers stand apart: Gradient scales each channel
 * through correct, and Invert XORs the packed color with a mask from GetInvertMask.
 */
using System;
using ATCenterProxy.interop;
using System.Drawing;

namespace PowerLanguage
{
    public static class Extensions
    {
        /// <summary>
        /// True only for a tick resolution of size 1; a 10-tick resolution gives false.
        /// </summary>
        public static bool IsOneTick(this Resolution _this)
        {
            return EResolution.Tick == _this.Type && 1 == _this.Size;
        }

        /// <summary>
        /// Tick, and any type not listed here, returns false.
        /// </summary>
        public static bool IsTimeBased(this Resolution _this)
        {
            switch (_this.Type)
            {
                case EResolution.Minute:
                case EResolution.Hour:
                case EResolution.Day:
                case EResolution.Week:
                case EResolution.Month:
                case EResolution.Year:
                case EResolution.Second:
                case EResolution.Quarter:
                    {
                        return true;
                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// Same as IsTimeBased, minus Minute, Hour and Second.
        /// </summary>
        public static bool IsDayOrHigher(this Resolution _this)
        {
            switch (_this.Type)
            {
                case EResolution.Day:
                case EResolution.Week:
                case EResolution.Month:
                case EResolution.Year:
                case EResolution.Quarter:
                    {
                        return true;
                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// Calendar units use fixed lengths: a month is 30 days, a quarter 91 and a year 365. So
        /// Size 2 with Month gives 60 days whatever the calendar says. Unlisted types yield
        /// TimeSpan.Zero.
        /// </summary>
        public static TimeSpan Duration(this Resolution _this)
        {
            switch (_this.Type)
            {
                case EResolution.Minute:
                    return TimeSpan.FromMinutes(_this.Size);
                case EResolution.Hour:
                    return TimeSpan.FromHours(_this.Size);
                case EResolution.Day:
                    return TimeSpan.FromDays(_this.Size);
                case EResolution.Week:
                    return TimeSpan.FromDays(7*_this.Size);
                case EResolution.Month:
                    return TimeSpan.FromDays(30*_this.Size);
                case EResolution.Year:
                    return TimeSpan.FromDays(365*_this.Size);
                case EResolution.Second:
                    return TimeSpan.FromSeconds(_this.Size);
                case EResolution.Quarter:
                    return TimeSpan.FromDays(91*_this.Size);
                default:
                    return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Decides from the weekday of _dt alone. On the start day, the start is that date plus
        /// StartTime. On the end day of a session that starts on a different day, the start is
        /// taken one day earlier: for a session from Sunday 17:00 to Monday 16:00, Monday 10:00
        /// gives Sunday 17:00. Any other weekday throws. StartDay is tested first, so a single-day
        /// session is answered by the first branch.
        /// </summary>
        public static DateTime StartOfSession(this SessionObject _sess, DateTime _dt)
        {
            if (_sess.StartDay == _dt.DayOfWeek)
            {
                return _dt.Date + _sess.StartTime;
            }
            else if (_sess.EndDay == _dt.DayOfWeek)
            {
                var res = _dt.Date;
                if (_sess.StartDay != _sess.EndDay)
                {
                    res = res.AddDays(-1);
                }
                return res + _sess.StartTime;
            }
            throw new ApplicationException("StartOfSession: Wrong session for date");
        }

        /// <summary>
        /// Получить время, соответствующее концу сессии для указанного времени
        /// </summary>
        public static DateTime EndOfSession(this SessionObject _sess, DateTime _dt)
        {
            // Mirrors StartOfSession with the end day tested first. On the start day of a two-day
            // session, the end is the next day plus EndTime: in the session above, Sunday 18:00
            // gives Monday 16:00. Other weekdays throw.
            if (_sess.EndDay == _dt.DayOfWeek)
            {
                return _dt.Date + _sess.EndTime;
            }
            else if (_sess.StartDay == _dt.DayOfWeek)
            {
                var res = _dt.Date;
                if (_sess.StartDay != _sess.EndDay)
                {
                    res = res.AddDays(1);
                }
                return res + _sess.EndTime;
            }
            throw new ApplicationException("EndOfSession: Wrong session for date");
        }

        /// <summary>
        /// Returns null when no session contains _dt.
        /// </summary>
        public static SessionObject SessionForDate(this IROList<SessionObject> _this, DateTime _dt)
        {
            int index = IndexOfSessionForDate(_this, _dt);
            if (0 <= index)
            {
                return _this[index];
            }
            return null;
        }
        /// <summary>
        /// Получить индекс сессии для даты
        /// </summary>
        /// <returns>Неотрицательное число, если все нормально, иначе отрицательное число</returns>
        public static int IndexOfSessionForDate(this IROList<SessionObject> _this, DateTime _dt)
        {
            var col = _this;
            // A linear scan that returns the first match, so when sessions overlap the earlier
            // list entry wins.
            for (int ix = 0; ix < col.Count;++ix)
            {
                var sess = col[ix];
                // The weekday filter must come first, because StartOfSession and EndOfSession
                // throw for any other weekday.
                if (sess.StartDay == _dt.DayOfWeek || sess.EndDay == _dt.DayOfWeek)
                {
                    // Both bounds are inclusive, so a moment exactly at a session's start or end
                    // belongs to that session.
                    if (sess.StartOfSession(_dt) <= _dt && sess.EndOfSession(_dt) >= _dt)
                    {
                        return ix;
                    }
                }
            }
            // Returned both when nothing matches and for an empty list.
            return -1;
        }

        /// <summary>
        /// Получить сколько времени прошло с момента окончания сессии
        /// </summary>
        public static TimeSpan EndOffsetToPast(this SessionObject _sess, DateTime _dt)
        {
            // DayOfWeek runs from Sunday 0 to Saturday 6, so diff becomes the number of days back
            // to the latest EndDay, from 0 to 6. A Wednesday (3) with EndDay Monday (1) gives 2;
            // with EndDay Friday (5) it gives -2, wrapped to 5.
            int diff = (int)_dt.DayOfWeek - (int)_sess.EndDay;
            if (0 > diff)
                diff += 7;
            var time = _dt.Date.AddDays(-diff);
            time += _sess.EndTime;
            // On the end day itself diff is 0, so a moment before EndTime gives a negative span
            // rather than counting from the previous week.
            return _dt - time;
        }

        /// <summary>
        /// Получить сколько времени прошло с момента начала сессии
        /// </summary>
        public static TimeSpan BeginOffsetToPast(this SessionObject _sess, DateTime _dt)
        {
            // Same calculation as EndOffsetToPast, measured against StartDay and StartTime.
            int diff = (int)_dt.DayOfWeek - (int)_sess.StartDay;
            if (0 > diff)
                diff += 7;
            var time = _dt.Date.AddDays(-diff);
            time += _sess.StartTime;
            return _dt - time;
        }

        /// <summary>
        /// Reads index Count - 1, so the collection must hold at least one bar.
        /// </summary>
        public static Bar Last(this IDrawSymbolBars _this)
        {
            return _this[_this.Count - 1];
        }

        /// <summary>
        /// Рассчитать скорректированное значения компонента цвета.
        /// Настройки для градиента приняты фиксированными
        /// </summary>
        /// <param name="_src">исходный компонент цвета</param>
        /// <param name="_coeff">коэффициент (0..1) шага градиента</param>
        /// <returns>скорректированное значение компонента цвета</returns>
        private static byte correct(byte _src, float _coeff)
        {
            // The factor runs from 1/3 at coefficient 0 to 1 at coefficient 1, and the cast
            // truncates: 255 at 0.5 gives 255 * 0.6666667 = 170.
            return (byte)(_src * (0.33333334f + 0.6666667f * _coeff));
        }

        /// <summary>
        /// Рассчитать цвет элемента с индексом curItem из maxItems элементов на основе цвета _src
        /// </summary>
        /// <param name="_src">Исходный цвет</param>
        /// <param name="curItem">Индекс элемента (начиная с 0)</param>
        /// <param name="maxItems">Максимальное количество элементов</param>
        /// <returns>Рассчитанный цвет для указанного индекса</returns>
        public static Color Gradient(this Color _src, float curItem, float maxItems)
        {
            // Because curItem stays below maxItems, the last item never reaches full brightness.
            // Item 3 of 4 gives coefficient 0.75 and a factor of about 0.83, while item 0 gives
            // one third.
            float coeff = curItem / maxItems;
            return Color.FromArgb(_src.A, correct(_src.R, coeff), correct(_src.G, coeff), correct(_src.B, coeff));
        }

        /// <summary>
        /// Channels within 20 of 128 (108 to 148) get mask 128, which flips only the top bit, so
        /// mid grey moves far away instead of landing next to itself: 130 XOR 255 is 125, but 130
        /// XOR 128 is 2. Other channels get 0xFF, a full inversion. The alpha mask is ~A, so the
        /// inverted color always has alpha 255.
        /// </summary>
        private static int GetInvertMask(Color Color)
        {
            return Color.FromArgb(
                (byte)~Color.A,
                (Math.Abs((int)Color.R - (int)128) < 21) ? (int)128 : (int)0xff,
                (Math.Abs((int)Color.G - (int)128) < 21) ? (int)128 : (int)0xff,
                (Math.Abs((int)Color.B - (int)128) < 21) ? (int)128 : (int)0xff).ToArgb();
        }

        /// <summary>
        /// Инвертировать цвет
        /// </summary>
        /// <param name="_this">Цвет</param>
        /// <returns>Результат инвертирования цвета</returns>
        public static Color Invert(this Color _this)
        {
            // ToArgb packs A, R, G and B into one int, so a single XOR applies each channel's
            // mask.
            return Color.FromArgb(_this.ToArgb() ^ GetInvertMask(_this));
        }

        /// <summary>
        /// Получим минимальное время
        /// </summary>
        /// <param name="_1">DateTime1</param>
        /// <param name="_2">DateTime2</param>
        public static DateTime Min(DateTime _1, DateTime _2)
        {
            // When both values are equal the second argument is returned; Max behaves the same
            // way.
            return (_1 < _2) ? _1 : _2;
        }

        /// <summary>
        /// Получим максимальное время
        /// </summary>
        /// <param name="_1">DateTime1</param>
        /// <param name="_2">DateTime2</param>
        public static DateTime Max(DateTime _1, DateTime _2)
        {
            return (_1 > _2) ? _1 : _2;
        }

        /// <summary>
        /// Получим разницу во времени
        /// </summary>
        /// <param name="_this">Интервал [DateTime_1, DateTime_2]</param>
        public static TimeSpan Length(this Pair<DateTime, DateTime> _this)
        {
            // Negative when Second comes before First; the pair's order is not checked.
            return _this.Second - _this.First;
        }

        /// <summary>
        /// Сравнить с учётом шага цены (PriceMinMove)
        /// </summary>
        public static bool IsEqual(this PriceCtx _this, double _1, double _2)
        {
            // Both values are wrapped with the same context, so the result follows Price's
            // equality for that context.
            return new Price(_1, _this).Equals(new Price(_2, _this));
        }

        /// <summary>
        /// Сравнить с учётом шага цены (PriceMinMove)
        /// </summary>
        public static int CompareTo(this PriceCtx _this, double _1, double _2)
        {
            // Returns Price.CompareTo's result, with both values taken under one context as in
            // IsEqual.
            return new Price(_1, _this).CompareTo(new Price(_2, _this));
        }
    }
}
