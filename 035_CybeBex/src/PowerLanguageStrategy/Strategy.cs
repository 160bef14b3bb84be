/*
 * Portfolio-level storage and strategy plumbing. PortfolioData is a string-keyed object store.
 * Each PortfolioStrategyBase owns one, exposes it as PortfolioData, disposes it with itself, and
 * leaves all trading controls to subclasses. PortfolioStrategiesColl holds a shared PortfolioData
 * and a disposable read-only strategy list, both protected for derived classes, and its getters
 * throw once the collection is disposed.
 */
using System;
using System.Collections.Generic;
using ATCenterProxy.interop;
using System.Resources;

namespace PowerLanguage
{
    namespace Strategy.implementation
    {
        public sealed class PortfolioData : IPortfolioData, IDisposable
        {
            /// <summary>
            /// Reading a missing key returns null instead of throwing, so null means either absent
            /// or a stored null. Writing adds the key or overwrites it.
            /// </summary>
            public System.Object this[string key]
            {
                get
                {
                    if (this.ContainsKey(key))
                        return m_impl[key];
                    else
                        return null;
                }
                set
                {
                    m_impl[key] = value;
                }
            }

            public bool ContainsKey(string key)
            {
                return m_impl.ContainsKey(key);
            }

            /// <summary>
            /// A second call returns at once. Clearing drops the store's references but does not
            /// dispose the stored objects.
            /// </summary>
            public void Dispose()
            {
                if (this.disposed)
                    return;

                this.disposed = true;
                m_impl.Clear();
            }

            private volatile bool disposed;

            private readonly Dictionary<string, object> m_impl = new Dictionary<string, object>();
        }

        public abstract class PortfolioStrategyBase : IPortfolioStrategy, IDisposable
        {
            public IPortfolioData PortfolioData
            {
                get { return m_my_data; }
            }

            public abstract IStrategy[] Signals { get; }

            public abstract bool Paused { get; set; }

            public abstract double RiskCapital { get; }

            public abstract void ForceClosePosition();

            public abstract void PartialClosePosition(bool isNextBar, int contracts);

            public abstract string Status { set; }

            public abstract int EntryContracts { get; set; }

            public abstract bool AllowEntries { get; set; }

            public abstract bool AllowEntriesLong { get; set; }

            public abstract bool AllowEntriesShort { get; set; }

            public abstract bool AllowExits { get; set; }

            public abstract bool AllowExitsLong { get; set; }

            public abstract bool AllowExitsShort { get; set; }

            public abstract int MyIndex { get; }

            /// <summary>
            /// Overrides should call this base method so the strategy's own data store gets
            /// cleared.
            /// </summary>
            public virtual void Dispose()
            {
                m_my_data.Dispose();
            }

            private readonly PortfolioData m_my_data = new PortfolioData();
        }

        public class PortfolioStrategiesColl : IPortfolio, IDisposable
        {
            /// <summary>
            /// Protected, so only derived classes can create a collection.
            /// </summary>
            protected PortfolioStrategiesColl()
            {
            }

            public IROList<IPortfolioStrategy> PortfolioStrategies
            {
                get
                {
                    check_for_disposed();
                    return m_strategies;
                }
            }

            public IPortfolioData CommonPortfolioData
            {
                get
                {
                    check_for_disposed();
                    return m_data;
                }
            }
            /// <summary>
            /// Always throws; per-strategy data lives on each strategy's PortfolioData.
            /// </summary>
            public IPortfolioData MyPortfolioData
            {
                get
                {
                    throw new NotSupportedException("this clas doesn't support MyPortfolioData property!");
                }
            }
            /// <summary>
            /// Guards the public getters, which throw ObjectDisposedException after Dispose.
            /// </summary>
            private void check_for_disposed()
            {
                if (this.disposed)
                    throw new ObjectDisposedException("IPortfolio");
            }
            public MTPA_MCSymbolCurrency PortfolioCurrency { get; protected set; }

            /// <summary>
            /// Repeated calls return at once; the first call disposes the strategy list.
            /// </summary>
            public void Dispose()
            {
                if (this.disposed)
                    return;

                this.disposed = true;
                m_strategies.Dispose();
            }

            private volatile bool disposed;

            protected readonly ROListDisposable<IPortfolioStrategy>
                m_strategies = new ROListDisposable<IPortfolioStrategy>();

            protected readonly PortfolioData m_data = new PortfolioData();
        }
    } // namespace Strategy.implementation
} // namespace PowerLanguage
