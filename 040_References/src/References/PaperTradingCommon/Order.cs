/*
 * Represents one paper-trading order: its interop parameters, its instrument and account, and its
 * fill progress and status. A new order starts as received. SetFilled records cumulative fills and
 * moves the status to partly or fully filled, and Update changes size or prices in place.
 * IsFinalState makes RemainQty report zero once the order is finished. Price and FillDirection
 * together describe when a resting order triggers: Price picks the relevant level, and
 * FillDirection says which side of it the market must reach. Serialization is hand-written,
 * flattening the parameters into named entries next to the order's own fields.
 */
using System;
using System.Runtime.Serialization;
using System.Globalization;

namespace PaperTrading
{
    using ATPluginInterfaceInterop;

    [Serializable]
    public class Order : IEntity<Order>, IComparable<Order>, IEquatable<Order>, ICloneable, ISerializable
    {
        // IEntity
        public int OrderID { get; private set; } // Unique per account !
        
        /// <summary>
        /// Excluded from default serialization because GetObjectData and the deserializing
        /// constructor write and read each of its fields by name.
        /// </summary>
        [NonSerialized]
        private MTPA_SOrder3 m_info;

        /// <summary>
        /// Update and SetAllContracts change the parameters through m_info directly. From outside,
        /// they can only be set at construction.
        /// </summary>
        public MTPA_SOrder3 Info { get { return this.m_info;}
                                    private set { this.m_info = value;}
                                 } // Order Parameters
        public Instrument   Symbol { get; private set; } // Map object
        public string AccountName { get; private set; } // Trading Account Map object
        
        // obvious properties
        public ATPluginInterfaceInterop.MTPA_MCSymbolCurrency CurrencyCode { get { return this.Symbol.Info.SymbolCurrency; } }
        public int            FilledContracts { get; set; }
        public double         AvgFillPrice { get; set; }
        /// <summary>
        /// The ordinary constructor starts this at received; SetFilled moves it to partly filled or
        /// filled.
        /// </summary>
        public MTPA_OrdrsStatus Status { get; set;}
       
        // calculated properties
        public Int32 RemainQty
        {
            // Example: Quantity 10 with 4 filled gives 6. Once the status is final the result is
            // 0, even if fewer than 10 were filled, as after a cancel.
            get
            {
                if (IsFinalState)
                    return 0;

                return this.Info.Quantity - this.FilledContracts;
            }
        }

        public bool Equals(Order other)
        {
            if (ReferenceEquals(null, other))
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (this.OrderID != other.OrderID)
                return false;

            // The equality of MTPA_SOrder3 decides this step. LastFilledContracts, LastFillPrice
            // and ErrMsg take no part in Equals or GetHashCode.
            if (!this.Info.Equals(other.Info))
                return false;

            if (!this.Symbol.Equals(other.Symbol))
                return false;

            if (!String.Equals(this.AccountName, other.AccountName))
                return false;

            if (this.FilledContracts != other.FilledContracts)
                return false;

            if (!this.Status.Equals(other.Status))
                return false;           

            return this.AvgFillPrice.Equals(other.AvgFillPrice);
        }

        public int CompareTo(Order other)
        {
            // IDs are compared as strings, so the ordering is textual: ID "10" sorts before "9".
            return String.Compare(this.ID, other.ID, StringComparison.InvariantCulture);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // The type test is exact, so an instance of a derived class never equals an Order.
            if (obj.GetType() != this.GetType())
                return false;

            return this.Equals((Order)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Starts from OrderID and folds in each member that Equals compares, multiplying
                // by 397 and XORing under unchecked. FilledContracts, Status and AvgFillPrice
                // change as fills arrive, so a live order's hash changes with them.
                int hash = this.OrderID;
                hash = hash * 397 ^ this.Info.GetHashCode();
                hash = hash * 397 ^ this.Symbol.GetHashCode();
                hash = hash * 397 ^ (AccountName != null ? AccountName.GetHashCode() : 0);
                hash = hash * 397 ^ FilledContracts;
                hash = hash * 397 ^ this.Status.GetHashCode();
                hash = hash * 397 ^ AvgFillPrice.GetHashCode();
                return hash;
            }
        }

