/*
 * Maps stop-order and limit-order emulation enum values to resource strings and to zero-based
 * positional indexes, and maps those indexes back to enum values. Each ToIndex overload and its
 * FromIndexFor method list the same order, so a round trip returns the starting value; changing
 * the order in one without the other breaks that. Any value or index not listed throws a plain
 * Exception.
 */
using torlelio.interop;
using BeldeRia.Properties;
using System;


namespace BeldeRia.PreferencesTrading.ViewModel
{
    /// <summary>
    /// Helper для EPriceOrdersEmulation
    /// </summary>
    public class EPriceOrdersEmulationHelper
    {
        /// <summary>
        /// Преобразование EPriceOrdersEmulation в строку
        /// </summary>
        public static string ToString(EStopOrdersEmulation type)
        {
            // Only the three listed stop values have text; any other value throws instead of
            // returning a blank label.
            switch (type)
            {
                case EStopOrdersEmulation.Native:
                    return TradingResource.EPriceOrdersEmulation_Native;

                case EStopOrdersEmulation.EmulateBidAsk:
                    return TradingResource.EPriceOrdersEmulation_EmulateBidAsk;

                case EStopOrdersEmulation.EmulateTrade:
                    return TradingResource.EPriceOrdersEmulation_EmulateTrade;

                default:
                    throw new Exception("EStopOrdersEmulation Uknown");
            }
        }

        /// <summary>
        /// Stop order is Native 0, EmulateBidAsk 1, EmulateTrade 2, the same positions that
        /// FromIndexForStop reads back.
        /// </summary>
        public static int ToIndex(EStopOrdersEmulation type)
        {
            switch (type)
            {
                case EStopOrdersEmulation.Native:
                    return 0;
                    
                case EStopOrdersEmulation.EmulateBidAsk:
                    return 1;
                    
                case EStopOrdersEmulation.EmulateTrade:
                    return 2;

                default:
                    throw new Exception("EStopOrdersEmulation Uknown");
            }
        }

        /// <summary>
        /// The limit order has five positions, 0 to 4; for example ToIndex(MarketByBidAsk) gives 3,
        /// and FromIndexForLimit(3) returns MarketByBidAsk.
        /// </summary>
        public static int ToIndex(ELimitOrdersEmulation type)
        {
            switch (type)
            {
                case ELimitOrdersEmulation.Native:
                    return 0;

                case ELimitOrdersEmulation.LimitByBidAsk:
                    return 1;

                case ELimitOrdersEmulation.LimitByTrade:
                    return 2;

                case ELimitOrdersEmulation.MarketByBidAsk:
                    return 3;

                case ELimitOrdersEmulation.MarketByTrade:
                    return 4;

                default:
                    throw new Exception("ELimitOrdersEmulation Uknown");
            }
        }

        /// <summary>
        /// Inverse of ToIndex(EStopOrdersEmulation); an index outside 0..2, such as -1 or 3,
        /// throws.
        /// </summary>
        public static EStopOrdersEmulation FromIndexForStop(int index)
        {
            switch (index)
            {
                case 0:
                    return EStopOrdersEmulation.Native;

                case 1:
                    return EStopOrdersEmulation.EmulateBidAsk;

                case 2:
                    return EStopOrdersEmulation.EmulateTrade;

                default:
                    throw new Exception("EStopOrdersEmulation Uknown");
            }
        }

        /// <summary>
        /// Inverse of ToIndex(ELimitOrdersEmulation); valid indexes are 0..4, and anything else
        /// throws.
        /// </summary>
        public static ELimitOrdersEmulation FromIndexForLimit(int index)
        {
            switch (index)
            {
                case 0:
                    return ELimitOrdersEmulation.Native;

                case 1:
                    return ELimitOrdersEmulation.LimitByBidAsk;

                case 2:
                    return ELimitOrdersEmulation.LimitByTrade;

                case 3:
                    return ELimitOrdersEmulation.MarketByBidAsk;

                case 4:
                    return ELimitOrdersEmulation.MarketByTrade;

                default:
                    throw new Exception("ELimitOrdersEmulation Uknown");
            }
        }
    }
}
