/*
 * Describes exchanges with country, currency, ids, time zone data and trading sessions. A list
 * holds them in a Data array with a __next string beside it. Session start and end times are kept
 * as unparsed strings.
 */
using System;

namespace RestApi20.DataTypes
{
    public class SessionInfo_v1
    {
        public string EndTime { get; set; }
        public string StartTime { get; set; }
        public string State { get; set; }
    }
    public class ExchangeInfo_v1
    {
        public string CountryCode { get; set; }
        public string Currency { get; set; }
        public string ExchangeId { get; set; }
        public string Mic { get; set; }
        public string Name { get; set; }
        public Int64 TimeZone { get; set; }
        public Int64 TimeZoneId { get; set; }
        /// <summary>
        /// TimeZoneOffset is a string, while TimeZone and TimeZoneId are Int64 values.
        /// </summary>
        public string TimeZoneOffset { get; set; }
        public string TimeZoneAbbreviation { get; set; }
        public SessionInfo_v1[] ExchangeSessions { get; set; }
        public bool AllDay { get; set; }
        public string PriceSourceName { get; set; }
    }

    public class ExchangeList_v1
    {
        public ExchangeInfo_v1[] Data { get; set; }
        /// <summary>
        /// __next is a public field, not a property, unlike Data.
        /// </summary>
        public string __next;
    }
}
