// The BridaRo service's data contracts as its clients see them (server: BridaRoServiceLib), and the duplex client.
// Compiled by the trading plug-in (PrireVio.BridaRoServiceRef) and the data feed (CynoDor.BridaRoServiceRef).
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;

#if BRIDARO_DATAFEED
namespace CynoDor.BridaRoServiceRef
#else
namespace PrireVio.BridaRoServiceRef
#endif
{
    static class ContractNamespace
    {
        public const string Value = "http://schemas.datacontract.org/2004/07/BridaRoServiceLib";
    }

    [DataContract(Namespace = ContractNamespace.Value)]
    public class Order
    {
        [DataMember] public bool IsBuy { get; set; }
        [DataMember] public int Quantity { get; set; }
        [DataMember] public double PriceLimit { get; set; }
        [DataMember] public double PriceStop { get; set; }
    }

    [DataContract(Namespace = ContractNamespace.Value)]
    public class ConnectionParams
    {
        [DataMember] public string IP { get; set; }
        [DataMember] public ushort Port { get; set; }
        [DataMember] public string HttpIP { get; set; }
        [DataMember] public ushort HttpPort { get; set; }
    }

    [DataContract(Namespace = ContractNamespace.Value)]
    public class Symbol
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public string Root { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string Exchange { get; set; }
        [DataMember] public string SymbolType { get; set; }
        [DataMember] public int MinMove { get; set; }
        [DataMember] public double PriceScale { get; set; }
        [DataMember] public double PointValue { get; set; }
    }

    [DataContract(Namespace = ContractNamespace.Value)]
    public struct RTTick
    {
        [DataMember] public string SymbolHash;
        [DataMember] public double Price;
        [DataMember] public int Volume;
        [DataMember] public int Field;
    }

    [DataContract(Namespace = ContractNamespace.Value)]
    public class SLData
    {
        [DataMember] public string SymbolHash;
        [DataMember] public double Open;
        [DataMember] public double High;
        [DataMember] public double Low;
        [DataMember] public double Last;
        [DataMember] public int Volume;
    }

    [DataContract(Namespace = ContractNamespace.Value)]
    public class HTick
    {
        [DataMember] public DateTime Time;
        [DataMember] public double Price;
        [DataMember] public int Volume;
    }

    [DataContract(Namespace = ContractNamespace.Value)]
    public class HBar
    {
        [DataMember] public DateTime Time;
        [DataMember] public double Open;
        [DataMember] public double High;
        [DataMember] public double Low;
        [DataMember] public double Close;
        [DataMember] public int Volume;
    }

    [DataContract(Namespace = ContractNamespace.Value)]
    public class DOMLevel
    {
        [DataMember] public double Ask;
        [DataMember] public double Bid;
        [DataMember] public int AskSize;
        [DataMember] public int BidSize;
    }

    [DataContract(Namespace = ContractNamespace.Value)]
    public class DOMData
    {
        [DataMember] public DOMLevel[] Levels;
        [DataMember] public double Last;
    }

    /// <summary>
    /// The duplex client of the BridaRo service. The binding follows the address: the pipe binding it is given for
    /// net.pipe, a TCP binding without security (same limits) when WCFConfiguration pointed the address at net.tcp.
    /// </summary>
    public class BridaRoServiceClient : DuplexClientBase<IBridaRoService>, IBridaRoService
    {
        public BridaRoServiceClient(InstanceContext callback, Binding binding, EndpointAddress address)
            : base(callback, For(binding, address), address)
        {
        }

        static Binding For(Binding binding, EndpointAddress address)
        {
            var pipe = binding as NetNamedPipeBinding;
            if (pipe == null || address.Uri.Scheme != Uri.UriSchemeNetTcp)
                return binding;
            var tcp = new NetTcpBinding(SecurityMode.None)
            {
                OpenTimeout = pipe.OpenTimeout, CloseTimeout = pipe.CloseTimeout, SendTimeout = pipe.SendTimeout,
                ReceiveTimeout = pipe.ReceiveTimeout, MaxReceivedMessageSize = pipe.MaxReceivedMessageSize,
                MaxBufferSize = pipe.MaxBufferSize, MaxBufferPoolSize = pipe.MaxBufferPoolSize
            };
            tcp.ReaderQuotas = pipe.ReaderQuotas;
            return tcp;
        }

        public void Register(string clientID) { Channel.Register(clientID); }
        public void UnRegister(string clientID) { Channel.UnRegister(clientID); }
        public bool Connect(ConnectionParams connParams) { return Channel.Connect(connParams); }
        public string[] AccountsList() { return Channel.AccountsList(); }
        public int PlaceOrder(string symbol, string account, Order order) { return Channel.PlaceOrder(symbol, account, order); }
        public bool CancelOrder(int id) { return Channel.CancelOrder(id); }
        public void AddTicker(string hash, string ticker) { Channel.AddTicker(hash, ticker); }
        public Symbol SymbolByHash(string hash) { return Channel.SymbolByHash(hash); }
        public void DataSubscribe(Symbol symbol) { Channel.DataSubscribe(symbol); }
        public void DataUnsubscribe(Symbol symbol) { Channel.DataUnsubscribe(symbol); }
        public void HistorySubscribe(Symbol symbol, int id, int res, int resSize, DateTime from, DateTime to, string sessTZinfo) { Channel.HistorySubscribe(symbol, id, res, resSize, from, to, sessTZinfo); }
        public void DOMSubscribe(int id, Symbol symbol) { Channel.DOMSubscribe(id, symbol); }
        public void DOMUnsubscribe(int id) { Channel.DOMUnsubscribe(id); }
        public void SearchSymbols(string pattern) { Channel.SearchSymbols(pattern); }
        public void MarketPositionUpdatesSubscribe(string account) { Channel.MarketPositionUpdatesSubscribe(account); }
        public void OrderUpdatesSubscribe(string account) { Channel.OrderUpdatesSubscribe(account); }
        public void BalanceUpdatesSubscribe(string account) { Channel.BalanceUpdatesSubscribe(account); }
    }
}