        public static bool operator ==(Order left, Order right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(Order left, Order right)
        {
            return !Equals(left, right);
        }

        public object Clone()
        {
            // MemberwiseClone simply duplicate memory: copies all members of the member, including references.
            // We use it to create a shallow copy, with the understanding that no member in the Order class references
            // a dynamic/unmanaged type. Basically, it will bite us if we use it in the future to clone references to
            // classes (for example, to fill an Instrument) that is a managed representation of an unmanaged type. E.g. IDispatch.
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Stores the arguments as given, without validation, and sets the status to received. Fill
        /// counts and prices start at zero.
        /// </summary>
        public Order( Instrument symbol,  MTPA_SOrder3 info, int orderId, string accountId )
        {
            this.Symbol = symbol;
            this.Info = info;
            this.OrderID = orderId;
            this.AccountName = accountId;
            this.Status = MTPA_OrdrsStatus.MTPA_OrdrStatusRecieved;
        }
        public Order( SerializationInfo info, StreamingContext context )
        {
            // Rebuilds the parameters from the entries written by GetObjectData. Every key read
            // here must be present or GetValue throws, so a key added to one method must be added
            // to the other.
            this.Info = new MTPA_SOrder3()
                        {
                            Action    = (MTPA_OrdrActn)info.GetValue("Action", typeof(MTPA_OrdrActn)),
                            Category  = (MTPA_OrdrCtgry)info.GetValue("Category", typeof(MTPA_OrdrCtgry)),
                            FromEntryID = (int)info.GetValue("FromEntryID", typeof(int)),
                            LimitPrice = (double)info.GetValue("LimitPrice", typeof(double)),
                            Quantity = (int)info.GetValue("Quantity", typeof(int)),
                            ReplacedOrderID = (int)info.GetValue("ReplacedOrderID", typeof(int)),
                            StopPrice = (double)info.GetValue("StopPrice", typeof(double)),
                            TIFGTDDate = (DateTime)info.GetValue("TIFGTDDate", typeof(DateTime)),
                            TIFType = (MTPA_OrdrTimeInForce)info.GetValue("TIFType", typeof(MTPA_OrdrTimeInForce)),
                            Type = (MTPA_OrdrType)info.GetValue("Type", typeof(MTPA_OrdrType)),
                            tag = (long)info.GetValue("tag", typeof(long))
                        };

            this.OrderID = (int)info.GetValue("OrderID", typeof(int));
            // The instrument is restored through its own ISerializable constructor, including its
            // forex currency fallback.
            this.Symbol = (Instrument)info.GetValue("Symbol",typeof(Instrument));
            this.AccountName = (string)info.GetValue("AccountName", typeof(string));
            this.FilledContracts = (int)info.GetValue("FilledContracts", typeof(int));
            this.AvgFillPrice = (double)info.GetValue("AvgFillPrice", typeof(double));
            this.Status = (MTPA_OrdrsStatus)info.GetValue("Status", typeof(MTPA_OrdrsStatus));
            this.LastFilledContracts = (int)info.GetValue("LastFilledContracts", typeof(int));
            this.LastFillPrice = (double)info.GetValue("LastFillPrice", typeof(double));                        
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // These key names are the contract with the deserializing constructor; renaming one
            // stops saved data with the old name from loading.
            info.AddValue("Action", this.Info.Action,typeof(MTPA_OrdrActn));
            info.AddValue("Category", this.Info.Category, typeof(MTPA_OrdrCtgry));
            info.AddValue("FromEntryID", this.Info.FromEntryID, typeof(int));
            info.AddValue("LimitPrice", this.Info.LimitPrice, typeof(double));
            info.AddValue("Quantity", this.Info.Quantity, typeof(int));
            info.AddValue("ReplacedOrderID", this.Info.ReplacedOrderID, typeof(int));
            info.AddValue("StopPrice", this.Info.StopPrice, typeof(double));
            info.AddValue("TIFGTDDate", this.Info.TIFGTDDate, typeof(DateTime));
            info.AddValue("TIFType", this.Info.TIFType, typeof(MTPA_OrdrTimeInForce));
            info.AddValue("Type", this.Info.Type, typeof(MTPA_OrdrType));
            info.AddValue("tag", this.Info.tag, typeof(long));


            info.AddValue("OrderID", this.OrderID, typeof(int));
            info.AddValue("Symbol", this.Symbol, typeof(Instrument));
            info.AddValue("AccountName", this.AccountName, typeof(string));
            info.AddValue("FilledContracts", this.FilledContracts, typeof(int));
            info.AddValue("AvgFillPrice", this.AvgFillPrice, typeof(double));
            info.AddValue("Status", this.Status, typeof(MTPA_OrdrsStatus));
            info.AddValue("LastFilledContracts", this.LastFilledContracts, typeof(int));
            info.AddValue("LastFillPrice", this.LastFillPrice, typeof(double));
        }

        public void SetAllContracts( int new_contracts )
        {
            // Sets the filled count and the requested quantity to the same value, which makes
            // RemainQty 0. Status is left unchanged.
            this.FilledContracts = new_contracts;
            this.m_info.Quantity = new_contracts;
        }

        /// <summary>
        /// allFilledContracts and avgFillPrice are totals over all fills so far. The last-fill pair
        /// describes only the newest execution.
        /// </summary>
        public void SetFilled(int allFilledContracts, double avgFillPrice, int lastFilledContracts, double lastFillPrice)
        {          
            this.LastFilledContracts = lastFilledContracts;
            this.LastFillPrice = lastFillPrice;
            this.FilledContracts = allFilledContracts;
            this.AvgFillPrice = avgFillPrice;

            // Example with Quantity 10: a total of 4 gives PartFilled, and a later total of 10
            // gives Filled. Any other total, including one above 10, gives PartFilled.
            if (this.Info.Quantity == this.FilledContracts )
            {
                this.Status = MTPA_OrdrsStatus.MTPA_OrdrStatusFilled;
            }
            else
            {
                this.Status = MTPA_OrdrsStatus.MTPA_OrdrStatusPartFilled;
            }
        }
        
        public void Update(MTPA_SOrder3 info, MTPA_ModifiableOrderFields fFields)
        {
            // Masks the flags with the size bit; the result equals the flag only when that bit is
            // set.
            if ((int)MTPA_ModifiableOrderFields.MTPA_ChangeOrderSize == (((int)MTPA_ModifiableOrderFields.MTPA_ChangeOrderSize) & (int)fFields))
            {
                this.m_info.Quantity = info.Quantity;
            }                

            // A price change copies both the stop and the limit price, whatever the order's
            // category. Fields of info other than these three are never taken.
            if ((int) MTPA_ModifiableOrderFields.MTPA_ChangeOrderPrice == (((int)MTPA_ModifiableOrderFields.MTPA_ChangeOrderPrice) & (int)fFields))
            {
                this.m_info.StopPrice = info.StopPrice;
                this.m_info.LimitPrice = info.LimitPrice;
            }
        }

        /// <summary>
        /// Clears only the last-fill pair; the cumulative totals and the status stay as they are.
        /// </summary>
        public void ResetLastFill()
        {
            this.LastFilledContracts = 0;
            this.LastFillPrice = 0;
        }

        // IEntity
        public string ID { get { return this.OrderID.ToString(CultureInfo.InvariantCulture); } }
        // IEntity

        public bool IsFinalState
        {
            // Cancelled, filled, rejected and done-for-day are final. Received, partly filled and
            // every other status are not.
            get
            {
                switch (Status)
                {
                    case MTPA_OrdrsStatus.MTPA_OrdrStatusCancled:
                    case MTPA_OrdrsStatus.MTPA_OrdrStatusFilled:
                    case MTPA_OrdrsStatus.MTPA_OrdrStatusRejected:
                    case MTPA_OrdrsStatus.MTPA_OrdrStatusDoneForDay:
                        return true;
                    default: return false;
                }
            }
        }
        /// <summary>
        /// True for partial fills as well as complete ones.
        /// </summary>
        public bool IsFilled { get { return MTPA_OrdrsStatus.MTPA_OrdrStatusFilled == this.Status || MTPA_OrdrsStatus.MTPA_OrdrStatusPartFilled == this.Status; } }
        public bool IsBuy { get { return MTPA_OrdrActn.MTPA_OrdrActnBuy == this.Info.Action; } }

        public bool IsLimit { get { return MTPA_OrdrCtgry.MTPA_OrdrCtgryLimit == this.Info.Category; } }
        public bool IsMarket
        {
            get
            {
                // Simulated limit, limit, stop and stop-limit are not market orders. A category
                // outside the six listed throws, and FillDirection inherits that behaviour.
                switch (this.Info.Category)
                {
                    case MTPA_OrdrCtgry.MTPA_OrdrCtgrySimulatedLimit:
                        return false;
                    case MTPA_OrdrCtgry.MTPA_OrdrCtgryLimit:
                    case MTPA_OrdrCtgry.MTPA_OrdrCtgryStop:
                    case MTPA_OrdrCtgry.MTPA_OrdrCtgryStopLimit:
                        return false;
                    case MTPA_OrdrCtgry.MTPA_OrdrCtgryMarket:
                    case MTPA_OrdrCtgry.MTPA_OrdrCtgrySimulatedMarket:
                        return true;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        // Error string ( for now, to replace what was returned up by the Reject message function/return value )
        public string ErrMsg { get; set; }

        // last execution adapters
        public int LastFilledContracts { get; set; }
        /// <summary>
        /// Set by SetFilled, cleared by ResetLastFill, and saved by GetObjectData together with
        /// LastFilledContracts.
        /// </summary>
        public double LastFillPrice { get; set; }

        // used for order price crossing comparisons
        public double Price
        {
            // Only a plain stop uses its stop price. Every other category, stop-limit included,
            // reports the limit price.
            get {
                switch (Info.Category)
                {
                    case MTPA_OrdrCtgry.MTPA_OrdrCtgryStop: // stop order uses the stop price.
                        return Info.StopPrice;
                        
                    default:
                        return Info.LimitPrice;                        
                }
            }
        }

        /// <summary>
        /// this function return the trigger direction to fill 
        /// 0: market order, 
        /// 1: bullish (Buy stop or sell limit), 
        /// -1: bearish 
        /// (buy limit or sell stop)
        /// </summary>
        public int FillDirection
        {
            // Market and simulated market return 0 here, so the switch below only sees the other
            // categories.
            get
            {
                if (IsMarket) { return 0; }

                switch (this.Info.Category)
                {
                    // for stop order, stop price should equal or smaller than trade price
                    case MTPA_OrdrCtgry.MTPA_OrdrCtgryStop:
                        if (IsBuy) // buy stop
                        {
                            return 1;
                        }
                        // sell stop
                        return -1;

                    // for limit order, limit price should equal or larger than trade price
                    case MTPA_OrdrCtgry.MTPA_OrdrCtgryLimit:
                    case MTPA_OrdrCtgry.MTPA_OrdrCtgrySimulatedLimit:
                    // A stop-limit is grouped with limits, so its direction follows the limit
                    // rule: buy gives -1 and sell gives 1.
                    case MTPA_OrdrCtgry.MTPA_OrdrCtgryStopLimit:
                        if (IsBuy) // buy limit
                            return -1;
                        else // sell limit
                            return 1;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// True only for the stop-limit category, for which IsLimit is false.
        /// </summary>
        public bool IsStopLimit { get { return MTPA_OrdrCtgry.MTPA_OrdrCtgryStopLimit == this.Info.Category; } }
    }
}
