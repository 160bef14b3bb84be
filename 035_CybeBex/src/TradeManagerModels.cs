/*
 * Wraps trade-manager interop items in read-only display models for orders, positions, accounts
 * and log entries. Each constructor copies values out of the native item once, unboxing optional
 * fields into nullables, and the properties then format those values as column text.
 * Browsable(false) hides the raw values from component-model views. Order and Position keep the
 * native item for the Object property and build a price context from the item's PriceScale for
 * price text. Every type exposes a string ID, and Order also defines equality on its broker-side
 * ID.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Globalization;

using ATCenterProxy.interop;

#endregion


namespace PowerLanguage.TradeManager
{
	#region Structures

	/// <summary>
	/// A snapshot of one order. Properties are set only in the constructor, so a changed native
	/// order needs a new Order value.
	/// </summary>
	public struct Order : IDentifiable, INativeObject
	{
		#region Constructors

		/// <summary>
		/// The native order must also be castable to ITC_StrategyInfo and ITC_StrategyOrder, or the
		/// casts throw InvalidCastException. A PriceScale of 100 passes 0.01 as the first PriceCtx
		/// argument.
		/// </summary>
		public Order(ITC_OrderItem order)
			: this()
		{
			// impl
			var item = (ITC_StrategyInfo)order;

			// ps
			m_price_ctx = new PriceCtx(1d / item.PriceScale, 1);

			// general
			IsManual = item.IsManual;
			// Birthday must be present, because .Value on an empty result throws
			// InvalidOperationException. Deathday and TIFDate may be null.
			GeneratedDT = _get_date_time(order.Birthday).Value;
			FinalDT = _get_date_time(order.Deathday);
			// OrderID is the ticket shifted right by 32 and cast to int. For a 64-bit ticket this
			// keeps the high half, so 0x0000000500000007 gives 5. BrokerBasedID keeps the whole
			// ticket as invariant-culture text.
			OrderID = (int)(order.OrderTicket >> 32);
			BrokerSpecificID = _get_string(order.BrokerOrderID);
			OCOGroupID = order.OCOGroupID;

			// binding
			Profile = item.BrokerName;
			Account = item.Account;
			Resolution = item.Resolution;
			StrategyName = item.StrategyName;
			MCSymbol = item.Symbol;
			BrokerSymbol = item.BrokerSymbol;
			Workspace = item.Workspace;

			// order props
			Name = ((ITC_StrategyOrder)order).OrderName;
			Category = order.Category;
			State = order.State;
			Action = order.Action;
			Contracts = order.QuantityTotal;
			var qty_filled = order.QuantityFilled;
			// A missing filled quantity counts as 0. A present one must be a boxed int, or the
			// unboxing cast fails.
			FilledContracts = !ReferenceEquals(null, qty_filled) ? (int)qty_filled : 0;
			StopPrice = _get_price(order.StopPrice);
			LimitPrice = _get_price(order.LimitPrice);
			ExecPrice = _get_price(order.AvgFillPrice);
			TIF = order.TIF;
			TIFDate = _get_date_time(order.TIFDate);
			MCBasedID = order.OrderTicketEx;
			BrokerBasedID = order.OrderTicket.ToString(CultureInfo.InvariantCulture);

			// native
			m_impl = order;
		}

		#endregion


		#region Helper Methods

		/// <summary>
		/// Unboxes an optional interop value. Null maps to null, and any object that is not a
		/// DateTime throws InvalidCastException.
		/// </summary>
		static DateTime? _get_date_time(object _date)
		{
			return !ReferenceEquals(null, _date) ? (DateTime?)_date : null;
		}

		/// <summary>
		/// Follows the same pattern for prices. The object must box a double exactly, because
		/// unboxing does not convert an int or a decimal.
		/// </summary>
		static double? _get_price(object price)
		{
			return price != null ? (double?)price : null;
		}

		/// <summary>
		/// Returns null rather than an empty string when the value is missing, which makes
		/// GetHashCode return 0 for such orders.
		/// </summary>
		static string _get_string(object val)
		{
			return val != null ? val.ToString() : null;
		}

		#endregion


		#region INativeObject

		/// <summary>
		/// Exposes the native item this model was built from, which lets callers go back to the
		/// interop object.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public object Object
		{
			get { return m_impl; }
		}

		#endregion


		#region General

		[System.ComponentModel.Browsable(false)]
		public bool IsManual { get; private set; }

		[LocalizedDisplayName("Column_Generated")]
		public DateTime GeneratedDT { get; private set; }

		[LocalizedDisplayName("Column_FilledCanceled")]
		public DateTime? FinalDT { get; private set; }

		/// <summary>
		/// An order counts as dead once it has a final time, whatever its State.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public bool IsDead { get { return FinalDT.HasValue; } }

		/// <summary>
		/// Sort key used by CompareByDT: the filled or cancelled time for dead orders, and the
		/// generation time otherwise.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public DateTime Time { get { return FinalDT ?? GeneratedDT; } }

		[LocalizedDisplayName("Column_Account")]
		public string Account { get; private set; }

		[LocalizedDisplayName("Column_Profile")]
		public string Profile { get; private set; }

		[System.ComponentModel.Browsable(false)]
		public string MCSymbol { get; private set; }

		[System.ComponentModel.Browsable(false)]
		public string BrokerSymbol { get; private set; }

		/// <summary>
		/// With MCSymbol "AAA" and BrokerSymbol "AAA.X" this shows "AAA (AAA.X)". A broker symbol
		/// that is equal, null or empty shows MCSymbol alone.
		/// </summary>
		[LocalizedDisplayName("Column_Instrument")]
		public string SymbolStr
		{
			get
			{
				return MCSymbol != BrokerSymbol && !string.IsNullOrEmpty(BrokerSymbol)
					? string.Format("{0} ({1})", MCSymbol, BrokerSymbol)
					: MCSymbol;
			}
		}

		[LocalizedDisplayName("Column_Resolution")]
		public string Resolution { get; private set; }

		[LocalizedDisplayName("Column_OrderName")]
		public string Name { get; private set; }

		[LocalizedDisplayName("Column_StrategyName")]
		public string StrategyName
		{
			// Manual orders always show the fixed label. The stored name is kept but hidden for
			// them.
			get { return IsManual ? "Manual Trading" : m_strategy_name; }
			private set { m_strategy_name = value; }
		}

		[LocalizedDisplayName("Column_Workspace")]
		public string Workspace { get; private set; }

		#endregion


		#region Domain

		[System.ComponentModel.Browsable(false)]
		public ETM_OrderAction Action { get; private set; }

		[LocalizedDisplayName("Column_Action")]
		public string ActionStr
		{
			get
			{
				// Only buy and sell map to text. Any other action makes the getter throw
				// ArgumentOutOfRangeException while the column is read.
				switch (Action)
				{
					case ETM_OrderAction.ETM_OrderBuy: return "Buy";
					case ETM_OrderAction.ETM_OrderSell: return "Sell";
					default: throw new ArgumentOutOfRangeException(Action.ToString());
				}
			}
		}

		[System.ComponentModel.Browsable(false)]
		public ETM_OrderState State { get; private set; }

		[LocalizedDisplayName("Column_State")]
		public string StateStr
		{
			get
			{
				switch (State)
				{
					case ETM_OrderState.ETM_OrderSaved: return "Saved";
					// Reactivating orders are shown as Sent, so these two states share one label.
					case ETM_OrderState.ETM_OrderSent:
					case ETM_OrderState.ETM_OrderReactivating:
						return "Sent";
					case ETM_OrderState.ETM_OrderSubmitted: return "Submitted";
					case ETM_OrderState.ETM_OrderCancelled: return "Cancelled";
					case ETM_OrderState.ETM_OrderFilled: return "Filled";
					case ETM_OrderState.ETM_OrderRejected: return "Rejected";
					case ETM_OrderState.ETM_OrderPreCancelled: return "PreCancelled";
					case ETM_OrderState.ETM_OrderPartiallyFilled: return "Partially Filled";
					case ETM_OrderState.ETM_OrderPreModified: return "PreModified";
					case ETM_OrderState.ETM_OrderIgnored: return "Ignored";
					default: throw new ArgumentOutOfRangeException(State.ToString());
				}
			}
		}

		[System.ComponentModel.Browsable(false)]
		public ETM_OrderCategory Category { get; private set; }

		[LocalizedDisplayName("Column_Category")]
		public string CategoryStr
		{
			get
			{
				switch (Category)
				{
					case ETM_OrderCategory.ETM_OrderLimit: return "Limit";
					case ETM_OrderCategory.ETM_OrderStop: return "Stop";
					case ETM_OrderCategory.ETM_OrderMarket: return "Market";
					case ETM_OrderCategory.ETM_OrderMarketRange: return "MarketRange";
					case ETM_OrderCategory.ETM_OrderStopLimit: return "StopLimit";
					case ETM_OrderCategory.ETM_OrderUnsupported: return "Unsupported";
					default: throw new ArgumentOutOfRangeException(Category.ToString());
				}
			}
		}

		[System.ComponentModel.Browsable(false)]
		public ETM_OrderTIF TIF { get; private set; }

		[LocalizedDisplayName("Column_TIF")]
		public string TIFStr
		{
			get
			{
				switch (TIF)
				{
					case ETM_OrderTIF.ETM_TIFUnsupported: return "Unsupported";
					case ETM_OrderTIF.ETM_TIFUnspecified: return "Unspecified";
					case ETM_OrderTIF.ETM_TIF_DAY: return "DAY";
					case ETM_OrderTIF.ETM_TIF_GTC: return "GTC";
					// GTD is the only case that reads TIFDate, formatted in the current culture. A
					// null date leaves the parentheses empty, as in "GTD()".
					case ETM_OrderTIF.ETM_TIF_GTD: return string.Format("GTD({0})", TIFDate);
					case ETM_OrderTIF.ETM_TIF_IOC: return "IOC";
					case ETM_OrderTIF.ETM_TIF_FOK: return "FOK";
					case ETM_OrderTIF.ETM_TIF_AON: return "AON";
					default: throw new ArgumentOutOfRangeException(Category.ToString());
				}
			}
		}

		[System.ComponentModel.Browsable(false)]
		public DateTime? TIFDate { get; private set; }

		[LocalizedDisplayName("Column_Quantity")]
		public int Contracts { get; private set; }

		[LocalizedDisplayName("Column_QtyFilled")]
		public int FilledContracts { get; private set; }

		/// <summary>
		/// Derived rather than stored: 10 contracts with 3 filled shows 7.
		/// </summary>
		[LocalizedDisplayName("Column_QtyLeft")]
		public int LeftContracts { get { return Contracts - FilledContracts; } }

		[System.ComponentModel.Browsable(false)]
		public double? StopPrice { get; private set; }

		[LocalizedDisplayName("Column_Stop")]
		public string StopPriceStr { get { return price2string(StopPrice); } }

		/// <summary>
		/// A missing price shows as an empty cell instead of a number. Stop and limit prices go
		/// through here, while ExecPriceStr calls the two-argument PriceCtx.ToString directly.
		/// </summary>
		private string price2string(double? price)
		{
			return price.HasValue ? m_price_ctx.ToString(price.Value) : string.Empty;
		}

		[System.ComponentModel.Browsable(false)]
		public double? LimitPrice { get; private set; }

		[LocalizedDisplayName("Column_Limit")]
		public string LimitPriceStr { get { return price2string(LimitPrice); } }

		[System.ComponentModel.Browsable(false)]
		public double? ExecPrice { get; private set; }

		[LocalizedDisplayName("Column_Filled")]
		public string ExecPriceStr { get { return ExecPrice.HasValue ? m_price_ctx.ToString(ExecPrice.Value, 1) : string.Empty; } }

		#endregion


		#region ID

		[LocalizedDisplayName("Column_BrokerID")]
		public string BrokerSpecificID { get; private set; }
		
		[System.ComponentModel.Browsable(false)]
		public int OrderID { get; private set; }

		[LocalizedDisplayName("Column_OCOID")]
		public string OCOGroupID { get; private set; }

		/// <summary>
		/// Matches the Comparison&lt;Order&gt; signature, so it can be passed to
		/// List&lt;Order&gt;.Sort to order by Time, earliest first.
		/// </summary>
		public static int CompareByDT(Order left, Order right)
		{
			return left.Time.CompareTo(right.Time);
		}

		/// <summary>
		/// ID comes from OrderTicketEx, not from BrokerSpecificID, so it is not the key that Equals
		/// uses.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public string ID
		{
			get { return MCBasedID; }
		}

		[System.ComponentModel.Browsable(false)]
		public string MCBasedID { get; private set; }

		[System.ComponentModel.Browsable(false)]
		public string BrokerBasedID { get; private set; }

		#endregion


		#region Equality Members

		/// <summary>
		/// Equality and GetHashCode both rest only on BrokerSpecificID. Two orders whose broker IDs
		/// are both null compare equal.
		/// </summary>
		public bool Equals(Order other)
		{
			return Equals(other.BrokerSpecificID, BrokerSpecificID);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			// Exact type check: because Order is a struct, only boxed Order values pass.
			if (obj.GetType() != typeof(Order)) return false;
			return Equals((Order)obj);
		}

		public override int GetHashCode()
		{
			return BrokerSpecificID != null ? BrokerSpecificID.GetHashCode() : 0;
		}

		#endregion


		#region Variables

		/// <summary>
		/// Set only by the constructor from the item's PriceScale, and used by every price text
		/// property.
		/// </summary>
		readonly PriceCtx m_price_ctx;

		readonly ITC_OrderItem m_impl;

		string m_strategy_name;
		#endregion
	}

	/// <summary>
	/// A snapshot of one broker position, using the same interop casting and price-context setup as
	/// Order.
	/// </summary>
	public struct Position : IDentifiable, INativeObject
	{
		#region Constructors

		/// <summary>
		/// The item must also be castable to ITC_StrategyInfo for the binding and price-scale
		/// fields.
		/// </summary>
		public Position(ITC_PositionItem item)
			: this()
		{
			// impl
			m_impl = item;
			var pck = (ITC_StrategyInfo)m_impl;

			// ps
			m_ps_ctx = new PriceCtx(1d / pck.PriceScale, 1);

			// binding
			Profile = pck.BrokerName;
			Account = pck.Account;
			MCSymbol = pck.Symbol;
			BrokerSymbol = pck.BrokerSymbol;

			// ps props
			Value = m_impl.BrokerMP;
			AvgPrice = m_impl.AvgFillPrice;
			OpenPL = m_impl.BrokerOpenProfit;
			CurrencyAbbr = m_impl.CurrencyCode;

			// Keys are plain concatenations with no separator, and null parts add nothing. Profile
			// "P1", Account "A2" and MCSymbol "S" give "P1A2S". BrokerID uses BrokerSymbol in
			// place of MCSymbol to give the broker-side key.
			ID = Profile + Account + MCSymbol;
			BrokerID = Profile + Account + BrokerSymbol;
		}

		#endregion


		#region ID

		[LocalizedDisplayName("Column_Profile")]
		public string Profile { get; private set; }

		[LocalizedDisplayName("Column_Account")]
		public string Account { get; private set; }

		[System.ComponentModel.Browsable(false)]
		public string MCSymbol { get; private set; }

		[System.ComponentModel.Browsable(false)]
		public string BrokerSymbol { get; private set; }

		[LocalizedDisplayName("Column_Instrument")]
		public string SymbolStr
		{
			get
			{
				return MCSymbol != BrokerSymbol && !string.IsNullOrEmpty(BrokerSymbol)
					? string.Format("{0} ({1})", MCSymbol, BrokerSymbol)
					: MCSymbol;
			}
		}

		#endregion


		#region Variable

		[LocalizedDisplayName("Column_Position")]
		public string PositionStr
		{
			get
			{
				// The sign of the quantity picks the label: positive is long, negative is short
				// and zero is flat.
				if (Value > 0)
					return Resources.Position_PositionStr_Long;
				else if (Value < 0)
					return Resources.Position_PositionStr_Short;
				else
					return Resources.Position_PositionStr_Flat;
			}
		}

		[LocalizedDisplayName("Column_Quantity")]
		public int Value { get; private set; }

		[System.ComponentModel.Browsable(false)]
		public double AvgPrice { get; private set; }

		[LocalizedDisplayName("Column_AvgPrice")]
		public string AvgPriceStr { get { return m_ps_ctx.ToString(AvgPrice, 1); } }

		[System.ComponentModel.Browsable(false)]
		public double OpenPL { get; private set; }

		/// <summary>
		/// Prefixes the currency sign looked up from CurrencyAbbr to the current-culture "N" text.
		/// Under en-US, -1234.5 becomes -1,234.50 after the sign.
		/// </summary>
		[LocalizedDisplayName("Column_Open_P_L")]
		public string OpenPLStr { get { return CurrencyUtils.SignByAbbr(CurrencyAbbr) + OpenPL.ToString("N"); } }

		#endregion


		#region Object

		[System.ComponentModel.Browsable(false)]
		public object Object { get { return m_impl; } }

		#endregion


		#region Data

		[System.ComponentModel.Browsable(false)]
		public string ID { get; private set; }

		[System.ComponentModel.Browsable(false)]
		public string BrokerID { get; private set; }

		[System.ComponentModel.Browsable(false)]
		public string CurrencyAbbr { get; private set; }

		#endregion


		#region Overrides

		public override string ToString()
		{
			// Debug text that prints the raw numbers rather than the formatted column strings.
			return string.Format("P: {0}, A: {1}, S: {2}, Pos: {3}, AvgP: {4}, OPL: {5}", Profile, Account, SymbolStr, Value, AvgPrice, OpenPL);
		}

		#endregion


		#region Variable

		private readonly ITC_PositionItem m_impl;
		private readonly PriceCtx m_ps_ctx;

		#endregion
	}

	/// <summary>
	/// A snapshot of an account's money figures. Optional amounts stay null and show as N/A.
	/// </summary>
	public struct Account : IDentifiable
	{
		#region Constructors

		public Account(ITC_AccountItem item)
			:this()
		{
			Profile = item.Profile;
			Name = item.AccountName;

			Balance = convert(item.Balance);
			Equity = convert(item.Equity);
			OpenPL = convert(item.OpenPL);
			// These flags decide whether BalanceStr and EquityStr format their value as a
			// percentage or as a currency amount.
			BalanceInPrcnt = item.BalanceInPrcnt;
			EquityInPrcnt = item.EquityInPrcnt;

			Margin = convert(item.Margin);
			MarginAsPrcnt = convert(item.MarginAsPrcnt);

			AvailableToTrade = convert(item.AvailableToTrade);

			CurrencyAbbr = item.Currency;

			// Extra broker attributes are copied into a new dictionary, so later reads don't touch
			// the interop array.
			ExtAttributes = convert2(item.ExtAttributes);

			// ID puts Name before Profile, the reverse of Position's Profile-first key.
			ID = Name + Profile;
		}

		#endregion


		#region Helper Methods

		/// <summary>
		/// Unboxes to double?. Null stays null, and a boxed value that is not a double throws
		/// InvalidCastException.
		/// </summary>
		private static double? convert(object _val)
		{
			return _val != null ? (double?)_val : null;
		}

		/// <summary>
		/// Reads a two-dimensional array with one row per attribute, the key in column 0 and the
		/// value in column 1. Null gives an empty dictionary. A repeated key makes Dictionary.Add
		/// throw ArgumentException, and a cell that is not a string fails the cast.
		/// </summary>
		private static Dictionary<string, string> convert2(object _val)
		{
			Dictionary<string, string> res = new Dictionary<string, string>();
			if (_val == null)
				return res;

			Array arr = (Array)_val;
			for (int i = 0; i < arr.GetLength(0); i++)
				res.Add((string)arr.GetValue(i, 0), (string)arr.GetValue(i, 1));

			return res;
		}

		/// <summary>
		/// Percent mode uses "P", which multiplies by 100, so 0.25 renders as 25 percent with
		/// culture-specific decimals and symbol. Otherwise the currency sign is prefixed to "N"
		/// text.
		/// </summary>
		private string d2string(double? _val, bool _percent)
		{
			if (!_val.HasValue)
				return "N/A";

			var val = (double)_val;

			return !_percent ? (CurrencyUtils.SignByAbbr(CurrencyAbbr) + val.ToString("N")) : val.ToString("P");
		}

		#endregion


		#region ID

		[System.ComponentModel.Browsable(false)]
		public string ID { get; private set; }

		[LocalizedDisplayName("Column_Profile")]
		public string Profile { get; private set; }

		[LocalizedDisplayName("Column_Account")]
		public string Name { get; private set; }

		#endregion


		#region Variable

		[System.ComponentModel.Browsable(false)]
		public double? Balance { get; private set; }

		[System.ComponentModel.Browsable(false)]
		public double? Equity { get; private set; }

		[LocalizedDisplayName("Column_Balance")]
		public string BalanceStr { get { return d2string(Balance, BalanceInPrcnt); } }

		[LocalizedDisplayName("Column_Equity")]
		public string EquityStr { get { return d2string(Equity, EquityInPrcnt); } }

		/// <summary>
		/// Open P/L is always shown as a currency amount, never as a percentage.
		/// </summary>
		[LocalizedDisplayName("Column_Open_P_L")]
		public string OpenPLStr { get { return d2string(OpenPL, false); } }

		[System.ComponentModel.Browsable(false)]
		public double? OpenPL { get; private set; }

		[System.ComponentModel.Browsable(false)]
		public bool BalanceInPrcnt { get; private set; }

		[System.ComponentModel.Browsable(false)]
		public bool EquityInPrcnt { get; private set; }

		#endregion


		#region Other

		[System.ComponentModel.Browsable(false)]
		public double? Margin { get; private set; }

		[System.ComponentModel.Browsable(false)]
		public double? MarginAsPrcnt { get; private set; }

		[System.ComponentModel.Browsable(false)]
		public double? AvailableToTrade { get; private set; }

		[System.ComponentModel.Browsable(false)]
		public string CurrencyAbbr { get; private set; }

		[System.ComponentModel.Browsable(false)]
		public Dictionary<string, string> ExtAttributes { get; private set; }

		#endregion


		#region Overrides

		public override string ToString()
		{
			// Nullable amounts that are missing print as nothing in this debug text, not as N/A.
			return string.Format("P: {0}, N: {1}, Balnc: {2}, Eqty: {3}, OPL: {4}, BalncPrcnt: {5}, EqtyInPrcnt: {6}, Mrgn: {7}, MrgnAsPrcnt: {8}, AvlblToTrade: {9}", Profile, Name, Balance, Equity, OpenPL, BalanceInPrcnt, EquityInPrcnt, Margin, MarginAsPrcnt, AvailableToTrade);
		}

		#endregion
	}

	/// <summary>
	/// A snapshot of one log message, built once from the native log item.
	/// </summary>
	public struct Log : IDentifiable
	{
		#region Constructors

		public Log(ITC_LogItem item)
			: this()
		{
			// Time must be present, because the unboxing cast throws on null or on any type other
			// than DateTime.
			Time = (DateTime)item.Time;
			// The numeric ID becomes invariant-culture text, so the key does not depend on the
			// user's locale.
			ID = item.ID.ToString(CultureInfo.InvariantCulture);
			Symbol = item.Symbol;
			Profile = item.Broker;
			Text = item.Message;
			Category = item.Category;
			Source = item.Source;
		}

		#endregion


		#region Variables

		[LocalizedDisplayName("Column_Date_Time")]
		public DateTime Time { get; private set; }

		[LocalizedDisplayName("Column_Category")]
		public string CategoryStr
		{
			get
			{
				// Only information, warning and error have resource labels. Any other category
				// throws ArgumentOutOfRangeException when the column is read.
				switch (Category)
				{
					case ETM_MessageCategory.ETM_Information: return Resources.Log_CategoryStr_Information;
					case ETM_MessageCategory.ETM_Warning: return Resources.Log_CategoryStr_Warning;
					case ETM_MessageCategory.ETM_Error: return Resources.Log_CategoryStr_Error;
					default: throw new ArgumentOutOfRangeException(Category.ToString());
				}
			}
		}

		[LocalizedDisplayName("Column_Profile")]
		public string Profile { get; private set; }

		[LocalizedDisplayName("Column_Instrument")]
		public string Symbol { get; private set; }

		[LocalizedDisplayName("Column_Strategy")]
		public string Source { get; private set; }

		[LocalizedDisplayName("Column_Message")]
		public string Text { get; private set; }

		[System.ComponentModel.Browsable(false)]
		public ETM_MessageCategory Category { get; private set; }

		[System.ComponentModel.Browsable(false)]
		public string ID { get; private set; }

		#endregion
	}

	#endregion
}
