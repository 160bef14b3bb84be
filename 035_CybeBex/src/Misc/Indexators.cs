/*
 * Array-valued study variables that register with an IStudyControl master on a data stream and are
 * driven through IVariablesControl: Initialize sets starting values, CloseBar saves state at a
 * bar's end and Recovery rolls back to it. The Simple classes keep one live array plus one backup,
 * so any barsAgo returns the same live array. The Series classes keep one array per indexer buffer
 * slot and map barsAgo to a slot through the master's Indexator. In both, a null DefaultValue or
 * one equal to default(T) is applied by clearing, and any other value goes through the subclass
 * fill_values.
 */
using System;
using System.Collections.Generic;

namespace PowerLanguage
{
    public abstract class ArraySimpleAbstract<T> : IVariablesControl
    {
        protected abstract void fill_values(Array arr, T defaultVal);
        /// <summary>
        /// Ignores barsAgo: no history is kept here, only the live array.
        /// </summary>
        protected Array this[int barsAgo] { get { return m_curValue; } }
        private readonly IStudyControl m_master;
        private readonly Array m_curValue;
        private readonly Array m_backupValue;
        private T m_default;

        /// <summary>
        /// lengths gives one size per dimension; both arrays are allocated here, so a DefaultValue
        /// set before Initialize already fills the live array.
        /// </summary>
        protected ArraySimpleAbstract(IStudyControl master, int dataStream, params int[] lengths)
        {
            m_master = master;
            
            m_curValue = Array.CreateInstance(typeof(T), lengths);
            m_backupValue = Array.CreateInstance(typeof(T), lengths);
            m_master.AddVariable(this, dataStream);
        }
        #region IVariablesControl Members

        void IVariablesControl.Initialize()
        {
            set_initial_values();
        }

        private void set_initial_values()
        {
            // A null or default(T) default gives the same contents as clearing, which skips the
            // per-element SetValue loop of fill_values.
            if (!object.ReferenceEquals(null, m_default) && !m_default.Equals(default(T)))
            {
                fill_values(m_curValue, m_default);
            }
            else
            {
                Array.Clear(m_curValue, 0, m_curValue.Length);
            }
        }

        void IVariablesControl.CloseBar()
        {
            // Snapshot of the live array at bar close; Recovery copies it back, so state can be
            // rolled back by one step only.
            Array.Copy(m_curValue, m_backupValue, m_curValue.Length);
        }

        void IVariablesControl.Recovery()
        {
            Array.Copy(m_backupValue, m_curValue, m_backupValue.Length);
        }
        #endregion

        /// <summary>
        /// Refills only the live array; the backup keeps its contents until the next CloseBar, so a
        /// Recovery before then restores the earlier values.
        /// </summary>
        public T DefaultValue { set { m_default = value; set_initial_values(); } }
    }

    public sealed class ArraySimple<T> : ArraySimpleAbstract<T>, IArray<T>, IArraySeries<T>
    {
        /// <summary>
        /// Uses data stream 0.
        /// </summary>
        public ArraySimple(IStudyControl master, int length) : this(master, 0, length) { }
        public ArraySimple(IStudyControl master, int dataStream, int length) : base(master, dataStream, length) { }
        public T[] this[int barsAgo] { get { return (T[])base[barsAgo]; } }
        public int Length { get { return this[0].Length; } }

        protected override void fill_values(Array arr, T defaultVal)
        {
            // The bound is read from the live array; the arrays passed in have that same size
            // because both are created from the same lengths.
            for (int i = 0; i < Length; i++)
                arr.SetValue(defaultVal, i);
        }
    }

    public sealed class Array2DSimple<T> : ArraySimpleAbstract<T>, IArray2D<T>, IArraySeries2D<T>
    {
        public Array2DSimple(IStudyControl master, int length1, int length2) : this(master, 0, length1, length2) {   }
        public Array2DSimple(IStudyControl master, int dataStream, int length1, int length2) : 
            base(master, dataStream, length1, length2) {}
        public T[,] this[int barsAgo] { get { return (T[,])base[barsAgo]; } }

        /// <summary>
        /// GetUpperBound returns the last index, not the count: a length1 of 5 gives 4, which is
        /// why fill_values loops with &lt;=.
        /// </summary>
        public int Length1 { get { return this[0].GetUpperBound(0); } }
        public int Length2 { get { return this[0].GetUpperBound(1); } }
        protected override void fill_values(Array arr, T defaultVal)
        {
            for (int i = 0; i <= Length1; i++)
                for (int j = 0; j <= Length2; j++)
                    arr.SetValue(defaultVal, i, j);
        }
    }

