using System;
using CustomResolutionsTypes;

namespace CustomResolutionsTestingTools.Model
{
    /// <summary>
    /// The chart's last bar as the platform keeps it while a plug-in is tested: checks every update the plug-in makes
    /// (an exception stops the test and is reported) and moves the bar time on when the plug-in closes a bar.
    /// </summary>
    public class CustomBarTest : ICustomBar, IDisposable
    {
        private readonly bool m_ruleOHLC;
        private bool m_isOpen;
        private bool m_disposed;
        private long m_volume;

        /// <param name="ruleOHLC">the plug-in gets ticks (open = high = low = close): every update must keep low &lt;= open, close &lt;= high</param>
        public CustomBarTest(bool ruleOHLC)
        {
            m_ruleOHLC = ruleOHLC;
        }

        /// <summary>Time of the bar being built, 0 before the first tick.</summary>
        public long LastTimeTicks { get; set; }

        public void UpdateBar(long timeTicks, int tickId, double open, double high, double low, double close, long volume, long upVolume, long downVolume, ECustomBarTrendType trend)
        {
            if (m_disposed)
                throw new ObjectDisposedException(GetType().Name);
            if (double.IsNaN(open) || double.IsNaN(high) || double.IsNaN(low) || double.IsNaN(close))
                throw new ArgumentException(string.Format("Bar {0}: price is not a number", tickId));
            if (high < low)
                throw new ArgumentException(string.Format("Bar {0}: high {1} < low {2}", tickId, high, low));
            if (m_ruleOHLC && (open < low || open > high || close < low || close > high))
                throw new ArgumentException(string.Format("Bar {0}: open {1} / close {2} out of low {3} - high {4}", tickId, open, close, low, high));
            if (volume < 0 || upVolume < 0 || downVolume < 0)
                throw new ArgumentException(string.Format("Bar {0}: negative volume", tickId));
            if (m_isOpen && volume < m_volume)
                throw new ArgumentException(string.Format("Bar {0}: volume {1} decreased from {2}", tickId, volume, m_volume));
            if (timeTicks < LastTimeTicks)
                throw new ArgumentException(string.Format("Bar {0}: time goes back", tickId));

            m_isOpen = true;
            m_volume = volume;
            LastTimeTicks = timeTicks;
        }

        public void CloseBar()
        {
            if (m_disposed)
                throw new ObjectDisposedException(GetType().Name);
            if (!m_isOpen)
                throw new InvalidOperationException("CloseBar without an updated bar");

            m_isOpen = false;
            m_volume = 0;
            LastTimeTicks += TimeSpan.TicksPerSecond;
        }

        public void Dispose()
        {
            m_disposed = true;
        }
    }
}
