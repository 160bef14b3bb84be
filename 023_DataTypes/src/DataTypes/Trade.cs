/*
 * Defines trade records: a full trade, a summary with the same members, and the parts that open,
 * reduce or recalculate a trade. TradeData_v2 pairs one trade with the last transaction id. Trade
 * ids are int and lists of closing transaction ids are List<int>, while lastTransactionID is an
 * Int64.
 */
using System;
using System.Collections.Generic;

namespace RestApi20.DataTypes
{
    /// <summary>
    /// The member list matches TradeSummary_v2 member for member, but the two are unrelated types
    /// with no conversion, so moving data between them means copying each member.
    /// </summary>
    public class Trade_v2
    {
        public int id { get; set; }

        public string instrument { get; set; }

        public double price { get; set; }

        public DateTime openTime { get; set; }

        public string state { get; set; }

        public int initialUnits { get; set; }

        public int currentUnits { get; set; }

        public double realizedPL { get; set; }

        public double unrealizedPL { get; set; }

        public double averageClosePrice { get; set; }

        /// <summary>
        /// closingTransactionIDs is null until assigned; nothing here creates the list.
        /// </summary>
        public List<int> closingTransactionIDs { get; set; }

        public double financing { get; set; }

        /// <summary>
        /// closeTime is a non-nullable DateTime, so an unset value reads as default(DateTime)
        /// rather than null.
        /// </summary>
        public DateTime closeTime { get; set; }

        public ClientExtensions_v2 clientExtensions { get; set; }
    }

    public class TradeData_v2
    {
        public Trade_v2 trade { get; set; }

        /// <summary>
        /// Int64, while the trade ids in these records are int.
        /// </summary>
        public Int64 lastTransactionID { get; set; }
    }

    /// <summary>
    /// Holds only the trade id, units and client extensions, with no prices or profit figures.
    /// </summary>
    public class TradeOpen_v2
    {
        public int tradeID { get; set; }
        public int units { get; set; }
        public ClientExtensions_v2 clientExtensions { get; set; }
    }

    /// <summary>
    /// Besides the id and units, this also carries the realized profit or loss and the financing
    /// amount.
    /// </summary>
    public class TradeReduce_v2
    {
        public int tradeID { get; set; }
        public int units { get; set; }
        public double realizedPL { get; set; }
        public double financing { get; set; }
    }

    /// <summary>
    /// Has the same members as Trade_v2. A change to one is not reflected in the other.
    /// </summary>
    public class TradeSummary_v2
    {
        public int id { get; set; }

        public string instrument { get; set; }

        public double price { get; set; }

        public DateTime openTime { get; set; }

        public string state { get; set; }

        public int initialUnits { get; set; }

        public int currentUnits { get; set; }

        public double realizedPL { get; set; }

        public double unrealizedPL { get; set; }

        public double averageClosePrice { get; set; }

        public List<int> closingTransactionIDs { get; set; }

        public double financing { get; set; }

        public DateTime closeTime { get; set; }

        public ClientExtensions_v2 clientExtensions { get; set; }
    }

    /// <summary>
    /// Holds only an id and an unrealized profit or loss figure.
    /// </summary>
    public class CalculatedTradeState_v2 
    {
        public int id { get; set; }
        public double unrealizedPL { get; set; }
    }
}
