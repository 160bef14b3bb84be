using System;
using ATCenterProxy.interop;
using PowerLanguage;
using Xunit;

public class DataRequestTests
{
    /// <summary>
    /// This builds a 5-minute ES future instrument; the data request is the only part that varies
    /// between tests.
    /// </summary>
    static Instrument Es(DataRequest request)
    {
        return new Instrument("ESZ5", "CME", "ES", "E-mini S&P", new DateTime(2025, 12, 19), new DateTime(2025, 12, 19),
            0.01, 50, 25, new Resolution(EResolution.Minute, 5), 0, "Sim", ESymbolCategory.Future,
            RequestTimeZone.Exchange, RequestQuoteField.Trade, "Default", request, 0, OptionType.Call, BuildVolumeOn.Volume,
            0, (int)MTPA_MCSymbolCurrency.MTPA_SymbolUSD, 0, null, null, null, null);
    }

    [Fact]
    public void InstrumentRequest_IsBuiltFromInstrumentSettings()
    {
        var now = new DateTime(2025, 6, 2, 12, 0, 0);
        var instrument = Es(DataRequest.CreateBarsBack(now, 100));

        var info = instrument.ASymbolInfo2;
        Assert.Equal(100, info.PriceScale);   // the core's structure holds the scale's denominator
        Assert.Equal(MTPA_MCSymbolCategories.mcFutures, info.SymbolCategory);
        // The minimum move is the 25 passed to the instrument constructor.
        Assert.Equal(25, info.MinMove);

        var request = new InstrumentDataRequest(instrument);
        Assert.Equal(DataRequestType.BarsBack, request.Range.RequestType);
        // The count of 100 comes from CreateBarsBack(now, 100).
        Assert.Equal(100, request.Range.Count);
        Assert.Equal(ESymbolCategory.Future, request.Category);
        Assert.Equal(RequestTimeZone.Exchange, request.TimeZone);
        request.Verify();                     // no RT symbol given: the historical one is used
        Assert.Equal("ESZ5", request.RTSymbol);
        Assert.Equal("Sim", request.RTDataFeed);

        // Setting From switches the range from bars-back to from-to.
        request.From = now.AddDays(-3);
        Assert.Equal(DataRequestType.FromTo, request.Range.RequestType);
        request.Category = ESymbolCategory.None;
        // A missing category fails Verify with ArgumentNullException.
        Assert.Throws<ArgumentNullException>(() => request.Verify());
    }

    [Fact]
    public void ResolutionBuilders_SetPluginParamsAndAttributes()
    {
        var renko = Resolution.CreateRenko(EResolution.Minute, 1, BoxSizeType.FIXEDPRICE, 2.5, true, false, true, false);
        Assert.Equal(ChartType.CustomResolution, renko.ChartType);
        Assert.Equal("Renko", renko.CustomResolutionName);
        Assert.Equal(2.5, renko.CustomResolutionParams[0]);
        Assert.Equal(0, renko.BoxSize);       // box size is read for the chart types the core reports (Renko, Kagi, P&F)
        // The later equality check on renko expects this ChartType change on shown to leave renko
        // as it was built.
        var shown = renko;
        shown.ChartType = ChartType.Renko;
        Assert.Equal(2.5, shown.BoxSize);
        Assert.Equal(1, renko.Attributes[(int)AttribType.SESSION_BREAK]);
        Assert.False(renko.HaveDelta);
        // Two builds with the same arguments compare equal.
        Assert.Equal(renko, Resolution.CreateRenko(EResolution.Minute, 1, BoxSizeType.FIXEDPRICE, 2.5, true, false, true, false));

        var kagi = Resolution.CreateKagiDelta(EResolution.Tick, 1, KagiReversalType.Percent, 3, 0.5, false, DeltaType.Volume, BreakdownType.AskBid);
        Assert.True(kagi.HaveDelta);
        // With a Percent reversal, the percent value 0.5 comes first in the plugin params, not the
        // fixed 3.
        Assert.Equal(0.5, kagi.CustomResolutionParams[0]);   // percent reversal chosen
        Assert.NotEqual(kagi, renko);

        var tpo = Resolution.CreateTPOResolution(EResolution.Day, 1, TPOBase.MinuteBased, 5000);
        Assert.Equal(0, tpo.Attributes[(int)AttribType.TPO_BASE]);
        // One day of minute-based TPO gives a block of 1440 minutes (24 × 60).
        Assert.Equal(1440, tpo.Attributes[(int)AttribType.TPO_BLOCK]);
        // A 30-minute resolution cannot take a day-based TPO.
        Assert.Throws<DataLoaderTPOResolutionException>(() => Resolution.CreateTPOResolution(EResolution.Minute, 30, TPOBase.DayBased));
    }

    [Fact]
    public void Sessions_FindTheSessionOfATime()
    {
        // This session runs from Monday 17:00 to Tuesday 16:00, so it crosses midnight.
        var night = new SessionObject(DayOfWeek.Monday, DayOfWeek.Tuesday, TimeSpan.FromHours(17), TimeSpan.FromHours(16), true);
        var list = new ROList<SessionObject>();
        list.Items.Add(night);
        var tuesdayMorning = new DateTime(2025, 6, 3, 9, 30, 0);

        // Tuesday 09:30 falls inside the session that began Monday evening, so its start and end
        // land on different dates.
        Assert.Same(night, list.SessionForDate(tuesdayMorning));
        Assert.Equal(new DateTime(2025, 6, 2, 17, 0, 0), night.StartOfSession(tuesdayMorning));
        Assert.Equal(new DateTime(2025, 6, 3, 16, 0, 0), night.EndOfSession(tuesdayMorning));
        // Wednesday 09:00 is outside the only session in the list, which gives -1.
        Assert.Equal(-1, list.IndexOfSessionForDate(new DateTime(2025, 6, 4, 9, 0, 0)));
        // Thursday is in no session, so StartOfSession throws instead of returning a time.
        Assert.Throws<ApplicationException>(() => night.StartOfSession(new DateTime(2025, 6, 5)));
    }
}
