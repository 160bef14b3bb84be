// Stand-in for what the platform core's Barchart data feed does with its plug-in (IBC_APIInterface and the event
// sources IBC_APIEvents and IBC_APIHTEvents2): create it by CLSID, sink every event of both sources (printed), Connect
// with the user's login, look symbols up, subscribe to quotes, request tick, minute and daily history, cancel,
// disconnect. The broker command does not fit: it drives the ITS_API interface with structures.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace PlatformHost
{
    public static class BarchartApi
    {
        const string Api = "IBC_APIInterface";
        const int MaxRows = 6;
        const string Usage = @"Usage: PlatformHost bc-api CLSID STEP...
Steps, in order:
  connect=LOGIN,PASSWORD[,SERVER,PORT]   Connect (no server: the API picks one)
  history-server=NAME        SetHistoryServer (none: the user's own, from the connection)
  lookup=SYMBOL[,EXCHANGE]   RequestSymbolList (SYMBOL * with an EXCHANGE: the exchange's whole list)
  subscribe=SYMBOL[,SYMBOL...]    Subscribe each, then SendRTRequests (@ROOT: continuous future)
  unsubscribe=SYMBOL[,SYMBOL...]  Unsubscribe each, then SendRTRequests
  ticks=SYMBOL,MINUTES[,EXCHANGE]  RequestTicks of the last MINUTES
  minutes=SYMBOL,MINUTES[,EXCHANGE] RequestMinutes of the last MINUTES (@ROOT: nearby minutes)
  days=SYMBOL,DAYS[,EXCHANGE]      RequestDays of the last DAYS (@ROOT: daily nearest)
  cancel[=TRANSID]           CancelHistoryRequest (default: the last request)
  wait=SECONDS               let the plug-in answer
  disconnect                 StartDisconnect, Disconnect";

        public static int Run(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine(Usage);
                return 2;
            }
            object plugin = Program.CreateComObject(args[0]);
            Console.WriteLine("Created " + plugin.GetType().FullName);
            Advise(plugin);

            long transId = 0;
            for (int i = 1; i < args.Length; i++)
            {
                string[] parts = args[i].Split(new[] { '=' }, 2);
                string[] v = parts.Length > 1 ? parts[1].Split(',') : new string[0];
                Say("> " + args[i]);
                switch (parts[0])
                {
                    case "connect":
                        string server = v.Length > 2 ? v[2] : "";
                        ushort port = v.Length > 3 ? ushort.Parse(v[3], CultureInfo.InvariantCulture) : (ushort)0;
                        Try("Connect", () => ComCall.Call(plugin, Api, "Connect", server, port, v.Length > 0 ? v[0] : "", v.Length > 1 ? v[1] : ""));
                        break;
                    case "history-server":
                        Try("SetHistoryServer", () => ComCall.Call(plugin, Api, "SetHistoryServer", parts[1]));
                        break;
                    case "lookup":
                        Try("RequestSymbolList", () => ComCall.Call(plugin, Api, "RequestSymbolList", v[0], v.Length > 1 ? v[1] : ""));
                        break;
                    case "subscribe":
                    case "unsubscribe":
                        string method = parts[0] == "subscribe" ? "Subscribe" : "Unsubscribe";
                        foreach (string symbol in v)
                            Try(method + " " + symbol, () => ComCall.Call(plugin, Api, method, symbol));
                        Try("SendRTRequests", () => ComCall.Call(plugin, Api, "SendRTRequests"));
                        break;
                    case "ticks":
                    case "minutes":
                    case "days":
                        long id = ++transId;
                        int count = int.Parse(v[1], CultureInfo.InvariantCulture);
                        DateTime now = DateTime.Now;
                        DateTime start = parts[0] == "days" ? now.Date.AddDays(-count) : now.AddMinutes(-count);
                        string request = "Request" + char.ToUpper(parts[0][0]) + parts[0].Substring(1);
                        Try(request + " TransID=" + id + " " + CoreSink.Format(start) + " .. " + CoreSink.Format(now),
                            () => ComCall.Call(plugin, Api, request, id, v[0], v.Length > 2 ? v[2] : "", start, now));
                        break;
                    case "cancel":
                        long cancelId = parts.Length > 1 ? long.Parse(parts[1], CultureInfo.InvariantCulture) : transId;
                        Try("CancelHistoryRequest " + cancelId, () => ComCall.Call(plugin, Api, "CancelHistoryRequest", cancelId));
                        break;
                    case "wait":
                        DataFeeds.Wait(int.Parse(parts[1], CultureInfo.InvariantCulture));
                        break;
                    case "disconnect":
                        Try("StartDisconnect", () => ComCall.Call(plugin, Api, "StartDisconnect"));
                        Try("Disconnect", () => ComCall.Call(plugin, Api, "Disconnect"));
                        break;
                    default:
                        Console.WriteLine("Unknown step " + args[i]);
                        Console.WriteLine(Usage);
                        return 2;
                }
            }
            Try("OnDestroy", () => ComCall.Call(plugin, Api, "OnDestroy"));
            return 0;
        }

        /// <summary>Sinks every event of the class that one of its COM event sources declares.</summary>
        static void Advise(object plugin)
        {
            var source = (ComSourceInterfacesAttribute)Attribute.GetCustomAttribute(plugin.GetType(), typeof(ComSourceInterfacesAttribute));
            var names = new HashSet<string>(source.Value.Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(n => plugin.GetType().Assembly.GetType(n)).Where(t => t != null).SelectMany(t => t.GetMethods()).Select(m => m.Name));
            foreach (EventInfo ev in plugin.GetType().GetEvents().Where(e => names.Contains(e.Name)))
            {
                ParameterExpression[] parameters = ev.EventHandlerType.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
                Expression body = Expression.Call(typeof(BarchartApi).GetMethod("OnEvent", BindingFlags.Public | BindingFlags.Static), Expression.Constant(ev.Name),
                    Expression.Constant(parameters.Select(p => p.Name).ToArray()),
                    Expression.NewArrayInit(typeof(object), parameters.Select(p => (Expression)Expression.Convert(p, typeof(object)))));
                ev.AddEventHandler(plugin, Expression.Lambda(ev.EventHandlerType, body, parameters).Compile());
            }
        }

        /// <summary>An event: scalars on its line; equally long arrays (bars, ticks) a row a line; an array of structures an item a line.</summary>
        public static void OnEvent(string name, string[] names, object[] args)
        {
            var text = new StringBuilder(DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + name + "(");
            text.Append(string.Join(", ", names.Select((n, i) => args[i] is Array ? n + "[" + ((Array)args[i]).Length + "]" : n + "=" + CoreSink.Format(args[i]))));
            text.Append(")");
            int[] arrays = Enumerable.Range(0, args.Length).Where(i => args[i] is Array).ToArray();
            int length = arrays.Length == 0 ? 0 : arrays.Max(i => ((Array)args[i]).Length);
            // The plug-in's buffer may be longer than what it filled: empty items are left out.
            int[] rows = Enumerable.Range(0, length).Where(r => arrays.Length > 1 || !IsEmpty(((Array)args[arrays[0]]).GetValue(r))).ToArray();
            if (rows.Length < length)
                text.Append(" " + rows.Length + " filled");
            foreach (int r in rows.Take(MaxRows))
                text.Append(Environment.NewLine + "    [" + r + "] " + string.Join(" ", arrays.Where(i => ((Array)args[i]).Length > r)
                    .Select(i => (arrays.Length > 1 ? names[i] + "=" : "") + CoreSink.Format(((Array)args[i]).GetValue(r)))));
            if (rows.Length > MaxRows)
                text.Append(Environment.NewLine + "    ... " + (rows.Length - MaxRows) + " more");
            Say(text.ToString());
        }

        static bool IsEmpty(object item)
        {
            return item == null || item.GetType().IsValueType && item.Equals(Activator.CreateInstance(item.GetType()));
        }

        static void Try(string label, Func<object> call)
        {
            lock (Console.Out)
                ComCall.Try(label, call);
        }

        static void Say(string text)
        {
            lock (Console.Out)
                Console.WriteLine(text);
        }
    }
}
