/*
 * Translates orders between the MTPA_SOrder3 structure and the plugin's own order types, in both
 * directions. In the inbound direction, ParamsFromOrder builds OrderPlaceParams from category,
 * action, price and time-in-force helpers. In the outbound direction, SOrder3FromParams and
 * SOrder3FromOrder fill an MTPA_SOrder3 using the reverse overloads and TIF2TIF. Get_NextMC_ID
 * hands out order IDs from one static counter that is shared by all threads and seeded from the
 * UTC time of day.
 */
using System;
using System.Linq;
using System.Threading;
using ATPluginInterfaceInterop;
using LMAX.Common;
using LMAX.TradingPlugin.Interfaces;

namespace LMAX.TradingPlugin
{
    /// <summary>
    /// Converters from MC CB data structures into our order data structures
    /// </summary>
    public struct OrderUtils
    {
        public static OrderCategory CategoryFromOrder(MTPA_SOrder3 Order)
        {
            // Any category other than limit, market or stop falls through to the exception, so
            // callers see an error instead of a default category.
            switch (Order.Category)
            {
                case MTPA_OrdrCtgry.MTPA_ORCAT_LIMIT:
                    return OrderCategory.Limit;
                case MTPA_OrdrCtgry.MTPA_ORCAT_MARKET:
                    return OrderCategory.Market;
                case MTPA_OrdrCtgry.MTPA_ORCAT_STOP:
                    return OrderCategory.Stop;
            }
            throw new Exception("Unsupported Order Category");
        }

        public static OrderAction ActionFromOrder(MTPA_SOrder3 Order)
        {
            switch (Order.Action)
            {
                case MTPA_OrdrActn.MTPA_ORACT_BUY:
                    return OrderAction.Buy;
                case MTPA_OrdrActn.MTPA_ORACT_SELL:
                    return OrderAction.Sell;
            }
            throw new Exception("Unsupported Order Action");
        }

        /// <summary>
        /// A market order gets price 0; a stop order takes StopPrice and a limit order takes
        /// LimitPrice, with the double cast to decimal.
        /// </summary>
        public static decimal PriceFromOrder(MTPA_SOrder3 Order)
        {
            switch (Order.Category)
            {
                case MTPA_OrdrCtgry.MTPA_ORCAT_MARKET:
                    return 0;
                case MTPA_OrdrCtgry.MTPA_ORCAT_STOP:
                    return (decimal)Order.StopPrice;
                case MTPA_OrdrCtgry.MTPA_ORCAT_LIMIT:
                    return (decimal)Order.LimitPrice;
            }
            throw new Exception("Unsupported Order Category");
        }

        public static bool IsMarketOrder(MTPA_SOrder3 Order)
        {
            return Order.Category == MTPA_OrdrCtgry.MTPA_ORCAT_MARKET;
        }

        public static bool IsStopOrder(MTPA_SOrder3 Order)
        {
            return Order.Category == MTPA_OrdrCtgry.MTPA_ORCAT_STOP;
        }

        /// <summary>
        /// MTPA_TIF_NONE has no direct counterpart, so it is resolved from the category. A market
        /// order becomes IMMEDIATE_FILL_OR_KILL and any other order becomes GOOD_TILL_CANCELLATION.
        /// MTPA_TIF_Day maps to UNDEFINED.
        /// </summary>
        public static Com.Lmax.Api.TimeInForce TIFFromOrder(MTPA_SOrder3 Order)
        {
            switch (Order.TIFType)
            {
                case MTPA_OrdrTimeInForce.MTPA_TIF_FillOrKill:
                    return Com.Lmax.Api.TimeInForce.FILL_OR_KILL;
                case MTPA_OrdrTimeInForce.MTPA_TIF_IOC:
                    return Com.Lmax.Api.TimeInForce.IMMEDIATE_FILL_OR_KILL;
                case MTPA_OrdrTimeInForce.MTPA_TIF_NONE:
                    if (MTPA_OrdrCtgry.MTPA_ORCAT_MARKET == Order.Category)
                        return Com.Lmax.Api.TimeInForce.IMMEDIATE_FILL_OR_KILL;
                    else
                        return Com.Lmax.Api.TimeInForce.GOOD_TILL_CANCELLATION;
                case MTPA_OrdrTimeInForce.MTPA_TIF_Day:
                    return Com.Lmax.Api.TimeInForce.UNDEFINED;
                case MTPA_OrdrTimeInForce.MTPA_TIF_GTC:
                    return Com.Lmax.Api.TimeInForce.GOOD_TILL_CANCELLATION;
            }
            throw new NotSupportedException(string.Format("Unsuppported TIF: {0}", Order.TIFType));
        }

