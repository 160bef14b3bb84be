/*
 * Converts TTAPIWrap SymbolData and DOMlvl values into the service's Symbol and DOMLevel types by
 * copying fields.
 */
using System;

namespace TTServiceLib
{
    [Serializable]
    public class TTUtils
    {
        public Symbol SymbolData2Symbol(TTAPIWrap.SymbolData symbol)
        {
            // Name, description, exchange and type go through the constructor. The other fields
            // are set afterwards, with Expiry stored as ExpiryDate.
            return new Symbol(symbol.Name, symbol.Desc, symbol.Exch, symbol.Type)
            {
                PriceScale = symbol.PriceScale,
                MinMove = symbol.MinMove,
                PointValue = symbol.PointValue,
                ExpiryDate = symbol.Expiry
            };
        }

        public DOMLevel NativeLevel2DOMLevel(TTAPIWrap.DOMlvl level)
        {
            return new DOMLevel(level.Ask, level.Bid, level.AskVolume, level.BidVolume);
        }
    }
}
