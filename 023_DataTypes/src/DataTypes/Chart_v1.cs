/*
 * Holds OHLC chart bars with separate bid, ask and plain prices. Bars reach a HistoryCallback as
 * an array, with a request status, or sit in the Data array of an update or snapshot wrapper. Each
 * bar picks its price side through an integer field code, and a Time before 1951 marks it as
 * empty.
 */
using System;

namespace RestApi20.DataTypes
{
    /// <summary>
    /// A callback receives a request id, the bars (as an array) and the status of the request.
    /// </summary>
    [Serializable]
    public delegate void HistoryCallback(Int32 id, ChartRec_v1[] ht, EHistoryRequestStatus status);
    public enum EHistoryRequestStatus
    {
        Complete = 1,
        Aborted = 2,
        AsyncCompleted = 3,
        /// <summary>
        /// HistoryOK and RequestAsyncCompleted are aliases sharing the values 1 and 3, so a switch
        /// cannot list an alias next to its target; RequestPending is the only extra value.
        /// </summary>
        HistoryOK = Complete, RequestAsyncCompleted = AsyncCompleted, RequestPending = 4
    };
    /// <summary>
    /// Open, High, Low, Close and Volume are public fields while the bid and ask prices are
    /// properties; Clone copies both kinds by hand, so a new member must be added there as well.
    /// </summary>
    public class ChartRec_v1 : ICloneable
    {
        public double Close;
        public double High;
        /// <summary>
        /// These codes choose the side read by _Open, _High, _Low and Last. TRADE_FIELD has no case
        /// of its own, so it falls to the default branch like any other unknown code.
        /// </summary>
        public const Int32 ASK_FIELD = 202;
        public const Int32 BID_FIELD = 200;
        public const Int32 TRADE_FIELD = 201;

        public double CloseAsk { get; set; }
        public double CloseBid { get; set; }
        public double HighAsk { get; set; }
        public double HighBid { get; set; }
        public double LowAsk { get; set; }
        public double LowBid { get; set; }
        public double Low;
        public double OpenAsk { get; set; }
        public double OpenBid { get; set; }
        public double Open;
        public DateTime Time { get; set; }
        public Int64 Volume;

        /// <summary>
        /// For the default branch with Open equal to exactly 0.0, the result is the bid/ask
        /// midpoint. For example OpenAsk 1.2002 and OpenBid 1.2000 give 1.2001. A real zero Open is
        /// treated the same way.
        /// </summary>
        public double _Open(Int32 field)
        {
            switch (field)
            {
                case BID_FIELD:
                    return OpenBid;
                case ASK_FIELD:
                    return OpenAsk;
                default:
                    {
                        if (0.0 == Open)
                        {
                            return 0.5 * (OpenAsk + OpenBid);
                        }
                        else
                        {
                            return Open;
                        }
                    }
            }            
        }
        /// <summary>
        /// Works like _Open on the high prices: a zero High falls back to the midpoint of HighAsk
        /// and HighBid.
        /// </summary>
        public double _High(Int32 field)
        {
            switch (field)
            {
                case BID_FIELD:
                    return HighBid;
                case ASK_FIELD:
                    return HighAsk;
                default:
                    {
                        if (0.0 == High)
                        {
                            return 0.5 * (HighAsk + HighBid);
                        }
                        else
                        {
                            return High;
                        }
                    }
            }
        }
        /// <summary>
        /// Works like _Open on the low prices: a zero Low falls back to the midpoint of LowAsk and
        /// LowBid.
        /// </summary>
        public double _Low(Int32 field)
        {
            switch (field)
            {
                case BID_FIELD:
                    return LowBid;
                case ASK_FIELD:
                    return LowAsk;
                default:
                    {
                        if (0.0 == Low)
                        {
                            return 0.5 * (LowAsk + LowBid);
                        }
                        else
                        {
                            return Low;
                        }
                    }
            }
        }
        /// <summary>
        /// Returns the closing price by the same rules, using Close, CloseAsk and CloseBid.
        /// </summary>
        public double Last(Int32 field)
        {
            switch (field)
            {
                case BID_FIELD:
                    return CloseBid;
                case ASK_FIELD:
                    return CloseAsk;
                default:
                    {
                        if (0.0 == Close)
                        {
                            return 0.5 * (CloseAsk + CloseBid);
                        }
                        else
                        {
                            return Close;
                        }
                    }
            }
        }

        /// <summary>
        /// A new bar has default(DateTime), year 1, so it reports false until Time is set to a year
        /// after 1950.
        /// </summary>
        public bool IsInited()
        {
            return Time.Year > 1950;
        }

        /// <summary>
        /// Only Time is changed. 1910 fails the IsInited test, but all prices and Volume keep their
        /// old values.
        /// </summary>
        public void Reset()
        {
            Time = new DateTime(1910,1,1);
        }

        /// <summary>
        /// Every member is a double, Int64 or DateTime, so the copy shares no state with the
        /// source. Rebuilding Time from Ticks keeps the instant, but the new value's Kind is
        /// Unspecified.
        /// </summary>
        public Object Clone()
        {
            return new ChartRec_v1
            {
                Open = this.Open,
                Close = this.Close,
                High = this.High,
                Low = this.Low,
                Volume = this.Volume,
                CloseAsk = this.CloseAsk,
                CloseBid = this.CloseBid,
                HighAsk = this.HighAsk,
                HighBid = this.HighBid,
                LowAsk = this.LowAsk,
                LowBid = this.LowBid,
                OpenAsk = this.OpenAsk,
                OpenBid = this.OpenBid,
                Time = new DateTime(Time.Ticks)
            };
        }
    }

    /// <summary>
    /// Has the same shape as ChartSnapshot_v1, a bare Data array of bars, but is a separate type.
    /// </summary>
    public class ChartUpdate_v1
    {
        public ChartRec_v1 [] Data { get; set; }
    }

    public class ChartSnapshot_v1
    {
        public ChartRec_v1[] Data { get; set; }
    }


    /// <summary>
    /// Pairs a reference id with a snapshot; reading the bars takes Snapshot.Data, and either level
    /// can be null.
    /// </summary>
    public class ChartRT_v1
    {
        public string ReferenceId { get; set; }
        public ChartSnapshot_v1 Snapshot { get; set; }
    }
}
