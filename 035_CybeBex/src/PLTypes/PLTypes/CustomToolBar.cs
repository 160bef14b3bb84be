/*
 * Hosts a WinForms ToolStrip for a chart window, building and touching it only through delegates
 * run by an ActiveObjectOnWindowMessages bound to the chart handle. start() builds the strip
 * synchronously and gives subclasses the handle of its host control through on_create_control.
 * Reference counting decides lifetime: the Release that brings the count to zero triggers Dispose,
 * which queues teardown of the strip and then the active object. Adding or removing items and
 * changing Dock resize the host and report the dock style through on_dock_changed.
 */
namespace PowerLanguage
{
	using System;
	using System.Windows.Forms;
	using IxteTo.ActiveObject;
	using System.Drawing;
	using System.Threading;


	/// <summary>
	/// Base calss for custom tool bar on NET side
	/// </summary>
    public abstract class CustomToolBar : ICustomToolBar
    {
        /// <summary>
        /// Null until start() has run and again after the queued teardown; it is meant to be read
        /// only inside delegates run by m_ao.
        /// </summary>
        private MyToolStrip m_tb;
        private ActiveObject m_ao;
        private volatile bool disposed;

        protected abstract void on_create_control(IntPtr _handle);
        protected abstract void on_destroy_control(IntPtr _handle);
        protected abstract void hide_control();
        protected abstract void show_control();
        protected abstract void on_dock_changed(DockStyle _style, bool _before_or_after);

        public IntPtr ChartHwnd { get; private set; }

        /// <summary>
        /// Starts at one for the creator's reference; AddRef and Release change it atomically.
        /// </summary>
        private long m_refs = 1;

        protected CustomToolBar(IntPtr _hndl)
        {
            ChartHwnd = _hndl;
            m_ao = new ActiveObjectOnWindowMessages(true, _hndl);
        }

        private void DoSync(TVoidFunc _func)
        {
            m_ao.DoSync(_func, 2000);
        }

        /// <summary>
        /// Subclasses call this before using AccessToolBar, since m_tb is null until this delegate
        /// has run.
        /// </summary>
        protected void start()
        {
            DoSync(() =>
            {
                m_tb = new MyToolStrip(this);
                m_tb.SuspendLayout();
                m_tb.AutoSize = true;
                m_tb.Stretch = false;
                m_tb.BackColor = SystemColors.Control;
                on_create_control(m_tb.MyHandle);
                m_tb.PerformLayout();
                m_tb.ResumeLayout();
                m_tb.Dock = DockStyle.Top;
            });
        }

        internal void _DockChangedStart(DockStyle _new)
        {
            on_dock_changed(_new, true);
        }

        internal void _DockChangedFinish(DockStyle _new)
        {
            on_dock_changed(_new, false);
        }

        public void AddRef()
        {
            Interlocked.Increment(ref m_refs);
        }

        public bool Release()
        {
            // Dispose runs only on the decrement that reaches zero: with two references, the first
            // Release returns false and the second returns Dispose's result.
            return 0 == Interlocked.Decrement(ref m_refs) && Dispose();
        }

        public bool Disposed
        {
            get { return disposed; }
        }

        protected virtual bool Dispose()
        {
            if (disposed)
            {
                return false;
            }
            // Set before teardown is queued, so a second call returns false instead of queuing
            // teardown again.
            disposed = true;
            ActiveObject ao = m_ao;
            m_ao = null;
            if (null != ao)
            {
                // Teardown is not awaited, and the active object disposes itself last, after
                // on_destroy_control has received the handle.
                ao.DoAsync(() =>
                {
                    if (null != m_tb)
                    {
                        on_destroy_control(m_tb.MyHandle);
                        m_tb.Dispose();
                    }
                    m_tb = null;
                    ao.Dispose();
                });
            }
            return true;
        }

        void ICustomToolBar.AccessToolBar(ToolBarAction action)
        {
            DoSync(() => { action(m_tb); });
        }

        void ICustomToolBar.AccessToolBarAsync(ToolBarAction action)
        {
            // Queues the action without waiting, unlike AccessToolBar.
            m_ao.DoAsync(() => { action(m_tb); });
        }

        public bool Visible
        {
            set
            {
                if (value)
                {
                    DoSync(show_control);
                    return;
                }
                DoSync(hide_control);
            }
        }

        private sealed class MyToolStrip : ToolStrip
        {
            private readonly UserControl m_layout;
            private readonly CustomToolBar m_owner;

            public MyToolStrip(CustomToolBar mOwner)
            {
                // Subclasses receive the handle of this UserControl, not of the strip, so the
                // host's bounds decide the visible area.
                m_layout = new UserControl();
                m_owner = mOwner;
                m_layout.Controls.Add(this);
            }

            public IntPtr MyHandle
            {
                get { return m_layout.Handle; }
            }

            protected override void OnItemAdded(ToolStripItemEventArgs e)
            {
                recalc_bounds();
                base.OnItemAdded(e);
            }

            protected override void OnItemRemoved(ToolStripItemEventArgs e)
            {
                recalc_bounds();
                base.OnItemRemoved(e);
            }

            public override DockStyle Dock
            {
                get { return base.Dock; }
                set
                {
                    base.Dock = value;
                    recalc_bounds();
                }
            }

            private void recalc_bounds()
            {
                // m_owner is assigned in the constructor body, so any call made during base
                // construction sees null and is skipped.
                if (null == m_owner)
                {
                    return;
                }
                // With no items the host shrinks to an empty rectangle; otherwise it takes the
                // strip's bounds.
                m_layout.Bounds = Items.Count > 0 ? Bounds : Rectangle.Empty;
                m_owner._DockChangedFinish(Dock);
            }
        }
	}

}
