using System.ServiceModel;
using System.ServiceModel.Channels;
using TTATPlugin.TTServiceRef;

namespace TTATPlugin
{
    /// <summary>The plug-in's duplex client of the TT service; the binding follows the address's scheme (IxteTo.WCFConfiguration).</summary>
    public class TTServiceClient : DuplexClientBase<ITTService>, ITTService
    {
        public TTServiceClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress)
            : base(callbackInstance, IxteTo.WCFConfiguration.BindingFor(remoteAddress, binding), remoteAddress)
        {
            IxteTo.WCFConfiguration.CallbackConfig(Endpoint);
        }

        public void Register(string clientID) { Channel.Register(clientID); }
        public void UnRegister(string clientID) { Channel.UnRegister(clientID); }
        public bool Connect(ConnectionParams connParams) { return Channel.Connect(connParams); }
        public string[] AccountsList(string CID) { return Channel.AccountsList(CID); }
        public int PlaceOrder(string CID, string symbol, string account, Order order) { return Channel.PlaceOrder(CID, symbol, account, order); }
        public bool CancelOrder(string CID, int id) { return Channel.CancelOrder(CID, id); }
        public void AddTicker(string CID, string hash, string ticker) { Channel.AddTicker(CID, hash, ticker); }
        public Symbol SymbolByHash(string CID, string hash) { return Channel.SymbolByHash(CID, hash); }
        public void DataSubscribe(string CID, Symbol symbol) { Channel.DataSubscribe(CID, symbol); }
        public void DataUnsubscribe(string CID, Symbol symbol) { Channel.DataUnsubscribe(CID, symbol); }
        public void DOMSubscribe(string CID, int id, Symbol symbol) { Channel.DOMSubscribe(CID, id, symbol); }
        public void DOMUnsubscribe(string CID, int id) { Channel.DOMUnsubscribe(CID, id); }
        public void SearchSymbols(string CID, string pattern) { Channel.SearchSymbols(CID, pattern); }
        public void MarketPositionUpdatesSubscribe(string CID, string account) { Channel.MarketPositionUpdatesSubscribe(CID, account); }
        public void OrderUpdatesSubscribe(string CID, string account) { Channel.OrderUpdatesSubscribe(CID, account); }
        public void BalanceUpdatesSubscribe(string CID, string account) { Channel.BalanceUpdatesSubscribe(CID, account); }
    }
}
