// The data feed's requests, reply records and converters (the BridaRo twins of 013's RTDand.cs, SymbolsData.cs,
// TTDataHelper.cs and delegates).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ServiceModel;
using IxteTo;
using IxteTo.Common;
using IxteTo.DataFeeds;
using CynoDor.BridaRoServiceRef;

namespace CynoDor
{
    // Asks to show symbols that match a pattern
    public delegate void search_symbols(string pattern);
    // X-thread proceduring delegate
    public delegate void action();

    /// <summary>Addressees of the service's BridaRoInfo the feed skips: msgForAll, the messages for the broker profiles (orders).</summary>
    public enum clientMsgCode
    {
        msgForAll = EMessageAddressee.MSG_ADDRESS_ORDERS,
    }

    /// <summary>A real-time subscription the service refused.</summary>
    [Serializable]
    public class BridaRoSubscribeException : ApplicationException
    {
        public BridaRoSubscribeException(string message) : base(message) { }
    }

    /// <summary>The data feed's duplex client of the BridaRo service.</summary>
    public class DatafeedServiceClient : BridaRoServiceClient
    {
        public DatafeedServiceClient(InstanceContext callback, System.ServiceModel.Channels.Binding binding, EndpointAddress address)
            : base(callback, binding, address)
        {
        }
    }

    /// <summary>A real-time, status-line or DOM subscription of the core; keyed by the symbol's hash (the description before ';').</summary>
    public class RealTimeRequest
    {
        public int Id;
        public string Symbol, Description, Exchange, DomRequest = "";
        public SymbolCategory Category;
        public Field Field;
        public DateTime From, To;
        public bool bAdvise = true;
        public bool bStatusLine;

        public RealTimeRequest(int id, string symbol, string description, SymbolCategory category, string exchange, string domRequest)
        {
            Id = id;
            Symbol = symbol;
            Description = description;
            Category = category;
            Exchange = exchange;
            DomRequest = domRequest;
        }

        public RealTimeRequest(int id, string symbol, string description, SymbolCategory category, string exchange, Field field, DateTime from, DateTime to)
            : this(id, symbol, description, category, exchange, "")
        {
            Field = field;
            From = from;
            To = to;
        }

        public string HashString()
        {
            return (Description ?? "").Split(';')[0];
        }
    }

    public class HistoryRequest
    {
        public int Id;
        public string Symbol, Description, Exchange, Sessions, SessionsTimeZoneInformation;
        public SymbolCategory Category;
        public DateTime From, To;
        public Resolution Resolution;
        public int ResolutionSize;

        public HistoryRequest(int id, string symbol, string description, SymbolCategory category, string exchange, DateTime from, DateTime to,
                              Resolution resolution, int resolutionSize, string sessions, string sessionsTimeZoneInformation)
        {
            Id = id;
            Symbol = symbol;
            Description = description;
            Category = category;
            Exchange = exchange;
            From = from;
            To = to;
            Resolution = resolution;
            ResolutionSize = resolutionSize;
            Sessions = sessions;
            SessionsTimeZoneInformation = sessionsTimeZoneInformation;
        }
    }

    public class SearchRequest
    {
        public string m_pattern;
        public SearchRequest(string pattern) { m_pattern = pattern; }
    }

    public class SymbolsData
    {
        public string m_pattern;
        public List<Symbol> m_symbols;
        public SymbolsData(string pattern, Symbol[] data)
        {
            m_pattern = pattern;
            m_symbols = data == null ? null : new List<Symbol>(data);
        }
    }

    public class RTData
    {
        public STick m_tickData;
        public Field m_field;
        public RTData(STick tick, Field field)
        {
            m_tickData = tick;
            m_field = field;
        }
    }

    public class HistoryTickData
    {
        public int m_reqID;
        public List<HTick> m_ticks;
        public HistoryTickData(int id, List<HTick> ticks)
        {
            m_reqID = id;
            m_ticks = ticks;
        }
    }

    public class HistoryBarData
    {
        public int m_reqID;
        public List<HBar> m_bars;
        public HistoryBarData(int id, List<HBar> bars)
        {
            m_reqID = id;
            m_bars = bars;
        }
    }

    public class DOMDataEx
    {
        public int ID;
        public DOMData Data;
        public DOMDataEx(int id, DOMData data)
        {
            ID = id;
            Data = data;
        }
    }

    public static class Converters
    {
        public static STick HTick2STick(HTick tick)
        {
            STick t = new STick();
            Utils.DateTime2JulianDate(tick.Time, out t.Date, out t.Time);
            t.Price = tick.Price;
            t.Volume = tick.Volume;
            t.Status = 13;
            return t;
        }

