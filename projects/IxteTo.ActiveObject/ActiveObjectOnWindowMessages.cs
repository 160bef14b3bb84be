namespace IxteTo.ActiveObject
{
	using System;
	using System.Windows.Forms;

	/// <summary>
	/// Active object whose items run on a window thread, delivered through that thread's message loop:
	/// the thread of the given window when it is a window of this process' WinForms, else the creating thread
	/// (through a hidden message window made on it).
	/// </summary>
	public class ActiveObjectOnWindowMessages : ActiveObject
	{
		private readonly Control m_target;
		private readonly bool m_own_target;

		public ActiveObjectOnWindowMessages(bool _start)
			: this(_start, IntPtr.Zero)
		{
		}

		public ActiveObjectOnWindowMessages(bool _start, IntPtr _hwnd)
		{
			m_target = IntPtr.Zero != _hwnd ? Control.FromChildHandle(_hwnd) : null;
			if (null == m_target)
			{
				m_target = new Control();
				m_target.CreateControl();
				IntPtr force_handle = m_target.Handle;
				m_own_target = true;
			}
			if (_start)
				Start();
		}

		protected override void on_start()
		{
		}

		protected override void on_stop(bool _complete_pending)
		{
		}

		protected override void on_dispose(bool _was_active)
		{
			if (!m_own_target)
				return;
			if (m_target.InvokeRequired)
			{
				try { m_target.BeginInvoke(new MethodInvoker(m_target.Dispose)); }
				catch (InvalidOperationException) { }
			}
			else
				m_target.Dispose();
		}

		protected override void post(TVoidFunc _func, SyncItem _sync_item)
		{
			m_target.BeginInvoke(new MethodInvoker(() =>
			{
				if (!IsActive)
				{
					if (null != _sync_item)
						_sync_item.Cancel();
					return;
				}
				execute(_func);
			}));
		}

		protected override bool is_own_context()
		{
			return !m_target.InvokeRequired;
		}
	}
}
