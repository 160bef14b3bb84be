/*
 * DataRequest describes which span of data to fetch, in one of three forms chosen by RequestType:
 * an explicit From–To range, a number of days back from To, or a number of bars back from To. The
 * static Create methods fill the fields for each form. Value equality over all five fields lets
 * two requests be compared or used as keys.
 */
using System;

namespace PowerLanguage
{
    public struct DataRequest : IEquatable<DataRequest>
    {
        public DataRequestType RequestType;
        public int Count;
        public DateTime From;
        public DateTime To;
        public bool ToAlwaysIsNow;

        public bool Equals(DataRequest other)
        {
            return RequestType.Equals(other.RequestType) && Count == other.Count && From.Equals(other.From) && To.Equals(other.To) && ToAlwaysIsNow.Equals(other.ToAlwaysIsNow);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is DataRequest && Equals((DataRequest) obj);
        }

        /// <summary>
        /// Multiplies by 397 and XORs each field in the same order that Equals compares them, so
        /// equal requests always get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = RequestType.GetHashCode();
            hashCode = (hashCode*397) ^ Count;
            hashCode = (hashCode*397) ^ From.GetHashCode();
            hashCode = (hashCode*397) ^ To.GetHashCode();
            hashCode = (hashCode*397) ^ ToAlwaysIsNow.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(DataRequest left, DataRequest right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(DataRequest left, DataRequest right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// A range request stores Count as 0, and the count-based forms set From to
        /// DateTime.MinValue, so in those forms only To marks the span.
        /// </summary>
        public static DataRequest CreateFromTo(DateTime _from, DateTime _to)
        {
            return new DataRequest(_to, 0, DataRequestType.FromTo, _from);
        }
        public static DataRequest CreateDaysBack(DateTime _to, int _days)
        {
            return new DataRequest(_to, _days, DataRequestType.DaysBack, DateTime.MinValue);
        }
        public static DataRequest CreateBarsBack(DateTime _to, int _bars)
        {
            return new DataRequest(_to, _bars, DataRequestType.BarsBack, DateTime.MinValue);
        }

        /// <summary>
        /// To comes first and From last. Every constructor call sets ToAlwaysIsNow to true; only a
        /// later write to the public field makes it false.
        /// </summary>
        public DataRequest(DateTime to, int count, DataRequestType requestType, DateTime from)
        {
            To = to;
            Count = count;
            RequestType = requestType;
            From = from;
            ToAlwaysIsNow = true;
        }
    }
}
