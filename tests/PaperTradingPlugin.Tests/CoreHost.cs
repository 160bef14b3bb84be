using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using ATPluginInterfaceInterop;

/// <summary>The core's event sink given to the plug-in: records the calls as text lines.</summary>
public class CoreHost : MTPA_HOST_ITradingPluginEvents3
{
    /// <summary>
    /// The plug-in reports from its own threads, so every access takes this lock.
    /// </summary>
    readonly List<string> m_calls = new List<string>();

    void Add(string format, params object[] args)
    {
        // Invariant culture writes prices such as 1.05 with a dot on any machine, as the tests'
        // text matches and parsing expect.
        lock (m_calls) m_calls.Add(string.Format(CultureInfo.InvariantCulture, format, args));
    }

    /// <summary>
    /// Returns a snapshot copy, so callers can enumerate it while the plug-in keeps adding.
    /// </summary>
    public string[] Calls { get { lock (m_calls) return m_calls.ToArray(); } }

    /// <summary>Waits until a recorded call starts with the text; returns it.</summary>
    public string WaitFor(string start, int seconds = 10)
    {
        // Polls every 20 ms with an ordinal prefix match. It returns the first match, even one
        // recorded before the action being awaited. On timeout it lists every call, to show what
        // did arrive.
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (DateTime.Now < end)
        {
            string found = Calls.FirstOrDefault(c => c.StartsWith(start, StringComparison.Ordinal));
            if (found != null)
                return found;
            Thread.Sleep(20);
        }
        throw new TimeoutException("no call " + start + " in:\n" + string.Join("\n", Calls));
    }

    /// <summary>
    /// Enum values are written as integers, so tests build the expected text with (int) casts.
    /// </summary>
    public void OnRealTime(string BrokerSymbolName, MTPA_RTPriceType PriceType, double Price) { Add("RealTime {0} {1} {2}", BrokerSymbolName, (int)PriceType, Price); }
    public void OnMessage(MTPA_MessageType Type, MTPA_ErrorCodes Code, string Message) { Add("Message {0}", Message); }
    /// <summary>
    /// This overload writes the code by name, which is what tests match as "Message
    /// ecUnknownError".
    /// </summary>
    public void OnMessage(int TraderId, MTPA_MessageType Type, MTPA_ErrorCodes Code, string Message) { Add("Message {0} {1}", Code, Message); }
    public void OnConnectionState(MTPA_ConnectionState State, string Message) { Add("Connection {0}", (int)State); }
    public void OnOrderState(string BrokerSymbolName, string Account, int OrderID, MTPA_SOrder3 Order, MTPA_OrdrsStatus Status, int FilledContracts,
        double AvgFillPrice, double LastFillPrice, string BrokerOrderID, string ErrorMessage)
    { Add("Order {0} {1} {2} {3} {4} {5}", OrderID, (int)Status, FilledContracts, AvgFillPrice, Account, ErrorMessage); }
    public void OnAccountUpdates(string Account, MTPA_AccountAttribites Attribute, double Value) { Add("Account {0} {1} {2}", Account, (int)Attribute, Value); }
    public void OnAccountUpdatesEx(string Account, string Attribute, string Value) { Add("AccountEx {0} {1}={2}", Account, Attribute, Value); }
    public void OnAccountListChanged(string[] Accounts) { Add("AccountList"); }
    /// <summary>
    /// Records nothing: position P&amp;L is only observed through OnPositionUpdates2.
    /// </summary>
    public void OnPositionUpdates(string BrokerSymbolName, string Account, MTPA_PositionAttribites Attribute, double Value) { }
    public void OnPositionUpdates2(string BrokerSymbolName, string Account, MTPA_PositionAttribites Attribute, double Value, string Currency)
    { Add("PositionPL {0} {1} {2}", Account, (int)Attribute, Value); }
    public void OnMarketPosition(string BrokerSymbolName, string Account, int Position, double AvgPrice) { Add("MarketPosition {0} {1} {2}", Account, Position, AvgPrice); }
}
