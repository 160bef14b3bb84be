// Stand-in for what the platform core does with a trading (broker) plug-in (the trading-plugin type library, either of its
// imports): create it by CLSID, initialize it with the core's event sink, take its default connection parameters from its
// settings window, connect, list accounts, request account/position/order updates, map a symbol, subscribe to its prices,
// place, modify and cancel orders, and print every event the plug-in reports.
using System;
using System.Globalization;
using System.Reflection;

namespace PlatformHost
{
    /// <summary>The core's host object for trading plug-ins: MTPA_HOST_ITradingPlugin (the parameters the settings window
    /// edits) and the event sinks MTPA_HOST_ITradingPluginEvents(3).</summary>
    public class TradingHost : CoreSink
    {
        public object ConnectionParams;
        public object TraderAdditionalParams;

        public TradingHost() : base("MTPA_HOST_ITradingPlugin", "MTPA_HOST_ITradingPluginEvents", "MTPA_HOST_ITradingPluginEvents3")
        {
        }

        protected override object OnCall(MethodInfo method, object[] args)
        {
            switch (method.Name)
            {
                case "get_ConnectionParams": return ConnectionParams;
                case "set_ConnectionParams": ConnectionParams = args[0]; break;
                case "get_TraderAdditionalParams": return TraderAdditionalParams;
                case "set_TraderAdditionalParams": TraderAdditionalParams = args[0]; break;
                case "OnConnectionState":
                    Print(string.Format("Connection {0} {1}", Format(args[0]), Format(args[1])));
                    break;
                case "OnMessage":
                    Print(args.Length == 4
                        ? string.Format("Message trader {0} {1} {2}: {3}", args[0], Format(args[1]), Format(args[2]), args[3])
                        : string.Format("Message {0} {1}: {2}", Format(args[0]), Format(args[1]), args[2]));
                    break;
                case "OnRealTime":
                    Print(string.Format("RealTime {0} {1}={2}", args[0], Format(args[1]), Format(args[2])));
                    break;
                case "OnOrderState":
                    Print(string.Format("Order {0} {1} account {2}: {3} filled={4} avg={5} last={6} broker id={7}{8}\n  {9}",
                        args[2], args[0], args[1], Format(args[4]), args[5], Format(args[6]), Format(args[7]), Format(args[8]),
                        string.IsNullOrEmpty((string)args[9]) ? "" : " \"" + args[9] + "\"", Format(args[3])));
                    break;
                case "OnAccountUpdates":
                case "OnAccountUpdatesEx":
                    Print(string.Format("Account {0} {1}={2}", args[0], Format(args[1]), Format(args[2])));
                    break;
                case "OnPositionUpdates":
                case "OnPositionUpdates2":
                    Print(string.Format("Position {0} account {1} {2}={3}{4}", args[0], args[1], Format(args[2]), Format(args[3]), args.Length > 4 ? " " + args[4] : ""));
                    break;
                case "OnMarketPosition":
                    Print(string.Format("Market position {0} account {1}: {2} @ {3}", args[0], args[1], args[2], Format(args[3])));
                    break;
                default:
                    Print(FormatCall(method, args));
                    break;
            }
            return null;
        }
    }

    /// <summary>The PlatformHost command for trading plug-ins: trade CLSID STEP...</summary>
    public static class Trading
    {
        const int TraderId = 1;
        const string Usage = @"Usage: PlatformHost trade CLSID STEP...
Steps, in order:
  info                       what the plug-in says of itself (property window, processing basis, modifiable fields)
  properties                 its settings window's ShowProperties, as the core's Properties button (under Xvfb: the
                             dialog is printed and OK pressed); prints the ConnectionParams it set
  connect[=PARAMS]           Connect with PARAMS, else with the default parameters its settings window gives
  accounts                   Accounts and AccountNames
  updates                    RequestUpdates of accounts, positions and orders
  symbol=NAME[,EXCHANGE[,CATEGORY[,DESCRIPTION]]]   map a symbol to the broker's name and CreateTrader on it
  broker-symbol=NAME         use the broker's symbol name as it is
  account=NAME               account for the next orders
  rt                         SubscribeToRT of the symbol
  buy=QTY[@PRICE]|sell=...   PlaceOrder: market; @LIMIT; @stop:STOP; @STOP/LIMIT for stop-limit
  modify=QTY[@PRICE]         ModifyOrder of the last order placed
  cancel[=ORDERID]           CancelOrder (default: the last order placed)
  wait=SECONDS               let the plug-in answer
  disconnect";

        public static int Run(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine(Usage);
                return 2;
            }
            object plugin = Program.CreateComObject(args[0]);
            var host = new TradingHost();
            Console.WriteLine("Created " + plugin.GetType().FullName);
            ComCall.Try("Initialize", () => ComCall.Call(plugin, "MTPA_ITradingPlugin", "Initialize", host.Object));

