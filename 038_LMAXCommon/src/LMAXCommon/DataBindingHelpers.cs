/*
 * Keeps entities in memory, keyed by ID, and lets subclasses queue adds, changes and removals onto
 * a processing context. Subscribers are notified through paired events, one taking the entities
 * and one taking a packed form of them. Dictionary updates hold the instance lock. Added and
 * Deleted events are raised after that lock is released, while changes pass through a fire
 * strategy. The simple strategy raises Changed at once. The cache strategy stores the latest clone
 * per ID, and a timer delivers the stored clones in batches. Without a supplied context, all
 * queued work runs inline on the calling thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using IxteTo.ActiveObject;
using Utils = LMAX.Common.Utils;

namespace LMAX.Common
{
    public class BaseCollectionItems<TEntity> : Utils.MarshalByRefObjectInfiniteLifeTime, ICollectionItems<TEntity>, IDisposable
        where TEntity : IEquatable<TEntity>, ICloneable<TEntity>, IEntity<TEntity>
    {
        #region Events
        /// <summary>
        /// Invokes each subscriber separately, so a throwing handler is only logged through Trace
        /// and the remaining handlers still run. With no subscribers the delegate is null and
        /// nothing happens.
        /// </summary>
        private static void _fire_impl(TEntity[] _entities, TItemsChanged<TEntity> _delegate)
        {
            if (ReferenceEquals(_delegate, null)) return;

            foreach (Delegate sink in _delegate.GetInvocationList())
            {
                TItemsChanged<TEntity> tmp = (TItemsChanged<TEntity>)sink;
                try
                {
                    tmp(_entities);
                }
                catch (Exception ex)
                {
                    Trace.TraceError(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Uses the same per-subscriber isolation for the packed events. Pack is called again for
        /// every subscriber rather than once for all of them.
        /// </summary>
        private static void _fire_impl(TEntity[] _entities, TItemsChangedLL _delegate)
        {
            if (ReferenceEquals(_delegate, null)) return;

            foreach (Delegate sink in _delegate.GetInvocationList())
            {
                TItemsChangedLL tmp = (TItemsChangedLL)sink;
                try
                {
                    tmp(_entities.Pack());
                }
                catch (Exception ex)
                {
                    Trace.TraceError(ex.ToString());
                }
            }
        }
        #endregion //Events


        #region ICollectionItems impl.
        public virtual TEntity[] Items
        {
            get { return ItemsCore; }
        }

        /// <summary>
        /// Returns a snapshot array copied under the lock, so callers can enumerate it while the
        /// dictionary keeps changing. An empty collection yields a zero-length array.
        /// </summary>
        private TEntity[] ItemsCore
        {
            get
            {
                lock (this)
                {
                    var res = new TEntity[m_entities.Values.Count];
                    m_entities.Values.CopyTo(res, 0);
                    return res;
                }
            }
        }

        /// <summary>
        /// Uses the dictionary indexer, so an unknown ID throws KeyNotFoundException instead of
        /// returning a default value. Use TryGetByID to probe for an ID.
        /// </summary>
        public virtual TEntity GetByID(string _id)
        {
            lock (this)
            {
                return m_entities[_id];
            }
        }

        public virtual bool TryGetByID(string _id, out TEntity _result)
        {
            lock (this)
            {
                return m_entities.TryGetValue(_id, out _result);
            }
        }
        public bool Exists(string _id)
        {
            TEntity v;
            return TryGetByID(_id, out v);
        }
        /// <summary>
        /// Scans linearly and returns the first match in dictionary enumeration order, which has no
        /// defined ordering. The predicate runs while the lock is held.
        /// </summary>
        public virtual bool TryGetByID(Predicate<TEntity> _finder, out TEntity _result)
        {
            lock (this)
            {
                foreach (var e in m_entities.Values)
                {
                    if (!_finder(e)) continue;

                    _result = e;
                    return true;
                }

                _result = default(TEntity);
                return false;
            }
        }

        public virtual bool IsExist(string _id)
        {
            lock (this)
            {
                return m_entities.ContainsKey(_id);
            }
        }

        public event TItemsChanged<TEntity> Added;
        public event TItemsChanged<TEntity> Changed;
        public event TItemsChanged<TEntity> Deleted;
        public event TItemsChangedLL AddedLL;
        public event TItemsChangedLL ChangedLL;
        public event TItemsChangedLL DeletedLL;
        #endregion //ICollectionItems impl.

        #region Logic
        internal IProcessingCtx ProcessingCtx
        {
            get { return m_processing_ctx; }
        }

        private readonly IProcessingCtx m_processing_ctx;
        private readonly IFireStrategy m_fire_changes_strategy;
        protected volatile bool disposed;

        /// <summary>
        /// Passes each entity through _update, then stores the result by ID, inserting or
        /// overwriting. The result goes to the fire strategy while still under the lock, so with
        /// the simple strategy the Changed handlers run inside the lock.
        /// </summary>
        private void _changed_impl(params TEntity[] _entities)
        {
            lock (this)
            {
                foreach (var e in _entities)
                {
                    TEntity res = _update(e);
                    m_entities[e.ID] = res;
                    m_fire_changes_strategy.fire_changed(res);
                }
            }
        }

        /// <summary>
        /// Hook for subclasses to transform an incoming entity before it is stored on change or
        /// before its ID is used for removal. The default returns the entity unchanged.
        /// </summary>
        protected virtual TEntity _update(TEntity entity)
        {
            return entity;
        }

        /// <summary>
        /// Splits input into new IDs and known IDs. For example, if the store holds A and the call
        /// adds A and B, B is inserted and raised as Added, and A goes down the change path. A
        /// duplicate ID within one call is inserted the first time and treated as modified the
        /// second time.
        /// </summary>
        private void _added_impl(params TEntity[] _entities)
        {
            var modified = new List<TEntity>();
            var added = new List<TEntity>();

            lock (this)
            {
                foreach (var e in _entities)
                {
                    TEntity tmp;
                    if (!m_entities.TryGetValue(e.ID, out tmp))
                    {
                        m_entities.Add(e.ID, e);
                        added.Add(e);
                    }
                    else modified.Add(e);
                }
            }

            // Raises Added for new entities before the change path runs for the known ones. Both
            // happen outside the add lock.
            _fire_added(added.ToArray());
            _changed_impl(modified.ToArray());
        }

        private void _removed_impl(params TEntity[] _entities)
        {
            _removed_impl(true, _entities);
        }

        /// <summary>
        /// Removes by the ID of _update(e), and IDs not present are silently ignored. The Deleted
        /// event carries the entities as passed in, not the instances that were stored.
        /// </summary>
        private void _removed_impl(bool _need_fire, params TEntity[] _entities)
        {
            lock (this)
            {
                foreach (var e in _entities)
                {
                    m_entities.Remove(_update(e).ID);
                }
            }

            if (_need_fire)
                _fire_deleted(_entities);
        }

        /// <summary>
        /// Snapshots and clears under one lock, so the Deleted event lists exactly the entities
        /// that were removed.
        /// </summary>
        private void _removed_all_impl()
        {
            TEntity[] tmp;
            lock (this)
            {
                tmp = ItemsCore;
                m_entities.Clear();
            }

            _fire_deleted(tmp);
        }


        /// <summary>
        /// Synchronized locks on the instance, the same monitor lock(this) uses. This serializes
        /// event raising with dictionary updates and with other raises. The entity event fires
        /// before the packed one.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void _fire_added_impl(TEntity[] _entities)
        {
            _fire_impl(_entities, Added);
            _fire_impl(_entities, AddedLL);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void _fire_changed_impl(TEntity[] _entities)
        {
            _fire_impl(_entities, Changed);
            _fire_impl(_entities, ChangedLL);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void _fire_deleted_impl(TEntity[] _entities)
        {
            _fire_impl(_entities, Deleted);
            _fire_impl(_entities, DeletedLL);
        }

        /// <summary>
        /// Flushing first lets a caching strategy deliver queued changes before the Added event,
        /// keeping the events in order.
        /// </summary>
        private void _fire_added(TEntity[] _entities)
        {
            m_fire_changes_strategy.flush();
            
            _fire_added_impl(_entities);
        }

        /// <summary>
        /// Lets the fire strategies actually raise Changed and ChangedLL.
        /// </summary>
        internal void _fire_real_changed(TEntity[] _entities){
            _fire_changed_impl(_entities);
        }

        private void _fire_deleted(TEntity[] _entities)
        {
            m_fire_changes_strategy.flush();
            _fire_deleted_impl(_entities);
        }

        /// <summary>
        /// Copies the entities under the lock but calls the sink only after releasing it.
        /// </summary>
        protected virtual void _request_entities(TItemsChanged<TEntity> _sink)
        {
            TEntity[] res;
            lock (this)
            {
                res = new TEntity[m_entities.Values.Count];
                m_entities.Values.CopyTo(res, 0);
            }
            _sink(res);
        }

        protected void _changed(params TEntity[] _entities)
        {
            m_processing_ctx.Async(() => _changed_impl(_entities));
        }

        protected void _added(params TEntity[] _entities)
        {
            m_processing_ctx.Async(() => _added_impl(_entities));
        }

        protected void _removed(params TEntity[] _entities)
        {
            m_processing_ctx.Async(() => _removed_impl(_entities));
        }

        /// <summary>
        /// Unlike the other mutators, runs at once on the caller's thread instead of through the
        /// context, and raises no Deleted event.
        /// </summary>
        protected void _removed_no_fire(params TEntity[] _entities)
        {
            _removed_impl(false, _entities);
        }

        protected void _removed_all()
        {
            m_processing_ctx.Async(_removed_all_impl);
        }
        #endregion //Logic

        /// <summary>
        /// Keyed by entity ID and guarded by lock(this) throughout. Subclasses that touch it
        /// directly should take the same lock.
        /// </summary>
        protected readonly Dictionary<string, TEntity> m_entities = new Dictionary<string, TEntity>();
        
        protected BaseCollectionItems(IProcessingCtx _ctx) : this(_ctx, true)
        {
        }

        /// <summary>
        /// By default uses the simple strategy. The 100 ms timeout and flush-before-add/delete
        /// setting take effect only when the cache strategy is chosen.
        /// </summary>
        protected BaseCollectionItems(IProcessingCtx _ctx, bool _simple_fire_strategy) : this(_ctx, _simple_fire_strategy, 100, true)
        {
        }

        protected BaseCollectionItems(IProcessingCtx _ctx, bool _simple_fire_strategy, int _time_out, bool _need_flush_before_add_del)
        {
            // A null context falls back to running each delegate inline.
            m_processing_ctx = _ctx ?? new ProcessingCtxDef();
            if (_simple_fire_strategy)
            {
                m_fire_changes_strategy = new SimpleFireStrategy(this);
            }
            else
            {
                m_fire_changes_strategy = new CacheFireStrategy(this, _time_out, _need_flush_before_add_del);
            }
        }
        #region ICollectionItems impl.
        public void RequestAllEntities(TItemsChanged<TEntity> _sink)
        {
            m_processing_ctx.Async(() => _request_entities(_sink));
        }
        #endregion //ICollectionItems impl.


        private sealed class ProcessingCtxDef : IProcessingCtx
        {
            void IProcessingCtx.Async(TVoidFunc _lamda)
            {
                _lamda();
            }
        }

        private interface IFireStrategy : IDisposable
        {
            void flush();
            void fire_changed(params TEntity[] _entities);
        }

        /// <summary>
        /// Forwards each change straight to the master's Changed events, so flush and Dispose have
        /// nothing to do.
        /// </summary>
        private sealed class SimpleFireStrategy : IFireStrategy
        {
            private readonly BaseCollectionItems<TEntity> m_master;
            public SimpleFireStrategy(BaseCollectionItems<TEntity> _master)
            {
                m_master = _master;
            }

            void IFireStrategy.flush()
            {
            }

            void IDisposable.Dispose()
            {
            }

            void IFireStrategy.fire_changed(TEntity[] _entities)
            {
                m_master._fire_real_changed(_entities);
            }
        }

        /// <summary>
        /// Merges changes by ID, with a later change replacing the earlier clone. An entity changed
        /// three times within one period is reported once, in its last state.
        /// </summary>
        private sealed class CacheFireStrategy : IFireStrategy
        {
            private readonly Dictionary<string, TEntity> m_items = new Dictionary<string, TEntity>();
            private readonly BaseCollectionItems<TEntity> m_master;
            private readonly System.Threading.Timer m_timer;
            private readonly int m_timeout;
            private readonly bool m_need_flush_before_add_del;
            private volatile bool disposed;

            public CacheFireStrategy(BaseCollectionItems<TEntity> _master, int time_out, bool _need_flush_before_add_del)
            {
                m_timeout = time_out;
                m_need_flush_before_add_del = _need_flush_before_add_del;
                m_master = _master;
                // The timer callback does not flush on the timer thread; it queues check_for_flush
                // onto the master's context. Both the due time and the period are m_timeout
                // milliseconds.
                m_timer = new System.Threading.Timer(_ => m_master.ProcessingCtx.Async(check_for_flush), null, m_timeout, m_timeout);
            }

            void IDisposable.Dispose()
            {
                if (disposed) return;
                disposed = true;
                m_timer.Dispose(5000);
            }

            /// <summary>
            /// Takes the master lock before its own lock, the same order as _changed_impl calling
            /// fire_changed, so the two paths cannot deadlock. Changed fires under both locks, then
            /// the cache is cleared. An empty cache returns without raising anything.
            /// </summary>
            private void check_for_flush()
            {
                lock (m_master)
                lock (this)
                {
                    if (m_items.Count == 0)
                        return;

                    m_master._fire_real_changed(m_items.Values.ToArray());
                    m_items.Clear();
                }
            }

            /// <summary>
            /// When this option is off, queued changes wait for the next timer tick, so they can
            /// reach subscribers after later Added or Deleted events.
            /// </summary>
            void IFireStrategy.flush()
            {
                if (m_need_flush_before_add_del)
                {
                    check_for_flush();
                }
            }

            /// <summary>
            /// Stores clones, so later changes to the passed instance do not alter what is
            /// reported.
            /// </summary>
            void IFireStrategy.fire_changed(TEntity[] _entities)
            {
                lock (this)
                {
                    foreach (var entity in _entities)
                    {
                        m_items[entity.ID] = entity.Clone();
                    }
                }
            }
        }

        /// <summary>
        /// Disposes only the fire strategy, leaving entities and subscribers in place.
        /// </summary>
        public virtual void Dispose()
        {
            if (disposed) return;
            disposed = true;
            m_fire_changes_strategy.Dispose();
        }
    }
}
