using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Fenvivia
{
    /// <summary>Signs the broker orders of an account (Taiwan e-signature of new, cancel and amend orders).</summary>
    public interface IBOrderDigSgnCreater
    {
        bool CreateSigner(string subjectName, string userid, AccRec accRec);
        string SignNewBrokerOrder(BrokerOrder border, BrokerSymbol outSymbol, OrderPType ptype, char poType, char tif, int shUnit);
        string SignChgBrokerOrder(BrokerOrder border, BrokerSymbol outSymbol, int qtyDel, int shUnit);
        string LastErr { get; }
    }

    /// <summary>The default order signer: certificate from the user's store (Signer), preset signature when the preference
    /// PRE_DIGSGN is set.</summary>
    public class DefaultDigSgnCreater : IBOrderDigSgnCreater
    {
        /// <summary>Preferences of the signing (PRE_DIGSGN: a fixed signature text used instead of signing).</summary>
        public static readonly Dictionary<string, string> Preferences = new Dictionary<string, string>();

        readonly Signer signer_ = new Signer(new string[0]);

        public virtual bool CreateSigner(string subjectName, string userid, AccRec accRec)
        {
            return Signer.LoadCert((subjectName ?? userid ?? string.Empty).Split('/'));
        }

        public virtual string SignNewBrokerOrder(BrokerOrder border, BrokerSymbol outSymbol, OrderPType ptype, char poType, char tif, int shUnit)
        {
            string pre = GetPreDigsgn();
            return !string.IsNullOrEmpty(pre) ? pre : Signer.SignAndEncrypt(string.Format("{0},{1},{2}{3}${4}x{5}", border.AccRec.AccKey, border.BrokerSymbolKey, poType, border.StrOrigBS, border.OrigPrice, border.OrigQuantity));
        }

        public virtual string SignChgBrokerOrder(BrokerOrder border, BrokerSymbol outSymbol, int qtyDel, int shUnit)
        {
            string pre = GetPreDigsgn();
            return !string.IsNullOrEmpty(pre) ? pre : Signer.SignAndEncrypt(border.OrderNo + "," + qtyDel);
        }

        public virtual string LastErr { get { return Signer.LastErr; } }
        public virtual Signer Signer { get { return signer_; } }

        /// <summary>The preset signature (preference PRE_DIGSGN), or null.</summary>
        protected string GetPreDigsgn()
        {
            string v;
            lock (Preferences)
                return Preferences.TryGetValue("PRE_DIGSGN", out v) ? v : null;
        }
    }

    /// <summary>PKCS#1 signer with the user's certificate from the CurrentUser/My store, found by the parts of its subject.
    /// SignAndEncrypt gives base64(content) + "." + base64(signature) ("." + nothing when the content is detached).</summary>
    public class Signer
    {
        X509Certificate2 cert_;
        public Signer(string[] certParts)
        {
            if (certParts != null && certParts.Length > 0) LoadCert(certParts);
        }

        public bool IsDetachContent { get; set; }
        public string LastErr { get; private set; }
        public X509Certificate2 Certificate { get { return cert_; } }

        public bool LoadCert(string[] certParts)
        {
            cert_ = null;
            try
            {
                var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                try
                {
                    foreach (X509Certificate2 c in store.Certificates)
                    {
                        bool all = true;
                        foreach (string part in certParts)
                            if (part.Length > 0 && c.Subject.IndexOf(part, StringComparison.OrdinalIgnoreCase) < 0) { all = false; break; }
                        if (all && c.HasPrivateKey && c.NotAfter >= DateTime.Now) { cert_ = c; break; }
                    }
                }
                finally { store.Close(); }
            }
            catch (Exception ex) { LastErr = ex.Message; return false; }
            if (cert_ == null) LastErr = "找不到憑證: " + string.Join("/", certParts);
            return cert_ != null;
        }

        public string SignAndEncrypt(string text)
        {
            if (cert_ == null) { LastErr = "未載入憑證"; return null; }
            try
            {
                byte[] data = Encoding.UTF8.GetBytes(text);
                var rsa = (RSACryptoServiceProvider)cert_.PrivateKey;
                byte[] sig = rsa.SignData(data, new SHA1CryptoServiceProvider());
                return (IsDetachContent ? "" : Convert.ToBase64String(data)) + "." + Convert.ToBase64String(sig);
            }
            catch (Exception ex) { LastErr = ex.Message; return null; }
        }
    }
}