    public abstract class ArraySeriesAbstract<T> : IVariablesControl
    {
        private readonly IStudyControl m_master;
        private readonly int m_dataStream;
        private Array[] m_values;
        private readonly int[] m_lengths;
        private T m_default;
        protected abstract void fill_values(Array arr, T defaultVal);
        /// <summary>
        /// Indexer[barsAgo] turns a bar offset into a slot of m_values, so this only works after
        /// Initialize has built m_values.
        /// </summary>
        protected Array this[int barsAgo] { get { return m_values[Indexer[barsAgo]]; } }

        /// <summary>
        /// Fetched from the master on every use rather than stored in a field.
        /// </summary>
        private Indexator Indexer { get { return m_master.GetIndexer(m_dataStream); } }

        protected ArraySeriesAbstract(IStudyControl master, int dataStream, params int[] lengths)
        {
            m_master = master;
            m_dataStream = dataStream;
            m_lengths = lengths;

            m_master.AddVariable(this, m_dataStream);
        }

        #region IVariablesControl Members

        void IVariablesControl.Initialize()
        {
            // One array per buffer slot of the data stream's indexer, each allocated with the
            // constructor's lengths; calling Initialize again replaces all slots.
            m_values = new Array[Indexer.BufferSize];
            for (int i = 0; i < m_values.Length;i++ )
                m_values[i] = Array.CreateInstance(typeof(T), m_lengths);
            set_initial_values();
        }

        private void set_initial_values()
        {
            // A DefaultValue set before Initialize ends here; the stored value is applied once
            // Initialize builds the slots.
            if (null == m_values)
                return;
            for (int i = 0; i < m_values.Length; i++)
            {
                if (!object.ReferenceEquals(null, m_default) && !m_default.Equals(default(T)))
                {
                    fill_values(m_values[i], m_default);
                }
                else
                {
                    Array.Clear(m_values[i], 0, m_values[i].Length);
                }
            }
        }

        void IVariablesControl.CloseBar()
        {
            int thisIdx, prevIdx;
            // The indexer picks the two slots; the contents of slot thisIdx are copied element by
            // element into prevIdx, so the slots stay separate arrays.
            Indexer.CloseBarIndexes(out thisIdx, out prevIdx);
            m_values[thisIdx].CopyTo(m_values[prevIdx], 0);
        }

        void IVariablesControl.Recovery()
        {
            int thisIdx, prevIdx;
            // Same copy as CloseBar, with the slot pair chosen by RecoveryIndexes instead.
            Indexer.RecoveryIndexes(out thisIdx, out prevIdx);
            m_values[thisIdx].CopyTo(m_values[prevIdx], 0);
        }

        #endregion

        public T DefaultValue { set { m_default = value; set_initial_values(); } }
    }

    public sealed class ArraySeries<T> : ArraySeriesAbstract<T>, IArray<T>, IArraySeries<T>
    {
        public ArraySeries(IStudyControl master, int length) : this(master, 0, length) { }
        public ArraySeries(IStudyControl master, int dataStream, int length) : base(master, dataStream, length) {}
        public T[] this[int barsAgo] { get { return (T[])base[barsAgo]; } }
        /// <summary>
        /// Measured on the array for barsAgo 0; every slot is created with the same size.
        /// </summary>
        public int Length { get { return this[0].Length; } }

        protected override void fill_values(Array arr, T defaultVal)
        {
            for (int i = 0; i < Length; i++ )
                arr.SetValue(defaultVal, i);
        }
    }

    public sealed class Array2DSeries<T> : ArraySeriesAbstract<T>, IArray2D<T>, IArraySeries2D<T>
    {
        public Array2DSeries(IStudyControl master, int length1, int length2) : this(master, 0, length1, length2) { }
        public Array2DSeries(IStudyControl master, int dataStream, int length1, int length2) : 
            base(master, dataStream, length1, length2) {}
        public T[,] this[int barsAgo] { get { return (T[,])base[barsAgo]; } }
        /// <summary>
        /// Last index of each dimension, matching the &lt;= loops in fill_values below.
        /// </summary>
        public int Length1 { get { return this[0].GetUpperBound(0); } }
        public int Length2 { get { return this[0].GetUpperBound(1); } }

        protected override void fill_values(Array arr, T defaultVal)
        {
            for (int i = 0; i <= Length1;i++ )
                for (int j = 0; j <= Length2;j++ )
                    arr.SetValue(defaultVal, i, j);
        }
    }
}
