using System.ServiceModel;
using System.ServiceModel.Channels;

namespace TTDataFeedImpl
{
    /// <summary>The data feed's duplex client of the TT service; the binding follows the address's scheme (IxteTo.WCFConfiguration).</summary>
    public class DatafeedServiceClient : DuplexClientBase<TTServiceRef.ITTService>, TTServiceRef.ITTService
    {
        public DatafeedServiceClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress)
            : base(callbackInstance, IxteTo.WCFConfiguration.BindingFor(remoteAddress, binding), remoteAddress)
        {
            IxteTo.WCFConfiguration.CallbackConfig(Endpoint);
        }

        public void Register(string clientID) { Channel.Register(clientID); }
        public void UnRegister(string clientID) { Channel.UnRegister(clientID); }
        public bool Connect(TTServiceRef.ConnectionParams connParams) { return Channel.Connect(connParams); }
        public string[] AccountsList(string CID) { return Channel.AccountsList(CID); }
        public int PlaceOrder(string CID, string symbol, string account, TTServiceRef.Order order) { return Channel.PlaceOrder(CID, symbol, account, order); }
        public bool CancelOrder(string CID, int id) { return Channel.CancelOrder(CID, id); }
        public void AddTicker(string CID, string hash, string ticker) { Channel.AddTicker(CID, hash, ticker); }
        public TTServiceRef.Symbol SymbolByHash(string CID, string hash) { return Channel.SymbolByHash(CID, hash); }
        public void DataSubscribe(string CID, TTServiceRef.Symbol symbol) { Channel.DataSubscribe(CID, symbol); }
        public void DataUnsubscribe(string CID, TTServiceRef.Symbol symbol) { Channel.DataUnsubscribe(CID, symbol); }
        public void DOMSubscribe(string CID, int id, TTServiceRef.Symbol symbol) { Channel.DOMSubscribe(CID, id, symbol); }
        public void DOMUnsubscribe(string CID, int id) { Channel.DOMUnsubscribe(CID, id); }
        public void SearchSymbols(string CID, string pattern) { Channel.SearchSymbols(CID, pattern); }
        public void MarketPositionUpdatesSubscribe(string CID, string account) { Channel.MarketPositionUpdatesSubscribe(CID, account); }
        public void OrderUpdatesSubscribe(string CID, string account) { Channel.OrderUpdatesSubscribe(CID, account); }
        public void BalanceUpdatesSubscribe(string CID, string account) { Channel.BalanceUpdatesSubscribe(CID, account); }
    }
}