        public static SBar HBar2SBar(HBar bar)
        {
            SBar bar2 = new SBar();
            Utils.DateTime2JulianDate(bar.Time, out bar2.Date, out bar2.Time);
            bar2.Open = bar.Open;
            bar2.High = bar.High;
            bar2.Low = bar.Low;
            bar2.Close = bar.Close;
            bar2.TotalTicks = bar2.UpTicks = bar2.TotalVolume = bar2.UpVolume = bar.Volume;
            bar2.DownTicks = bar2.DownVolume = 0;
            bar2.Status = 13;
            return bar2;
        }

        public static SBarEx HBar2SBarEx(HBar bar)
        {
            SBarEx bar2 = new SBarEx();
            Utils.DateTime2JulianDate(bar.Time, out bar2.Date, out bar2.Time);
            bar2.Open = bar.Open;
            bar2.High = bar.High;
            bar2.Low = bar.Low;
            bar2.Close = bar.Close;
            bar2.TotalTicks = bar2.UpTicks = bar2.TotalVolume = bar2.UpVolume = bar.Volume;
            bar2.DownTicks = bar2.DownVolume = 0;
            bar2.Status = 13;
            return bar2;
        }
    }

    /// <summary>The core's binary records: structs laid end to end as their memory layout (Pack 1).</summary>
    public static class BarsPack
    {
        public static byte[] Bars2Bytes<T>(T[] items) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            byte[] bytes = new byte[size * items.Length];
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                for (int i = 0; i < items.Length; i++)
                {
                    Marshal.StructureToPtr(items[i], buffer, false);
                    Marshal.Copy(buffer, bytes, i * size, size);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return bytes;
        }

        public static byte[] StatusLine2Bytes(SStatusLine sl)
        {
            return Bars2Bytes(new[] { sl });
        }
    }

    /// <summary>Real-time ticks gathered by symbol and field until the output loop sends them.</summary>
    public sealed class BridaRoDataHelper
    {
        private readonly object rtSync = new object();
        private readonly Dictionary<string, Dictionary<Field, List<STick>>> m_rt_data = new Dictionary<string, Dictionary<Field, List<STick>>>();

        public void OnRT(string symbHash, RTData data)
        {
            lock (rtSync)
            {
                if (!m_rt_data.ContainsKey(symbHash))
                    m_rt_data.Add(symbHash, new Dictionary<Field, List<STick>>());
                if (!m_rt_data[symbHash].ContainsKey(data.m_field))
                    m_rt_data[symbHash].Add(data.m_field, new List<STick>());
                m_rt_data[symbHash][data.m_field].Add(data.m_tickData);
            }
        }

        public Dictionary<string, Dictionary<Field, List<STick>>> DataRT
        {
            get
            {
                lock (rtSync)
                {
                    var copy = new Dictionary<string, Dictionary<Field, List<STick>>>();
                    foreach (var p in m_rt_data) copy.Add(p.Key, new Dictionary<Field, List<STick>>(p.Value));
                    return copy;
                }
            }
        }

        public void ClearRT()
        {
            lock (rtSync)
            {
                m_rt_data.Clear();
            }
        }
    }

    /// <summary>A bounded queue whose Dequeue waits for an item (null items wake the reader on shut-down).</summary>
    public class BlockingQueue
    {
        private readonly Queue<object> m_queue = new Queue<object>();
        private readonly int m_capacity;

        public BlockingQueue(int capacity)
        {
            m_capacity = capacity;
        }

        public void Enqueue(object item)
        {
            lock (m_queue)
            {
                while (m_queue.Count >= m_capacity) System.Threading.Monitor.Wait(m_queue);
                m_queue.Enqueue(item);
                System.Threading.Monitor.PulseAll(m_queue);
            }
        }

        public object Dequeue()
        {
            lock (m_queue)
            {
                while (m_queue.Count == 0) System.Threading.Monitor.Wait(m_queue);
                object item = m_queue.Dequeue();
                System.Threading.Monitor.PulseAll(m_queue);
                return item;
            }
        }
    }

    /// <summary>The core's log writer (CLSID 0f3ea0d9) for the feed's messages; the console where the core has none.</summary>
    internal class Logger
    {
        private BridaRoDataFeedInterop.ILogWriter m_logger;

        public Logger(string name)
        {
            try
            {
                m_logger = (BridaRoDataFeedInterop.ILogWriter)IxteTo.ComActivator.CreateInstance(Type.GetTypeFromCLSID(new Guid("0f3ea0d9-cbe2-42b9-9e8d-367615fb0434")));
                m_logger.Initialize("TSSupplier", name);
            }
            catch
            {
                m_logger = null;
            }
        }

        public void LogText(string text)
        {
            if (m_logger != null) m_logger.LogText(text);
            else Console.WriteLine(text);
        }
    }
}
