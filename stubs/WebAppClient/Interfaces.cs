// Stand-in for the broker Web API C# sample client (SampleWebApp/WebAppClient): the consumer interfaces through which
// its SessionManager hands server messages to the application (here BRILEREXClass of QUAREVIAServer).
using WebAPI_1;

namespace SampleWebApp
{
    /// <summary>Session events: logon result, logoff, errors, ping/pong.</summary>
    public interface IConnectionProvider
    {
        void CPSessionStarted(LogonResult result);
        void CPSessionStoped(LoggedOff msg);
        void CPSessionError(string errorDesc);
        void CPPing();
        void CPPong();
    }

    /// <summary>Market data: symbol resolution, subscription status, real-time data, subscribed time bars.</summary>
    public interface IMarketDataListenerInterface
    {
        void MDResolvedSymbol(string requestedSymbol);
        void MDInstrumentStaticInfo(string requestedSymbol, SymbolResolutionReport report);
        void MDNotFoundSymbol(string requestedSymbol);
        void MDUnresolvedSymbol(string requestedSymbol, InformationReport report);
        void MDInstrumentSubscribed(MarketDataSubscriptionStatus status);
        void MDInstrumentUpdate(RealTimeMarketData data);
        void MDTimeBarReportReceived(TimeBarReport report);
    }

    /// <summary>Trading: accounts, trade subscription, orders, positions, balances, currency rates, order history.</summary>
    public interface ITradingConsumerInterface
    {
        void TCAccountsReceived(AccountsReport report);
        void TCTradingSubscriptionStatus(TradeSubscriptionStatus status);
        void TCTradingSnapshotCompletion(TradeSnapshotCompletion snapshot);
        void TCOrderStatusChange(OrderStatus o);
        void TCOrderRequestRejection(OrderRequestReject rejection);
        void TCPositionStatusChange(PositionStatus positionStatus);
        void TCCurrencyRatesRequestResolved(CurrencyRatesReport currencyRatesReport);
        void TCLastStatementBalancesResolved(LastStatementBalancesReport report);
        void TCHistoricalOrdersRequestResolved(HistoricalOrdersReport ordersReport);
    }

    /// <summary>Session (trading hours) information of instruments.</summary>
    public interface ISessionInfoConsumerInterface
    {
        void SIInstrumentSessionInfoInterface(SessionInformationReport report);
    }

    /// <summary>Historical data answers: time bars and time and sales of GET requests.</summary>
    public interface IHistoricalDataConsumerInterface
    {
        void HDTimeBarReportReceived(TimeBarReport report);
        void HDTimeAndSalesReportReceived(TimeAndSalesReport report);
    }
}
