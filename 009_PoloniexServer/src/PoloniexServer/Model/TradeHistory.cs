using Newtonsoft.Json;
using System;

namespace PoloniexServer.Model
{
    public class TradeHistory
    {
        /// <summary>
        /// Объем операции, валюта или монеты этого обмена
        /// </summary>
        [JsonProperty("amount")]
        public double Amount { get; set; }
        /// <summary>
        /// Дата операции
        /// </summary>
        [JsonProperty("date")]
        public DateTime Date { get; set; }
        /// <summary>
        /// Глобальный идентификатор операции
        /// </summary>
        [JsonProperty("globalTradeID")]
        public long GlobalTradeID { get; set; }
        /// <summary>
        /// Курс обмена
        /// </summary>
        [JsonProperty("rate")]
        public double Rate { get; set; }
        /// <summary>
        /// Общий объем операции
        /// </summary>
        [JsonProperty("total")]
        public double Total { get; set; }
        /// <summary>
        /// Идентификатор операции
        /// </summary>
        [JsonProperty("tradeID")]
        public long TradeID { get; set; }
        /// <summary>
        /// Тип операции
        /// </summary>
        [JsonProperty("type")]
        public OperationType Type { get; set; }
    }
}
