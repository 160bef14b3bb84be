/*
 * Maps BridaRoAPI feed records to IxteTo data types field by field, with one stateless method per
 * kind: tick, bar, symbol and depth-of-market level.
 */
using System;
using BridaRoAPI;
using IxteTo;
using IxteTo.Common;
using IxteTo.DataFeeds;

namespace BridaRoServiceLib
{
    public class BridaRoUtils
    {
        public HTick TickData2HTick(TickData tick)
        {
            return new HTick(tick.Time, tick.Price, tick.Volume);
        }

        public HBar BarData2HBar(BarData bar)
        {
            // The bar's Price is passed as the fifth argument, right after Open, High and Low.
            return new HBar(bar.Time, bar.Open, bar.High, bar.Low, bar.Price, bar.Volume);
        }

        public Symbol SymbolData2Symbol(SymbolData symbol)
        {
            return new Symbol(symbol.Name, symbol.Desc, symbol.Exch, symbol.Type);
        }

        public DOMLevel NativeLevel2DOMLevel(DOMlvl level)
        {
            return new DOMLevel(level.Ask, level.Bid, level.AskVolume, level.BidVolume);
        }
    }
}
