/*
 * Value types for a TPO market profile. TPOBlock is one time block with up and down volume, and
 * TPOBlocks groups the blocks found at one price. TPOBar holds a bar's prices and profile levels.
 * TPOProfile joins a Bar, its TPOBar, the per-price block arrays and an index. Each type offers
 * field-by-field equality and hashing in which array members are compared by reference, not by
 * content.
 */
using System;

namespace PowerLanguage
{
    public struct TPOBlock
    {
        public DateTime Time;
        public uint BlockId;
        public double UpVolume;
        public double DownVolume;

        /// <summary>
        /// Uses double.Equals, so NaN volumes count as equal here even though double == would not.
        /// </summary>
        public bool Equals(TPOBlock other)
        {
            return Time.Equals(other.Time) && BlockId.Equals(other.BlockId) &&
                   UpVolume.Equals(other.UpVolume) && DownVolume.Equals(other.DownVolume);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is TPOBlock && Equals((TPOBlock) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Time.GetHashCode();
                hashCode = (hashCode*397) ^ BlockId.GetHashCode();
                hashCode = (hashCode*397) ^ UpVolume.GetHashCode();
                hashCode = (hashCode*397) ^ DownVolume.GetHashCode();
                return hashCode;
            }
        }

        public static bool operator ==(TPOBlock left, TPOBlock right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(TPOBlock left, TPOBlock right)
        {
            return !left.Equals(right);
        }


        /// <summary>
        /// Computed on each read rather than stored: UpVolume 3 and DownVolume 2 give 5.
        /// </summary>
        public double TotalVolume
        {
            get { return UpVolume + DownVolume; }
        }


        public override string ToString()
        {
            return string.Format("Time: {0}, BlockId: {1}, UpVolume: {2}, DownVolume: {3}", Time, BlockId, UpVolume, DownVolume);
        }
    }

    public struct TPOBlocks
    {
        public double Price;
        public TPOBlock[] Blocks { get; set; }

        public TPOBlocks(double price, TPOBlock[] blocks) : this()
        {
            Price = price;
            Blocks = blocks;
        }

        /// <summary>
        /// object.Equals on arrays compares references, so two TPOBlocks with the same price and
        /// equal but separate arrays are unequal.
        /// </summary>
        public bool Equals(TPOBlocks other)
        {
            return Price.Equals(other.Price) && Equals(Blocks, other.Blocks);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is TPOBlocks && Equals((TPOBlocks) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Price.GetHashCode();
                // Uses the array's reference hash, which matches the reference comparison in
                // Equals.
                hashCode = (hashCode*397) ^ (Blocks != null ? Blocks.GetHashCode() : 0);
                return hashCode;
            }
        }

        public static bool operator ==(TPOBlocks left, TPOBlocks right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(TPOBlocks left, TPOBlocks right)
        {
            return !left.Equals(right);
        }


        public override string ToString()
        {
            return String.Format("Price: {0}, Blocks: {1}", Price, Blocks.Length);
        }
    }

    public struct TPOBar
    {
        public double Open;
        public double High;
        public double Low;
        public double Close;
        public double MidPoint;
        public double IBRHigh;
        public double IBRLow;

        public double VAHigh;
        public double VALow;
        public double POC;
        public uint POCBlocks;

        public TPOBar(double open, double high, double low, double close, double MidPoint, uint priceLevelCount, uint TotalBlockCount, 
            double IBRHigh, double IBRLow, double VAHigh, double VALow, double POC, uint POCBlocks)
            : this()
        {
            Open = open;
            High = high;
            Low = low;
            Close = close;
            this.MidPoint = MidPoint;
            this.IBRHigh = IBRHigh;
            this.IBRLow = IBRLow;

            this.VAHigh = VAHigh;
            this.VALow = VALow;
            this.POC = POC;
            this.POCBlocks = POCBlocks;
        }