            string brokerSymbol = "", account = "";
            int lastOrder = 0;
            object lastOrderInfo = null;
            for (int i = 1; i < args.Length; i++)
            {
                string[] parts = args[i].Split(new[] { '=' }, 2);
                string value = parts.Length > 1 ? parts[1] : null;
                Console.WriteLine("> " + args[i]);
                switch (parts[0])
                {
                    case "info":
                        foreach (string property in new[] { "PropertyWindowCLSID", "OrdresProcessingBasis" })
                            ComCall.Try(property, () => ComCall.Get(plugin, "MTPA_ITradingPluginInfo", property));
                        ComCall.Try("ModifiableFields", () => ComCall.Get(plugin, "MTPA_ITradingPluginOrdersModify", "ModifiableFields"));
                        ComCall.Try("IsConnected", () => ComCall.Get(plugin, "MTPA_ITradingPlugin", "IsConnected"));
                        break;
                    case "properties":
                        ShowProperties(plugin, host);
                        break;
                    case "connect":
                        object connectionParams = value ?? DefaultConnectionParams(plugin, host);
                        ComCall.Try("Connect", () => ComCall.Call(plugin, "MTPA_ITradingPlugin", "Connect", connectionParams));
                        break;
                    case "accounts":
                        ComCall.Try("Accounts", () => ComCall.Get(plugin, "MTPA_ITradingPluginInfo2", "Accounts"));
                        ComCall.Try("AccountNames", () => ComCall.Get(plugin, "MTPA_ITradingPluginInfo2", "AccountNames"));
                        break;
                    case "updates":
                        Type items = ComCall.ParameterType(plugin, "MTPA_ITradingPlugin3", "RequestUpdates", 0);
                        foreach (string item in new[] { "uiAccountSummary", "uiPositions", "uiOrders" })
                            ComCall.Try("RequestUpdates(" + item + ")", () => ComCall.Call(plugin, "MTPA_ITradingPlugin3", "RequestUpdates", Enum.Parse(items, item)));
                        break;
                    case "symbol":
                        string[] s = value.Split(',');
                        object info = ComCall.NewStruct(ComCall.ParameterType(plugin, "MTPA_ITradingPluginSymbology3", "get_BrokerSymbolName", 0),
                            "SymbolName", s[0], "SymbolExchange", s.Length > 1 ? s[1] : "", "SymbolCategory", s.Length > 2 ? s[2] : "mcFutures",
                            "SymbolDescription", s.Length > 3 ? s[3] : s[0], "SymbolRoot", s[0], "PriceScale", 0.01, "MinMove", 1.0, "BigPointValue", 1.0);
                        brokerSymbol = (string)ComCall.Try("BrokerSymbolName", () => ComCall.Call(plugin, "MTPA_ITradingPluginSymbology3", "get_BrokerSymbolName", info)) ?? s[0];
                        ComCall.Try("MCSymbolInfo", () => ComCall.Call(plugin, "MTPA_ITradingPluginSymbology3", "get_MCSymbolInfo", brokerSymbol));
                        ComCall.Try("CreateTrader", () => ComCall.Call(plugin, "MTPA_ITradingPlugin", "CreateTrader", brokerSymbol, TraderId));
                        break;
                    case "broker-symbol":
                        brokerSymbol = value;
                        break;
                    case "account":
                        account = value;
                        // the trader's account, where the plug-in keeps it in its trader parameters (the core's trader settings)
                        FieldInfo accountField = host.TraderAdditionalParams == null ? null : host.TraderAdditionalParams.GetType().GetField("Account");
                        if (accountField != null)
                            accountField.SetValue(host.TraderAdditionalParams, value);
                        break;
                    case "rt":
                        ComCall.Try("SubscribeToRT", () => ComCall.Call(plugin, "MTPA_ITradingPluginSymbology", "SubscribeToRT", brokerSymbol));
                        break;
                    case "buy":
                    case "sell":
                        lastOrderInfo = NewOrder(plugin, parts[0] == "buy" ? "oaBuy" : "oaSell", value);
                        object order = lastOrderInfo;
                        object id = ComCall.Try("PlaceOrder " + CoreSink.Format(order), () => ComCall.Call(plugin, "MTPA_ITradingPlugin3", "PlaceOrder",
                            TraderId, brokerSymbol, account, host.TraderAdditionalParams, order));
                        lastOrder = id is int ? (int)id : 0;
                        break;
                    case "modify":
                        object modified = NewOrder(plugin, lastOrderInfo == null ? "oaBuy" : CoreSink.Format(lastOrderInfo.GetType().GetField("Action").GetValue(lastOrderInfo)), value);
                        Type fieldsType = ComCall.ParameterType(plugin, "MTPA_ITradingPluginOrders3Modify", "ModifyOrder", 6);
                        object fields = Enum.ToObject(fieldsType, (int)Enum.Parse(fieldsType, "moOrdrQuantity") | (int)Enum.Parse(fieldsType, "ModifyStopPrice") | (int)Enum.Parse(fieldsType, "ModifyLimitPrice"));
                        ComCall.Try("ModifyOrder " + lastOrder + " " + CoreSink.Format(modified), () => ComCall.Call(plugin, "MTPA_ITradingPluginOrders3Modify", "ModifyOrder",
                            TraderId, lastOrder, brokerSymbol, account, host.TraderAdditionalParams, modified, fields));
                        lastOrderInfo = modified;
                        break;
                    case "cancel":
                        int orderId = value == null ? lastOrder : int.Parse(value, CultureInfo.InvariantCulture);
                        ComCall.Try("CancelOrder " + orderId, () => ComCall.Call(plugin, "MTPA_ITradingPlugin", "CancelOrder", TraderId, orderId));
                        break;
                    case "wait":
                        DataFeeds.Wait(int.Parse(value, CultureInfo.InvariantCulture));
                        break;
                    case "disconnect":
                        ComCall.Try("Disconnect", () => ComCall.Call(plugin, "MTPA_ITradingPlugin", "Disconnect"));
                        break;
                    default:
                        Console.WriteLine("Unknown step " + args[i]);
                        Console.WriteLine(Usage);
                        return 2;
                }
            }
            if (brokerSymbol != "")
                ComCall.Try("DeleteTrader", () => ComCall.Call(plugin, "MTPA_ITradingPlugin", "DeleteTrader", TraderId));
            ComCall.Try("Uninitialize", () => ComCall.Call(plugin, "MTPA_ITradingPlugin", "Uninitialize"));
            return 0;
        }

