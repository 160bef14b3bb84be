using System;
using System.Linq;
using ATPluginInterfaceInterop;
using PaperTrading;
using PaperTrading.Plugin;
using Xunit;

public class CodecTests
{
    [Fact]
    public void SymbolStringRoundTrips()
    {
        // The symbol text is pipe-separated: name, category, exchange, currency, big point value
        // and a last number. The category is written by its enum name.
        MTPA_MCSymbolInfo2 info = "ESZ5|CATEGORY_FUTURE|CME|MTPA_SymbolUSD|50|0.25".asStruct();
        Assert.Equal("ESZ5", info.SymbolName);
        Assert.Equal(MTPA_MCSymbolCategories.CATEGORY_FUTURE, info.SymbolCategory);
        Assert.Equal(50, info.BigPointValue);
        Assert.Equal((MTPA_SymbolFields)489, info.UnsupportedFields);
        // asString writes the fields back in the same order and format, so the parsed input comes
        // out as the same text.
        Assert.Equal(info.SymbolName + "|" + info.SymbolCategory + "|CME|MTPA_SymbolUSD|50|0.25", info.asString());
        // Three fields are enough to parse. The missing big point value reads as 1.
        Assert.Equal(1, "X|mcFutures|E".asStruct().BigPointValue);
        // Two fields are too few: parsing throws rather than returning a partial struct.
        Assert.Contains("Invalid Symbol Hash", Assert.Throws<Exception>(() => "X|mcFutures".asStruct()).Message);
    }

    [Fact]
    public void CurrencyCodesRoundTrip()
    {
        foreach (string code in new[] { "USD", "EUR", "AUD", "GBP", "NZD", "CAD", "CHF", "HKD", "JPY", "NOK", "SEK", "SGD", "TRY", "ZAR" })
            Assert.Equal(code, Utils.CurrencyCodeToString(Utils.CurrencyCodeFromString(code)));
        // Unknown codes map to None, and None prints as "None", so an unknown code does not
        // round-trip.
        Assert.Equal(MTPA_MCSymbolCurrency.MTPA_SymbolCodeNone, Utils.CurrencyCodeFromString("XXX"));
        Assert.Equal("None", Utils.CurrencyCodeToString(MTPA_MCSymbolCurrency.MTPA_SymbolCodeNone));
    }

    [Fact]
    public void SettingsSerializersRoundTrip()
    {
        string xml = AccountsInfoSerializer.Serialize(new[] { new AccountInfo { Name = "Acc1", Currency = "USD", Balance = 100000 } });
        Assert.StartsWith("<?xml", xml);
        Assert.Equal("Acc1", AccountsInfoSerializer.Deserialize(xml).Single().Name);
        var delay = ExecutionSettingsSerializer.Deserialize(ExecutionSettingsSerializer.Serialize(new ExecutionSettings { MinCommunicationDelay = 10, MaxCommunicationDelay = 200 }));
        Assert.Equal(200, delay.MaxCommunicationDelay);
        var margin = MarginSettingsSerializer.Deserialize(MarginSettingsSerializer.Serialize(new MarginSettings { StockMargin = 50, ForexMargin = 2, FuturesMargin = 10 }));
        Assert.Equal(2m, margin.ForexMargin);
        // Null input gives null rather than an exception.
        Assert.Null(AccountsInfoSerializer.Deserialize(null));
    }

    /// <summary>
    /// Futures take FuturesMargin, stocks StockMargin, and CFD and forex spot both ForexMargin. Any
    /// other category gets 1.
    /// </summary>
    [Theory]
    [InlineData(MTPA_MCSymbolCategories.CATEGORY_FUTURE, 10)]
    [InlineData(MTPA_MCSymbolCategories.CATEGORY_STOCK, 50)]
    [InlineData(MTPA_MCSymbolCategories.CATEGORY_CFD, 2)]
    [InlineData(MTPA_MCSymbolCategories.MTPA_ForexSpot, 2)]
    [InlineData(MTPA_MCSymbolCategories.MTPA_MCSYMCAT_Unspecified, 1)]
    public void MarginDependsOnTheCategory(MTPA_MCSymbolCategories category, double margin)
    {
        var settings = new MarginSettings { StockMargin = 50, ForexMargin = 2, FuturesMargin = 10 };
        Assert.Equal(margin, settings.MarginFor(new MTPA_MCSymbolInfo2 { SymbolCategory = category }));
    }
}
