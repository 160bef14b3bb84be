/*
 * Wraps a symbol description from the plugin interop layer in an object that outside code cannot
 * change, with an identity made from symbol name, category and exchange. The ordinary constructor
 * and the binary-deserialization constructor both copy the same seven symbol fields. Both apply
 * the same rule: a forex symbol with no currency gets one from the last three letters of its name.
 * GetObjectData writes those seven fields under fixed keys that the deserializing constructor
 * reads back, so the key names must stay matched.
 */
using System;
using System.Runtime.Serialization;

namespace PaperTrading
{
    using ATPluginInterfaceInterop;

    [Serializable]
    public sealed class Instrument : IEquatable<Instrument>, ISerializable
    {
        /// <summary>
        /// Set only in the constructors, always to a newly built value holding just the seven
        /// copied fields, never the object passed in.
        /// </summary>
        public ATPluginInterfaceInterop.MTPA_MCSymbolInfo2 Info { get; private set; } // Clone

        public Instrument(MTPA_MCSymbolInfo2 info)
        {
            MTPA_MCSymbolCurrency currency = info.SymbolCurrency;

            // Example: a forex spot symbol "EURUSD" with no currency gets USD from "USD".
            // Non-forex symbols keep whatever currency they arrived with, including none.
            if (isForex(info.SymbolCategory) && currency == MTPA_MCSymbolCurrency.MTPA_SymbolCodeNone)
            {
                currency = CurrencyCodeFromName( info.SymbolName );
            }

            this.Info = new MTPA_MCSymbolInfo2()
            {
                BigPointValue = info.BigPointValue,
                MinMove = info.MinMove,
                SymbolCategory = info.SymbolCategory,
                PriceScale = info.PriceScale,
                SymbolExchange = info.SymbolExchange,
                SymbolName = info.SymbolName,
                SymbolCurrency = currency
            };
        }

        /// <summary>
        /// Only the real, spot and NDF forex categories count as forex; every other category
        /// returns false.
        /// </summary>
        private bool isForex(MTPA_MCSymbolCategories cat)
        {
            switch (cat)
            {
                case MTPA_MCSymbolCategories.MTPA_ForexReal:
                case MTPA_MCSymbolCategories.MTPA_ForexSpot:
                case MTPA_MCSymbolCategories.MTPA_ForexNDF:
                    return true;

                default:
                    return false;
            }
        }

        public static MTPA_MCSymbolCurrency CurrencyCodeFromName( string symbol_name )
        {
            // The name must be at least three characters long, or Substring throws. A suffix that
            // is not in the Utils table yields MTPA_SymbolCodeNone.
            string code_string = symbol_name.Substring( symbol_name.Length - 3 );

            return Utils.CurrencyCodeFromString(code_string);                  
        }

        // ISerializable 
        public Instrument(SerializationInfo info, StreamingContext context)
        {
            // GetValue throws when its key is absent, so these six entries are required.
            string name = (string)info.GetValue("SymbolName", typeof(string));
            string exchange = (string)info.GetValue("SymbolExchange", typeof(string));
            double point = (double)info.GetValue("BigPointValue", typeof(double));
            int minmove = (int)info.GetValue("MinMove", typeof(int));
            double price_scale = (double)info.GetValue("PriceScale", typeof(double));

            MTPA_MCSymbolCategories category = (MTPA_MCSymbolCategories)info.GetValue("SymbolCategory", typeof(MTPA_MCSymbolCategories));

            MTPA_MCSymbolCurrency currency = MTPA_MCSymbolCurrency.MTPA_SymbolCodeNone;
            
            // Only the currency entry is optional. If it is missing or unreadable, the exception
            // is swallowed and the value stays MTPA_SymbolCodeNone, so the forex fallback below
            // can fill it in.
            try
            {
                currency = (MTPA_MCSymbolCurrency)info.GetValue("SymbolCurrency", typeof(MTPA_MCSymbolCurrency));
            }
            catch
            {
            }

            if (isForex(category) && currency == MTPA_MCSymbolCurrency.MTPA_SymbolCodeNone)
                currency = CurrencyCodeFromName(name);
                        
            this.Info = new MTPA_MCSymbolInfo2()
            {
                BigPointValue = point,
                MinMove = minmove,
                SymbolCategory = category,
                PriceScale = price_scale,
                SymbolExchange = exchange,
                SymbolName = name,
                SymbolCurrency = currency
            };
        }

        /// <summary>
        /// Writes each field under the key the deserializing constructor expects; Info is not
        /// stored as one object.
        /// </summary>
        public void GetObjectData( SerializationInfo info, StreamingContext context )
        {
            info.AddValue("SymbolName", this.Info.SymbolName, typeof(string));
            info.AddValue("SymbolExchange", this.Info.SymbolExchange, typeof(string));
            info.AddValue("BigPointValue", this.Info.BigPointValue, typeof(double));
            info.AddValue("MinMove", this.Info.MinMove, typeof(int));
            info.AddValue("PriceScale", this.Info.PriceScale, typeof(double));
            info.AddValue("SymbolCategory", this.Info.SymbolCategory, typeof(MTPA_MCSymbolCategories));
            info.AddValue("SymbolCurrency", this.Info.SymbolCurrency, typeof(MTPA_MCSymbolCurrency));
        }
        // ISerializable 

        #region Implementation of IEquatable<Symbol>

        public bool Equals(Instrument other)
        {
            if (ReferenceEquals(null, other))
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Equality rests on ID alone. Instruments with the same name, category and exchange
            // are equal even if their point value, scale or currency differ.
            return ID.Equals(other.ID);
        }

        #endregion

        #region Overrides
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;

            return obj is Instrument && Equals((Instrument)obj);
        }

        public override int GetHashCode()
        {
            // Hashes ID, just as Equals compares only ID, so equal instruments share a hash.
            return ID.GetHashCode();
        }
        #endregion

        #region Operator overloads

        public static bool operator ==(Instrument left, Instrument right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(Instrument left, Instrument right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Joins the parts with no separator, and the category contributes its enum member name.
        /// Example: name "ABC", category MTPA_ForexSpot and exchange "X" give "ABCMTPA_ForexSpotX".
        /// </summary>
        public string ID { get { return Info.SymbolName + Info.SymbolCategory.ToString() + Info.SymbolExchange; } }
        #endregion
    }
}