        /// <summary>
        /// This is the reverse of TIFFromOrder, and UNDEFINED maps back to Day, so Day survives a
        /// round trip. NONE does not survive: a limit order with NONE becomes GTC on the way in and
        /// comes back as MTPA_TIF_GTC.
        /// </summary>
        public static MTPA_OrdrTimeInForce TIF2TIF(Com.Lmax.Api.TimeInForce tif)
        {
            switch (tif)
            {
                case Com.Lmax.Api.TimeInForce.FILL_OR_KILL:
                    return MTPA_OrdrTimeInForce.MTPA_TIF_FillOrKill;
                case Com.Lmax.Api.TimeInForce.GOOD_TILL_CANCELLATION:
                    return MTPA_OrdrTimeInForce.MTPA_TIF_GTC;
                case Com.Lmax.Api.TimeInForce.IMMEDIATE_FILL_OR_KILL:
                    return MTPA_OrdrTimeInForce.MTPA_TIF_IOC;
                case Com.Lmax.Api.TimeInForce.UNDEFINED:
                    return MTPA_OrdrTimeInForce.MTPA_TIF_Day;
            }
            throw new NotSupportedException(string.Format("Unsuppported TIF: {0}", tif));
        }

        /// <summary>
        /// Uses the OrderPlaceParams constructor that takes no price, because market orders carry
        /// none.
        /// </summary>
        private static OrderPlaceParams ParamsFromMarketOrder(long acc_id, long instrument_id, MTPA_SOrder3 Order)
        {
            return new OrderPlaceParams(acc_id, instrument_id,
                CategoryFromOrder(Order),
                ActionFromOrder(Order),
                Order.Quantity,
                TIFFromOrder(Order));
        }

        /// <summary>
        /// The decimal price from PriceFromOrder is cast back to double for the priced
        /// OrderPlaceParams constructor.
        /// </summary>
        private static OrderPlaceParams ParamsFromPricedOrder(long acc_id, long instrument_id, MTPA_SOrder3 Order)
        {
            return new OrderPlaceParams(acc_id, instrument_id,
                CategoryFromOrder(Order),
                ActionFromOrder(Order),
                Order.Quantity,
                (double)PriceFromOrder(Order),
                TIFFromOrder(Order));
        }

        /// <summary>
        /// Market orders are dispatched to the price-less overload; limit and stop orders go to the
        /// priced overload. An unsupported category still throws from CategoryFromOrder inside
        /// either path.
        /// </summary>
        public static OrderPlaceParams ParamsFromOrder(long acc_id, long instrument_id, MTPA_SOrder3 Order)
        {
            if (IsMarketOrder(Order))
                return ParamsFromMarketOrder(acc_id, instrument_id, Order);
            return ParamsFromPricedOrder(acc_id, instrument_id, Order);
        }

        #region MT -> MC transforms

        /// <summary>
        /// Only Buy maps to BUY; every other OrderAction value, not just Sell, maps to SELL.
        /// </summary>
        public static MTPA_OrdrActn ActionFromOrder(OrderAction order_act)
        {
            if (order_act == OrderAction.Buy)
                return MTPA_OrdrActn.MTPA_ORACT_BUY;

            return MTPA_OrdrActn.MTPA_ORACT_SELL;
        }

        public static MTPA_OrdrCtgry CategoryFromOrder(OrderCategory order_cat)
        {
            switch (order_cat)
            {
                case OrderCategory.Market: return MTPA_OrdrCtgry.MTPA_ORCAT_MARKET;
                case OrderCategory.Limit: return MTPA_OrdrCtgry.MTPA_ORCAT_LIMIT;
                case OrderCategory.Stop: return MTPA_OrdrCtgry.MTPA_ORCAT_STOP;
            }

            throw new ArgumentOutOfRangeException("order_cat");
        }

        /// <summary>
        /// Only limit orders carry a limit price; every other category yields 0.
        /// </summary>
        public static double LimitPriceFromOrder(Order order)
        {
            switch (order.Category)
            {
                case OrderCategory.Limit:
                    return (double)order.Price.Value;
            }

            return 0;
        }

