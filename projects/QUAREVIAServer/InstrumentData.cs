// BRILEREXClass's own per-contract and per-session records (missing from the first commit; members as its files use them).
using System;
using System.Collections.Generic;
using WebAPI_1;

namespace BRILEREX
{
    /// <summary>A resolved contract: its metadata, day values, best bid/ask, last trade and the book.</summary>
    public class InstrumentData
    {
        public ContractMetadata Metadata;
        public MarketValues StaticData;
        public Quote BAsk;
        public Quote BBid;
        public Quote LastTrade;
        public List<Quote> DomAsks = new List<Quote>();   // descending prices, best ask last
        public List<Quote> DomBids = new List<Quote>();   // descending prices, best bid first
    }

    [Flags]
    public enum TradingSubscriptionStatus
    {
        None                  = 0,
        OrdersCompleted       = 1,
        PositionsCompleted    = 2,
        CollateralCoCompleted = 4
    }

    /// <summary>Trading state of the session: accounts, trade subscription, positions, last statement balances.</summary>
    public class TradingData
    {
        public AccountsReport AccountData;
        public TradingSubscriptionStatus TRSubscriptionStatus;
        public bool TradeUpdatesSubscribed;
        public Dictionary<int, Dictionary<string, PositionStatus>> PositionsByAccounts = new Dictionary<int, Dictionary<string, PositionStatus>>();
        public Dictionary<uint, ContractMetadata> PositionsContractInfo = new Dictionary<uint, ContractMetadata>();
        public LastStatementBalancesReport LastStatementBalanceInfo;
    }

    /// <summary>An order the plug-in placed: its contract and the order parameters it was sent with.</summary>
    public struct SOrderInfo
    {
        public string m_strContract;
        public TORLAFENOrderParams m_OrderParams;

        public SOrderInfo(string strContract)
        {
            m_strContract = strContract;
            m_OrderParams = new TORLAFENOrderParams();
        }

        public SOrderInfo(string strContract, TORLAFENOrderParams OrderParams)
        {
            m_strContract = strContract;
            m_OrderParams = OrderParams;
        }
    }
}
