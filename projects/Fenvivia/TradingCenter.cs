using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace Fenvivia.Gw
{
    /// <summary>Gateway namespace of the framework (imported by the plug-in shell).</summary>
    public static class GwNamespace { }
}

namespace FutCenter.FutAPI
{
    /// <summary>Namespace of the futures API helpers (imported by the Concord connection creater).</summary>
    public static class FutApiNamespace { }
}

namespace Fenvivia
{
    /// <summary>An order of the platform as the trading center takes it.</summary>
    public struct SNewOrder
    {
        public OrderEType EType_;
        public OrderPType PType_;
        public OrderSide Side_;
        public double Price_;
        public double StopLimitPrice_;
        public int Quantity_;
        public int FromEntryAPOrderID_;
        public string APSymbolID_;
        public bool WashOrderFlag;
    }

    /// <summary>Parameters of an algorithmic trader (account parts and strategy), as the platform keeps them.</summary>
    [Serializable]
    public class TraderAdditionalParams
    {
        public string BranchID = "";
        public string AcNo = "";
        public string SubAcNo = "";
        public string StrategyName = "";
    }

    /// <summary>A trading strategy (notification settings).</summary>
    public class TraderStrategy
    {
        public string Name;
        public bool IsSMSOrderSend, IsSMSOrderRpt, IsMSNOrderSend, IsMSNOrderRpt;
    }

    /// <summary>A message window of the trading center (logs the message when no desktop can show it).</summary>
    public class APMessageForm
    {
        public Icon Icon { get; set; }
        public string LastMessage { get; private set; }
        public void Execute(string text, string caption, bool wait) { LastMessage = caption + ": " + text; }
    }

    /// <summary>Asks the user about closing orders and shows messages (answers yes when nobody can be asked).</summary>
    public class CheckOrdersDlg
    {
        public string LastMessage { get; private set; }
        public bool ExcuteCloseOrder(string account, string side, string orderType, int qty) { LastMessage = string.Format("{0} {1} {2} x{3}", account, side, orderType, qty); return true; }
        public void ExcuteShowMessage(string msg) { LastMessage = msg; }
    }

    /// <summary>Account groups (registry subkey AccGroups: one value per group name).</summary>
    public class AccGroupMods
    {
        public List<string> ModNames { get; private set; }
        public AccGroupMods() { ModNames = new List<string>(); }
        public void Load(string regKey)
        {
            ModNames.Clear();
            try
            {
                using (var k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regKey + "\\AccGroups"))
                    if (k != null) ModNames.AddRange(k.GetValueNames());
            }
            catch (Exception) { }
        }
    }

    /// <summary>A position: quantity, amount paid, current price, point value; open P/L.</summary>
    public class PositionInfo
    {
        public string BrokerSymbolName;
        public int Position;
        public double totalAmount_;
        public double CurrentPrice;
        public double BigPointValue = 1;
        public double AvgPrice { get { return Position == 0 ? 0 : totalAmount_ / Position; } }
        public double OpenPL { get { return Position == 0 ? 0 : (CurrentPrice * Position - totalAmount_) * BigPointValue; } }
        public void AddPosition(PositionInfo p) { Position += p.Position; totalAmount_ += p.totalAmount_; CurrentPrice = p.CurrentPrice; }
        public void RemovePosition(PositionInfo p) { Position -= p.Position; totalAmount_ -= p.totalAmount_; }
    }

    /// <summary>Positions that came from outside the platform's orders (broker inventory), per account and symbol key.</summary>
    public class OutsideOrdPosInfo
    {
        readonly Dictionary<string, PositionInfo> pos_ = new Dictionary<string, PositionInfo>();
        readonly Dictionary<PositionInfo, string> acc_ = new Dictionary<PositionInfo, string>();
        readonly Dictionary<string, string> names_ = new Dictionary<string, string>();

        /// <summary>Adds a broker-reported quantity; isResetQty (the account's first line of a new inventory query) first
        /// clears the account's positions of the earlier query.</summary>
        public PositionInfo AddPosition(AccRec acc, string symbolKey, int qty, bool isResetQty)
        {
            lock (pos_)
            {
                string key = acc.AccKey + "," + symbolKey;
                if (isResetQty)
                    foreach (var kv in pos_) if (kv.Key.StartsWith(acc.AccKey + ",")) { kv.Value.Position = 0; kv.Value.totalAmount_ = 0; }
                PositionInfo p;
                if (!pos_.TryGetValue(key, out p))
                {
                    pos_.Add(key, p = new PositionInfo());
                    acc_.Add(p, acc.AccKey);
                    string n; if (names_.TryGetValue(symbolKey, out n)) p.BrokerSymbolName = n;
                }
                p.Position += qty;
                return p;
            }
        }
        public void SetBrokerSymbolName(string symbolKey, string name)
        {
            lock (pos_)
            {
                names_[symbolKey] = name;
                foreach (var kv in pos_) if (kv.Key.EndsWith("," + symbolKey)) kv.Value.BrokerSymbolName = name;
            }
        }
        public IEnumerable<PositionInfo> Postions { get { lock (pos_) return new List<PositionInfo>(pos_.Values).FindAll(p => p.BrokerSymbolName != null); } }
        public string GetAccKey(PositionInfo p) { lock (pos_) { string a; return acc_.TryGetValue(p, out a) ? a : null; } }
        public List<PositionInfo> GetPositionByBrokerSymbolName(string name) { lock (pos_) { var l = new List<PositionInfo>(pos_.Values).FindAll(p => p.BrokerSymbolName == name); return l.Count == 0 ? null : l; } }
        public void ClearPosition() { lock (pos_) { pos_.Clear(); acc_.Clear(); } }
    }
}
