/*
 * Manages symbol subscriptions and raises trade, ask and bid events, each carrying a symbol and a
 * value.
 */
namespace PaperTrading
{
    public delegate void RTTick(string symbol, double value);

    public interface ISymbolsProviderProxy
    {
        void Subscribe(string symbol);
        void Unsubscribe(string symbol);
        void UnsubscribeAll();

        event RTTick OnTrade, OnAsk, OnBid;
    }
}
