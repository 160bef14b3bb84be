namespace IxteTo.ActiveObject
{
	using System;
	using System.Diagnostics;
	using System.Threading;

	/// <summary>
	/// Active object: runs the work items given to it one after another in its own execution context
	/// (a worker thread or the message loop of a window thread), never concurrently.
	/// </summary>
	public abstract class ActiveObject : IDisposable
	{
		private readonly object m_sync = new object();
		private volatile bool m_active;
		private volatile bool m_disposed;

		protected ActiveObject()
		{
		}

		/// <summary>Items are accepted and executed only while active.</summary>
		public bool IsActive
		{
			get { return m_active; }
		}

		public bool Disposed
		{
			get { return m_disposed; }
		}

		public void Start()
		{
			lock (m_sync)
			{
				if (m_disposed)
					throw new ObjectDisposedException(GetType().Name);
				if (m_active)
					return;
				// on_start runs before m_active is set, so no item is accepted until the context
				// exists; if on_start throws, the object stays inactive.
				on_start();
				m_active = true;
			}
		}

		/// <summary>Stops execution. With _complete_pending the queued items run first and Stop waits for them;
		/// otherwise the queued items are dropped and only the item being executed finishes.</summary>
		public void Stop(bool _complete_pending)
		{
			lock (m_sync)
			{
				if (!m_active)
					return;
				// m_active drops before on_stop, so new DoAsync and DoSync calls are refused while
				// the object stops.
				m_active = false;
				on_stop(_complete_pending);
			}
		}

		/// <summary>Queues the item and returns at once.</summary>
		public void DoAsync(TVoidFunc _func)
		{
			if (null == _func)
				throw new ArgumentNullException("_func");
			if (!m_active)
				throw new InvalidOperationException("Active object is not started");
			post(_func, null);
		}

		/// <summary>Runs the item in the object's context and waits until it is done; its exception is rethrown here.</summary>
		public void DoSync(TVoidFunc _func)
		{
			DoSync(_func, Timeout.Infinite);
		}

		/// <summary>Runs the item in the object's context and waits at most _timeout_ms for it.
		/// Returns false when the wait timed out (the item still runs later).</summary>
		public bool DoSync(TVoidFunc _func, int _timeout_ms)
		{
			if (null == _func)
				throw new ArgumentNullException("_func");
			if (!m_active)
				throw new InvalidOperationException("Active object is not started");
			// When called from the object's own context, the item runs inline, because posting and
			// waiting would block the only thread that can run it. Its exception then propagates
			// unwrapped.
			if (is_own_context())
			{
				_func();
				return true;
			}
			var item = new SyncItem(_func);
			// The state is checked again under m_sync. Stop and Dispose change m_active under the
			// same lock, so the item is never posted after on_stop or on_dispose.
			lock (m_sync)
			{
				if (!m_active)
					throw new InvalidOperationException("Active object is not started");
				post(item.Run, item);
			}
			// On timeout Done stays open, because the item may still set it later.
			if (!item.Done.WaitOne(_timeout_ms))
				return false;
			item.Done.Close();
			if (null != item.Error)
				throw new ActiveObjectException(item.Error);
			return true;
		}

		public void Dispose()
		{
			lock (m_sync)
			{
				if (m_disposed)
					return;
				m_disposed = true;
				bool was_active = m_active;
				m_active = false;
				on_dispose(was_active);
			}
		}

		/// <summary>Executes one item, reporting its exception.</summary>
		protected static void execute(TVoidFunc _func)
		{
			try
			{
				_func();
			}
			catch (Exception e)
			{
				// The exception is only traced, so it never reaches the code that called execute.
				Trace.TraceError("ActiveObject: " + e);
			}
		}

		protected abstract void on_start();
		protected abstract void on_stop(bool _complete_pending);
		protected abstract void on_dispose(bool _was_active);
		protected abstract void post(TVoidFunc _func, SyncItem _sync_item);
		protected abstract bool is_own_context();

		protected sealed class SyncItem
		{
			private readonly TVoidFunc m_func;
			public readonly ManualResetEvent Done = new ManualResetEvent(false);
			public Exception Error;

			public SyncItem(TVoidFunc _func)
			{
				m_func = _func;
			}

			public void Run()
			{
				try
				{
					m_func();
				}
				catch (Exception e)
				{
					Error = e;
				}
				finally
				{
					Done.Set();
				}
			}

			/// <summary>Releases a waiter whose item will never run.</summary>
			public void Cancel()
			{
				Error = new OperationCanceledException("Active object stopped before the item ran");
				Done.Set();
			}
		}
	}

	/// <summary>Exception of an item run by DoSync, rethrown on the caller's thread.</summary>
	public sealed class ActiveObjectException : Exception
	{
		public ActiveObjectException(Exception _inner)
			: base(_inner.Message, _inner)
		{
		}
	}
}
