using System;
using System.Collections.Generic;
using System.Linq;
using ATPluginInterfaceInterop;

namespace PaperTrading.Engine
{
    /// <summary>The broker's entities by ID; Changed reports the ones that changed, RequestUpdates all of them.</summary>
    internal class EntityCollection<T> : ICollection<T>, IQueryProcessor where T : IEntity<T>
    {
        private readonly Dictionary<string, T> m_items = new Dictionary<string, T>();
        private readonly Func<T, string> m_account;

        public EntityCollection(Func<T, string> account)
        {
            m_account = account;
        }

        public event TItemsChanged<T> Changed;

        public T[] Items
        {
            get { lock (m_items) return m_items.Values.OrderBy(i => i.ID).ToArray(); }
        }

        public T Get(string id)
        {
            T item;
            lock (m_items) m_items.TryGetValue(id, out item);
            return item;
        }

        public void Put(T item)
        {
            lock (m_items) m_items[item.ID] = item;
        }

        public void Remove(T item)
        {
            lock (m_items) m_items.Remove(item.ID);
        }

        public void Clear(string AccountName)
        {
            lock (m_items)
                foreach (var item in m_items.Values.Where(i => m_account(i) == AccountName).ToArray())
                    m_items.Remove(item.ID);
        }

        public void ClearAll()
        {
            lock (m_items) m_items.Clear();
        }

        public void Raise(params T[] items)
        {
            var changed = Changed;
            if (changed != null && items.Length > 0)
                changed(items);
        }

        public void RequestUpdates()
        {
            Raise(Items);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)Items).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    internal class Accounts : EntityCollection<Account>, IAccounts
    {
        public Accounts() : base(a => a.Name) { }

        public Account AccountPerformance(string acc_name)
        {
            return Get(acc_name);
        }

        public bool Contain(string acc_name)
        {
            return acc_name != null && Get(acc_name) != null;
        }
    }

    internal class Orders : EntityCollection<Order>, IOrders
    {
        public Orders() : base(o => o.AccountName) { }

        public event TOnOrderMessage OnMessage;
        public event TOnOrderState OnOrderState;

        /// <summary>Reports every order's state.</summary>
        public new void RequestUpdates()
        {
            foreach (Order order in Items)
                State(order);
        }

        public bool ContainMarketOrder(string account_id)
        {
            return Items.Any(o => o.AccountName == account_id && !o.IsFinalState && o.IsMarket);
        }

        public void Message(int trader_id, string msg, MTPA_ErrorCodes err_code)
        {
            var handler = OnMessage;
            if (handler != null)
                handler(trader_id, msg, err_code);
        }

        /// <summary>Reports an order's new state: OnOrderState, then Changed.</summary>
        public void State(Order order)
        {
            var handler = OnOrderState;
            if (handler != null)
                handler(order);
            Raise(order);
        }
    }

    internal class Positions : EntityCollection<Position>, IPositions
    {
        public Positions() : base(p => p.AccountName) { }

        public event TOnTrade OnTrade;
        public event TOnPosition OnPosition;

        public void Trade(double profit, MTPA_MCSymbolCurrency currency, string account)
        {
            var handler = OnTrade;
            if (handler != null)
                handler(profit, currency, account);
        }

        /// <summary>Reports a position's new state: OnPosition, then Changed.</summary>
        public void State(Position position)
        {
            var handler = OnPosition;
            if (handler != null)
                handler(position);
            Raise(position);
        }
    }
}