        /// <summary>The plug-in's settings window (CLSID from PropertyWindowCLSID) and the interface the core calls it through.</summary>
        static object SettingsWindow(object plugin, out string iface)
        {
            iface = null;
            var clsid = (string)ComCall.Try("PropertyWindowCLSID", () => ComCall.Get(plugin, "MTPA_ITradingPluginInfo", "PropertyWindowCLSID"));
            if (string.IsNullOrEmpty(clsid))
                return null;
            object window = ComCall.Try("Settings window", () => Program.CreateComObject(clsid.Trim('{', '}')));
            if (window != null)
                iface = ComCall.Implements(window, "MTPA_ITradingPluginPropertiesWindow2") ? "MTPA_ITradingPluginPropertiesWindow2" : "MTPA_ITradingPluginPropertiesWindow";
            return window;
        }

        /// <summary>The parameters the plug-in's settings window sets as its defaults.</summary>
        static object DefaultConnectionParams(object plugin, TradingHost host)
        {
            string iface;
            object window = SettingsWindow(plugin, out iface);
            if (window == null)
                return host.ConnectionParams;
            object symbol = Activator.CreateInstance(ComCall.ParameterType(window, iface, "SetDefaultProperties", 1));
            ComCall.Try("SetDefaultProperties", () => ComCall.Call(window, iface, "SetDefaultProperties", host.Object, symbol));
            PrintParams(host);
            return host.ConnectionParams;
        }

        /// <summary>The settings window shows its dialog for the host's parameters (no parent window); OK is pressed.</summary>
        static void ShowProperties(object plugin, TradingHost host)
        {
            string iface;
            object window = SettingsWindow(plugin, out iface);
            if (window == null)
                return;
            object symbol = Activator.CreateInstance(ComCall.ParameterType(window, iface, "ShowProperties", 2));
            using (FeedProperties.PressOkLater(2))
                ComCall.Try("ShowProperties", () => ComCall.Call(window, iface, "ShowProperties", 0UL, host.Object, symbol));
            PrintParams(host);
        }

        static void PrintParams(TradingHost host)
        {
            Console.WriteLine("ConnectionParams = " + CoreSink.Format(host.ConnectionParams) + ", TraderAdditionalParams = " + CoreSink.Format(host.TraderAdditionalParams));
        }

        /// <summary>An order of the plug-in's MTPA_SOrder3: QTY market, QTY@LIMIT, QTY@stop:STOP, QTY@STOP/LIMIT; day order.</summary>
        static object NewOrder(object plugin, string action, string spec)
        {
            string[] qp = spec.Split(new[] { '@' }, 2);
            string category = "ocMarket";
            double limit = 0, stop = 0;
            if (qp.Length > 1)
            {
                string price = qp[1];
                if (price.StartsWith("stop:"))
                {
                    category = "ocStop";
                    stop = double.Parse(price.Substring(5), CultureInfo.InvariantCulture);
                }
                else if (price.Contains("/"))
                {
                    category = "ocStopLimit";
                    stop = double.Parse(price.Split('/')[0], CultureInfo.InvariantCulture);
                    limit = double.Parse(price.Split('/')[1], CultureInfo.InvariantCulture);
                }
                else
                {
                    category = "ocLimit";
                    limit = double.Parse(price, CultureInfo.InvariantCulture);
                }
            }
            return ComCall.NewStruct(ComCall.ParameterType(plugin, "MTPA_ITradingPlugin3", "PlaceOrder", 4),
                "Action", action, "Category", category, "Type", "otRegular", "TIFType", "otfDay",
                "Quantity", int.Parse(qp[0], CultureInfo.InvariantCulture), "LimitPrice", limit, "StopPrice", stop);
        }
    }
}
