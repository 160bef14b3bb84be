/*
 * Keeps an in-memory order book. Parse builds the sell and buy dictionaries from two objects
 * enumerated as dynamic, reading each entry's Name as a price and its Value as an amount, and
 * tracks the lowest sell as the ask and the highest buy as the bid. Update then applies one price
 * level at a time: a positive amount inserts or replaces a level, and any other amount removes it.
 * The IsActualUpdate flags and tick times are set only when a call replaces the stored ask or bid.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PoloniexServer.Model
{
    public class OrderBook
    {
        /// <summary>
        /// Stays null until a sell is parsed or added; while it is null, the Ask getter returns a
        /// new empty item with Price 0 on every read.
        /// </summary>
        private OrderBookItem _ask;
        /// <summary>
        /// Получит первоочередной ордер на продажу
        /// </summary>
        public OrderBookItem Ask { get { return _ask == null ? new OrderBookItem() : _ask; } }
        /// <summary>
        /// Словарь ордеров на продажу
        /// </summary>
        public Dictionary<double, OrderBookItem> Sells = new Dictionary<double, OrderBookItem>();

        /// <summary>
        /// Same rule as _ask, for the buy side and the Bid getter.
        /// </summary>
        private OrderBookItem _bid;
        /// <summary>
        /// Получит первоочередной ордер на покупку
        /// </summary>
        public OrderBookItem Bid { get { return _bid == null ? new OrderBookItem() : _bid; } }
        /// <summary>
        /// Словарь ордеров на покупку
        /// </summary>
        public Dictionary<double, OrderBookItem> Buys = new Dictionary<double, OrderBookItem>();
        /// <summary>
        /// Был ли обновлен входной ордер
        /// </summary>
        public bool IsActualUpdate { get { return IsActualUpdateAsk || IsActualUpdateBid; } }
        /// <summary>
        /// Был ли обновлен ордер аск
        /// </summary>
        public bool IsActualUpdateAsk { get; private set; }
        /// <summary>
        /// Был ли обновлен ордер бид
        /// </summary>
        public bool IsActualUpdateBid { get; private set; }
        /// <summary>
        /// Время последнего актуального обновления ордеров на продажу
        /// </summary>
        public DateTime LastActualTickAsk { get; private set; }
        /// <summary>
        /// Время последнего актуального обновления ордеров на покупку
        /// </summary>
        public DateTime LastActualTickBid { get; private set; }
        /// <summary>
        /// Время последнего актуального обновления ордера
        /// </summary>
        public DateTime LastActualTick { get { return (LastActualTickAsk > LastActualTickBid) ? LastActualTickAsk : LastActualTickBid; } }
        /// <summary>
        /// Парсит данные стакана
        /// </summary>
        /// <param name="sells">ордера на продажу</param>
        /// <param name="buys">ордера на покупку</param>
        /// <returns></returns>
        public static OrderBook Parse(object sells, object buys)
        {
            // Both flags are set and both ticks stamped, so a freshly parsed book reads as updated
            // on each side.
            var orderbook = new OrderBook()
            {
                IsActualUpdateAsk = true,
                IsActualUpdateBid = true,
                LastActualTickAsk = DateTime.UtcNow,
                LastActualTickBid = DateTime.UtcNow
            };

            double price;
            double amount;

            // Entries whose name or value fails to parse are skipped without error.
            foreach (var sell in (dynamic)sells)
            {
                price = 0;
                amount = 0;

                if ((DoubleTryParse(sell.Name, out price))
                    && (DoubleTryParse(sell.Value.ToString(), out amount)))
                {
                    var oItem = new OrderBookItem() { Price = price, Amount = amount, Type = OperationType.sell };

                    // Because the dictionary is indexed by price, a repeated price overwrites the
                    // earlier entry instead of throwing.
                    orderbook.Sells[price] = oItem;

                    // The lowest price wins; for example, sells at 0.5, 0.3 and 0.4 leave _ask at
                    // 0.3.
                    if ((orderbook._ask == null) || (orderbook._ask.Price > price))
                        orderbook._ask = oItem;
                }
            }

            foreach (var buy in (dynamic)buys)
            {
                price = 0;
                amount = 0;

                if ((DoubleTryParse(buy.Name, out price))
                    && (DoubleTryParse(buy.Value.ToString(), out amount)))
                {
                    var oItem = new OrderBookItem() { Price = price, Amount = amount, Type = OperationType.buy };

                    orderbook.Buys[price] = oItem;

                    // The highest price wins; for example, buys at 0.1 and 0.2 leave _bid at 0.2.
                    if ((orderbook._bid == null) || (orderbook._bid.Price < price))
                        orderbook._bid = oItem;
                }
            }

            return orderbook;
        }

        public static bool DoubleTryParse(string value, out double dVal)
        {
            // Replaces '.' with the current culture's decimal separator before TryParse, so "0.25"
            // still parses under a comma culture; value must not be null.
            value = value.Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
            return Double.TryParse(value, out dVal);
        }

        /// <summary>
        /// Any type other than sell is handled as a buy.
        /// </summary>
        public void Update(OrderBookItem obItem)
        {
            // Both flags are cleared first, so they stay false on every path that leaves the best
            // price unchanged.
            IsActualUpdateAsk = false;
            IsActualUpdateBid = false;

            if (obItem.Type == OperationType.sell)
            {
                if (obItem.Amount > 0)
                {
                    Sells[obItem.Price] = obItem;

                    // Because the test is >=, re-posting the current ask price replaces _ask: with
                    // the ask at 0.30, a sell at 0.30 sets the flag, while a sell at 0.35 is only
                    // stored in Sells.
                    if ((this._ask == null)
                        || (this._ask.Price >= obItem.Price))
                    {
                        this._ask = obItem;
                        IsActualUpdateAsk = true;
                        LastActualTickAsk = DateTime.UtcNow;
                        return;
                    }
                }
                else
                {
                    // A zero or negative amount removes the level; removing a price that is not
                    // present has no effect.
                    this.Sells.Remove(obItem.Price);

                    if (Sells.Count > 0)
                    {
                        if ((this._ask == null)
                            || (this._ask.Price == obItem.Price))
                        {
                            // When the current ask is removed, the ask falls back to the lowest
                            // remaining key: removing 0.3 from 0.3, 0.4 and 0.5 makes 0.4 the ask.
                            // Min scans every key.
                            this._ask = this.Sells[Sells.Keys.Min()];
                            IsActualUpdateAsk = true;
                            LastActualTickAsk = DateTime.UtcNow;
                            return;
                        }
                    }
                }
            }
            else
            {
                if (obItem.Amount > 0)
                {
                    Buys[obItem.Price] = obItem;

                    // Mirrors the sell rule with <=, so an equal or higher buy price becomes the
                    // bid.
                    if ((this._bid == null)
                        || (this._bid.Price <= obItem.Price))
                    {
                        this._bid = obItem;
                        IsActualUpdateBid = true;
                        LastActualTickBid = DateTime.UtcNow;
                        return;
                    }
                }
                else
                {
                    this.Buys.Remove(obItem.Price);

                    if (Buys.Count > 0)
                    {
                        if ((this._bid == null)
                            || (this._bid.Price == obItem.Price))
                        {
                            // When the current bid is removed, the bid becomes the highest
                            // remaining price found by Keys.Max().
                            this._bid = this.Buys[Buys.Keys.Max()];
                            IsActualUpdateBid = true;
                            LastActualTickBid = DateTime.UtcNow;
                            return;
                        }
                    }
                }
            }
        }
    }
}
