using System;
using System.Collections.Generic;
using System.Reflection;

namespace Fenvivia
{
    /// <summary>An account ("broker-account-sub"), its markets, its broker connection, order signer and order creaters.
    /// Accounts are kept once per key for the process.</summary>
    public class AccRec
    {
        static readonly Dictionary<string, AccRec> all_ = new Dictionary<string, AccRec>();

        public string AccKey { get; private set; }
        public string BrokerNo { get; private set; }
        public string AccNo { get; private set; }
        public string SubNo { get; private set; }
        public string AccName { get; set; }
        public AccMarket AccMarket { get; set; }
        public BrokerConnection BrokerConnection { get; set; }
        public IBOrderDigSgnCreater DigSgnCreater { get; private set; }
        public BrokerOrderCreaters OrderCreaters { get; set; }
        internal readonly Dictionary<string, BrokerOrder> Orders = new Dictionary<string, BrokerOrder>();

        AccRec(string key)
        {
            AccKey = key;
            string[] p = key.Split('-');
            BrokerNo = p[0];
            AccNo = p.Length > 1 ? p[1] : string.Empty;
            SubNo = p.Length > 2 ? p[2] : string.Empty;
        }

        /// <summary>The account of a key, created on first use.</summary>
        public static AccRec FetchAccRec(string accKey)
        {
            lock (all_)
            {
                AccRec r;
                if (!all_.TryGetValue(accKey, out r))
                    all_.Add(accKey, r = new AccRec(accKey));
                return r;
            }
        }

        /// <summary>The account of a key, or null.</summary>
        public static AccRec TryGetAccRec(string accKey)
        {
            lock (all_)
            {
                AccRec r;
                return accKey != null && all_.TryGetValue(accKey, out r) ? r : null;
            }
        }

        public string PersistentString { get { return AccKey; } }

        /// <summary>Creates the account's order signer from its create string (see BrokerAddIns) and its certificate.</summary>
        public bool LoadDigSgnCreater(string createString, string userID)
        {
            IBOrderDigSgnCreater dsc = BrokerAddIns.CreateInstance<IBOrderDigSgnCreater>(createString);
            if (dsc == null || !dsc.CreateSigner(null, userID, this))
                return false;
            DigSgnCreater = dsc;
            return true;
        }

        /// <summary>An order of this account by trading day and order key (request key or order number).</summary>
        public BrokerOrder TryGetBrokerOrder(int fday, string ordKey)
        {
            lock (Orders)
            {
                foreach (BrokerOrder o in Orders.Values)
                    if ((o.OrigOrderKey == ordKey || o.OrderNo == ordKey) && (fday == 0 || o.FDayYYYYMMDD == 0 || o.FDayYYYYMMDD == fday))
                        return o;
            }
            return null;
        }

        public override string ToString() { return AccKey; }
    }

    /// <summary>The accounts of a connection or trading center.</summary>
    public class AccRecs : List<AccRec>
    {
        /// <summary>True when the account is in the list (and gives the listed one back).</summary>
        public bool GetAccRec(ref AccRec accRec)
        {
            AccRec a = accRec;
            AccRec found = Find(x => x.AccKey == a.AccKey);
            if (found == null) return false;
            accRec = found;
            return true;
        }
    }

    /// <summary>Creates a broker add-in (order signer, SOR query agent) by type: the create string is an assembly-qualified
    /// type name, "Type, Assembly"; the framework creates the add-ins a broker names here.</summary>
    public static class BrokerAddIns
    {
        public static T CreateInstance<T>(string createString) where T : class
        {
            if (string.IsNullOrEmpty(createString)) return null;
            Type t = Type.GetType(createString, false);
            if (t == null)
            {
                string[] p = createString.Split(',');
                if (p.Length > 1)
                {
                    try { t = Assembly.Load(p[1].Trim()).GetType(p[0].Trim(), false); }
                    catch (Exception) { t = null; }
                }
            }
            return t == null ? null : Activator.CreateInstance(t) as T;
        }
    }
}
