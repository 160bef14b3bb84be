using System;
using System.Collections.Generic;

namespace Fenvivia
{
    public interface IBrokerConnectionCreater
    {
        void Initialize(BaseTradingCenter tradingCenter);
        BrokerConnection CreateBrokerConnection(BrokerConnectionParam param, BaseTradingCenter tradingCenter);
    }

    /// <summary>A broker module: loads its markets and registers its connection creater and order restorers.</summary>
    public interface IBrokerCreater
    {
        void LoadMarketConfig();
        void Initialize(BrokerConnectionsTradingCenter tradingCenter);
    }

    /// <summary>Connect/disconnect access to what serves the accounts (a trading plug-in, thread-safe).</summary>
    public interface IConnectForAccs
    {
        bool IsConnected { get; }
        void Connect();
        void Disconnect();
    }

    /// <summary>A connection to one broker: state, accounts, orders being worked and finished, inventory.</summary>
    public abstract class BrokerConnection : IDisposable
    {
        protected readonly BrokerOrders WorkingOrders_ = new BrokerOrders();
        protected readonly BrokerOrders FinishedOrders_ = new BrokerOrders();
        protected readonly AccTDayOrderKeys AccTDayOrderKeys_ = new AccTDayOrderKeys();
        protected readonly TDayUnchangeWorkingOrders TDayUnchangeWorkingOrders_ = new TDayUnchangeWorkingOrders();

        protected BrokerConnection(BrokerConnectionParam param, BaseTradingCenter tradingCenter)
        {
            ConnectionParam = param;
            TradingCenter = tradingCenter;
            AccRecs = new AccRecs();
            LogDetailFlag = MessageLevel.Detail;
            ConnectionState = BrokerConnectionState.Initializing;
        }

        public BrokerConnectionParam ConnectionParam { get; private set; }
        public BaseTradingCenter TradingCenter { get; private set; }
        public AccRecs AccRecs { get; private set; }
        public MessageLevel LogDetailFlag { get; set; }
        public BrokerConnectionState ConnectionState { get; private set; }
        public string LastStateMessage { get; private set; }
        public string ApiLogPath { get; private set; }

        /// <summary>Inventory the broker reported, per account and symbol key.</summary>
        public readonly Dictionary<string, int> Inventory = new Dictionary<string, int>();

        public void WriteLogMsg(MessageLevel level, string text)
        {
            TradingCenter.WriteLogMsg(level, string.Format("[{0}] {1}", ConnectionParam == null ? "" : ConnectionParam.BrokerName, text));
        }

        protected void SetConnectionState(BrokerConnectionState state, string msg)
        {
            ConnectionState = state;
            LastStateMessage = msg;
            WriteLogMsg(MessageLevel.Detail, string.Format("ConnectionState={0} {1}", state, msg));
            TradingCenter.OnBrokerConnectionState(this, state, msg);
        }

        public virtual bool ConnectToBroker(string apiLogPath)
        {
            ApiLogPath = apiLogPath;
            SetConnectionState(BrokerConnectionState.Connecting, "Connecting...");
            return true;
        }

        public virtual bool DisconnectToBroker()
        {
            SetConnectionState(BrokerConnectionState.Disconnected, "Disconnected");
            return true;
        }

        protected virtual void Reconnect() { }

        /// <summary>The accounts are ready: query their inventory and today's orders, then report them connected.</summary>
        protected void SetAccReady(AccRecs accRecs)
        {
            foreach (AccRec acc in accRecs.ToArray())
            {
                QueryInventory(acc);
                QueryOrders(acc);
            }
            SetConnectionState(BrokerConnectionState.LoginSuccessful, "帳號就緒");
            TradingCenter.OnAccReady(this, accRecs);
        }

        protected virtual void QueryInventory(AccRec accRec) { }
        protected virtual void QueryOrders(AccRec accRec) { }
        protected virtual void OnQueryEnd() { WriteLogMsg(MessageLevel.Detail, "QueryEnd"); }
        protected virtual void SendingOrdersFinished() { }

        protected abstract bool SendNewBrokerOrder(BrokerOrder order, out string sendResult);
        protected abstract void SendCancelOrder(BrokerOrder order);

        /// <summary>Sends a new order; false with the broker's answer when it is not accepted.</summary>
        public bool SendNewOrder(BrokerOrder order, out string sendResult)
        {
            lock (this) return SendNewBrokerOrder(order, out sendResult);
        }

        public void SendCancel(BrokerOrder order)
        {
            lock (this) SendCancelOrder(order);
        }

        /// <summary>Adds a broker-reported inventory quantity of a symbol (isNew: the symbol's first line of a new query result).</summary>
        public void AddInventory(AccRec accRec, BrokerSymbol bsymb, int qty, bool isNew)
        {
            string key = accRec.AccKey + "," + bsymb.SymbolKey;
            lock (Inventory)
            {
                int q = 0;
                if (!isNew) // isNew: the symbol's first line of this query result; its quantity starts afresh
                    Inventory.TryGetValue(key, out q);
                Inventory[key] = q + qty;
            }
            WriteLogMsg(MessageLevel.Detail, string.Format("Inventory {0} {1} {2}", accRec.AccKey, bsymb.SymbolKey, qty));
            TradingCenter.AddInventoryOutsideOrd(accRec, bsymb, InventoryKind.Normal, qty, 0, isNew);
        }

        /// <summary>Forgets the orders of the connection (relogin).</summary>
        protected virtual void ClearOrders() { WorkingOrders_.Clear(); FinishedOrders_.Clear(); }

        /// <summary>Forgets the foreign-futures orders of the connection.</summary>
        protected virtual void ClearForeignOrders() { }

        public virtual void Dispose() { }
    }
}
