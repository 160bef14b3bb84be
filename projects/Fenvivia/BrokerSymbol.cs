using System;
using System.Globalization;

namespace Fenvivia
{
    /// <summary>A broker symbol, keyed "ID[.YYYYMM[C|P strike]][.EXG|.C|Pstrike]" with an optional second leg after '/'.
    /// Examples: "TXF.202403" (TW future), "TXO.202403.C17500" (TW option), "CD.202406.CME" (foreign future),
    /// "TXF.202403/TXF.202404" (spread), "2330" (stock).</summary>
    public class BrokerSymbol
    {
        public string SymbolKey { get; private set; }
        public string SymbolID { get; private set; }
        public string SymbolID2 { get; private set; }
        public string Exchange { get; private set; }
        public string ExchangeID { get { return Exchange; } }
        public BrokerSymbolKind Kind1 { get; private set; }
        public BrokerSymbolKind Kind2 { get; private set; }
        public int DeliveryYYYYMM1 { get; private set; }
        public int DeliveryYYYYMM2 { get; private set; }
        public double StrikePrice1 { get; private set; }
        public double StrikePrice2 { get; private set; }
        public bool HasLeg2 { get { return SymbolID2 != null; } }

        public BrokerSymbol(string symbolKey)
        {
            // A null key is parsed as an empty one, so SymbolID becomes empty and Kind1 is Stock.
            SymbolKey = symbolKey ?? string.Empty;
            string[] legs = SymbolKey.Split('/');
            BrokerSymbolKind k; int ym; double sp; string id, exg;
            ParseLeg(legs[0], out id, out k, out ym, out sp, out exg);
            // Exchange comes from the first leg only; any exchange on the second leg is dropped.
            SymbolID = id; Kind1 = k; DeliveryYYYYMM1 = ym; StrikePrice1 = sp; Exchange = exg;
            if (legs.Length > 1)
            {
                // A second leg without '.' is a month of the first leg's ID: "TXF.202403/202404"
                // gives "TXF.202404".
                string leg2 = legs[1].Contains(".") ? legs[1] : id + "." + legs[1];
                ParseLeg(leg2, out id, out k, out ym, out sp, out exg);
                SymbolID2 = id; Kind2 = k; DeliveryYYYYMM2 = ym; StrikePrice2 = sp;
            }
        }

        public BrokerSymbol(string symbolID, int deliveryYYYYMM)
            : this(string.Format("{0}.{1}", symbolID, deliveryYYYYMM))
        {
        }

        public BrokerSymbol(string symbolID, int deliveryYYYYMM, BrokerSymbolKind kind, double strikePrice, int deliveryYYYYMM2)
            : this(string.Format(CultureInfo.InvariantCulture, "{0}.{1}{2}", symbolID, deliveryYYYYMM,
                kind == BrokerSymbolKind.Call ? "C" + strikePrice.ToString(CultureInfo.InvariantCulture) : kind == BrokerSymbolKind.Put ? "P" + strikePrice.ToString(CultureInfo.InvariantCulture) : "")
                + (deliveryYYYYMM2 > 0 ? "/" + symbolID + "." + deliveryYYYYMM2 : ""))
        {
        }

        static void ParseLeg(string leg, out string id, out BrokerSymbolKind kind, out int ym, out double strike, out string exg)
        {
            string[] p = leg.Split('.');
            id = p[0]; ym = 0; strike = 0; exg = null;
            kind = BrokerSymbolKind.Stock;
            if (p.Length == 1)
            {
                // With only one part, a leading digit (or an empty ID) means Stock, and anything
                // else means Index.
                if (id.Length > 0 && !char.IsDigit(id[0])) kind = BrokerSymbolKind.Index;
                return;
            }
            kind = BrokerSymbolKind.Future;
            string m = p[1];
            // A strike can be joined to the month: "202403C17500" gives Call, strike 17500 and
            // month 202403.
            if (m.Length > 6 && (m[6] == 'C' || m[6] == 'P'))
            {
                kind = m[6] == 'C' ? BrokerSymbolKind.Call : BrokerSymbolKind.Put;
                double.TryParse(m.Substring(7), NumberStyles.Float, CultureInfo.InvariantCulture, out strike);
                m = m.Substring(0, 6);
            }
            // A month that does not parse leaves the delivery at 0.
            int.TryParse(m, out ym);
            if (p.Length > 2)
            {
                string x = p[2];
                // C or P counts as a strike only when a digit follows, so "CD.202406.CME" keeps
                // CME as the exchange.
                if (x.Length > 1 && (x[0] == 'C' || x[0] == 'P') && char.IsDigit(x[1]))
                {
                    kind = x[0] == 'C' ? BrokerSymbolKind.Call : BrokerSymbolKind.Put;
                    double.TryParse(x.Substring(1), NumberStyles.Float, CultureInfo.InvariantCulture, out strike);
                }
                else
                    exg = x;
            }
        }

        public override string ToString() { return SymbolKey; }
    }
}
