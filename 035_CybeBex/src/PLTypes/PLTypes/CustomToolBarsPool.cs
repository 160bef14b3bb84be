/*
 * Shares one toolbar per chart handle among callers, guarding the table with a lock on the pool.
 * Get returns a live toolbar with an added reference or builds one through the subclass factory.
 * Free drops a reference and removes the chart's entry once Release returns true.
 */
namespace PowerLanguage
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// This calss creates single CustomToolBar object per one chart;
	/// Otherwise it's imposible provide synchronisation
	/// </summary>
	public abstract class CustomToolBarsPool
	{
        private readonly Dictionary<IntPtr, CustomToolBar> m_tool_bars_per_chart = new Dictionary<IntPtr, CustomToolBar>();

        protected abstract CustomToolBar create_tb(IntPtr _h);

        public CustomToolBar Get(IntPtr chart_hwnd)
        {
            while (true)
            {
                lock (this)
                {
                    CustomToolBar existing;
                    if (m_tool_bars_per_chart.TryGetValue(chart_hwnd, out existing))
                    {
                        // A disposed entry is dropped and the loop retries, so a fresh toolbar
                        // gets built.
                        if (existing.Disposed)
                        {
                            m_tool_bars_per_chart.Remove(chart_hwnd);
                            continue;
                        }
                        existing.AddRef();
                        return existing;
                    }
                }

                CustomToolBar created;
                try
                {
                    // Creation runs outside the lock, so other callers are not held up meanwhile;
                    // any exception makes Get return null.
                    created = create_tb(chart_hwnd);
                }
                catch (Exception)
                {
                    return null;
                }

                lock (this)
                {
                    // Another caller may have stored a toolbar for this chart meanwhile; ours is
                    // then released and the loop returns theirs.
                    if (!m_tool_bars_per_chart.ContainsKey(chart_hwnd))
                    {
                        m_tool_bars_per_chart[chart_hwnd] = created;
                        return created;
                    }
                }
                created.Release();
            }
        }

        public void Free(CustomToolBar _tb)
        {
            lock (this)
            {
                if (_tb.Release())
                {
                    m_tool_bars_per_chart.Remove(_tb.ChartHwnd);
                }
            }
        }

        protected CustomToolBarsPool()
        {
        }
	}
}
