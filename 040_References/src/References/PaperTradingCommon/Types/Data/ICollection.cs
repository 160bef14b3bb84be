/*
 * Entity collection offering lookup by string ID, change events that carry the affected items, and
 * clearing per account.
 */
using System.Collections.Generic;

namespace PaperTrading
{
    public delegate void TItemsChanged<T>(params T[] _items);

    public interface ICollection<T> : IEnumerable<T> where T : IEntity<T>
    {
        T[] Items { get; }
        event TItemsChanged<T> Changed;
        T Get(string id);
		void Clear(string AccountName);
    }
}