        /// <summary>
        /// All eleven fields are compared exactly with no tolerance, so prices that differ only by
        /// rounding make two bars unequal.
        /// </summary>
        public bool Equals(TPOBar other)
        {
            return Open.Equals(other.Open) && High.Equals(other.High) && Low.Equals(other.Low) &&
                   Close.Equals(other.Close) && MidPoint.Equals(other.MidPoint) && IBRHigh.Equals(other.IBRHigh) &&
                   IBRLow.Equals(other.IBRLow) && VAHigh.Equals(other.VAHigh) && VALow.Equals(other.VALow) &&
                   POC.Equals(other.POC) && POCBlocks.Equals(other.POCBlocks);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is TPOBar && Equals((TPOBar) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Open.GetHashCode();
                hashCode = (hashCode*397) ^ High.GetHashCode();
                hashCode = (hashCode*397) ^ Low.GetHashCode();
                hashCode = (hashCode*397) ^ Close.GetHashCode();
                hashCode = (hashCode*397) ^ MidPoint.GetHashCode();
                hashCode = (hashCode*397) ^ IBRHigh.GetHashCode();
                hashCode = (hashCode*397) ^ IBRLow.GetHashCode();
                hashCode = (hashCode*397) ^ VAHigh.GetHashCode();
                hashCode = (hashCode*397) ^ VALow.GetHashCode();
                hashCode = (hashCode*397) ^ POC.GetHashCode();
                hashCode = (hashCode*397) ^ POCBlocks.GetHashCode();
                return hashCode;
            }
        }

        public static bool operator ==(TPOBar left, TPOBar right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(TPOBar left, TPOBar right)
        {
            return !left.Equals(right);
        }


        public override string ToString()
        {
            return string.Format(
                "Open: {0}, High: {1}, Low: {2}, Close: {3}, MidPoint: {4}, IBRHigh: {5}, IBRLow: {6}, VAHigh: {7}, VALow: {8}, POC: {9}, POCBlocks: {10}", Open, High,
                Low, Close, MidPoint, IBRHigh, IBRLow, VAHigh, VALow, POC, POCBlocks);
        }
    }

    /// <summary>
    /// A struct holding an array: copying a profile shares the same PriceLevelBlocks array, so
    /// changing an element through one copy is seen through the other.
    /// </summary>
    public struct TPOProfile
    {
        public Bar Bar { get; set; }
        public TPOBar TPOBar { get; set; }
        public TPOBlocks[] PriceLevelBlocks { get; set; }
        public int Index { get; set; }

        public TPOProfile(Bar bar, TPOBar tpoBar, TPOBlocks[] blocks, int index):this()
        {
            Bar = bar;
            TPOBar = tpoBar;
            PriceLevelBlocks = blocks;
            Index = index;
        }

        /// <summary>
        /// Reads Bar into a local, changes Time and assigns the local back through the setter; if
        /// Bar is a value type, this write-back is what stores the change, and setting Time on a
        /// copy of this struct leaves the original untouched.
        /// </summary>
        public DateTime Time
        {
            get { return Bar.Time; }
            set { var barClone = Bar; barClone.Time = value; Bar = barClone;}
        }
        /// <summary>
        /// Same copy, modify and write-back pattern as Time.
        /// </summary>
        public uint TickID
        {
            get { return Bar.TickID; }
            set { var barClone = Bar; barClone.TickID = value; Bar = barClone; }
        }

        /// <summary>
        /// Bar and TPOBar compare by value, PriceLevelBlocks by array reference.
        /// </summary>
        public bool Equals(TPOProfile other)
        {
            return Bar.Equals(other.Bar) && TPOBar.Equals(other.TPOBar) && Equals(PriceLevelBlocks, other.PriceLevelBlocks) && Index == other.Index;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is TPOProfile && Equals((TPOProfile) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Bar.GetHashCode();
                hashCode = (hashCode*397) ^ TPOBar.GetHashCode();
                hashCode = (hashCode*397) ^ (PriceLevelBlocks != null ? PriceLevelBlocks.GetHashCode() : 0);
                // Index is already an int, so it is XOR-ed in without calling GetHashCode.
                hashCode = (hashCode*397) ^ Index;
                return hashCode;
            }
        }

        public static bool operator ==(TPOProfile left, TPOProfile right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(TPOProfile left, TPOProfile right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Shows only Index and the TPOBar values; Bar and the block arrays are left out.
        /// </summary>
        public override string ToString()
        {
            return string.Format("TPOProfile[{0}]: {1}", Index, TPOBar.ToString());
        }
    }
}
