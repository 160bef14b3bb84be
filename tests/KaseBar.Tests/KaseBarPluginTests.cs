using System;
using System.Linq;
using System.Runtime.InteropServices;
using CustomResolutionsTypes;
using KaseBar.Properties;
using Xunit;

namespace KaseBar.Tests
{
    public class KaseBarPluginTests
    {
        readonly Options m_options = new Options { MinMovement = 1, PointValue = 0.01 };
        readonly Chart m_chart = new Chart();
        int m_tick;

        KaseBarPlugin Init(params object[] values)
        {
            var plugin = new KaseBarPlugin();
            // Reset comes before Init, so each test starts with no bar being built.
            plugin.Reset();
            plugin.Init(m_options, new Params(values));
            return plugin;
        }

        void Ticks(KaseBarPlugin plugin, params double[] prices)
        {
            foreach (double price in prices)
            {
                // Each tick is a bar of volume 1 with all four prices equal. m_tick keeps times
                // and ids rising across calls.
                plugin.OnData(m_chart, 1000 + m_tick, m_tick, price, price, price, price, 1, 1, 0, ECustomBarTrendType.UpBar, true);
                m_tick++;
            }
        }

        [Fact]
        public void IdentityComesFromTheResources()
        {
            var plugin = new KaseBarPlugin();

            Assert.Equal("Kase Bar", plugin.Name);
            Assert.Equal(Resources.Vendor, plugin.Vendor);
            Assert.Equal("KaseBar", plugin.Description);
            // The Guid property must match the class's GuidAttribute.
            Assert.Equal(typeof(KaseBarPlugin).GetCustomAttributes(typeof(GuidAttribute), false).Cast<GuidAttribute>().Single().Value, plugin.Guid);
        }

        [Fact]
        public void BarClosesWhenItsRangeReachesTheBoxInPoints()
        {
            var plugin = Init(5.0, (int)EBoxSizeType.Points);

            // The box is 5 × 0.01 = 0.05. The range from 0.99 to 1.03 is only 0.04, so the bar
            // stays open.
            Ticks(plugin, 1.00, 1.02, 0.99, 1.03);
            Assert.Empty(m_chart.Closed);

            // 1.04 brings the range to 0.05, and the bar closes on that tick.
            Ticks(plugin, 1.04);
            var bar = Assert.Single(m_chart.Closed);
            Assert.Equal(new[] { 1.00, 1.04, 0.99, 1.04 }, new[] { bar.Open, bar.High, bar.Low, bar.Close });
            Assert.Equal(5, bar.Volume);
            Assert.Null(m_chart.Current);
        }

        [Fact]
        public void NextBarOpensAtTheNextTick()
        {
            var plugin = Init(5.0, (int)EBoxSizeType.Points);

            // 1.00 to 1.05 closes the first bar, and 1.06 opens the next one; the closing tick is
            // not carried over.
            Ticks(plugin, 1.00, 1.05, 1.06);

            Assert.Single(m_chart.Closed);
            Assert.Equal(1.06, m_chart.Current.Open);
            Assert.Equal(1, m_chart.Current.Volume);
        }

        [Fact]
        public void FixedPriceBoxIgnoresThePointValue()
        {
            var plugin = Init(0.3, (int)EBoxSizeType.FixedPrice);

            // 0.3 is a price, not points. 1.0 down to 0.7 closes the first bar and 0.9 up to 1.2
            // the second, although 1.2 − 0.9 in doubles is slightly below 0.3.
            Ticks(plugin, 1.0, 0.8, 0.71, 0.7, 0.9, 1.1, 1.2);

            Assert.Equal(2, m_chart.Closed.Count);
            Assert.Equal(0.7, m_chart.Closed[0].Low);
            Assert.Equal(1.2, m_chart.Closed[1].High);
        }

        [Fact]
        public void EmptyParamsUseTheDefaultTenPoints()
        {
            var plugin = Init();

            // The default box is 10 × 0.01 = 0.10, so 2.09 stays open and 2.10 closes the bar.
            Ticks(plugin, 2.00, 2.09);
            Assert.Empty(m_chart.Closed);
            Ticks(plugin, 2.10);
            Assert.Single(m_chart.Closed);
        }

        [Fact]
        public void TrendFollowsTheBarNotTheTick()
        {
            var plugin = Init(5.0, (int)EBoxSizeType.Points);

            // Both ticks are passed as UpBar, yet a bar falling from 1.00 to 0.98 is a DownBar.
            Ticks(plugin, 1.00, 0.98);
            Assert.Equal(ECustomBarTrendType.DownBar, m_chart.Current.Trend);
            Ticks(plugin, 0.95);
            Assert.Equal(ECustomBarTrendType.DownBar, m_chart.Closed.Single().Trend);
        }

        [Fact]
        public void WholeBarsCountTheirHighAndLow()
        {
            var plugin = Init(5.0, (int)EBoxSizeType.Points);

            plugin.OnData(m_chart, 1, 0, 1.00, 1.02, 0.99, 1.01, 10, 6, 4, ECustomBarTrendType.UpBar, true);
            Assert.Empty(m_chart.Closed);
            // The range from 0.99 to 1.04 reaches 0.05. Volumes add up, and the closed bar takes
            // the last bar's time.
            plugin.OnData(m_chart, 2, 1, 1.01, 1.04, 1.00, 1.03, 10, 7, 3, ECustomBarTrendType.UpBar, true);

            var bar = m_chart.Closed.Single();
            Assert.Equal(new[] { 1.00, 1.04, 0.99, 1.03 }, new[] { bar.Open, bar.High, bar.Low, bar.Close });
            Assert.Equal(new[] { 20L, 13L, 7L }, new[] { bar.Volume, bar.UpVolume, bar.DownVolume });
            Assert.Equal(2, bar.Time);
        }

        [Fact]
        public void ResetDropsTheBarBeingBuilt()
        {
            var plugin = Init(5.0, (int)EBoxSizeType.Points);
            Ticks(plugin, 1.00, 1.04);

            // Without Reset, 1.05 would make a range of 0.05 with 1.00 and close a bar.
            plugin.Reset();
            Ticks(plugin, 1.05);

            Assert.Empty(m_chart.Closed);
            Assert.Equal(1.05, m_chart.Current.Low);
        }

        /// <summary>
        /// Zero and negative sizes, type 7 and a non-numeric size are all refused.
        /// </summary>
        [Theory]
        [InlineData(0.0, 1)]
        [InlineData(-5.0, 1)]
        [InlineData(5.0, 7)]
        [InlineData("five", 1)]
        public void InvalidParamsAreRejected(object size, object type)
        {
            var plugin = new KaseBarPlugin();

            var e = Assert.Throws<ArgumentException>(() => plugin.Init(m_options, new Params(size, type)));
            Assert.StartsWith(Resources.ErrorInvalidateParam, e.Message);
        }

        [Fact]
        public void OnDataBeforeInitFails()
        {
            var plugin = new KaseBarPlugin();

            Assert.Throws<InvalidOperationException>(() => Ticks(plugin, 1.0));
        }
    }
}
