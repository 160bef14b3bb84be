// Stand-in for the ddfplus API's historical client (ddfplus.Historical.Client): the tick, minute, nearby-minute,
// latest-minutes and end-of-day requests, their status changes and records. BeginResponse downloads on a thread of
// its own: after the server's latency it checks the login (the request's, else the user RefreshUserInfo fetched) and
// the symbol, builds the records of [Start, End] (up to now) from the simulated market (SimulatedMarket.cs), sorts
// and limits them, and hands them over in batches of BatchSize records or megabytes of CSV text. Cancel stops it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace ddfplus.Historical.Client
{
    public enum DownloadFormat { Csv }
    public enum SortOrder { Ascending, Descending }
    public enum BatchUnits { Records, Megabytes }
    public enum RequestStatus { Ready, Loading, LoadingBackup, NoData, Completed, Error, Canceled }
    public enum EODData { Daily, DailyNearest }

    public interface IRecord
    {
        DateTime Timestamp { get; }
    }

    public interface ITick : IRecord
    {
        double Price { get; }
        int Size { get; }
    }

    public interface IMinute : IRecord
    {
        float Open { get; }
        float High { get; }
        float Low { get; }
        float Close { get; }
        int Volume { get; }
    }

    public interface IEODRecord : IMinute
    {
        int OpenInterest { get; }
    }

    sealed class Record : ITick, IEODRecord
    {
        public string Symbol;
        public DateTime Timestamp { get; set; }
        public double Price { get; set; }
        public int Size { get; set; }
        public float Open { get; set; }
        public float High { get; set; }
        public float Low { get; set; }
        public float Close { get; set; }
        public int Volume { get; set; }
        public int OpenInterest { get; set; }
        public bool IsTick;

        // the record's line in the CSV download
        public override string ToString()
        {
            string time = Timestamp.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            if (IsTick)
                return string.Join(",", Symbol, time, Price.ToString(CultureInfo.InvariantCulture), Size.ToString(CultureInfo.InvariantCulture));
            return string.Join(",", Symbol, time, Open.ToString(CultureInfo.InvariantCulture), High.ToString(CultureInfo.InvariantCulture),
                Low.ToString(CultureInfo.InvariantCulture), Close.ToString(CultureInfo.InvariantCulture), Volume.ToString(CultureInfo.InvariantCulture),
                OpenInterest.ToString(CultureInfo.InvariantCulture));
        }
    }

    public class StatusChangeEventArgs : EventArgs
    {
        public StatusChangeEventArgs(RequestStatus state) { CurrentState = state; }
        public RequestStatus CurrentState { get; private set; }
    }

    public class NewRecordEventArgs : EventArgs
    {
        public NewRecordEventArgs(IList<IRecord> records) { Records = records; }
        public IList<IRecord> Records { get; private set; }
    }

    public abstract class Request
    {
        public delegate void StatusChangeEventHandler(object sender, StatusChangeEventArgs e);
        public delegate void NewRecordEventHandler(object sender, NewRecordEventArgs e);

        public event StatusChangeEventHandler StatusChange;
        public event NewRecordEventHandler NewRecord;

        volatile bool m_canceled;

        protected Request()
        {
            ErrorMessage = "";
            Properties = new Dictionary<string, object>();
            BatchUnits = BatchUnits.Records;
            BatchSize = 1000;
        }

        public string Username { get; set; }
        public string Password { get; set; }
        public string Server { get; set; }
        public string Symbol { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        /// <summary>
        /// Timeout, GZip, Deflate, DownloadFormat and ServerBufferSize are stored but never read in
        /// this stub, so the download is the same whatever they hold. The real client sends them
        /// with the request.
        /// </summary>
        public int Timeout { get; set; }
        public DownloadFormat DownloadFormat { get; set; }
        public bool GZip { get; set; }
        public bool Deflate { get; set; }
        public int MaxRecords { get; set; }
        public SortOrder SortOrder { get; set; }
        public Dictionary<string, object> Properties { get; private set; }
        public BatchUnits BatchUnits { get; set; }
        public int BatchSize { get; set; }
        public int ServerBufferSize { get; set; }
        public string ErrorMessage { get; private set; }

        /// <summary>Nearby requests name a root and get its nearest contract.</summary>
        internal virtual bool Nearby { get { return false; } }

        /// <summary>The records of [from, to) for the instrument, oldest first.</summary>
        internal abstract IEnumerable<IRecord> Build(Instrument instrument, DateTime from, DateTime to);

        public void BeginResponse()
        {
            m_canceled = false;
            new Thread(Download) { IsBackground = true, Name = "ddfplus history " + Symbol }.Start();
        }

        public void Cancel()
        {
            m_canceled = true;
        }

        void Download()
        {
            Thread.Sleep(50); // the server's latency
            if (m_canceled) { Raise(RequestStatus.Canceled); return; }
            Raise(RequestStatus.Loading);
            string user = Username ?? Connection.UserInfoName, password = Password ?? Connection.UserInfoPassword;
            if (!Connection.Known(user, password) || string.IsNullOrEmpty(Server ?? Connection.UserInfoHistoricalServer))
            {
                Fail("Login failed: wrong user name or password, or no historical server");
                return;
            }
            Instrument instrument = SimulatedMarket.Find(Symbol, Nearby);
            if (instrument == null)
            {
                Fail("Symbol not found: " + Symbol);
                return;
            }
            DateTime now = DateTime.Now;
            DateTime end = End == default(DateTime) || End > now ? now : End;
            IEnumerable<IRecord> records = Build(instrument, Start, end);
            if (SortOrder == SortOrder.Descending)
                records = records.Reverse();
            if (MaxRecords > 0)
                records = records.Take(MaxRecords);

            long limit = BatchUnits == BatchUnits.Megabytes ? (long)BatchSize * 1024 * 1024 : BatchSize;
            var batch = new List<IRecord>();
            long size = 0;
            foreach (IRecord record in records)
            {
                if (m_canceled) { Raise(RequestStatus.Canceled); return; }
                batch.Add(record);
                size += BatchUnits == BatchUnits.Megabytes ? record.ToString().Length + 2 : 1;
                if (size >= limit)
                {
                    Deliver(batch);
                    batch = new List<IRecord>();
                    size = 0;
                }
            }
            if (batch.Count > 0)
                Deliver(batch);
            Raise(m_canceled ? RequestStatus.Canceled : RequestStatus.Completed);
        }

        void Fail(string message)
        {
            ErrorMessage = message;
            Raise(RequestStatus.Error);
        }

        void Deliver(List<IRecord> batch)
        {
            if (NewRecord != null)
                NewRecord(this, new NewRecordEventArgs(batch));
        }

        void Raise(RequestStatus state)
        {
            if (StatusChange != null)
                StatusChange(this, new StatusChangeEventArgs(state));
        }

        internal static Record Bar(Instrument i, DateTime time, long from, long to)
        {
            double open, high, low, close;
            int volume;
            SimulatedMarket.Bar(i, from, to, out open, out high, out low, out close, out volume);
            return new Record { Symbol = i.Symbol, Timestamp = time, Open = (float)open, High = (float)high, Low = (float)low, Close = (float)close, Volume = volume };
        }
    }

    /// <summary>Trades, one a second.</summary>
    public class TickRequest : Request
    {
        public string SessionFilter { get; set; }

        internal override IEnumerable<IRecord> Build(Instrument i, DateTime from, DateTime to)
        {
            for (long s = SimulatedMarket.Second(from), end = SimulatedMarket.Second(to); s <= end; s++)
                yield return new Record { Symbol = i.Symbol, Timestamp = SimulatedMarket.Time(s), Price = SimulatedMarket.Price(i, s), Size = SimulatedMarket.Size(i, s), IsTick = true };
        }
    }

    /// <summary>Bars of Interval minutes, stamped with their start; only bars already closed.</summary>
    public class MinuteRequest : Request
    {
        public MinuteRequest() { Interval = 1; }

        public int Interval { get; set; }
        public bool FormT { get; set; }

        internal override IEnumerable<IRecord> Build(Instrument i, DateTime from, DateTime to)
        {
            long step = 60L * Math.Max(1, Interval);
            long first = SimulatedMarket.Second(from), last = SimulatedMarket.Second(to);
            for (long s = (first + step - 1) / step * step; s + step <= last; s += step)
                yield return Bar(i, SimulatedMarket.Time(s), s, s + step);
        }
    }

    /// <summary>Minute bars of the nearest contract of a root.</summary>
    public class NearbyMinuteRequest : MinuteRequest
    {
        internal override bool Nearby { get { return true; } }
    }

    /// <summary>The latest minute bars: those of [Start, now].</summary>
    public class LatestMinutesRequest : MinuteRequest
    {
    }

    /// <summary>Daily bars (of the nearest contract of a root for DailyNearest), with the open interest.</summary>
    public class EODRequest : Request
    {
        readonly EODData m_data;

        public EODRequest(EODData data)
        {
            m_data = data;
        }

        internal override bool Nearby { get { return m_data == EODData.DailyNearest; } }

        internal override IEnumerable<IRecord> Build(Instrument i, DateTime from, DateTime to)
        {
            for (DateTime day = from.Date; day <= to; day = day.AddDays(1))
            {
                long start = SimulatedMarket.Second(day);
                Record bar = Bar(i, day, start, Math.Min(start + 86400, SimulatedMarket.Second(to) + 1));
                bar.OpenInterest = SimulatedMarket.OpenInterest(i, day);
                yield return bar;
            }
        }
    }
}

namespace ddfplus.Historical.Client.Indicators
{
    // belrato imports this namespace and uses nothing from it.
    internal static class NamespaceMarker { }
}

namespace ddfplus.Historical.Client.Predicates
{
    // belrato imports this namespace and uses nothing from it.
    internal static class NamespaceMarker { }
}
