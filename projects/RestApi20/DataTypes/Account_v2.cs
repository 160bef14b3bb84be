using System.Collections.Generic;

namespace RestApi20.DataTypes
{
    public class AccountProperties_v2
    {
        public string id { get; set; }
        public List<string> tags { get; set; }
    }

    public class Account_v2
    {
        public const int INVALID_ACCOUNT_ID = 0;

        public string id { get; set; }
        public string alias { get; set; }
        public string currency { get; set; }
        public double balance { get; set; }
        public double NAV { get; set; }
        public double unrealizedPL { get; set; }
        public double pl { get; set; }
        public double marginUsed { get; set; }
        public double marginAvailable { get; set; }
        public int openPositionCount { get; set; }
        public int pendingOrderCount { get; set; }
        public long lastTransactionID { get; set; }

        static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();

        /// <summary>The 32-bit number the platform knows an OANDA account ("101-001-1234567-001") by: numbered in the
        /// order the accounts are first seen, the same for the whole session; 0 for no account.</summary>
        public static int GetAccountIDByName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return INVALID_ACCOUNT_ID;
            lock (s_ids)
            {
                int id;
                if (!s_ids.TryGetValue(name, out id))
                {
                    id = s_ids.Count + 1;
                    s_ids[name] = id;
                }
                return id;
            }
        }
    }

    public class Instrument_v2
    {
        public string name { get; set; }
        public string type { get; set; }
        public string displayName { get; set; }
        public int pipLocation { get; set; }
        public int displayPrecision { get; set; }
        public int tradeUnitsPrecision { get; set; }
        public double minimumTradeSize { get; set; }
        public double marginRate { get; set; }
    }
}
