// Stand-in for Trading Technologies' TT .NET SDK (tt_net_sdk.dll): the session object TTAPI, its options and the worker
// dispatcher the SDK delivers its events on. Only the members TTAPIWrap's TTWrapper calls. The session checks the app
// key ("<public guid>:<secret guid>") and answers from a small simulated market held in this process (SimMarket.cs).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace tt_net_sdk
{
    public enum ServiceEnvironment { ProdLive = 0, ProdSim = 1, UatCert = 2, DevCert = 3 }

    public class TTAPIOptions
    {
        public TTAPIOptions(ServiceEnvironment environment, string appSecretKey, int timeoutMs)
        {
            Environment = environment;
            AppSecretKey = appSecretKey;
            TimeoutMs = timeoutMs;
        }

        public ServiceEnvironment Environment { get; private set; }
        public string AppSecretKey { get; private set; }
        public int TimeoutMs { get; private set; }
    }

    public class ApiCreationException : Exception
    {
        public ApiCreationException(string message) : base(message) { }
    }

    public delegate void ApiInitializeHandler(TTAPI api, ApiCreationException ex);

    /// <summary>The thread the SDK raises its events on.</summary>
    public class Dispatcher
    {
        internal TTAPI Api;
        readonly BlockingCollection<Action> m_queue = new BlockingCollection<Action>();
        readonly Thread m_thread;

        Dispatcher()
        {
            m_thread = new Thread(() =>
            {
                foreach (Action action in m_queue.GetConsumingEnumerable())
                {
                    try { action(); }
                    catch (Exception) { }
                }
            }) { IsBackground = true, Name = "TT worker dispatcher" };
            m_thread.Start();
        }

        public static Dispatcher AttachWorkerDispatcher()
        {
            return new Dispatcher();
        }

        public void BeginInvoke(Action action)
        {
            if (!m_queue.IsAddingCompleted)
                m_queue.Add(action);
        }

        public void Shutdown()
        {
            m_queue.CompleteAdding();
        }
    }

    public class TTAPIStatusUpdateEventArgs : EventArgs
    {
        public bool IsReady { get; internal set; }
        public bool IsDown { get; internal set; }
        public string StatusMessage { get; internal set; }
    }

    public class Account
    {
        internal Account(string name) { AccountName = name; }
        public string AccountName { get; private set; }
        public override string ToString() { return AccountName; }
    }

    /// <summary>A TT session.</summary>
    public class TTAPI
    {
        internal readonly Dispatcher Dispatcher;
        internal readonly SimMarket Market;
        readonly List<Account> m_accounts;
        bool m_started;

        TTAPI(Dispatcher dispatcher, TTAPIOptions options)
        {
            Dispatcher = dispatcher;
            Market = SimMarket.For(options.AppSecretKey);
            string pub = options.AppSecretKey.Substring(0, 4).ToUpperInvariant();
            m_accounts = new List<Account> { new Account("SIM" + pub + "01"), new Account("SIM" + pub + "02") };
            Market.Api = this;
            dispatcher.Api = this;
        }

        /// <summary>Creates the session; the handler gets it (or the reason it failed) on the dispatcher.</summary>
        public static void CreateTTAPI(Dispatcher dispatcher, TTAPIOptions options, ApiInitializeHandler handler)
        {
            dispatcher.BeginInvoke(() =>
            {
                string error = CheckKey(options.AppSecretKey);
                if (error != null)
                    handler(null, new ApiCreationException(error));
                else
                    handler(new TTAPI(dispatcher, options), null);
            });
        }

        static string CheckKey(string key)
        {
            string[] parts = (key ?? "").Split(':');
            Guid g;
            if (parts.Length != 2 || !Guid.TryParse(parts[0], out g) || !Guid.TryParse(parts[1], out g))
                return "Invalid app key: expected <public key>:<secret key>";
            return null;
        }

        public event EventHandler<TTAPIStatusUpdateEventArgs> TTAPIStatusUpdate;

        public void Start()
        {
            m_started = true;
            Market.Start();
            Dispatcher.BeginInvoke(() =>
            {
                var handler = TTAPIStatusUpdate;
                if (handler != null)
                    handler(this, new TTAPIStatusUpdateEventArgs { IsReady = true, StatusMessage = "Ready" });
            });
        }

        internal bool Started { get { return m_started; } }

        public IReadOnlyCollection<Account> Accounts
        {
            get { return m_started ? m_accounts.AsReadOnly() : new List<Account>().AsReadOnly(); }
        }

        public void Shutdown()
        {
            m_started = false;
            Market.Api = null;
            Dispatcher.BeginInvoke(() =>
            {
                var handler = TTAPIStatusUpdate;
                if (handler != null)
                    handler(this, new TTAPIStatusUpdateEventArgs { IsDown = true, StatusMessage = "Shut down" });
                Dispatcher.Shutdown();
            });
        }
    }
}
