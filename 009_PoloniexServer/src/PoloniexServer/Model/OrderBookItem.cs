using System;

namespace PoloniexServer.Model
{
    public class OrderBookItem
    {
        /// <summary>
        /// Тип операции
        /// </summary>
        public OperationType Type;
        /// <summary>
        /// Цена
        /// </summary>
        public double Price;
        /// <summary>
        /// Объем
        /// </summary>
        public double Amount;
        /// <summary>
        /// Время последнего актуального запроса об объеме этого пакета
        /// </summary>
        public DateTime TimeTick;
    }
}
