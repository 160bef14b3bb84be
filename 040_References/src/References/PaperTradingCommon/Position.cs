/*
 * Tracks one account's holding in one instrument: signed size, average price, profit figures and
 * capital use, plus a list of order ids meant to close it. The ID is the account name followed by
 * the instrument ID. Equals and GetHashCode compare the account, the instrument and the numeric
 * fields except LastCalcPrice. ClosePositionOrder builds the opposite market order for the full
 * size. AddClosePosition, ContainCPOrders and OnFilledOrder share one lazily created id list under
 * a lock.
 */
using System;
using System.Collections.Generic; 
using System.Threading;

namespace PaperTrading
{
    using ATPluginInterfaceInterop;

    [Serializable]
    public class Position : IEntity<Position>, IComparable<Position>, IEquatable<Position>
    {
        // IEntity
        public Instrument Symbol { get; private set; }
        /// <summary>
        /// Fixed at construction along with Symbol; both feed ID.
        /// </summary>
        public string AccountName { get; private set; }

        // derived
        public int MP { get; set;}
        public double AvgPrice { get; set; }
        public double OpenPL { get; set; }
        public double RealizedPL { get; set; }
        public double FreezeCapital { get; set; }
        public double VestedCapital { get; set; }

        public double LastCalcPrice { get; set; }        
        /// <summary>
        /// Not serialized, so after deserialization this is null until the CPOrders getter creates
        /// it.
        /// </summary>
        [NonSerialized]
        private List<int> _CPOrders;

        public bool Equals(Position other)
        {
            if (ReferenceEquals(null, other))
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Uses the static object.Equals, so null Symbols on both sides count as equal instead
            // of throwing.
            if (!Equals(this.Symbol, other.Symbol))
                return false;

            if (!string.Equals(this.AccountName, other.AccountName))
                return false;

            if (this.MP != other.MP)
                return false;

            if (!this.AvgPrice.Equals(other.AvgPrice))
                return false;

            if (!this.OpenPL.Equals(other.OpenPL))
                return false;

            if (!this.RealizedPL.Equals(other.RealizedPL))
                return false;

            if (!this.FreezeCapital.Equals(other.FreezeCapital))
                return false;

            return this.VestedCapital.Equals(other.VestedCapital);
        }

        public int CompareTo(Position other)
        {
            return String.Compare(this.ID, other.ID, StringComparison.InvariantCulture);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            if (obj.GetType() != this.GetType())
                return false;

            return this.Equals((Position)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Same multiply-by-397 and XOR scheme over the members Equals compares; a null
                // Symbol or AccountName contributes 0.
                int hash = this.Symbol != null ? this.Symbol.GetHashCode() : 0;
                hash = hash * 397 ^ (this.AccountName != null ? this.AccountName.GetHashCode() : 0);
                hash = hash * 397 ^ this.MP;
                hash = hash * 397 ^ this.AvgPrice.GetHashCode();
                hash = hash * 397 ^ this.OpenPL.GetHashCode();
                hash = hash * 397 ^ this.RealizedPL.GetHashCode();
                hash = hash * 397 ^ this.FreezeCapital.GetHashCode();
                hash = hash * 397 ^ this.VestedCapital.GetHashCode();

                return hash;
            }
        }

        public static bool operator ==(Position left, Position right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(Position left, Position right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// All numeric fields start at zero, so a new position is flat with no profit or capital
        /// use.
        /// </summary>
        public Position( Instrument symbol, string accountName)
        {
            this.Symbol = symbol;
            this.AccountName = accountName;
        }

        public static string MakeID(string account_name, string symbol_id)
        {
            // Plain concatenation with no separator. Account "A1" with symbol ID "B" gives "A1B",
            // the same as account "A" with symbol ID "1B".
            return account_name + symbol_id;
        }
        // IEntity


        // derived
        public string ID {  get { return MakeID( this.AccountName, this.Symbol.ID ); }  }  // account_name + symbol_id        
        /// <summary>
        /// MP is signed: positive is long, negative is short and zero is flat. Contracts is its
        /// absolute value.
        /// </summary>
        public bool IsFlat { get { return 0 == this.MP; } }
        public bool IsLong { get { return 0 < this.MP; } }
        
        public Int32 Contracts { get { return Math.Abs(MP); } }
        public ATPluginInterfaceInterop.MTPA_MCSymbolCurrency SymbolCurrencyCode { get { return Symbol.Info.SymbolCurrency; } }
        /// <summary>
        /// Any frozen capital above zero marks the position as using margin.
        /// </summary>
        public bool IsMarginal { get { return FreezeCapital > 0; }  }

        public MTPA_SOrder3 ClosePositionOrder
        {
            get
            {
                // Example: MP -3 gives a fill-or-kill market Buy for 3, and MP 5 gives a Sell for
                // 5. A flat position yields a Buy for 0.
                return new MTPA_SOrder3()
                {
                    Action = IsLong ? MTPA_OrdrActn.MTPA_OrdrActnSell : MTPA_OrdrActn.MTPA_OrdrActnBuy,
                    Category = MTPA_OrdrCtgry.MTPA_OrdrCtgryMarket,
                    FromEntryID = -1,
                    LimitPrice = 0,
                    Quantity = this.Contracts,
                    ReplacedOrderID = -1,
                    StopPrice = 0,
                    tag = -1,
                    TIFType = MTPA_OrdrTimeInForce.MTPA_OrdrTimeInForceFillOrKill,
                    Type = MTPA_OrdrType.MTPA_SimulatedOrder
                };
            }
        }

        private List<int> CPOrders
        {
            // Creates the list on first use, which also covers the null left by deserialization.
            get { return _CPOrders ?? (_CPOrders = new List<int>()); }
        }

        public void AddClosePosition(int id)
        {
            var lockTaken = false;
            try
            {
                // Assigning through the getter first ensures the field is non-null before
                // Monitor.Enter locks on it. The same object is released in finally, and lockTaken
                // prevents exiting a lock that was never taken.
                Monitor.Enter(_CPOrders = CPOrders, ref lockTaken);
                CPOrders.Add(id);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_CPOrders);
            }
        }

        public bool ContainCPOrders()
        {
            var lockTaken = false;
            try
            {
                Monitor.Enter(_CPOrders = CPOrders, ref lockTaken);
                // Reports whether the list holds any id at all.
                return CPOrders.Count > 0;
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_CPOrders);
            }
        }

        public void OnFilledOrder(int id)
        {
            var lockTaken = false;
            try
            {
                Monitor.Enter(_CPOrders = CPOrders, ref lockTaken);
                // Removes one occurrence of the id. An id not in the list changes nothing, and an
                // id added twice needs two calls.
                CPOrders.Remove(id);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_CPOrders);
            }
        }
    }
}
