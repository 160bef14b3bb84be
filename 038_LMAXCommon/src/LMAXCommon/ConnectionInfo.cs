/*
 * Defines the exceptions this LMAX layer throws and the login settings type, and stores those
 * settings per Windows user in the registry. LoginParams holds connection data and compares by
 * value; ParamsStorage.Save serializes it to Base64 text, protects the bytes with DPAPI, and
 * writes them under a per-caller subkey. ParamsStorage.Load reverses those steps and falls back to
 * the shared default settings when the key is missing, empty or unreadable.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography;
using ATExplorerInterface;
using Com.Lmax.Api;
using Microsoft.Win32;
using ProductPathInfo;

namespace LMAX.Common
{

    /// <summary>
    /// Thrown when an action needs a logged-in session; the protected constructor lets the
    /// exception be deserialized.
    /// </summary>
    [Serializable]
    public class NotLoggedException : LMAXException
    {
        public NotLoggedException()
            : base("Action has failed. You need to be logged in to perfrom this action.")
        {
        }

        public NotLoggedException(string _action)
            : base(String.Format("Action \"{0}\"  has failed. You need to be logged in to perfrom this action.", _action))
        {
        }

        protected NotLoggedException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context
        )
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class UnsupportedFiledTypeException : LMAXException
    {
        /// <summary>
        /// The message embeds the field type's ToString value.
        /// </summary>
        public UnsupportedFiledTypeException(FieldType _type) : base(String.Format("Field {0} are not supported.", _type))
        {}

        protected UnsupportedFiledTypeException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context
        )
            : base(info, context)
        {}
    }

    [Serializable]
    public class UnsupportedSymbolCategoryException : LMAXException
    {
        /// <summary>
        /// Thrown for a symbol category the code cannot handle; the category's name is formatted
        /// into the message.
        /// </summary>
        public UnsupportedSymbolCategoryException(IxteTo.DataFeeds.SymbolCategory _cat) : base(String.Format("Category {0} are not supported.", _cat))
        {}

        protected UnsupportedSymbolCategoryException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context
        )
            : base(info, context)
        {}
    }
    [Serializable]
    public class UnknownSymbolException : LMAXException
    {
        /// <summary>
        /// Thrown when an instrument symbol cannot be resolved; the symbol text goes into the
        /// message.
        /// </summary>
        public UnknownSymbolException(String _sym) : base(String.Format("Unknown instrument {0}.", _sym))
        { }

        protected UnknownSymbolException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context
        )
            : base(info, context)
        {}
    }

    /// <summary>
    /// Value-typed connection settings: two instances are equal when all seven properties match,
    /// Password included.
    /// </summary>
    [Serializable]
    public sealed class LoginParams : IEquatable<LoginParams>
    {
        private const string LMAX_FOR_SPECIAL_EDITION_PRODUCT = "AMPMCNET";
        private const string LMAX_FOR_SPECIAL_EDITION_USERNAME = "AMP";

        /// <summary>
        /// Shared instance returned by Default and used by ParamsStorage.Load as its fallback, so
        /// callers receive this same object.
        /// </summary>
        private static readonly LoginParams s_defaults = new LoginParams("https://web-order.london-demo.lmax.com", "", "", ProductType.CFD_DEMO);

        public bool Equals(LoginParams other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Strings are compared with ordinal string.Equals, so two null values count as equal.
            return UseHeartbeats.Equals(other.UseHeartbeats) && string.Equals(Url, other.Url) && string.Equals(UserName, other.UserName) && string.Equals(Password, other.Password) && PType.Equals(other.PType) && CacheDownloadedFiles.Equals(other.CacheDownloadedFiles) && BuildTradesFromAskBid.Equals(other.BuildTradesFromAskBid);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj is LoginParams && Equals((LoginParams) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = UseHeartbeats.GetHashCode();
                // Each step multiplies by 397 and XORs the next property; unchecked lets the
                // product wrap instead of throwing, and a null string contributes 0.
                hashCode = (hashCode*397) ^ (Url != null ? Url.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (UserName != null ? UserName.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (Password != null ? Password.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ PType.GetHashCode();
                hashCode = (hashCode*397) ^ CacheDownloadedFiles.GetHashCode();
                hashCode = (hashCode*397) ^ BuildTradesFromAskBid.GetHashCode();
                return hashCode;
            }
        }

        public static bool operator ==(LoginParams left, LoginParams right)
        {
            // Routes to object.Equals, which handles null on either side before calling the typed
            // Equals.
            return Equals(left, right);
        }

        public static bool operator !=(LoginParams left, LoginParams right)
        {
            return !Equals(left, right);
        }

        public LoginParams(string url, string userName, string password, ProductType pType)
        {
            Url = url;
            UserName = userName;
            Password = password;
            PType = pType;
            // Only heartbeats are switched on here; CacheDownloadedFiles and BuildTradesFromAskBid
            // start false.
            UseHeartbeats = true;
        }

        /// <summary>
        /// Takes the URL and product type from Default, so a call with "u" and "p" gets the demo
        /// URL and CFD_DEMO.
        /// </summary>
        public LoginParams(string userName, string password) : this(Default.Url, userName, password, Default.PType)
        {
        }

        public string Url { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public ProductType PType { get; set; }

        public bool CacheDownloadedFiles { get; set; }

        public bool BuildTradesFromAskBid { get; set; }

        public bool UseHeartbeats { get; set; }

        public string Hash
        {
            // Concatenates settings without separators and leaves out Password, so credentials
            // that differ only in password give the same Hash while Equals still tells them apart.
            get { return Url + UserName + PType + CacheDownloadedFiles + BuildTradesFromAskBid + UseHeartbeats; }
        }

        public static LoginParams Default
        {
            get { return s_defaults; }
        }

        public bool IsFull
        {
            // Password is not checked, so a URL and user name are enough to count as full.
            get { return !string.IsNullOrEmpty(Url) && !string.IsNullOrEmpty(UserName); }
        }

        public void CheckSEProduct()
        {
            // IndexOf returning 0 means "starts with": the check fails only when the product id
            // starts with the special-edition product prefix and the user name does not start with
            // the special-edition user prefix.
            if ("PS64.LMAXTradingPlugin.1".IndexOf(LMAX_FOR_SPECIAL_EDITION_PRODUCT) == 0 && UserName.IndexOf(LMAX_FOR_SPECIAL_EDITION_USERNAME) != 0)
            {
                throw new LMAXException("The login you are using is not authorized for BraraVex .NET Special Edition. Please email at accounts@broker.example to activate your credentials");
            }
        }
    }

    public static class ParamsStorage
    {
        private const string c_registry_key = "LoginSettings";

        public static LoginParams Load(string _sub_key)
        {
            try
            {
                // Opens the key read-only under HKEY_CURRENT_USER; a missing subkey yields null
                // and falls through to the default.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegPath + "\\" + _sub_key))
                {
                    if (key != null)
                    {
                        object val = key.GetValue(c_registry_key);
                        // A missing value makes val null, so ToString throws; the catch below logs
                        // it and Default is returned.
                        if (!string.IsNullOrEmpty(val.ToString()))
                        {
                            byte[] data = Convert.FromBase64String(val.ToString());
                            // DPAPI with CurrentUser scope only decrypts data protected under the
                            // same Windows account; if it fails, the raw decoded bytes are kept
                            // and parsed as they are.
                            try { data = ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser); }
                            catch (CryptographicException) { } // stored unprotected by an earlier version
                            // The bytes are re-encoded to Base64 because Save decodes AsString
                            // output from Base64, so FromString receives the same text form.
                            return Convert.ToBase64String(data).FromString<LoginParams>();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
            // Reached on every failure or missing value, so callers always get a non-null
            // LoginParams.
            return LoginParams.Default;
        }

        private static string RegPath
        {
            get
            {
                // Settings for all subkeys live under an LMAX key beneath the product's registry
                // path.
                return ProductPathInfo.ProductPathInfo.RegisterPath + @"\LMAX";
            }
        }

        public static void Save(LoginParams _val, string _sub_key)
        {            
            try
            {
                // CreateSubKey opens the key when it exists or creates it, with write access.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegPath + "\\" + _sub_key))
                {
                    if (key != null)
                    {
                        // AsString must produce Base64 text, since its output is decoded before
                        // protection; the protected bytes are then stored as a Base64 string
                        // value.
                        key.SetValue(c_registry_key, Convert.ToBase64String(ProtectedData.Protect(Convert.FromBase64String(_val.AsString()), null, DataProtectionScope.CurrentUser)));
                    }
                }
            }
            catch (Exception ex)
            {
                // Save errors are only traced, so a failed write leaves the previous stored value
                // in place without the caller knowing.
                Trace.TraceError(ex.ToString());
            }
        }
    }

}
