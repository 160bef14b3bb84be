using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using ATPluginInterfaceInterop;
using PaperTrading;
using PaperTrading.Plugin;
using Xunit;

public class ModelTests
{
    /// <summary>
    /// No currency is set here. Instrument derives USD from the forex name, as the test on currency
    /// checks.
    /// </summary>
    static Instrument EurUsd()
    {
        return new Instrument(new MTPA_MCSymbolInfo2 { SymbolName = "EURUSD", SymbolCategory = MTPA_MCSymbolCategories.MTPA_ForexSpot, SymbolExchange = "FX", BigPointValue = 1 });
    }

    static MTPA_SOrder3 NewOrder(MTPA_OrdrActn action, MTPA_OrdrCtgry category, int quantity)
    {
        return new MTPA_SOrder3 { Action = action, Category = category, Quantity = quantity, LimitPrice = 1.2, StopPrice = 1.1 };
    }

    [Fact]
    public void OrderFillsPartlyThenFully()
    {
        var order = new Order(EurUsd(), new MTPA_SOrder3 { Quantity = 10 }, 1, "A");
        // The first argument is the cumulative filled quantity: 4 of 10 leaves 6 and a part-filled
        // state. Then 10 of 10 leaves 0 and a final state.
        order.SetFilled(4, 1.1, 4, 1.1);
        Assert.Equal(MTPA_OrdrsStatus.MTPA_OrdrStatusPartFilled, order.Status);
        Assert.Equal(6, order.RemainQty);
        order.SetFilled(10, 1.1, 6, 1.1);
        Assert.Equal(MTPA_OrdrsStatus.MTPA_OrdrStatusFilled, order.Status);
        Assert.True(order.IsFinalState);
        Assert.Equal(0, order.RemainQty);
    }

    /// <summary>
    /// Direction is 0 for market, +1 for a buy stop and sell limits, and -1 for a sell stop and a
    /// buy limit. Price is the stop price only for plain stops; stop-limit orders use the limit
    /// price.
    /// </summary>
    [Theory]
    [InlineData(MTPA_OrdrActn.MTPA_OrdrActnBuy, MTPA_OrdrCtgry.MTPA_OrdrCtgryMarket, 0, 1.2)]
    [InlineData(MTPA_OrdrActn.MTPA_OrdrActnBuy, MTPA_OrdrCtgry.MTPA_OrdrCtgryStop, 1, 1.1)]
    [InlineData(MTPA_OrdrActn.MTPA_OrdrActnSell, MTPA_OrdrCtgry.MTPA_OrdrCtgryStop, -1, 1.1)]
    [InlineData(MTPA_OrdrActn.MTPA_OrdrActnBuy, MTPA_OrdrCtgry.MTPA_OrdrCtgryLimit, -1, 1.2)]
    [InlineData(MTPA_OrdrActn.MTPA_OrdrActnSell, MTPA_OrdrCtgry.MTPA_OrdrCtgrySimulatedLimit, 1, 1.2)]
    [InlineData(MTPA_OrdrActn.MTPA_OrdrActnSell, MTPA_OrdrCtgry.MTPA_OrdrCtgryStopLimit, 1, 1.2)]
    public void OrderTriggersInItsDirectionAtItsPrice(MTPA_OrdrActn action, MTPA_OrdrCtgry category, int direction, double price)
    {
        var order = new Order(EurUsd(), NewOrder(action, category, 1), 1, "A");
        Assert.Equal(direction, order.FillDirection);
        Assert.Equal(price, order.Price);
    }

    [Fact]
    public void OrderUpdateChangesOnlyTheGivenFields()
    {
        var order = new Order(EurUsd(), NewOrder(MTPA_OrdrActn.MTPA_OrdrActnBuy, MTPA_OrdrCtgry.MTPA_OrdrCtgryLimit, 5), 1, "A");
        // Only the masked fields are copied: the size change takes quantity 7, keeps limit 1.2 and
        // ignores the stop price given.
        order.Update(new MTPA_SOrder3 { Quantity = 7, LimitPrice = 1.3, StopPrice = 1.0 }, MTPA_ModifiableOrderFields.MTPA_ChangeOrderSize);
        Assert.Equal(7, order.Info.Quantity);
        Assert.Equal(1.2, order.Info.LimitPrice);
        order.Update(new MTPA_SOrder3 { Quantity = 9, LimitPrice = 1.3 }, MTPA_ModifiableOrderFields.MTPA_ChangeOrderPrice);
        Assert.Equal(7, order.Info.Quantity);
        Assert.Equal(1.3, order.Info.LimitPrice);
    }

    [Fact]
    public void OrderAndPositionSurviveBinarySerialization()
    {
        var order = new Order(EurUsd(), NewOrder(MTPA_OrdrActn.MTPA_OrdrActnSell, MTPA_OrdrCtgry.MTPA_OrdrCtgryLimit, 3), 7, "A");
        var position = new Position(EurUsd(), "A") { MP = -3, AvgPrice = 1.2 };
        var stream = new MemoryStream();
        // Both types must be binary serializable. The copies are new objects, so the equality
        // checks below need value equality, not reference equality.
        new BinaryFormatter().Serialize(stream, new object[] { order, position });
        stream.Position = 0;
        var copy = (object[])new BinaryFormatter().Deserialize(stream);
        Assert.Equal(order, copy[0]);
        Assert.Equal(position, copy[1]);
        // The currency derived from the forex name survives deserialization.
        Assert.Equal(MTPA_MCSymbolCurrency.MTPA_SymbolUSD, ((Order)copy[0]).CurrencyCode);
    }

    [Fact]
    public void ClosingOrderOfALongIsAMarketSellOfItsSize()
    {
        // Closing a long of 4 is a fill-or-kill market sell of exactly 4.
        var close = new Position(EurUsd(), "A") { MP = 4 }.ClosePositionOrder;
        Assert.Equal(MTPA_OrdrActn.MTPA_OrdrActnSell, close.Action);
        Assert.Equal(MTPA_OrdrCtgry.MTPA_OrdrCtgryMarket, close.Category);
        Assert.Equal(MTPA_OrdrTimeInForce.MTPA_OrdrTimeInForceFillOrKill, close.TIFType);
        Assert.Equal(4, close.Quantity);
    }

    [Fact]
    public void InstrumentTakesForexCurrencyFromItsName()
    {
        Assert.Equal(MTPA_MCSymbolCurrency.MTPA_SymbolUSD, EurUsd().Info.SymbolCurrency);
        var stock = new Instrument(new MTPA_MCSymbolInfo2 { SymbolName = "MSFT", SymbolCategory = MTPA_MCSymbolCategories.CATEGORY_STOCK, SymbolExchange = "NQ" });
        Assert.Equal(MTPA_MCSymbolCurrency.MTPA_SymbolCodeNone, stock.Info.SymbolCurrency);
        // Different symbols must get different IDs.
        Assert.NotEqual(EurUsd().ID, stock.ID);
    }

    [Fact]
    public void AccountMarginFigures()
    {
        // FreeMargin fits Equity - FreezeCapital - VestedCapital = 900 - 300 - 100 = 500.
        var account = new Account { Balance = 1000, Equity = 900, FreezeCapital = 300, VestedCapital = 100 };
        Assert.Equal(500, account.FreeMargin);
        Assert.Equal(900, account.AvailableCapital);
    }
}
