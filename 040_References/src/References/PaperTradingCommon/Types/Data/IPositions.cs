/*
 * Position collection that raises an event for each position change and each trade; the trade
 * event gives the profit, its currency and the account name.
 */
using System.Collections.Generic;
using ATPluginInterfaceInterop;

namespace PaperTrading
{
    public delegate void TOnPosition(Position position);
    public delegate void TOnTrade(double Profit, MTPA_MCSymbolCurrency profit_currency, string Account);

    public interface IPositions : ICollection<Position>, IQueryProcessor 
    {
        event TOnTrade OnTrade;
        event TOnPosition OnPosition;
    }
}
