using System;
using System.Collections.Generic;

namespace RestApi20.DataTypes
{
    public class InstrumentExchange_v1
    {
        public string ExchangeId { get; set; }
        public string CountryCode { get; set; }
        public string Name { get; set; }
    }

    public class InstrumentFormat_v1
    {
        public int Decimals { get; set; }
        public int OrderDecimals { get; set; }
        public string Format { get; set; }
    }

    public class TickSizeScheme_v1
    {
        public double DefaultTickSize { get; set; }
    }

    // The contract name the platform uses for a SAXO instrument: "Symbol,AssetType,Uic[,ForwardDate]"
    // (Rest20.ParseSymbolName reads it back).
    static class InstrumentNames
    {
        public static string Contract(string symbol, string assetType, long uic, DateTime forwardDate)
        {
            // Only forwards carry the date. ("EURUSD", "FxForwards", 21, d) gives
            // "EURUSD,FxForwards,21," followed by d as yyyy-MM-dd. The comparison ignores case, so
            // the upper-case "FXFORWARDS" also keeps it.
            return symbol + "," + assetType + "," + uic + (string.Equals("FxForwards", assetType, StringComparison.OrdinalIgnoreCase) ? "," + forwardDate.ToString("yyyy-MM-dd") : "");
        }
    }

    /// <summary>ref/v1/instruments/details/{Uic}/{AssetType}: one instrument.</summary>
    public class Instrument_v1
    {
        public string Symbol { get; set; }
        public string Description { get; set; }
        public string AssetType { get; set; }
        public long Uic { get; set; }
        public long UnderlyingUic { get; set; }
        public string CurrencyCode { get; set; }
        public InstrumentExchange_v1 Exchange { get; set; }
        public InstrumentFormat_v1 Format { get; set; }
        public double TickSize { get; set; }
        public double TickSizeLimitOrder { get; set; }
        public double TickSizeStopOrder { get; set; }
        public TickSizeScheme_v1 TickSizeScheme { get; set; }
        public List<string> SupportedOrderTypes { get; set; }
        public double PriceToContractFactor { get; set; }
        public DateTime ExpiryDate { get; set; }
        public DateTime FxForwardMaxForwardDate { get; set; }

        /// <summary>Instruments of one underlying share it: the description without its expiry part.</summary>
        public string GetDescrKey()
        {
            return InstrumentList.DescrKey(Description, Symbol);
        }

        public string GetDateStr()
        {
            // The date is formatted whatever the asset type, so an unset date gives the DateTime
            // minimum.
            return FxForwardMaxForwardDate.ToString("yyyy-MM-dd");
        }

        public string GetContractDescription()
        {
            // This never returns null: description first, then symbol, then an empty string.
            return Description ?? Symbol ?? "";
        }

        public DateTime GetExpiry()
        {
            return ExpiryDate;
        }

        public double GetPriceToContractFactor()
        {
            // A zero factor is treated as absent, and 1 leaves prices unscaled.
            return 0 != PriceToContractFactor ? PriceToContractFactor : 1.0;
        }

        public bool IsNeedUseDefaultTickSize()
        {
            // This is true only when a scheme came with a nonzero default tick.
            return TickSizeScheme != null && 0 != TickSizeScheme.DefaultTickSize;
        }

        public string GetContractName()
        {
            return InstrumentNames.Contract(Symbol, AssetType, Uic, FxForwardMaxForwardDate);
        }

        /// <summary>The name as the platform writes it, the asset type upper-case ("EURUSD,FXSPOT,21").</summary>
        public string GetContractFullName()
        {
            return InstrumentNames.Contract(Symbol, (AssetType ?? "").ToUpperInvariant(), Uic, FxForwardMaxForwardDate);
        }
    }

    /// <summary>ref/v1/instruments/?Keywords=: one page of the search.</summary>
    public class InstrumentListData
    {
        public List<InstrumentListElem_v1> Data { get; set; }
        public string __next { get; set; }
    }

    public class InstrumentListElem_v1
    {
        public long Identifier { get; set; }
        public string Symbol { get; set; }
        public string Description { get; set; }
        public string AssetType { get; set; }
        public string ExchangeId { get; set; }
        public string CurrencyCode { get; set; }
        public double PriceToContractFactor { get; set; }
        public DateTime ExpiryDate { get; set; }
        public DateTime FxForwardMaxForwardDate { get; set; }

        public string GetDescrKey()
        {
            return InstrumentList.DescrKey(Description, Symbol);
        }

        public string GetDateStr()
        {
            return FxForwardMaxForwardDate.ToString("yyyy-MM-dd");
        }

        public string GetContractDescription()
        {
            return Description ?? Symbol ?? "";
        }

        public DateTime GetExpiry()
        {
            return ExpiryDate;
        }

        public double GetPriceToContractFactor()
        {
            return 0 != PriceToContractFactor ? PriceToContractFactor : 1.0;
        }

        public string GetContractName()
        {
            // Identifier fills the Uic slot, so a list element and its details object give the
            // same contract name.
            return InstrumentNames.Contract(Symbol, AssetType, Identifier, FxForwardMaxForwardDate);
        }
    }

    /// <summary>ref/v1/instruments/details/?Uics=: instrument details, a page at a time.</summary>
    public class InstrumentListRefData
    {
        public List<Instrument_v1> Data { get; set; }
        public string __next { get; set; }
    }

    static class InstrumentList
    {
        // "DAX Index CFD - Mar 2024" and "DAX Index CFD - Jun 2024" have one key.
        public static string DescrKey(string description, string symbol)
        {
            string d = description ?? symbol ?? "";
            // Only the last " - " is cut, so "A - B - C" gives "A - B". A string with no
            // separator, or one that starts with it, is returned unchanged.
            int i = d.LastIndexOf(" - ", StringComparison.Ordinal);
            return i > 0 ? d.Substring(0, i) : d;
        }
    }
}
