// Stand-in for what the platform core does with a broker API plug-in (the ITS_API type library: ITS_APIInterface and
// its event source ITS_APIEvents, in whichever import the plug-in carries): create it by CLSID, advise the event source
// (every event of the class is sunk and printed), Initialize it with connection parameters, Connect, ask for the account
// list, look contracts up, subscribe to prices, request history, place, modify and cancel orders and OCO groups, ask
// for positions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace PlatformHost
{
    /// <summary>The core's sink of a broker API plug-in's events: one handler per event of the plug-in's class.</summary>
    public class BrokerSink
    {
        const int MaxRows = 6;

        /// <summary>Advises every event of the plug-in's event interface (ITS_APIEvents), or every event of the class.</summary>
        public static BrokerSink Advise(object plugin)
        {
            var sink = new BrokerSink();
            Type events = plugin.GetType().Assembly.GetTypes().FirstOrDefault(t => t.IsInterface && t.Name.EndsWith("_APIEvents"));
            HashSet<string> names = events == null ? null : new HashSet<string>(events.GetMethods().Select(m => m.Name));
            if (names != null && !plugin.GetType().GetEvents().Any(e => names.Contains(e.Name)))
                names = null; // the event interface declares none of the class's events: the host sinks the class's .NET events
            foreach (EventInfo ev in plugin.GetType().GetEvents())
            {
                if (names != null && !names.Contains(ev.Name))
                    continue;
                MethodInfo invoke = ev.EventHandlerType.GetMethod("Invoke");
                ParameterExpression[] parameters = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
                Expression body = Expression.Call(Expression.Constant(sink), typeof(BrokerSink).GetMethod("OnEvent"), Expression.Constant(ev.Name),
                    Expression.Constant(parameters.Select(p => p.Name).ToArray()),
                    Expression.NewArrayInit(typeof(object), parameters.Select(p => (Expression)Expression.Convert(p, typeof(object)))));
                ev.AddEventHandler(plugin, Expression.Lambda(ev.EventHandlerType, body, parameters).Compile());
            }
            return sink;
        }

        /// <summary>Events received, by name.</summary>
        public readonly List<KeyValuePair<string, object[]>> Received = new List<KeyValuePair<string, object[]>>();

        public void OnEvent(string name, string[] names, object[] args)
        {
            lock (Received)
                Received.Add(new KeyValuePair<string, object[]>(name, args));
            var text = new StringBuilder(DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + name + "(");
            text.Append(string.Join(", ", names.Select((n, i) => n + "=" + FormatValue(args[i]))));
            text.Append(")");
            lock (Console.Out)
                Console.WriteLine(text.ToString());
        }

        /// <summary>A value as CoreSink shows it; a structure of equally long arrays (price, bar, tick, DOM records) a row a line.</summary>
        public static string FormatValue(object value)
        {
            if (value == null || !value.GetType().IsValueType || value.GetType().IsPrimitive || value.GetType().IsEnum)
                return CoreSink.Format(value);
            FieldInfo[] fields = value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
            var arrays = fields.Select(f => f.GetValue(value) as Array).ToArray();
            if (fields.Length == 0 || arrays.Any(a => a == null) || arrays.Select(a => a.Length).Distinct().Count() != 1)
                return CoreSink.Format(value);
            // The plug-in's buffer may be longer than what it filled: rows with no value set are left out.
            int[] rows = Enumerable.Range(0, arrays[0].Length).Where(r => arrays.Any(a => IsSet(a.GetValue(r)))).ToArray();
            var text = new StringBuilder(rows.Length + " rows");
            foreach (int r in rows.Take(MaxRows))
            {
                text.Append(Environment.NewLine + "    [" + r + "]");
                for (int f = 0; f < fields.Length; f++)
                    if (IsSet(arrays[f].GetValue(r)))
                        text.Append(" " + fields[f].Name + "=" + CoreSink.Format(arrays[f].GetValue(r)));
            }
            if (rows.Length > MaxRows)
                text.Append(Environment.NewLine + "    ... " + (rows.Length - MaxRows) + " more");
            return text.ToString();
        }

        static bool IsSet(object v)
        {
            return v != null && !(v is string && (string)v == "") && !(v.GetType().IsValueType && !(v is Enum) && v.Equals(Activator.CreateInstance(v.GetType())));
        }
    }

    /// <summary>The PlatformHost command for broker API plug-ins: broker CLSID STEP...</summary>
    public static class BrokerApi
    {
        const string Api = "ITS_APIInterface";
        const string Usage = @"Usage: PlatformHost broker CLSID STEP...
Steps, in order:
  init[=SERVER[,LOGIN[,PASSWORD[,PORT]]]]   Initialize with the connection parameters
  connect                    Connect
  accounts                   RequestAccountList
  lookup=SYMBOL[,TYPE]       RequestContractList (TYPE a contract type: ForexContract, CFDContract, EquityContract...)
  contract=NAME              IsContractReady
  subscribe=NAME[,TYPE]      Subscribe to prices (TYPE a subscription type, default SubscrType_Status)
  unsubscribe=NAME[,TYPE]    Unsubscribe
  prices=NAME                GetCurPrices
  history=NAME,TYPE,MINUTES  RequestHistory of the last MINUTES (TYPE: TickHistory, MinuteHistory, DayHistory...)
  account=NAME               account for the next orders
  buy=QTY[@PRICE]|sell=...   PlaceOrder on the last contract named: market; @LIMIT; @stop:STOP; @STOP/LIMIT
  modify=QTY[@PRICE]         PlaceOrder again with the last order's id (m_bModify)
  oco=ORDER+ORDER[+ORDER]    PlaceOrderColl, an OCOBatch: ORDER is buy:QTY[@PRICE], sell:..., or exit-buy:/exit-sell:
                             for an exit of the entry (m_bEntry false); the ids follow the first one, cancel's default
  cancel[=ORDERID]           CancelOrder (default: the last order placed)
  positions[=NAME]           RequestPositionInfo
  replay=TYPE                StartReplay (ReplayType_All, ReplayType_PnL, ReplayType_Orders)
  config=NAME[,VALUE]        GetConfigValue
  wait=SECONDS               let the plug-in answer (runs the message loop)
  disconnect                 Disconnect";

        public static int Run(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine(Usage);
                return 2;
            }
            object plugin = Program.CreateComObject(args[0]);
            Console.WriteLine("Created " + plugin.GetType().FullName);
            BrokerSink.Advise(plugin);

            string contract = "", account = "";
            int historyId = 0;
            long orderId = 0;
            object lastOrder = null;
            for (int i = 1; i < args.Length; i++)
            {
                string[] parts = args[i].Split(new[] { '=' }, 2);
                string value = parts.Length > 1 ? parts[1] : null;
                string[] v = value == null ? new string[0] : value.Split(',');
                Console.WriteLine("> " + args[i]);
                switch (parts[0])
                {
                    case "init":
                        object connectParams = ComCall.NewStruct(ComCall.ParameterType(plugin, Api, "Initialize", 0),
                            "m_Server", v.Length > 0 ? v[0] : "", "m_Login", v.Length > 1 ? v[1] : "", "m_Password", v.Length > 2 ? v[2] : "",
                            "m_numPort", v.Length > 3 ? int.Parse(v[3], CultureInfo.InvariantCulture) : 0);
                        ComCall.Try("Initialize " + CoreSink.Format(connectParams), () => ComCall.Call(plugin, Api, "Initialize", connectParams));
                        break;
                    case "connect":
                        ComCall.Try("Connect", () => ComCall.Call(plugin, Api, "Connect"));
                        break;
                    case "accounts":
                        ComCall.Try("RequestAccountList", () => ComCall.Call(plugin, Api, "RequestAccountList"));
                        break;
                    case "lookup":
                        object data = ComCall.NewStruct(ComCall.ParameterType(plugin, Api, "RequestContractList", 0),
                            "m_Symbol", v[0], "m_Type", v.Length > 1 ? v[1] : "ForexContract", "m_ID", -1);
                        ComCall.Try("RequestContractList " + CoreSink.Format(data), () => ComCall.Call(plugin, Api, "RequestContractList", data));
                        break;
                    case "contract":
                        contract = value;
                        ComCall.Try("IsContractReady " + contract, () => ComCall.Call(plugin, Api, "IsContractReady", contract));
                        break;
                    case "subscribe":
                    case "unsubscribe":
                        contract = SplitName(value, out string subscrType);
                        object info = ComCall.NewStruct(ComCall.ParameterType(plugin, Api, "Subscribe", 0),
                            "m_Contract", contract, "m_SubscrType", subscrType ?? "SubscrType_Status", "m_Account", account, "m_Field", 201);
                        string method = parts[0] == "subscribe" ? "Subscribe" : "Unsubscribe";
                        ComCall.Try(method + " " + CoreSink.Format(info), () => ComCall.Call(plugin, Api, method, info));
                        break;
                    case "prices":
                        contract = value;
                        object[] pricesArgs = { contract, Activator.CreateInstance(ComCall.ParameterType(plugin, Api, "GetCurPrices", 1)) };
                        ComCall.Try("GetCurPrices " + contract, () => ComCall.Call(plugin, Api, "GetCurPrices", pricesArgs));
                        Console.WriteLine("  RTData = " + BrokerSink.FormatValue(pricesArgs[1]));
                        break;
                    case "history":
                        contract = string.Join(",", v.Take(v.Length - 2));
                        int minutes = int.Parse(v[v.Length - 1], CultureInfo.InvariantCulture);
                        DateTime now = DateTime.Now;
                        object request = ComCall.NewStruct(ComCall.ParameterType(plugin, Api, "RequestHistory", 0),
                            "m_ID", ++historyId, "m_Type", v[v.Length - 2], "m_Contract", contract, "m_StartTime", now.AddMinutes(-minutes), "m_FinishTime", now);
                        ComCall.Try("RequestHistory " + CoreSink.Format(request), () => ComCall.Call(plugin, Api, "RequestHistory", request));
                        break;
                    case "account":
                        account = value;
                        break;
                    case "buy":
                    case "sell":
                    case "modify":
                        bool modify = parts[0] == "modify";
                        if (!modify)
                            orderId = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond % 1000000000;
                        bool buy = modify ? lastOrder != null && (bool)lastOrder.GetType().GetField("m_bBuy").GetValue(lastOrder) : parts[0] == "buy";
                        lastOrder = NewOrder(plugin, orderId, buy, value, account, modify, true);
                        object order = lastOrder;
                        ComCall.Try("PlaceOrder " + contract + " " + CoreSink.Format(order), () => ComCall.Call(plugin, Api, "PlaceOrder", contract, order));
                        break;
                    case "oco":
                        orderId = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond % 1000000000;
                        Type collType = ComCall.ParameterType(plugin, Api, "PlaceOrderColl", 1);
                        Type paramsType = collType.GetField("m_Params").FieldType;
                        string[] specs = value.Split('+');
                        Array orders = Array.CreateInstance(paramsType.GetElementType(), specs.Length);
                        for (int k = 0; k < specs.Length; k++)
                        {
                            string[] side = specs[k].Split(new[] { ':' }, 2);
                            orders.SetValue(NewOrder(plugin, orderId + k, side[0].EndsWith("buy"), side[1], account, false, !side[0].StartsWith("exit-")), k);
                        }
                        object coll = ComCall.NewStruct(collType, "m_CollType", "OCOBatch", "m_Params", orders);
                        ComCall.Try("PlaceOrderColl " + contract + " " + CoreSink.Format(coll), () => ComCall.Call(plugin, Api, "PlaceOrderColl", contract, coll));
                        break;
                    case "cancel":
                        long cancelId = value == null ? orderId : long.Parse(value, CultureInfo.InvariantCulture);
                        Type idType = ComCall.ParameterType(plugin, Api, "CancelOrder", 0);
                        ComCall.Try("CancelOrder " + cancelId, () => ComCall.Call(plugin, Api, "CancelOrder", Convert.ChangeType(cancelId, idType, CultureInfo.InvariantCulture)));
                        break;
                    case "positions":
                        string name = value ?? contract;
                        ComCall.Try("RequestPositionInfo " + name, () => ComCall.Call(plugin, Api, "RequestPositionInfo", name));
                        break;
                    case "replay":
                        Type replayType = ComCall.ParameterType(plugin, Api, "StartReplay", 0);
                        ComCall.Try("StartReplay " + value, () => ComCall.Call(plugin, Api, "StartReplay", Enum.Parse(replayType, value)));
                        break;
                    case "config":
                        object[] configArgs = { v[0], v.Length > 1 ? v[1] : "" };
                        ComCall.Try("GetConfigValue " + v[0], () => ComCall.Call(plugin, Api, "GetConfigValue", configArgs));
                        Console.WriteLine("  Value = " + CoreSink.Format(configArgs[1]));
                        break;
                    case "wait":
                        DataFeeds.Wait(int.Parse(value, CultureInfo.InvariantCulture));
                        break;
                    case "disconnect":
                        ComCall.Try("Disconnect", () => ComCall.Call(plugin, Api, "Disconnect"));
                        break;
                    default:
                        Console.WriteLine("Unknown step " + args[i]);
                        Console.WriteLine(Usage);
                        return 2;
                }
            }
            ComCall.Try("UnInitialize", () => ComCall.Call(plugin, Api, "UnInitialize"));
            return 0;
        }

        // "NAME,PART,PART[,TYPE]": a contract name holds commas; a last part naming an enum member is the type.
        static string SplitName(string value, out string type)
        {
            int i = value.LastIndexOf(',');
            type = null;
            if (i > 0 && value.Substring(i + 1).StartsWith("SubscrType_", StringComparison.Ordinal))
            {
                type = value.Substring(i + 1);
                return value.Substring(0, i);
            }
            return value;
        }

        /// <summary>The plug-in's TORLAFENOrderParams: QTY market, QTY@LIMIT, QTY@stop:STOP, QTY@STOP/LIMIT; a day order.</summary>
        static object NewOrder(object plugin, long id, bool buy, string spec, string account, bool modify, bool entry)
        {
            string[] qp = spec.Split(new[] { '@' }, 2);
            string type = "MarketOrder";
            double price1 = 0, price2 = 0;
            if (qp.Length > 1)
            {
                string price = qp[1];
                if (price.StartsWith("stop:"))
                {
                    type = "StopOrder";
                    price1 = double.Parse(price.Substring(5), CultureInfo.InvariantCulture);
                }
                else if (price.Contains("/"))
                {
                    type = "StopLimitOrder";
                    price1 = double.Parse(price.Split('/')[0], CultureInfo.InvariantCulture);
                    price2 = double.Parse(price.Split('/')[1], CultureInfo.InvariantCulture);
                }
                else
                {
                    type = "LimitOrder";
                    price1 = double.Parse(price, CultureInfo.InvariantCulture);
                }
            }
            Type orderType = ComCall.ParameterType(plugin, Api, "PlaceOrder", 1);
            object addParams = ComCall.NewStruct(orderType.GetField("m_AddParams").FieldType, "m_Account", account, "m_Flags", "OrderDAY");
            FieldInfo idField = orderType.GetField("m_IntOrderID");
            return ComCall.NewStruct(orderType, "m_IntOrderID", Convert.ChangeType(id, idField.FieldType, CultureInfo.InvariantCulture), "m_Type", type, "m_bBuy", buy,
                "m_Price1", price1, "m_Price2", price2, "m_Quantity", int.Parse(qp[0], CultureInfo.InvariantCulture), "m_AddParams", addParams,
                "m_bEntry", entry, "m_bModify", modify, "m_bManualTrading", true);
        }
    }
}
