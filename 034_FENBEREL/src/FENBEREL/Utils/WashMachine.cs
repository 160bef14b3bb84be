/*
 * Keeps one order's record: a pair of trader IDs and order IDs, the order request, the broker
 * symbol, the account and a wash order state. The constructor fixes the trader IDs and works out
 * the symbol key once through WashMachine, while the order IDs stay writable. setSOrder replaces
 * the request, and for a market request it moves the state to Submitted and sets isSetMarlet.
 * StateChange sets any state directly.
 */
namespace Fenvivia
{
    using ATPluginInterface;
    using System.Runtime.CompilerServices;

    public class WashOrder
    {
        private int MCTrderID_;
        private int APTrderID_;
        private int MCOrderID_;
        private int APOrderID_;
        public SNewOrder SOrder;
        public int Limit2MktSecs;
        public bool CancelByMC;
        public string BrokerSymbolName;
        public string BrokerSymbolKey;
        /// <summary>
        /// Holds the default WashOrderStatus value until StateChange or setSOrder assigns one.
        /// </summary>
        public WashOrderStatus washOrderState;
        public bool IsMCCancelRequest;
        public bool IsMcSendNewRequest;
        public string Acccount;
        public bool CancelSend;
        public bool isSetMarlet;
        public WashOrder(int mcTraderID, int aptraderID, int mcOrderID, int aporderID, SNewOrder sorder, string SymbolName, string account)
        {
            this.MCTrderID_ = mcTraderID;
            this.APTrderID_ = aptraderID;
            this.MCOrderID_ = mcOrderID;
            this.APOrderID_ = aporderID;
            this.SOrder = sorder;
            this.BrokerSymbolName = SymbolName;
            this.Acccount = account;
            // The key is computed only here, so later edits to BrokerSymbolName leave
            // BrokerSymbolKey unchanged.
            this.BrokerSymbolKey = WashMachine.GetBrokerSymbolKey(SymbolName);
        }

        public void StateChange(WashOrderStatus newState)
        {
            this.washOrderState = newState;
        }

        public void setSOrder(SNewOrder sorder)
        {
            this.SOrder = sorder;
            // A non-market request leaves washOrderState and isSetMarlet as they were, so
            // isSetMarlet is never cleared here.
            if (this.SOrder.PType_ == OrderPType.Market)
            {
                this.washOrderState = WashOrderStatus.Submitted;
                this.isSetMarlet = true;
            }
        }


        public int MCTrderID
        {
            get
            {
                return this.MCTrderID_;
            }
        }

        public int APTrderID
        {
            get
            {
                return this.APTrderID_;
            }
        }

        public int MCOrderID
        {
            get
            {
                return this.MCOrderID_;
            }
            set
            {
                this.MCOrderID_ = value;
            }
        }

        public int APOrderID
        {
            get
            {
                return this.APOrderID_;
            }
            set
            {
                this.APOrderID_ = value;
            }
        }

        private delegate void DisableOrderStateChage(WashOrderStatus newState);
    }
}
