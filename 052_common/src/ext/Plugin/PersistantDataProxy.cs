/*
 * Exposes a broker's account, execution and margin settings to COM clients as strings. Each
 * property reads or writes the matching broker member directly. Close flushes the broker, and
 * Reset clears an account and then restores its default balance.
 */
using System;
using System.Runtime.InteropServices;

namespace PaperTrading.Plugin
{
    [ComVisible(true)]
    [Guid("3C8B5584-5990-4E85-8F65-F0AEFB87A2DA")]
    [TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    public interface IPersistentDataProxy
    {
        [DispId(1)]
        void Close();
        
        [DispId(2)]
        void Reset(string AccountName);

        [DispId(3)]
        string AccountData { get; set; }

        [DispId(4)]
        string ExecutionSettings { get; set; }
        [DispId(5)]
        string MarginSettings { get; set; }
    }

    /// <summary>
    /// Wraps one broker, which is supplied at construction and used by every member.
    /// </summary>
    [Serializable]
    internal class PersistantDataProxy : IPersistentDataProxy
    {   
        private IBroker Broker { get; set; }

        public PersistantDataProxy(IBroker Broker)
        {
            this.Broker = Broker;
        }

        /// <summary>
        /// Open is not on the COM interface, so only code that holds the concrete type can connect
        /// the broker.
        /// </summary>
        public void Open(string ID, bool real)
        {
            Broker.Connect(ID, true, real);
        }


        /// <summary>
        /// Close and Reset are explicit implementations, so they can be reached only through an
        /// IPersistentDataProxy reference.
        /// </summary>
        void IPersistentDataProxy.Close()
        {
            Broker.Flush();
        }

        void IPersistentDataProxy.Reset(string AccountName)
        {
            // The broker is cleared first. After that, each account whose name matches exactly
            // with == gets the default balance. If no account matches, only Clear takes effect.
            Broker.Clear(AccountName);
            foreach (PaperTrading.Account account in Broker.Accounts)
                if (account.Name == AccountName)
                    account.Balance = Utils.DEFAULT_BALANCE_VALUE;
        }

        #region IPersistentDataProxy Members

        public string AccountData
        {
            get
            {
                return Broker.AccountInfo;
            }
            set
            {
                Broker.AccountInfo = value;
            }
        }

        public string ExecutionSettings { 
            get{
                return Broker.ExecutionSettings;
            }
            set{
                Broker.ExecutionSettings = value;
            }
        }

        public string MarginSettings { 
            get{
                return Broker.MarginSettings;
            }
            set{
                Broker.MarginSettings = value;
            }
        }

        #endregion
    }
}
