/*
 * Declares the callback signatures that deliver market data, symbol searches, positions, orders,
 * balances, messages and history, plus the plain data holders those callbacks carry.
 * StatusLineSnapshot and DOMlvl merge partial updates, where a zero or negative argument means no
 * new value and the earlier value is kept. BarData extends TickData, so a bar's close is stored in
 * the inherited Price field.
 */
using System;
using System.Collections.Generic;

namespace BridaRoAPI
{
	#region Callback delegates
	public delegate void OnData(string data);
	public delegate void OnDataByID(int id, string data);
	public delegate void OnConnectionLoss();
	public delegate void OnRealTimeImpl(string symbol_hash, double price, int volume, int field);
	public delegate void OnStatusLineImpl(string symbol_hash, double open, double high, double low, double last, int volume);
	public delegate void OnDomImpl(int id, List<DOMlvl> levels, double last);
	public delegate void OnSymbolSearch(string pattern, SymbolData[] data);
	public delegate void OnPosition(string account, string symbol_hash, int quantity, double avg_price);
	public delegate void OnPositionPL(string account, string symbol_hash, double pl, string currency);
	public delegate void OnOrderState(string account, string symbol_hash, int id, int q, int qFilled, int action, double priceL, double priceS, double priceFill, int state);
	public delegate void OnBalanceUpdate(string account, double balance);
	public delegate void OnMessage(IxteTo.Common.EMessageCodes code, IxteTo.Common.EMessageAddressee addressee, string message);
	
	public delegate void OnTickHistory(int reqId, List<TickData> data);
	public delegate void OnBarHistory(int reqId, List<BarData> data);
	public class StatusLineSnapshot
	{
		public double Open;
		public double High;
		public double Low;
		public double Last;
		public int Volume;
		/// <summary>
		/// Only positive arguments overwrite, so a zero keeps the prior value. Returns true only
		/// once all five fields hold positive values: a first call with volume 0 returns false, and
		/// a later call giving only volume 500 returns true if the other four were already set.
		/// </summary>
		public bool CheckValues(double open, double high, double low, double last, int volume)
		{
			if (open > 0) Open = open;
			if (high > 0) High = high;
			if (low > 0) Low = low;
			if (last > 0) Last = last;
			if (volume > 0) Volume = volume;
			return ((Open > 0) && (High > 0) && (Low > 0) && (Last > 0) && (Volume > 0));
		}
	}
	public class RealTimeSnapshot
	{
		public double Ask;
		public double Bid;
	}
	public class TickData
	{
		public DateTime Time;
		public double Price;
		public int Volume;
		public TickData(DateTime time, double price, int volume){
			this.Time = time;
			this.Price = price;
			this.Volume = volume;
		}
	}
	public class BarData:TickData
	{
		public double Open;
		public double High;
		public double Low;
		/// <summary>
		/// The close goes to the base constructor, so it is read back through Price, as there is no
		/// separate Close field.
		/// </summary>
		public BarData(DateTime time, double open, double high, double low, double close, int volume):base(time, close, volume)
		{
			this.Open = open;
			this.High = high;
			this.Low = low;
		}
	}
	public class SymbolData
	{
		public string Name = "";
		public string Desc = "";
		public string Exch = "";
		public string Type = "";
		public SymbolData(){}
		public SymbolData(string name, string desc, string exch, string type)
		{
			Name = name;
			Desc = desc;
			Exch = exch;
			Type = type;
		}
	}
#endregion
	public class DOMlvl
	{
		public double Ask;
		public int AskVolume;
		public double Bid;
		public int BidVolume;
		public DOMlvl(int id, double a, double b, int aV, int bV)
		{
			this.Ask = a;
			this.Bid = b;
			this.AskVolume = aV;
			this.BidVolume = bV;
		}
		/// <summary>
		/// Same merge rule as CheckValues: a zero or negative price or volume leaves that field
		/// unchanged, so this method can never set a level back to zero.
		/// </summary>
		public void Update(double a, double b, int aV, int bV)
		{
			if (a > 0) Ask = a;
			if (b > 0) Bid = b;
			if (aV > 0) AskVolume = aV;
			if (bV > 0) BidVolume = bV;
		}
	}
}
