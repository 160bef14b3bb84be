// The core's side of a custom resolution, as the chart engine hands it to a plug-in: instrument price format,
// instrument options, stored plug-in params and the chart's last bar.
using System.Collections.Generic;
using System.Globalization;
using CustomResolutionsTypes;

namespace KaseBar.Tests
{
    class PriceScale : IPriceScale
    {
        public double MinMovement { get; set; }
        public double PointValue { get; set; }

        public double PriceFromString(string text)
        {
            // Invariant culture makes "0.25" parse the same whatever the machine's culture.
            return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public string PriceToString(double price, bool full)
        {
            // full gives exactly two decimals (10 → "10.00"); otherwise two to four (0.1 → "0.10",
            // 0.125 → "0.125").
            return price.ToString(full ? "F2" : "0.00##", CultureInfo.InvariantCulture);
        }
    }

    class Options : IBaseOptions
    {
        public double MinMovement { get; set; }
        public double PointValue { get; set; }
    }

    class Params : IParams
    {
        readonly List<object> m_values = new List<object>();

        public Params(params object[] values)
        {
            m_values.AddRange(values);
        }

        public int Count { get { return m_values.Count; } }

        public object GetValue(int field)
        {
            // A field at or past Count throws, as the List indexer does.
            return m_values[field];
        }

        public void SetValue(int field, object value)
        {
            // Pads with nulls so any field can be set on empty params; Count then reaches the
            // highest field set.
            while (m_values.Count <= field)
                m_values.Add(null);
            m_values[field] = value;
        }
    }

    /// <summary>Chart bar: keeps what the plug-in closed and the bar being built.</summary>
    class Chart : ICustomBar
    {
        public readonly List<Bar> Closed = new List<Bar>();
        public Bar Current;

        public void UpdateBar(long timeTicks, int tickId, double open, double high, double low, double close, long volume, long upVolume, long downVolume, ECustomBarTrendType trend)
        {
            // Each update replaces the whole bar being built.
            Current = new Bar { Time = timeTicks, Open = open, High = high, Low = low, Close = close, Volume = volume, UpVolume = upVolume, DownVolume = downVolume, Trend = trend };
        }

        public void CloseBar()
        {
            // Closing moves the bar being built into Closed and leaves none until the next update.
            Closed.Add(Current);
            Current = null;
        }
    }

    class Bar
    {
        public long Time;
        public double Open, High, Low, Close;
        public long Volume, UpVolume, DownVolume;
        public ECustomBarTrendType Trend;
    }
}
