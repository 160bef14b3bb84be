/*
 * Immutable value describing a trading session window by start and end weekday and time of day,
 * plus an end-of-session flag. Equality and hashing cover all five values, so two sessions built
 * separately from the same values compare equal. The numeric constructor converts weekday numbers
 * and OLE Automation time values before storing them.
 */
using System;

namespace PowerLanguage
{
    public class SessionObject
    {
        public DayOfWeek StartDay { get; private set; }
        public DayOfWeek EndDay { get; private set; }
        public TimeSpan StartTime { get; private set; }
        public TimeSpan EndTime { get; private set; }
        public bool EndOfSession { get; private set; }

        #region Equality members

        protected bool Equals(SessionObject other)
        {
            return StartDay == other.StartDay && EndDay == other.EndDay && StartTime.Equals(other.StartTime) && EndTime.Equals(other.EndTime) && EndOfSession.Equals(other.EndOfSession);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires exactly the same runtime type, so an instance of a derived type never
            // equals a plain SessionObject.
            if (obj.GetType() != GetType()) return false;
            return Equals((SessionObject) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (int) StartDay;
                hashCode = (hashCode*397) ^ (int) EndDay;
                hashCode = (hashCode*397) ^ StartTime.GetHashCode();
                hashCode = (hashCode*397) ^ EndTime.GetHashCode();
                hashCode = (hashCode*397) ^ EndOfSession.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// object.Equals handles null on either side before calling the override, so null == null
        /// is true and comparing with null does not throw.
        /// </summary>
        public static bool operator ==(SessionObject left, SessionObject right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(SessionObject left, SessionObject right)
        {
            return !Equals(left, right);
        }
        #endregion
        public SessionObject(DayOfWeek startDay, DayOfWeek endDay, TimeSpan startTime, TimeSpan endTime, bool seok)
        {
            StartDay = startDay;
            EndDay = endDay;
            StartTime = startTime;
            EndTime = endTime;
            EndOfSession = seok;
        }

        /// <summary>
        /// Weekday 0 maps to Sunday; each time is an OLE Automation date whose fractional part
        /// gives the time of day, so 0.5 becomes 12:00 and 1.25 becomes 06:00, with the whole-day
        /// part dropped.
        /// </summary>
        public SessionObject(int startDay, int endDay, double startTime, double endTime, bool seok):this((DayOfWeek)startDay, (DayOfWeek) endDay, DateTime.FromOADate(startTime).TimeOfDay, DateTime.FromOADate(endTime).TimeOfDay, seok)
        {
            
        }
    }
}
