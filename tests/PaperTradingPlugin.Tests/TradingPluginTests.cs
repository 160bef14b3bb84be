using System;
using System.Linq;
using System.Text;
using ATPluginInterfaceInterop;
using PaperTrading.Plugin;
using PaperTradingDataServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The plug-in as the core drives it, with the engine it loads and the platform's data server stand-in.</summary>
public class TradingPluginTests : IDisposable
{
    /// <summary>
    /// Codec format: forex spot, USD, big point value 1, last field 0.01.
    /// </summary>
    const string Symbol = "EURUSD|MTPA_ForexSpot|FX|MTPA_SymbolUSD|1|0.01";
    readonly DataServer m_server;
    /// <summary>
    /// A unique profile name per test keeps persisted accounts and positions from leaking between
    /// tests. Dispose deletes its file.
    /// </summary>
    readonly string m_params = "IQFeed|test-" + Guid.NewGuid();

    public TradingPluginTests()
    {
        // price path: 1.00, 1.01 ... 1.10, 1.09 ... 0.90, ... (bid = price, ask = price + 0.01)
        m_server = new DataServer(0, new[] { "IQFeed", "eSignal" }, 20);
        m_server.AddInstrument("EURUSD", 1.0, 0.01);
        Environment.SetEnvironmentVariable("PAPERTRADING_DATASERVER_PORT", m_server.Port.ToString());
    }

    public void Dispose()
    {
        m_server.Dispose();
        // Deletes the profile file saved under the name after the '|'.
        System.IO.File.Delete(ProductPathInfo.ProductPathInfo.PaperTradingDataPath + m_params.Split('|')[1] + ".dat");
    }

    TradingPlugin Connect(CoreHost host)
    {
        var plugin = new TradingPlugin();
        plugin.Initialize(host);
        plugin.Connect(m_params);
        return plugin;
    }

    static MTPA_SOrder3 Order(MTPA_OrdrActn action, MTPA_OrdrCtgry category, int quantity, double price = 0)
    {
        // Both prices take the one value, so the same helper serves stop and limit orders.
        return new MTPA_SOrder3 { Action = action, Category = category, Quantity = quantity, LimitPrice = price, StopPrice = price, TIFType = MTPA_OrdrTimeInForce.otfDay };
    }

    [Fact]
    public void MarketOrderFillsAndPositionAndAccountAreReported()
    {
        var host = new CoreHost();
        TradingPlugin plugin = Connect(host);
        host.WaitFor("Connection " + (int)MTPA_ConnectionState.csProviderConnectionSuccessful);
        // A fresh profile has exactly one account.
        Assert.Equal(new[] { "Paper Trader" }, plugin.Accounts);
        plugin.SubscribeToRT(Symbol);
        // Waits for a bid, so the market order has a price to fill at.
        host.WaitFor("RealTime " + Symbol + " " + (int)MTPA_RTPriceType.rtBid);

        // An empty account string routes to the default account, as the position report shows.
        int id = plugin.PlaceOrder(1, Symbol, "", null, Order(MTPA_OrdrActn.MTPA_OrdrActnBuy, MTPA_OrdrCtgry.MTPA_OrdrCtgryMarket, 1000));
        host.WaitFor("Order " + id + " " + (int)MTPA_OrdrsStatus.MTPA_OrdrStatusFilled + " 1000");
        host.WaitFor("MarketPosition Paper Trader 1000");
        // This is a prefix match: "Margin=1" also matches 10.x, which 1% of 1000 units at about
        // 1.0 gives.
        host.WaitFor("AccountEx Paper Trader Margin=1"); // 1% of about 1000
        plugin.Disconnect();
    }

    [Fact]
    public void TwoSymbolsAtTheSamePriceBothGetRealTimePrices()
    {
        const string other = "GBPUSD|MTPA_ForexSpot|FX|MTPA_SymbolUSD|1|0.01";
        // Same start and step as EURUSD: both must still be delivered even though every price is
        // identical.
        m_server.AddInstrument("GBPUSD", 1.0, 0.01); // the same price path as EURUSD
        var host = new CoreHost();
        TradingPlugin plugin = Connect(host);
        plugin.SubscribeToRT(Symbol);
        plugin.SubscribeToRT(other);
        host.WaitFor("RealTime " + Symbol + " " + (int)MTPA_RTPriceType.rtBid);
        host.WaitFor("RealTime " + other + " " + (int)MTPA_RTPriceType.rtBid);
        plugin.Disconnect();
    }

