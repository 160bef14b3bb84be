// Helpers of the trade-manager row models (TradeManagerModels.cs).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PowerLanguage.TradeManager
{
	/// <summary>A row with a key that stays the same across updates.</summary>
	public interface IDentifiable
	{
		string ID { get; }
	}

	/// <summary>A row that keeps the core's object it was made from.</summary>
	public interface INativeObject
	{
		object Object { get; }
	}

	/// <summary>Column caption taken from the assembly's resources by key.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Event)]
	public sealed class LocalizedDisplayNameAttribute : System.ComponentModel.DisplayNameAttribute
	{
		public LocalizedDisplayNameAttribute(string resourceKey)
			: base(resourceKey)
		{
			ResourceKey = resourceKey;
		}

		public string ResourceKey { get; private set; }

		public override string DisplayName
		{
			get { return Resources.ResourceManager.GetString(ResourceKey, Resources.Culture) ?? ResourceKey; }
		}
	}

	public static class CurrencyUtils
	{
		private static readonly Dictionary<string, string> s_signs = load_signs();

		/// <summary>Currency sign for an ISO 4217 abbreviation ("USD" -> "$"); an unknown one is given back followed by a space.</summary>
		public static string SignByAbbr(string abbr)
		{
			if (string.IsNullOrEmpty(abbr))
				return string.Empty;
			string sign;
			return s_signs.TryGetValue(abbr.ToUpperInvariant(), out sign) ? sign : abbr + " ";
		}

		private static Dictionary<string, string> load_signs()
		{
			var res = new Dictionary<string, string>();
			foreach (var culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
			{
				RegionInfo region;
				try { region = new RegionInfo(culture.Name); }
				catch (ArgumentException) { continue; }
				string iso = region.ISOCurrencySymbol;
				if (string.IsNullOrEmpty(iso) || res.ContainsKey(iso))
					continue;
				// the sign the currency's home region writes (en-US writes "$" for USD, en-GB "£" for GBP)
				if (culture.Name.StartsWith("en-", StringComparison.Ordinal) || region.CurrencySymbol != iso)
					res[iso] = region.CurrencySymbol;
			}
			return res;
		}
	}
}
