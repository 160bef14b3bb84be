/*
 * Holds one paper-trading account's money figures and gives it value equality, ordering by name,
 * and an ID that is simply the name. Equals and GetHashCode use the same six members: Name,
 * Balance, OpenPL, Currency, FreezeCapital and VestedCapital. Two accounts that differ only in
 * Equity or CurrencyCode therefore compare equal. The derived AvailableCapital is Balance minus
 * VestedCapital.
 */
using System;

namespace PaperTrading
{
    using ATPluginInterfaceInterop;

    [Serializable]
    public class Account : IEntity<Account>, IComparable<Account>, IEquatable<Account>
    {
        // IEntity
        public string Name { get; set; }

        public double Balance { get; set; } // Cash ET - realized PL +/- Commission
        public double OpenPL { get; set; } // Open P/L
        public double Equity { get; set; } // Equity ET - Account ET
        public double FreezeCapital { get; set; } // Margin
        public double VestedCapital { get; set; } // represents capital reserved for open orders.

        public string Currency { get; set; }

        /// <summary>
        /// Doubles are compared with Equals, so the match is exact with no rounding tolerance, and
        /// NaN matches NaN.
        /// </summary>
        public bool Equals(Account other)
        {
            if (ReferenceEquals(null, other))
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (!string.Equals(this.Name, other.Name))
                return false;

            if (!this.Balance.Equals(other.Balance))
                return false;

            if (!this.OpenPL.Equals(other.OpenPL))
                return false;

            if (!string.Equals(this.Currency, other.Currency))
                return false;

            if (!this.FreezeCapital.Equals(other.FreezeCapital))
                return false;

            return this.VestedCapital.Equals(other.VestedCapital);
        }

        /// <summary>
        /// Uses invariant-culture string rules on Name. A null other throws, because other.Name is
        /// read without a check.
        /// </summary>
        public int CompareTo(Account other)
        {
            return String.Compare(this.Name, other.Name, StringComparison.InvariantCulture);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // The type test is exact, so an instance of a derived class never equals an Account,
            // even with the same values.
            if (obj.GetType() != this.GetType())
                return false;

            return this.Equals((Account)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Each step multiplies by 397 and XORs in the next member, and overflow wraps
                // inside unchecked. Null strings contribute 0. The hash changes whenever a mutable
                // member changes, so an Account used as a key in a hashed collection must not be
                // modified.
                int hash = this.Name != null ? this.Name.GetHashCode() : 0;
                hash = hash * 397 ^ this.Balance.GetHashCode();
                hash = hash * 397 ^ this.OpenPL.GetHashCode();
                hash = hash * 397 ^ (this.Currency != null ? this.Currency.GetHashCode() : 0);
                hash = hash * 397 ^ this.FreezeCapital.GetHashCode();
                hash = hash * 397 ^ this.VestedCapital.GetHashCode();

                return hash;
            }
        }

        public static bool operator ==(Account left, Account right)
        {
            // Calls the static object.Equals, which handles null on either side before reaching
            // the override. Two nulls are therefore equal.
            return Equals(left, right);
        }

        public static bool operator !=(Account left, Account right)
        {
            return !Equals(left, right);
        }

        // IEntity
        public string ID { get { return Name; } }
        // IEntity

        public double AvailableCapital { get { return this.Balance -this.VestedCapital; } }
        public MTPA_MCSymbolCurrency CurrencyCode { get; set; }
        /// <summary>
        /// Example: Equity 100000, FreezeCapital 20000 and VestedCapital 5000 give 75000 of free
        /// margin.
        /// </summary>
        public double FreeMargin { get { return this.Equity - this.FreezeCapital - this.VestedCapital; } }
    }
}