    [Fact]
    public void PendingOrdersFillWhenThePriceReachesThemAndCancel()
    {
        var host = new CoreHost();
        TradingPlugin plugin = Connect(host);
        // The buy stop at 1.05 fills as the path rises. The buy limit at 0.5 sits below the path's
        // 0.90 low and never fills.
        int stop = plugin.PlaceOrder(1, Symbol, "Paper Trader", null, Order(MTPA_OrdrActn.MTPA_OrdrActnBuy, MTPA_OrdrCtgry.MTPA_OrdrCtgryStop, 10, 1.05));
        int limit = plugin.PlaceOrder(1, Symbol, "Paper Trader", null, Order(MTPA_OrdrActn.MTPA_OrdrActnSell, MTPA_OrdrCtgry.MTPA_OrdrCtgryLimit, 10, 1.08));
        int far = plugin.PlaceOrder(1, Symbol, "Paper Trader", null, Order(MTPA_OrdrActn.MTPA_OrdrActnBuy, MTPA_OrdrCtgry.MTPA_OrdrCtgryLimit, 10, 0.5));
        // Moves the sell limit from 1.08 to 1.09 before the path reaches 1.08.
        plugin.ModifyOrder(1, limit, Symbol, "Paper Trader", null, Order(MTPA_OrdrActn.MTPA_OrdrActnSell, MTPA_OrdrCtgry.MTPA_OrdrCtgryLimit, 10, 1.09),
            MTPA_ModifiableOrderFields.ModifyLimitPrice | MTPA_ModifiableOrderFields.ModifyStopPrice);

        string filled = " " + (int)MTPA_OrdrsStatus.MTPA_OrdrStatusFilled + " 10 ";
        // Split field 4 of an "Order" line is the average fill price.
        double stopFill = double.Parse(host.WaitFor("Order " + stop + filled).Split(' ')[4]);
        Assert.InRange(stopFill, 1.05, 1.1100001); // the ask once the stop is touched
        double limitFill = double.Parse(host.WaitFor("Order " + limit + filled).Split(' ')[4]);
        Assert.InRange(limitFill, 1.09, 1.2); // the modified limit price or better
        host.WaitFor("MarketPosition Paper Trader 0 ");
        // Takes the last realized P&L, since earlier reports may precede the closing fill. Long 10
        // at stopFill and sold 10 at limitFill gives (limit - stop) x 10 x big point 1.
        string realized = host.Calls.Last(c => c.StartsWith("PositionPL Paper Trader " + (int)MTPA_PositionAttribites.paRealizedPNL + " "));
        Assert.Equal((limitFill - stopFill) * 10, double.Parse(realized.Split(' ').Last()), 6);

        plugin.CancelOrder(1, far);
        host.WaitFor("Order " + far + " " + (int)MTPA_OrdrsStatus.MTPA_OrdrStatusCancled + " 0");
        // A second cancel of an order already in a final state gives an error message, not an
        // order state.
        plugin.CancelOrder(1, far);
        host.WaitFor("Message ecUnknownError Order " + far + " cannot be cancelled");
        plugin.Disconnect();
    }

    [Fact]
    public void OrderForAnUnknownAccountIsRejected()
    {
        var host = new CoreHost();
        TradingPlugin plugin = Connect(host);
        int id = plugin.PlaceOrder(1, Symbol, "Nobody", null, Order(MTPA_OrdrActn.MTPA_OrdrActnBuy, MTPA_OrdrCtgry.MTPA_OrdrCtgryMarket, 1));
        // The rejection text arrives as the order line's error message, at its end.
        Assert.EndsWith("Unknown account 'Nobody'", host.WaitFor("Order " + id + " " + (int)MTPA_OrdrsStatus.MTPA_OrdrStatusRejected));
        plugin.Disconnect();
    }

