/*
 * Provides a binary search over any IList that returns either the match position or the insertion
 * point, and a list that stores its items as an ordered sequence of chunk lists. The deque keeps a
 * running total in m_size beside the chunks, and every mutator updates both. Index-based members
 * turn a global index into a chunk plus a local offset by walking the chunks in order and
 * subtracting each chunk's count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace LMAX.Common
{
    public static class Algorithms
    {
        /// <summary>
        /// Searches the whole list. The list must already be ordered by the same comparer.
        /// </summary>
        public static int BinarySearch<T>(IList<T> array, T value, Comparison<T> comparer)
        {
            if (ReferenceEquals(null, array)) throw new ArgumentNullException("array");
            if (ReferenceEquals(null, comparer)) throw new ArgumentNullException("comparer");

            return BinarySearch(array, 0, array.Count, value, comparer);
        }

        /// <summary>
        /// Searches only the range [index, index + length). The comparer is called as
        /// comparer(element, value), so a negative result means the element sorts before the value.
        /// </summary>
        public static int BinarySearch<T>(IList<T> array, int index, int length, T value, Comparison<T> comparer)
        {
            if (ReferenceEquals(null, array)) throw new ArgumentNullException("array");
            if (index < 0 || length < 0) throw new ArgumentOutOfRangeException((index < 0) ? "index" : "length");
            if (array.Count - index < length) throw new ArgumentException();
            if (ReferenceEquals(null, comparer)) throw new ArgumentNullException("comparer");

            int low = index;
            int high = index + length - 1;
            while (low <= high)
            {
                // Computes the midpoint without adding low and high, which could overflow int on
                // very large ranges.
                int mid = low + ((high - low) >> 1);
                int comparisonResult = comparer(array[mid], value);
                if (comparisonResult == 0)
                {
                    return mid;
                }
                if (comparisonResult < 0)
                {
                    low = mid + 1;
                }
                else
                {
                    high = mid - 1;
                }
            }
            // On a miss, low is the insertion point. For example, searching 4 in [1,3,5]: mid 1
            // gives 3<4 so low=2, then mid 2 gives 5>4 so high=1, and 2 is returned. The result is
            // never complemented, so a miss cannot be told from a hit by its sign.
            return low;
        }
    }

    /// <summary>
    /// Optimized implementation of deque
    /// this implementation keeps items in lists with limited capacity (chunk size)
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class Deque<T> : IList<T>, ICollection
    {
        /// <summary>
        /// Chunks in logical order. Walking them front to back and concatenating gives the deque's
        /// contents.
        /// </summary>
        private readonly List<List<T>> m_data = new List<List<T>>();
        /// <summary>
        /// Total item count across all chunks, kept so Count does not have to sum the chunks.
        /// </summary>
        private int m_size;
        /// <summary>
        /// Add starts a new chunk once the last chunk holds this many items.
        /// </summary>
        private readonly int m_chunk_size = 1024;

        public Deque(Int32 mChunkSize)
        {
            m_chunk_size = mChunkSize;
        }

        public Deque()
        {
        }

        public IEnumerator<T> GetEnumerator()
        {
            return m_data.SelectMany(lst => lst).GetEnumerator();
        }
        
        /// <summary>
        /// Returns the internal chunk lists themselves, so edits made through them change the deque
        /// without updating m_size.
        /// </summary>
        public IEnumerable<List<T>> GetChunks()
        {
            return m_data;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(T item)
        {
            if (0 == m_data.Count)
            {
                m_data.Add(new List<T>());
            }
            // A full last chunk is never grown; a fresh one is appended instead.
            if (m_data.Last().Count == m_chunk_size)
            {
                m_data.Add(new List<T>());
            }
            m_data.Last().Add(item);
            m_size++;
        }

        public void Clear()
        {
            m_size = 0;
            m_data.Clear(); 
        }

        public bool Contains(T item)
        {
            // Uses List.Contains, so equality is the default EqualityComparer for T.
            return m_data.Any(lst => lst.Contains(item));
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            foreach (var item in this)
            {
                array[arrayIndex++] = item;
            }
        }

        public bool Remove(T item)
        {
            int index = IndexOf(item);
            if (0 <= index)
            {
                RemoveAt(index);
                return true;
            }
            return false;
        }

        public void CopyTo(Array array, int index)
        {
            foreach (var item in this)
            {
                array.SetValue(item, index++);
            }
        }

        public int Count
        {
            get { return m_size; }
        }

        public object SyncRoot
        {
            get { return this; }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Returns the global position of the first match by adding the counts of all earlier
        /// chunks to the local index.
        /// </summary>
        public int IndexOf(T item)
        {
            int offset = 0;
            foreach (var lst in m_data)
            {
                var idx = lst.IndexOf(item);
                if(0 <= idx)
                {
                    return offset + idx;
                }
                offset += lst.Count;
            }
            return -1;
        }

        public void Insert(int index, T item)
        {
            // get list for insert
            var lst = get_list_for_insert(ref index);
            lst.Insert(index, item);
            m_size++;
        }

        public void RemoveAt(int index)
        {
            var lst = get_list(ref index);
            lst.RemoveAt(index);
            m_size--;
        }

        /// <summary>
        /// Converts index to a chunk-local index in place. With chunks [a,b],[c], index 2 fails
        /// 2&gt;2 on the first chunk, becomes 0, and selects the second chunk. An index at or past
        /// Count throws.
        /// </summary>
        private List<T> get_list(ref int index)
        {
            foreach (var lst in m_data)
            {
                if (lst.Count > index)
                {
                    return lst;
                }
                index -= lst.Count;
            }
            throw new ArgumentOutOfRangeException("index");    
        }

        /// <summary>
        /// Uses &gt;= so that an index equal to a chunk's count inserts at that chunk's end. With
        /// chunks [a,b],[c], index 2 goes to the end of the first chunk. An empty deque gets its
        /// first chunk here.
        /// </summary>
        private List<T> get_list_for_insert(ref int index)
        {
            foreach (var lst in m_data)
            {
                if (lst.Count >= index)
                {
                    return lst;
                }
                index -= lst.Count;
            }
            if (0 == m_data.Count)
            {
                m_data.Add(new List<T>());
            }
            return m_data.Last();
        }

        public T this[int index]
        {
            get
            {
                var lst = get_list( ref index);
                return lst[index];
            }

            set
            {
                var lst = get_list(ref index);
                lst[index] = value;
            }
        }


        /// <summary>
        /// Appends the whole collection as a single new chunk whatever its length. Empty input adds
        /// nothing.
        /// </summary>
        public void AddRange(IEnumerable<T> coll)
        {
            var lst = new List<T>(coll);
            if (0 < lst.Count)
            {
                m_data.Add(lst);
                m_size += lst.Count;
            }
        }

        public T Last()
        {
            // Skips empty chunks, which RemoveAt can leave behind. It throws
            // InvalidOperationException when no chunk has items.
            return m_data.Last(lst => lst.Count > 0).Last();
        }

        public void Sort(Comparison<T> func)
        {
            // OrderBy is a stable sort, so equal items keep their relative order. The sorted items
            // are then written back slot by slot, which leaves every chunk's size unchanged.
            var all = m_data.SelectMany(lst => lst).OrderBy(item => item, Comparer<T>.Create(func)).ToList();
            int pos = 0;
            foreach (var lst in m_data)
            {
                for (int j = 0; j < lst.Count; j++)
                {
                    lst[j] = all[pos++];
                }
            }
        }
    }
}
