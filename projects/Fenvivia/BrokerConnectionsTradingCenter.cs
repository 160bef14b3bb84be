using System;
using System.Collections.Generic;
using System.Drawing;

namespace Fenvivia
{
    /// <summary>The trading center over broker connections: broker modules register connection creaters by broker name;
    /// Connect checks the licence (when the product asks for it), then opens one connection per enabled connection
    /// parameter of the product's registry key and reports the accounts once they are ready.</summary>
    public abstract class BrokerConnectionsTradingCenter : BaseTradingCenter
    {
        readonly Dictionary<string, IBrokerConnectionCreater> creaters_ = new Dictionary<string, IBrokerConnectionCreater>();
        readonly List<BrokerConnection> connections_ = new List<BrokerConnection>();
        readonly bool checkWebVer_;

        protected BrokerConnectionsTradingCenter(string commonRegKey, string defaultLogPath, string logPreFileName, Icon icon, string caption, bool checkWebVer)
            : base(commonRegKey, defaultLogPath, logPreFileName, icon, caption)
        {
            checkWebVer_ = checkWebVer;
        }

        public bool NeedReconn { get { return CommonSettings_.NeedReconn; } }
        public int ReconnectInterval { get { return CommonSettings_.ReconnectInterval; } }
        public IList<BrokerConnection> Connections { get { lock (connections_) return connections_.ToArray(); } }

        public void AddBrokerConnectionCreater(string brokerName, IBrokerConnectionCreater creater)
        {
            creaters_[brokerName] = creater;
            creater.Initialize(this);
        }

        public IEnumerable<string> BrokerNames { get { return creaters_.Keys; } }

        /// <summary>The licence check run before connecting (when the product was created with checkWebVer); false stops
        /// the connection with msg.</summary>
        protected virtual bool CheckLicence(BrokerConnectionParam param, out string msg)
        {
            msg = null;
            return true;
        }

        public override bool IsConnected
        {
            get
            {
                lock (connections_)
                    return connections_.Exists(c => c.ConnectionState == BrokerConnectionState.LoginSuccessful);
            }
        }

        public override void Connect()
        {
            SetConnectionState(BrokerConnectionState.Connecting);
            BrokerConnectionParams ps = BrokerConnectionParams.Load(CommonRegKey);
            int opened = 0;
            string lastMsg = "沒有可用的連線設定";
            foreach (BrokerConnectionParam p in ps)
            {
                if (!p.IsEnabled) continue;
                string msg;
                if (checkWebVer_ && !CheckLicence(p, out msg))
                {
                    lastMsg = msg;
                    WriteLogMsg(MessageLevel.Msg_Warning, "授權檢查未通過: " + msg);
                    continue;
                }
                IBrokerConnectionCreater creater = null;
                if (p.BrokerName == null || !creaters_.TryGetValue(p.BrokerName, out creater))
                {
                    if (creaters_.Count == 1) foreach (var c in creaters_.Values) creater = c;
                    else { lastMsg = "不支援的券商: " + p.BrokerName; continue; }
                }
                BrokerConnection conn = creater.CreateBrokerConnection(p, this);
                lock (connections_) connections_.Add(conn);
                opened++;
                conn.ConnectToBroker(CommonSettings_.LogPath);
            }
            if (opened == 0)
                SetConnectFail(lastMsg);
        }

        public override void Disconnect()
        {
            BrokerConnection[] conns;
            lock (connections_) { conns = connections_.ToArray(); connections_.Clear(); }
            foreach (BrokerConnection c in conns)
            {
                c.DisconnectToBroker();
                c.Dispose();
            }
            SetConnectionState(BrokerConnectionState.Disconnected);
            OnAfterDisconnectClick();
        }

        internal protected override void OnBrokerConnectionState(BrokerConnection conn, BrokerConnectionState state, string msg)
        {
            switch (state)
            {
                case BrokerConnectionState.LoginError:
                    SetConnectFail(msg);
                    break;
                case BrokerConnectionState.Connecting:
                case BrokerConnectionState.Reconnecting:
                    SetConnectionState(state);
                    break;
            }
        }

        internal protected override void OnAccReady(BrokerConnection conn, AccRecs accRecs)
        {
            base.OnAccReady(conn, accRecs);
            SetConnectionState(BrokerConnectionState.eConnected);
            SetConnectionState(BrokerConnectionState.Connected);
        }
    }
}
