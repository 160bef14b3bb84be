/*
 * Holds a data source name and a data identifier, and turns them into "source|id" text and back.
 * AsString writes that text and FromString reads it. Equality and hashing both use the two fields
 * together, so the same pair always gives the same hash. DEFAULT builds a fresh instance on every
 * read.
 */
using System;

namespace PaperTrading.Plugin
{
    [Serializable]
    public sealed class ConnectionParams : IEquatable<ConnectionParams>
    {
        public string DataID
        {
            get;
            set;
        }

        public string DataSource
        {
            get; set;
        }

        public bool IsFull
        {
            // True only when both fields are non-null and non-empty.
            get { return !String.IsNullOrEmpty(DataID) && !String.IsNullOrEmpty(DataSource); }
        }

        public static ConnectionParams DEFAULT
        {
            get
            {
                // Each read makes a new object with a new random DataID, so two reads of DEFAULT
                // are not equal.
                return new ConnectionParams()
                           {
                               DataSource = "IQFeed",
                               DataID = Guid.NewGuid().ToString()
                           };
            }
        }

        public static ConnectionParams FromString(string Source)
        {
            // "IQFeed|abc" gives DataSource "IQFeed" and DataID "abc". Any segments after the
            // second are dropped. Text with no '|' makes args[1] throw IndexOutOfRangeException,
            // and a null Source throws NullReferenceException.
            var args = Source.Split('|');
            return new ConnectionParams
                       {
                           DataSource = args[0],
                           DataID = args[1]
                       };
        }

        public string AsString()
        {
            // This is the inverse of FromString only while neither field contains '|'. A null
            // field is written as empty text.
            return DataSource + '|' + DataID;
        }

        public override string ToString()
        {
            return AsString();
        }

        public bool Equals(ConnectionParams other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return string.Equals(DataID, other.DataID) && string.Equals(DataSource, other.DataSource);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj is ConnectionParams && Equals((ConnectionParams) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The fields are combined with the multiplier 397 and XOR. unchecked lets overflow
                // wrap instead of throwing, and a null field counts as 0.
                return ((DataID != null ? DataID.GetHashCode() : 0)*397) ^ (DataSource != null ? DataSource.GetHashCode() : 0);
            }
        }
    }
}