        /// <summary>
        /// A stop order without a Price falls back to FilledPriceD; every other category yields 0.
        /// </summary>
        public static double StopPriceFromOrder(Order order)
        {
            switch (order.Category)
            {
                case OrderCategory.Stop:
                    return order.Price != null
                        ? (double)order.Price.Value
                        : order.FilledPriceD;
            }

            return 0;
        }

        /// <summary>
        /// The single Price is written to both LimitPrice and StopPrice, whatever the category.
        /// </summary>
        public static MTPA_SOrder3 SOrder3FromParams(OrderPlaceParams _params)
        {
            MTPA_SOrder3 order3 = new MTPA_SOrder3();
            order3.Action = ActionFromOrder(_params.Action);
            order3.Category = CategoryFromOrder(_params.Category);
            order3.LimitPrice = _params.Price;
            order3.StopPrice = _params.Price;
            // Casting Conracts to int drops any fractional part; for example, 2.7 becomes 2.
            order3.Quantity = (int)_params.Conracts;
            // A ReplacedOrderID of -1 and a default DateTime for TIFGTDDate are written on every
            // built order, together with the SIMPLE order type.
            order3.ReplacedOrderID = -1;
            order3.tag = 0;
            order3.TIFGTDDate = new DateTime();
            order3.TIFType = TIF2TIF(_params.TIF);
            order3.Type = MTPA_OrdrType.MTPA_ORTP_SIMPLE;

            return order3;
        }

        /// <summary>
        /// Unlike SOrder3FromParams, this fills the limit and stop prices separately, so only the
        /// field that matches the category is non-zero.
        /// </summary>
        public static MTPA_SOrder3 SOrder3FromOrder(Order order)
        {
            MTPA_SOrder3 order3 = new MTPA_SOrder3();
            order3.Action = ActionFromOrder(order.Action);
            order3.Category = CategoryFromOrder(order.Category);
            order3.LimitPrice = LimitPriceFromOrder(order);
            order3.StopPrice = StopPriceFromOrder(order);
            order3.Quantity = (int)order.Quantity;
            order3.ReplacedOrderID = -1;
            order3.tag = 0;
            order3.TIFGTDDate = new DateTime();
            order3.TIFType = TIF2TIF(order.TIF);
            order3.Type = MTPA_OrdrType.MTPA_ORTP_SIMPLE;

            return order3;
        }

        public static MTPA_SOrder3 NormalizeOrder3(MTPA_SOrder3 order3)
        {
            MTPA_SOrder3 res = order3;

            return res;
        }

        #endregion

        #region utils 

        /// <summary>
        /// Interlocked.Increment lets concurrent callers each receive a distinct ID. After
        /// int.MaxValue the increment wraps to a negative value; the counter is then reset to 0 and
        /// the method retries, so the next ID returned is 1.
        /// </summary>
        public static int Get_NextMC_ID()
        {
            int res = Interlocked.Increment(ref next_mc_order_id);
            if (0 > res)
            {
                Interlocked.Exchange(ref next_mc_order_id, 0);
                return Get_NextMC_ID();
            }
            return res;
        }


        /// <summary>
        /// Market and stop categories give IOC and limit gives Day; any other category also gives
        /// IOC.
        /// </summary>
        private static MTPA_OrdrTimeInForce CalcTIFByCategory(MTPA_OrdrCtgry category)
        {
            switch (category)
            {
                case MTPA_OrdrCtgry.MTPA_ORCAT_MARKET:
                case MTPA_OrdrCtgry.MTPA_ORCAT_STOP:
                    return MTPA_OrdrTimeInForce.MTPA_TIF_IOC;
                case MTPA_OrdrCtgry.MTPA_ORCAT_LIMIT:
                    return MTPA_OrdrTimeInForce.MTPA_TIF_Day;
            }
            return MTPA_OrdrTimeInForce.MTPA_TIF_IOC;
        }
        #endregion utils 
        /// <summary>
        /// The counter is seeded with the milliseconds elapsed since UTC midnight, which lies
        /// between 0 and 86,399,999. For example, at 01:00 UTC the seed is 3,600,000, so the first
        /// ID handed out is 3,600,001.
        /// </summary>
        private static int next_mc_order_id = (int)DateTime.UtcNow.TimeOfDay.TotalMilliseconds;
    }
}
