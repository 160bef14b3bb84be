using System;

namespace PowerLanguage
{
	/// <summary>
	/// Price step of an instrument (price scale times min. movement): formats prices with the instrument's decimals
	/// and lets prices be compared step-wise (Price).
	/// </summary>
	public sealed class PriceCtx
	{
		private const int MaxDecimals = 10;

		public PriceCtx(double priceScale, int minMove)
		{
			if (priceScale <= 0)
				throw new ArgumentOutOfRangeException("priceScale");
			PriceScale = priceScale;
			MinMove = Math.Max(1, minMove);
			Decimals = decimals_of(priceScale);
		}

		public PriceCtx(IInstrumentSettings settings)
			: this(settings.PriceScale, (int)settings.MinMove)
		{
		}

		public double PriceScale { get; private set; }
		public int MinMove { get; private set; }

		/// <summary>Smallest price change.</summary>
		public double Step
		{
			get { return PriceScale * MinMove; }
		}

		/// <summary>Decimals of a price of this instrument.</summary>
		public int Decimals { get; private set; }

		public string ToString(double price)
		{
			return ToString(price, 0);
		}

		/// <summary>The price with extraDecimals more decimals than the instrument's (e.g. average prices).</summary>
		public string ToString(double price, int extraDecimals)
		{
			return price.ToString("F" + Math.Min(MaxDecimals, Decimals + Math.Max(0, extraDecimals)));
		}

		private static int decimals_of(double priceScale)
		{
			for (int d = 0; d < MaxDecimals; ++d)
			{
				double scaled = priceScale * Math.Pow(10, d);
				if (Math.Abs(scaled - Math.Round(scaled)) < 1e-9 * Math.Max(1, scaled))
					return d;
			}
			return MaxDecimals;
		}
	}

	/// <summary>A price counted in steps of its instrument: two prices are equal when they round to the same step.</summary>
	public struct Price : IEquatable<Price>, IComparable<Price>
	{
		private readonly long m_steps;

		public Price(double value, PriceCtx ctx)
		{
			Value = value;
			m_steps = (long)Math.Round(value / ctx.Step, MidpointRounding.AwayFromZero);
		}

		public double Value { get; private set; }

		public bool Equals(Price other)
		{
			return m_steps == other.m_steps;
		}

		public override bool Equals(object obj)
		{
			return obj is Price && Equals((Price)obj);
		}

		public override int GetHashCode()
		{
			return m_steps.GetHashCode();
		}

		public int CompareTo(Price other)
		{
			return m_steps.CompareTo(other.m_steps);
		}
	}
}
