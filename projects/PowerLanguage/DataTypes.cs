// Value types of the study API that the first commit's files use (IDataLoader, IDOMData, TPOProfile, Extensions).
using System;

namespace PowerLanguage
{
	/// <summary>One bar of an instrument's data.</summary>
	public struct Bar : IEquatable<Bar>
	{
		public DateTime Time { get; set; }
		public uint TickID { get; set; }
		public double Open { get; set; }
		public double High { get; set; }
		public double Low { get; set; }
		public double Close { get; set; }
		public double Volume { get; set; }
		public double Ticks { get; set; }
		public double UpTicks { get; set; }
		public double DownTicks { get; set; }
		public double OpenInt { get; set; }

		public bool Equals(Bar other)
		{
			return Time.Equals(other.Time) && TickID == other.TickID && Open.Equals(other.Open) && High.Equals(other.High) &&
			       Low.Equals(other.Low) && Close.Equals(other.Close) && Volume.Equals(other.Volume) && Ticks.Equals(other.Ticks) &&
			       UpTicks.Equals(other.UpTicks) && DownTicks.Equals(other.DownTicks) && OpenInt.Equals(other.OpenInt);
		}

		public override bool Equals(object obj)
		{
			return obj is Bar && Equals((Bar)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				var hashCode = Time.GetHashCode();
				hashCode = (hashCode * 397) ^ (int)TickID;
				hashCode = (hashCode * 397) ^ Close.GetHashCode();
				return hashCode;
			}
		}

		public override string ToString()
		{
			return string.Format("{0:yyyy-MM-dd HH:mm:ss} O: {1}, H: {2}, L: {3}, C: {4}, V: {5}", Time, Open, High, Low, Close, Volume);
		}
	}

	/// <summary>A bar with its volume broken down by price level (delta/footprint data).</summary>
	public struct BarPriceLevels
	{
		public Bar Bar { get; set; }
		public double[] Prices { get; set; }
		public double[] AskVolumes { get; set; }
		public double[] BidVolumes { get; set; }
	}

	/// <summary>One level of the depth of market.</summary>
	public struct DOMPrice
	{
		public DOMPrice(double price, double size) : this()
		{
			Price = price;
			Size = size;
		}

		public double Price { get; set; }
		public double Size { get; set; }
	}

	/// <summary>Status-line snapshot the data loader delivers (the values IStatusLine reads).</summary>
	public struct StatusLineData
	{
		public DateTime Time;
		public double High;
		public double Low;
		public double Open;
		public double Close;
		public double PrevClose;
		public double Ask;
		public double Bid;
		public double AskSize;
		public double BidSize;
		public double Last;
		public double TotalVolume;
		public double OpenInt;
		public double DailyVolume;
		public double LastVolume;
	}

	/// <summary>Sink of IDataLoader.BeginLoadData: called with the result as data arrives.</summary>
	public delegate void LoadDataCallback(IDataLoaderResult Result);

	/// <summary>Two values.</summary>
	public struct Pair<T1, T2>
	{
		public Pair(T1 first, T2 second) : this()
		{
			First = first;
			Second = second;
		}

		public T1 First { get; set; }
		public T2 Second { get; set; }
	}

	/// <summary>Code run on the chart's tool bar, on its window thread.</summary>
	public delegate void ToolBarAction(System.Windows.Forms.ToolStrip toolBar);
}
