using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace PaperTrading.Engine
{
    /// <summary>One paper-trading profile (DataID): its accounts, positions, orders and settings, kept in
    /// ProductPathInfo.PaperTradingDataPath\DataID.dat.</summary>
    [Serializable]
    internal class PersistentData : IPersistentData
    {
        public Account[] Accounts { get; set; }
        public Position[] Positions { get; set; }
        public Order[] Orders { get; set; }
        public ExecutionSettings Settings { get; set; }
        public MarginSettings Margin { get; set; }

        public static string FileOf(string dataID)
        {
            return ProductPathInfo.ProductPathInfo.PaperTradingDataPath + dataID + ".dat";
        }

        /// <summary>The saved profile, or a new one: one account with the default balance, default settings.</summary>
        public static PersistentData Load(string dataID)
        {
            string file = FileOf(dataID);
            if (File.Exists(file))
                using (var stream = File.OpenRead(file))
                    return (PersistentData)new BinaryFormatter().Deserialize(stream);
            return new PersistentData
            {
                Accounts = new[] { new Account { Name = "Paper Trader", Currency = "USD", CurrencyCode = ATPluginInterfaceInterop.MTPA_MCSymbolCurrency.MTPA_SymbolUSD,
                    Balance = Utils.DEFAULT_BALANCE_VALUE, Equity = Utils.DEFAULT_BALANCE_VALUE } },
                Positions = new Position[0],
                Orders = new Order[0],
                Settings = new ExecutionSettings { MinCommunicationDelay = 50, MaxCommunicationDelay = 200 },
                Margin = new MarginSettings { StockMargin = 50, ForexMargin = 1, FuturesMargin = 10 }
            };
        }

        public void Save(string dataID)
        {
            string file = FileOf(dataID);
            Directory.CreateDirectory(ProductPathInfo.ProductPathInfo.PaperTradingDataPath);
            using (var stream = File.Create(file))
                new BinaryFormatter().Serialize(stream, this);
        }
    }
}