    [Fact]
    public void StopOutClosesPositionsWhenFreeMarginIsGone()
    {
        var host = new CoreHost();
        var plugin = new TradingPlugin();
        plugin.Initialize(host);
        plugin.PluginConnectionParams = m_params;
        // Margin settings are edited in the stored profile before Connect, so the engine loads
        // forex margin 100%.
        IPersistentDataProxy data = plugin.getPersistentData(m_params.Split('|')[1]);
        // This changes nothing unless the stored forex margin is exactly 1, because the text is
        // then not found.
        data.MarginSettings = data.MarginSettings.Replace("<ForexMargin>1<", "<ForexMargin>100<");
        data.Close();
        plugin.Connect(m_params);
        plugin.PlaceOrder(1, Symbol, "", null, Order(MTPA_OrdrActn.MTPA_OrdrActnBuy, MTPA_OrdrCtgry.MTPA_OrdrCtgryMarket, 90000));
        host.WaitFor("MarketPosition Paper Trader 90000");
        // a far limit order reserves 45000 more: the 81000..99900 the position holds leave no free margin at any price
        plugin.PlaceOrder(1, Symbol, "", null, Order(MTPA_OrdrActn.MTPA_OrdrActnBuy, MTPA_OrdrCtgry.MTPA_OrdrCtgryLimit, 90000, 0.5));
        // "Order 2" relies on order IDs counting from 1 in a fresh profile.
        host.WaitFor("Order 2 " + (int)MTPA_OrdrsStatus.MTPA_OrdrStatusCancled); // cancelled by the stop-out
        host.WaitFor("MarketPosition Paper Trader 0");
        plugin.Disconnect();
    }

    [Fact]
    public void UninitializeWithoutDisconnectSavesTheProfile()
    {
        var host = new CoreHost();
        TradingPlugin plugin = Connect(host);
        plugin.PlaceOrder(1, Symbol, "", null, Order(MTPA_OrdrActn.MTPA_OrdrActnSell, MTPA_OrdrCtgry.MTPA_OrdrCtgryMarket, 3));
        host.WaitFor("MarketPosition Paper Trader -3");
        plugin.Uninitialize(); // releases the core's sink (here no COM object) and disposes the broker, which saves the profile

        var host2 = new CoreHost();
        TradingPlugin plugin2 = Connect(host2);
        // The new connection is asked for positions explicitly; the test waits for that report.
        plugin2.RequestUpdates(MTPA_UpdatableItems.uiMarketPosition);
        host2.WaitFor("MarketPosition Paper Trader -3");
        plugin2.Disconnect();
    }

    [Fact]
    public void AccountsAndPositionsPersistAcrossConnections()
    {
        var host = new CoreHost();
        TradingPlugin plugin = Connect(host);
        plugin.PlaceOrder(1, Symbol, "", null, Order(MTPA_OrdrActn.MTPA_OrdrActnSell, MTPA_OrdrCtgry.MTPA_OrdrCtgryMarket, 7));
        host.WaitFor("MarketPosition Paper Trader -7");
        plugin.Disconnect();

        var host2 = new CoreHost();
        TradingPlugin plugin2 = Connect(host2);
        Assert.Equal(new[] { "Paper Trader" }, plugin2.Accounts);
        plugin2.RequestUpdates(MTPA_UpdatableItems.uiMarketPosition);
        host2.WaitFor("MarketPosition Paper Trader -7");
        plugin2.RequestUpdates(MTPA_UpdatableItems.uiOrders);
        // Order IDs and states persist: the filled order is still ID 1 after reconnecting.
        host2.WaitFor("Order 1 " + (int)MTPA_OrdrsStatus.MTPA_OrdrStatusFilled + " 7");
        plugin2.Disconnect();
    }

    [Fact]
    public void ConnectionParamsSaveTheDefaultValue()
    {
        var plugin = new TradingPlugin();
        // Null asks for the default parameters. The bytes are UTF-16 text.
        string saved = Encoding.Unicode.GetString(plugin.SerializeConnectionParams(null));
        Assert.StartsWith("IQFeed|", saved);
        Assert.True(ConnectionParams.FromString(saved).IsFull);
        plugin.PluginConnectionParams = plugin.DeSerializeConnectionParams(null);
        Assert.Equal("IQFeed", plugin.DataFeed);
        Assert.Equal("eSignal|abc", plugin.DeSerializeConnectionParams(plugin.SerializeConnectionParams("eSignal|abc")));
        Assert.Equal("Acc", AdditionalParams.FromString((string)plugin.DeSerializeTraderAdditionalParams(plugin.SerializeTraderAdditionalParams("Acc"))).DefaultAccount);
    }

    [Fact]
    public void DataSourceListComesFromTheDataServer()
    {
        string[] feeds = EngineWrapper.CreateDataSource().DataFeedsList;
        Assert.Equal(new[] { "IQFeed", "eSignal" }, feeds);
        using (var dlg = new PluginPropDlg(feeds, "eSignal", new[] { "A" }, "A", new PaperTrading.ExecutionSettings { MinCommunicationDelay = 5, MaxCommunicationDelay = 50 }))
        {
            Assert.Equal("eSignal", dlg.DataSource);
            Assert.Equal(50, dlg.Settings.MaxCommunicationDelay);
        }
    }
}
