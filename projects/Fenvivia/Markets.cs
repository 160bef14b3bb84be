using System;
using System.Collections.Generic;
using Fenvivia;

namespace Fenvivia
{
    /// <summary>A market an account can trade (its AccMarket flag).</summary>
    public class AccMarketRec
    {
        public AccMarketRec(string name, AccMarket accMarket) { Name = name; AccMarket = accMarket; }
        public string Name { get; private set; }
        public AccMarket AccMarket { get; private set; }
    }

    /// <summary>A market of symbols and the account markets allowed to trade it.</summary>
    public class SymbolMarket
    {
        public SymbolMarket(string name, AccMarket accMarkets, SymbolMarketFlags flags)
        {
            Name = name; AccMarkets = accMarkets; Flags = flags;
        }
        public string Name { get; private set; }
        public AccMarket AccMarkets { get; private set; }
        public SymbolMarketFlags Flags { get; private set; }
        public bool HasAccMarket(AccMarket accMarket) { return (accMarket & AccMarkets) != 0; }
    }
}

namespace Almedor.PELRATOR.TW
{
    /// <summary>Which Taiwanese markets a broker supports.</summary>
    public enum MarketSupport { None = 0, Concords = 1, Sor = 2 }

    /// <summary>The Taiwanese markets (stocks, TAIFEX futures/options, foreign futures in three sessions) and the TAIFEX
    /// symbol codes (month letter + year digit: futures A-L, calls A-L, puts M-X).</summary>
    public static class MarketLoader
    {
        public static AccMarketRec TwStkAccMarket { get; private set; }
        public static AccMarketRec TwFutAccMarket { get; private set; }
        public static AccMarketRec FrFutAccMarket { get; private set; }
        public static SymbolMarket TwFutSymbolMarket { get; private set; }
        public static SymbolMarket FrFutHSymbolMarket { get; private set; }
        public static SymbolMarket FrFutLSymbolMarket { get; private set; }
        public static SymbolMarket FrFutMSymbolMarket { get; private set; }
        public static MarketSupport Support { get; private set; }

        static MarketLoader() { Initialize(null, MarketSupport.Concords); }

        public static void Initialize(BaseTradingCenter tradingCenter, MarketSupport support)
        {
            Support = support;
            TwStkAccMarket = new AccMarketRec("TwStk", AccMarket.TwStk);
            TwFutAccMarket = new AccMarketRec("TwFut", AccMarket.TwFut);
            FrFutAccMarket = new AccMarketRec("FrFut", AccMarket.FrFut);
            TwFutSymbolMarket = new SymbolMarket("TwFut", AccMarket.TwFut, SymbolMarketFlags.None);
            FrFutHSymbolMarket = new SymbolMarket("FrFutH", AccMarket.FrFut, SymbolMarketFlags.High);
            FrFutLSymbolMarket = new SymbolMarket("FrFutL", AccMarket.FrFut, SymbolMarketFlags.Low);
            FrFutMSymbolMarket = new SymbolMarket("FrFutM", AccMarket.FrFut, SymbolMarketFlags.Middle);
            if (tradingCenter != null)
                tradingCenter.WriteLogMsg(MessageLevel.Detail, "MarketLoader.Initialize " + support);
        }

        /// <summary>The market a symbol trades on: foreign futures carry an exchange, TAIFEX ones do not.</summary>
        public static SymbolMarket GetSymbolMarket(BrokerSymbol bsymb)
        {
            if (bsymb.Kind1 == BrokerSymbolKind.Stock || bsymb.Kind1 == BrokerSymbolKind.Index) return null;
            return bsymb.Exchange == null ? TwFutSymbolMarket : FrFutMSymbolMarket;
        }

        /// <summary>TAIFEX month code of a delivery month: futures A-L, calls A-L, puts M-X, then the year's last digit.</summary>
        public static string ToTwFutCode(int yyyymm, BrokerSymbolKind kind)
        {
            int month = yyyymm % 100;
            if (month < 1 || month > 12) return string.Empty;
            char c = (char)((kind == BrokerSymbolKind.Put ? 'M' : 'A') + month - 1);
            return c.ToString() + (yyyymm / 100 % 10);
        }

        static string LegCode(string id, BrokerSymbolKind kind, int yyyymm, double strike)
        {
            if (kind == BrokerSymbolKind.Call || kind == BrokerSymbolKind.Put)
                return id + strike.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture) + ToTwFutCode(yyyymm, kind);
            return id + ToTwFutCode(yyyymm, kind);
        }

        /// <summary>TAIFEX code of the first leg: "TXFC4", "TXO17500C4".</summary>
        public static string GetTwFutSymbolIDLeg1(BrokerSymbol bsymb)
        {
            return LegCode(bsymb.SymbolID, bsymb.Kind1, bsymb.DeliveryYYYYMM1, bsymb.StrikePrice1);
        }

        /// <summary>TAIFEX code of the whole symbol; a spread appends its second leg after '/' ("TXFC4/D4").</summary>
        public static string GetTwFutSymbolIDFull(BrokerSymbol bsymb)
        {
            string s = GetTwFutSymbolIDLeg1(bsymb);
            if (bsymb.HasLeg2)
                s += "/" + (bsymb.SymbolID2 == bsymb.SymbolID && bsymb.Kind2 == BrokerSymbolKind.Future
                    ? ToTwFutCode(bsymb.DeliveryYYYYMM2, bsymb.Kind2)
                    : LegCode(bsymb.SymbolID2, bsymb.Kind2, bsymb.DeliveryYYYYMM2, bsymb.StrikePrice2));
            return s;
        }
    }
}
