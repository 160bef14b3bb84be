/*
 * Data-contract order description whose serialized properties wrap private fields: side, quantity,
 * limit and stop prices, and a time-in-force code with its date.
 */
using System;
using System.Runtime.Serialization;

namespace TTServiceLib
{
    [DataContract]
    public class Order
    {
        [DataMember]
        public bool IsBuy { get => m_isBuy; set => m_isBuy = value; }
        [DataMember]
        public int Quantity { get => m_quantity; set => m_quantity = value; }
        [DataMember]
        public double PriceLimit { get => m_priceLimit; set => m_priceLimit = value; }
        [DataMember]
        public double PriceStop { get => m_priceStop; set => m_priceStop = value; }
        [DataMember]
        public int TIFType { get => _TIFType; set => _TIFType = value; }
        [DataMember]
        public DateTime TIFDate { get => _TIFDate; set => _TIFDate = value; }

        /// <summary>
        /// A new order defaults to the buy side, while quantity and both prices start at zero.
        /// </summary>
        private bool m_isBuy = true;
        private int m_quantity;
        private double m_priceLimit;
        private double m_priceStop;
        private int _TIFType;
        /// <summary>
        /// Starts at DateTime.MinValue, the default for DateTime, until a caller sets it.
        /// </summary>
        private DateTime _TIFDate;
    }
}
