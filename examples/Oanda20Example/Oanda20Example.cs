// Example of the OANDA v20 client library (001 RestApi20): accounts, instruments, a market and a limit order, positions,
// transactions, candles, a few seconds of the price stream and an order for an unknown instrument.
// Run: OANDA_V20_URL=http://127.0.0.1:PORT/ mono bin/Oanda20Example.exe [TOKEN]   (stubs/OandaV20Server on PORT)
using System;
using System.Linq;
using System.Threading;
using RestApi20;
using RestApi20.Communications;
using RestApi20.DataTypes;

static class Oanda20Example
{
    static string Order(string type, string instrument, int units, string price, int clientId)
    {
        return "{\"order\":{\"type\":\"" + type + "\",\"instrument\":\"" + instrument + "\",\"units\":\"" + units + "\"" +
            (price == null ? "" : ",\"price\":\"" + price + "\"") + ",\"clientExtensions\":{\"id\":\"" + clientId + "\"}}}";
    }

    static void Main(string[] args)
    {
        RestBase.SetAccessToken(args.Length > 0 ? args[0] : "practice-token", true);
        var api = new Rest20();
        api.SubscribeErrors((code, text) => Console.WriteLine("  library error " + code + ": " + text));

        string account = Rest20.GetAllAccounts().First().id;
        foreach (Account_v2 a in Rest20.GetAccountList())
            Console.WriteLine("account " + a.id + " " + a.currency + " balance " + a.balance + " NAV " + a.NAV);
        foreach (Instrument_v2 i in Rest20.GetInstruments(account).Take(2))
            Console.WriteLine("instrument " + i.name + " (" + i.displayName + ") pip 1e" + i.pipLocation + ", " + i.displayPrecision + " decimals");
        long lastTransaction = Rest20.GetAccountList().First().lastTransactionID;

        IOrderProperties market = Rest20.PostMarketOrder<MarketOrderModifyRequestResponse_v2>(account, Order("MARKET", "EUR_USD", 1000, null, 1));
        Console.WriteLine("market order " + market.GetID() + " buy=" + market.IsBuy() + " qty " + market.Qty() + " filled " + market.FilledQty());
        IOrderProperties limit = Rest20.PostMarketOrder<LimitOrderModifyRequestResponse_v2>(account, Order("LIMIT", "USD_JPY", -500, "200.000", 2));
        Console.WriteLine("limit order " + limit.GetID() + " buy=" + limit.IsBuy() + " qty " + limit.Qty());
        foreach (Order_v2 o in Rest20.GetOrderList(account))
            Console.WriteLine("pending " + o.id + " " + o.type + " " + o.instrument + " " + o.limit_order.units + " @ " + o.limit_order.price);
        foreach (Position_v2 p in Rest20.GetPositions(account))
            Console.WriteLine("position " + p.instrument + " long " + p.longP.units + " @ " + p.longP.averagePrice + ", short " + p.shortP.units + ", unrealized " + p.unrealizedPL.ToString("0.00"));

        var done = new ManualResetEvent(false);
        api.UpdateAccount(account, lastTransaction, new AccountCallbacks
        {
            account_transactions_callback = (id, t) =>
            {
                foreach (Transaction_v2 x in t.transactions)
                    Console.WriteLine("transaction " + x.id + " " + x.type + " " + x.instrument);
                done.Set();
            },
        });
        done.WaitOne(10000);

        done.Reset();
        DateTime to = DateTime.UtcNow.AddMinutes(-1);
        api.SubscribeSymbolHT(1, "EUR_USD", account, "M1", to.AddMinutes(-10), to, "MAB", 0, 0, (id, mid, askBid, status) =>
        {
            if (status != EHistoryRequestStatus.Complete) return;
            Console.WriteLine("candles " + mid.Count + " M1 bars, last " + mid.Last().time.ToUniversalTime().ToString("u") + " O " + mid.Last().openMid + " C " + mid.Last().closeMid + ", ask " + askBid.Last().closeAsk + " bid " + askBid.Last().closeBid);
            done.Set();
        });
        done.WaitOne(10000);

        api.SubscribeSymbolRT(account, "EUR_USD,USD_JPY", prices =>
        {
            foreach (Price_v2 p in prices)
                Console.WriteLine("price " + p.time.ToUniversalTime().ToString("HH:mm:ss.fff") + " " + p.instrument + " " + p.closeoutBid + "/" + p.closeoutAsk);
        }, beat => Console.WriteLine("heartbeat " + beat.heartbeat.time.ToUniversalTime().ToString("HH:mm:ss.fff") + (beat.need_reconnect ? " reconnect" : "")));
        Thread.Sleep(3000);
        api.UnsubscribeSymbolRT(account, "EUR_USD,USD_JPY");

        Console.WriteLine("market order for XAU_XAG:");
        IOrderProperties unknown = Rest20.PostMarketOrder<MarketOrderModifyRequestResponse_v2>(account, Order("MARKET", "XAU_XAG", 10, null, 3));
        Console.WriteLine("  result " + (unknown == null ? "none (rejected)" : unknown.GetID().ToString()));
    }
}
