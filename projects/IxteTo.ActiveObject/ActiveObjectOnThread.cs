namespace IxteTo.ActiveObject
{
	using System.Collections.Generic;
	using System.Threading;

	/// <summary>
	/// Active object with its own worker thread and a FIFO queue of items.
	/// </summary>
	public class ActiveObjectOnThread : ActiveObject
	{
		private readonly object m_queue_sync = new object();
		private readonly Queue<KeyValuePair<TVoidFunc, SyncItem>> m_queue = new Queue<KeyValuePair<TVoidFunc, SyncItem>>();
		private Worker m_worker;

		private sealed class Worker
		{
			public Thread Thread;
			public bool Stopping;
		}

		public ActiveObjectOnThread(bool _start)
		{
			if (_start)
				Start();
		}

		protected override void on_start()
		{
			var w = new Worker();
			w.Thread = new Thread(() => work(w)) { IsBackground = true, Name = "ActiveObjectOnThread" };
			lock (m_queue_sync)
				m_worker = w;
			w.Thread.Start();
		}

		protected override void on_stop(bool _complete_pending)
		{
			finish(_complete_pending);
		}

		protected override void on_dispose(bool _was_active)
		{
			if (_was_active)
				finish(false);
		}

		private void finish(bool _complete_pending)
		{
			Worker w;
			lock (m_queue_sync)
			{
				w = m_worker;
				m_worker = null;
				if (null == w)
					return;
				if (!_complete_pending)
				{
					foreach (var dropped in m_queue)
						if (null != dropped.Value)
							dropped.Value.Cancel();
					m_queue.Clear();
				}
				w.Stopping = true;
				Monitor.PulseAll(m_queue_sync);
			}
			if (w.Thread != Thread.CurrentThread)
				w.Thread.Join();
		}

		protected override void post(TVoidFunc _func, SyncItem _sync_item)
		{
			lock (m_queue_sync)
			{
				m_queue.Enqueue(new KeyValuePair<TVoidFunc, SyncItem>(_func, _sync_item));
				Monitor.Pulse(m_queue_sync);
			}
		}

		protected override bool is_own_context()
		{
			lock (m_queue_sync)
				return null != m_worker && Thread.CurrentThread == m_worker.Thread;
		}

		private void work(Worker _self)
		{
			while (true)
			{
				KeyValuePair<TVoidFunc, SyncItem> item;
				lock (m_queue_sync)
				{
					while (0 == m_queue.Count && !_self.Stopping)
						Monitor.Wait(m_queue_sync);
					if (0 == m_queue.Count)
						return;
					item = m_queue.Dequeue();
				}
				execute(item.Key);
			}
		}
	}
}
