#pragma warning disable 1591

namespace PoloniexServerProxy
{
	using global::System;
	using global::System.Collections;
	using global::System.Collections.Generic;
	using global::System.Threading;
	using global::System.Text;
	using global::IxteTo.DataFeeds;
	using DateTime = global::System.DateTime;

	using global::ProtoBuf;
	using global::System.Runtime.InteropServices;
	using global::IxteTo;

	/// <summary>
	/// Price Point - pair of price & volume
	/// </summary>
	[ProtoBuf.ProtoContract]
	[Serializable,StructLayout(LayoutKind.Sequential,Pack=1)]
	public struct PricePoint : IEquatable<PricePoint> {

		/// <summary>
		/// The ProtoMember numbers are the wire identity of each field. Renumbering them makes
		/// earlier packed data read into the wrong fields.
		/// </summary>
		[ProtoBuf.ProtoMember(1)]
		private readonly	double		_price;

		[ProtoBuf.ProtoMember(2)]
		private readonly	double		_volume;

		private static readonly PricePoint s_empty = new PricePoint();

		public PricePoint(double price, double volume) {
			_price	= price;
			_volume	= volume;
		}

		static	public	PricePoint	Empty { get { return s_empty; } }

		/// <summary>
		/// Empty is default(PricePoint), so this holds for a point of price 0 and volume 0. It
		/// compares doubles with ==, so -0.0 counts as empty and a NaN point never does.
		/// </summary>
		public	bool	IsEmpty { get { return this == Empty; } }

		/// <summary>
		/// Price
		/// </summary>
		public	double		Price { get { return _price; } }

		/// <summary>
		/// Volume
		/// </summary>
		public	double		Volume { get { return _volume; } }

		/// <summary>
		/// IsFull needs both price and volume positive. IsValid accepts a zero volume.
		/// </summary>
		public	bool		IsFull { get { return Price > 0 && Volume > 0; } }

		public	bool		IsValid { get { return Price > 0; } }

		/// <summary>
		/// Compares two PricePoint objects. The result specifies whether the objects are equal.
		/// </summary>
		/// <param name="obj"> PricePoint object for comparison with</param>
		/// <returns> The result specifies whether the objects are equal.</returns>
		public	bool		Equals(PricePoint other) {
			// Exact double comparison. A point holding NaN is not equal to itself.
			return other._price == _price && other._volume == _volume;
		}

		/// <summary>
		/// Compares two PricePoint objects. The result specifies whether the objects are equal.
		/// </summary>
		/// <param name="obj"> object for comparison with</param>
		/// <returns> The result specifies whether the objects are equal.</returns>
		public	override	bool		Equals(object obj) {
			if (ReferenceEquals(null, obj))	return	false;
			if (obj.GetType() != typeof(PricePoint))	return	false;
			return Equals((PricePoint)obj);
		}

		public	override	int			GetHashCode() {
			unchecked {
				// Unchecked lets the multiply wrap instead of throwing on overflow. The same 397
				// combine is used by all the types below.
				return _price.GetHashCode() * 397 ^ _volume.GetHashCode();
			}
		}

		/// <summary>
		/// Returns a string that represents the current objec
		/// </summary>
		/// <returns></returns>
		public override string ToString() {
			return string.Format("Price: {0}, Volume: {1}", _price, _volume);
		}

		/// <summary>
		/// Compares two PricePoint objects. The result specifies whether the objects are equal.
		/// </summary>
		/// <param name="left"> The fitst PricePoint object for comparison with</param>
		/// <param name="right"> The seconf PricePoint object for comparison with</param>
		/// <returns> The result specifies whether the objects are equal.</returns>
		public	static	bool		operator==(PricePoint left, PricePoint right) {
			return left.Equals(right);
		}

		/// <summary>
		/// Compares two PricePoint objects. The result specifies whether the objects are different.
		/// </summary>
		/// <param name="left"> The fitst PricePoint object for comparison with</param>
		/// <param name="right"> The seconf PricePoint object for comparison with</param>
		/// <returns> The result specifies whether the objects are different.</returns>
		public	static	bool		operator!=(PricePoint left, PricePoint right) {
			return !left.Equals(right);
		}
	}

	/// <summary>
	/// Tick data based on the type: Bid\Ask\Trade and price and volume
	/// </summary>
	[ProtoBuf.ProtoContract]
	[Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct Tick : IEquatable<Tick> {

		[ProtoBuf.ProtoMember(1)]
		public readonly	PricePoint	PPoint;

		[ProtoBuf.ProtoMember(2)]
		public readonly	FieldType	Field;

		private static readonly Tick s_empty = new Tick();

		static	public	Tick	Empty { get { return s_empty; } }

		public	bool	IsEmpty { get { return this == Empty; } }

		public	Tick(FieldType field, PricePoint point) {
			Field	= field;
			PPoint = point;
		}

		public Tick(FieldType field, double price, double volume) : this(field, new PricePoint(price, volume)) { }

		/// <summary>
		/// <see cref="PricePoint.IsValid"/>
		/// </summary>
		public	bool	Valid { get { return !PPoint.IsEmpty && PPoint.Price > 0 && PPoint.Volume > 0; } }

		/// <summary>
		/// Returns a string that represents the current object
		/// </summary>
		/// <returns></returns>
		public override string ToString() {
			return string.Format("Price: {0}, Volume: {1}, Field: {2}", PPoint.Price, PPoint.Volume, Field);
		}

		/// <summary>
		/// Compares two Tick objects. The result specifies whether the objects are equal.
		/// </summary>
		/// <param name="obj"> The Tick object for comparison with</param>
		/// <returns> The result specifies whether the objects are equal.</returns>
		public	bool	Equals(Tick obj) { return obj.Field.Equals(Field) ? PPoint.Equals(obj.PPoint) : false; }

		/// <summary>
		/// Compares two objects. The result specifies whether the objects are equal.
		/// </summary>
		/// <param name="obj"> The object for comparison with</param>
		/// <returns> The result specifies whether the specified object is equal to the current one.</returns>
		public	override	bool	Equals(object obj) {
			if (obj.GetType() != typeof(Tick))		return	false;
			return Equals((Tick)obj);
		}

		public	override	int		GetHashCode() {
			unchecked {
				var t = Field.GetHashCode();
				t = (t * 397) ^ PPoint.GetHashCode();
				return t;
			}
		}

		/// <summary>
		/// Compares two Tick objects. The result specifies whether the objects are equal.
		/// </summary>
		/// <param name="left">The FIRST object for comparison with</param>
		/// <param name="right">The SECOND object for comparison with</param>
		/// <returns> The result specifies whether the objects are equal.</returns>
		public	static	bool	operator==(Tick left, Tick right) {
			return left.Equals(right);
		}

		/// <summary>
		/// Compares two Tick objects. The result specifies whether the objects are different.
		/// </summary>
		/// <param name="left">The FIRST object for comparison with</param>
		/// <param name="right">The SECOND object for comparison with</param>
		/// <returns> The result specifies whether the objects are different.</returns>
		public	static	bool	operator!=(Tick left, Tick right) {
			return !left.Equals(right);
		}
	}

	/// <summary>
	/// Instrument request containing instrument
	/// </summary>
	[Serializable]
	public class SymbolRequest : ICloneable<SymbolRequest> {

		public SymbolRequest(string symbol) {
			Symbol = symbol;
		}

		/// <summary>
		/// The instrument
		/// </summary>
		public string Symbol { get; set; }

		/// <summary>
		/// Create the clone object
		/// </summary>
		/// <returns></returns>
		public SymbolRequest Clone() { return new SymbolRequest(Symbol); }

		/// <summary>
		/// Returns a string that represents the current object
		/// </summary>
		/// <returns></returns>
		public override string ToString() {
			return string.Format("Instrument: {0}", Symbol);
		}

		/// <summary>
		/// By ICloneable - to implement interface
		/// </summary>
		/// <returns></returns>
		object ICloneable.Clone() { return Clone(); }
	}

	/// <summary>
	/// Status line
	/// </summary>
	[ProtoBuf.ProtoContract]
	[Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct StatusLine : IEquatable<StatusLine> {

		[ProtoBuf.ProtoMember(1)]
		public	readonly string		Symbol;

		[ProtoBuf.ProtoMember(2)]
		public	readonly DateTime	Time;

		[ProtoBuf.ProtoMember(3)]
		public	readonly PricePoint	BestAsk;

		[ProtoBuf.ProtoMember(4)]
		public	readonly PricePoint	BestBid;

		[ProtoBuf.ProtoMember(5)]
		public	readonly PricePoint	LastTrade;

		[ProtoBuf.ProtoMember(6)]
		public	readonly	double		PrevClose;

		[ProtoBuf.ProtoMember(7)]
		public	readonly	double		DailyOpen;

		[ProtoBuf.ProtoMember(8)]
		public	readonly	double		DailyHigh;

		[ProtoBuf.ProtoMember(9)]
		public	readonly	double		DailyLow;

		[ProtoBuf.ProtoMember(10)]
		public	readonly	decimal		TotalSize;

		private static readonly StatusLine s_empty = new StatusLine();

		static	public	StatusLine	Empty { get { return s_empty; } }

		public	bool	IsEmpty { get { return this == Empty; } }

		public	StatusLine(string symbol,
			DateTime time,
			PricePoint bestAsk,
			PricePoint bestBid,
			PricePoint lastTrade,
			double prevClose,
			double dailyOpen,
			double dailyHigh,
			double dailyLow,
			decimal totalSize) {
			Symbol		= symbol;
			Time		= time;
			BestAsk		= bestAsk;
			BestBid		= bestBid;
			LastTrade	= lastTrade;
			PrevClose	= prevClose;
			DailyOpen	= dailyOpen;
			DailyHigh	= dailyHigh;
			DailyLow	= dailyLow;
			TotalSize	= totalSize;
		}

		public	StatusLine(string symbol,
			DateTime time,
			PricePoint bestAsk,
			PricePoint bestBid,
			PricePoint lastTrade,
			decimal totalSize) : this(symbol, time, bestAsk, bestBid, lastTrade,
			0, 0, 0, 0, totalSize) { }

		/// <summary>
		/// Trade-only form. Ask, bid and all daily values are left at zero.
		/// </summary>
		public	StatusLine(string symbol,
			DateTime time,
			PricePoint lastTrade,
			decimal totalSize) : this(symbol, time, PricePoint.Empty, PricePoint.Empty, lastTrade, totalSize) { }

		/// <summary>
		/// Quote-only form. Last trade is Empty and TotalSize is 0.
		/// </summary>
		public	StatusLine(string symbol,
			DateTime time,
			PricePoint bestAsk,
			PricePoint bestBid) : this(symbol, time, bestAsk, bestBid, PricePoint.Empty, 0) { }

		/// <summary>
		/// Compares two StatusLine objects. The result specifies whether the objects are equal.
		/// </summary>
		/// <param name="obj"> StatusLine object for comparison with</param>
		/// <returns> The result specifies whether the objects are equal.</returns>
		public bool Equals(StatusLine obj) {
			// TotalSize takes no part in equality or in GetHashCode. Two lines differing only in
			// it compare equal.
			return string.Equals(Symbol, obj.Symbol) && Time.Equals(obj.Time) && BestAsk.Equals(obj.BestAsk) && BestBid.Equals(obj.BestBid) &&
				   LastTrade.Equals(obj.LastTrade) && PrevClose == obj.PrevClose && DailyOpen == obj.DailyOpen && DailyHigh == obj.DailyHigh &&
				   DailyLow == obj.DailyLow;
		}

		/// <summary>
		/// Compares two objects. The result specifies whether the objects are equal.
		/// </summary>
		/// <param name="obj"> object for comparison with</param>
		/// <returns> The result specifies whether the objects are equal.</returns>
		public override bool Equals(object obj) {
			if (obj.GetType() != typeof(StatusLine)) return false;
			return Equals((StatusLine)obj);
		}

		public	override	int		GetHashCode() {
			unchecked {
				int result = Symbol.GetHashCode() ;

				result = (result * 397) ^ Time.GetHashCode();
				result = (result * 397) ^ BestAsk.GetHashCode();
				result = (result * 397) ^ BestBid.GetHashCode();
				result = (result * 397) ^ LastTrade.GetHashCode();
				result = (result * 397) ^ PrevClose.GetHashCode();
				result = (result * 397) ^ DailyOpen.GetHashCode();
				result = (result * 397) ^ DailyHigh.GetHashCode();
				result = (result * 397) ^ DailyLow.GetHashCode();
				return result;
			}
		}

		/// <summary>
		/// Compares two StatusLine objects. The result specifies whether the objects are equal.
		/// </summary>
		/// <param name="left"> The fitst object for comparison with</param>
		/// <param name="right"> The seconf object for comparison with</param>
		/// <returns> The result specifies whether the objects are equal.</returns>
		public static bool operator ==(StatusLine left, StatusLine right) {
			return left.Equals(right);
		}

		/// <summary>
		/// Compares two StatusLine objects. The result specifies whether the objects are different.
		/// </summary>
		/// <param name="left"> The fitst object for comparison with</param>
		/// <param name="right"> The seconf object for comparison with</param>
		/// <returns> The result specifies whether the objects are different.</returns>
		public static bool operator !=(StatusLine left, StatusLine right) {
			return !left.Equals(right);
		}
	}

	/// <summary>
	/// Request for real-time market data
	/// </summary>
	[Serializable]
	public class RTSymbolRequest : SymbolRequest, ICloneable<RTSymbolRequest> {

		public RTSymbolRequest(string symbol, FieldType field) : base(symbol) {
			Field = field;
		}

		/// <summary>
		/// The field type  (i.e.: Trade\Ask\Bid)
		/// </summary>
		public	FieldType	Field { get; set; }

		/// <summary>
		/// Create the object fo the same type as this with the same parameters as this
		/// </summary>
		/// <returns></returns>
		public	new RTSymbolRequest	Clone() { return new RTSymbolRequest(Symbol, Field); }

		/// <summary>
		/// Returns a string that represents the current object
		/// </summary>
		/// <returns></returns>
		public override string	ToString() { return string.Format("{0}, Field: {1}", base.ToString(), Field); }
	}

	/// <summary>
	/// Real-Time data entity
	/// </summary>
	[ProtoBuf.ProtoContract]
	[Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct RTTick : IEquatable<RTTick> {

		[ProtoBuf.ProtoMember(1)]
		public	readonly	Tick	Data;

		[ProtoBuf.ProtoMember(2)]
		public	readonly	DateTime	TimeStamp;

		[ProtoBuf.ProtoMember(3)]
		public	readonly string	Symbol;

		private static readonly RTTick s_empty = new RTTick();

		static	public	RTTick	Empty { get { return s_empty; } }

		public	bool	IsEmpty { get { return this == Empty; } }

		public RTTick(FieldType field, PricePoint point, DateTime timeStamp, string symbol) {
			Data		= new Tick(field, point);
			TimeStamp	= timeStamp;
			Symbol		= symbol;
		}

		public RTTick(FieldType field, double price, double volume, DateTime timeStamp, string symbol)
			: this(field, new PricePoint(price, volume), timeStamp, symbol) { }

		/// <summary>
		/// Returns a string that represents the current objec
		/// </summary>
		/// <returns></returns>
		public	override	string	ToString() {
			return string.Format("Data: {0}, TimeStamp: {1}, Symbol: {2}", Data, TimeStamp, Symbol);
		}

		/// <summary>
		/// The time stamp
		/// </summary>
		public	DateTime	Time { get { return TimeStamp; } }

		/// <summary>
		/// Both bounds are strict, so a default TimeStamp (MinValue) is never valid. An Empty
		/// RTTick therefore always fails this.
		/// </summary>
		public	bool		Valid { get { return DateTime.MinValue < Time && DateTime.MaxValue > Time && Data.Valid; } }

		/// <summary>
		/// Compares two RTTick objects. The result specifies whether the objects are equal.
		/// </summary>
		/// <param name="obj">RTTick object for comparison with</param>
		/// <returns> The result specifies whether the objects are equal.</returns>
		public bool Equals(RTTick obj) { return Time.Equals(obj.Time) ? (Data.Equals(obj.Data) ? Symbol == obj.Symbol : false) : false; }

		/// <summary>
		/// Compares two objects. The result specifies whether the objects are equal.
		/// </summary>
		/// <param name="obj">object for comparison with</param>
		/// <returns> The result specifies whether the objects are equal.</returns>
		public override bool Equals(object obj) {
			if (obj.GetType() != typeof(RTTick)) return false;
			return Equals((RTTick)obj);
		}

		public	override	int		GetHashCode() {
			unchecked {
				var result = Data.GetHashCode();

				result = (result * 397) ^ TimeStamp.GetHashCode();
				result = (result * 397) ^ Symbol.GetHashCode();
				return result;
			}
		}

		/// <summary>
		/// Compares two RTTick objects. The result specifies whether the objects are equal.
		/// </summary>
		/// <param name="left"> The fitst object for comparison with</param>
		/// <param name="right"> The seconf object for comparison with</param>
		/// <returns> The result specifies whether the objects are equal.</returns>
		public	static	bool	operator==(RTTick left, RTTick right) {
			return left.Equals(right);
		}

		/// <summary>
		/// Compares two RTTick objects. The result specifies whether the objects are different.
		/// </summary>
		/// <param name="left"> The fitst object for comparison with</param>
		/// <param name="right"> The seconf object for comparison with</param>
		/// <returns> The result specifies whether the objects are different.</returns>
		public	static	bool	operator!=(RTTick left, RTTick right) {
			return !left.Equals(right);
		}

		/// <summary>
		/// Statuses run 42 (8|2|32) for real-time ticks and 44 (8|4|32) otherwise. The volume is
		/// truncated to a whole uint, so 2.9 becomes 2.
		/// </summary>
		public	IxteTo.DataFeeds.STick2	AsSTick(bool _is_rt) { return Utils.RTTick2STick(this, _is_rt); }
	}

	/// <summary>
	/// Request for depth of market data
	/// </summary>
	[Serializable]
	public class DOMSymbolRequest : SymbolRequest, ICloneable<DOMSymbolRequest> {

		public DOMSymbolRequest(string symbol, int count) : base(symbol) {
			Count = count;
		}

		/// <summary>
		/// Number of Ask and Bid pairs
		/// </summary>
		public	int Count { get; set; }

		/// <summary>
		/// Clone itself
		/// </summary>
		/// <returns></returns>
		public new DOMSymbolRequest Clone() { return new DOMSymbolRequest(Symbol, Count); }

		/// <summary>
		/// Returns a string that represents the current objec
		/// </summary>
		/// <returns></returns>
		public override string ToString() { return string.Format("{0}, Count: {1}", base.ToString(), Count); }
	}

	/// <summary>
	/// Depth of market data response
	/// </summary>
	[ProtoBuf.ProtoContract]
	[Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct DOMData : IEquatable<DOMData> {

		[ProtoBuf.ProtoMember(1)]
		public	readonly string			Symbol;

		[ProtoBuf.ProtoMember(2)]
		public	readonly PricePoint []	Asks;

		[ProtoBuf.ProtoMember(3)]
		public	readonly PricePoint []	Bids;

		[ProtoBuf.ProtoMember(4)]
		public	readonly PricePoint		LastTrade;

		[ProtoBuf.ProtoMember(5)]
		public	readonly DateTime		TimeStamp;

		private static readonly DOMData s_empty = new DOMData();

		static	public	DOMData		Empty { get { return s_empty; } }

		public	bool	IsEmpty { get { return this == Empty; } }

		public	DOMData(string symbol,
			PricePoint[] asks,
			PricePoint[] bids,
			PricePoint lastTrade,
			DateTime timeStamp) {
			Symbol		= symbol;
			Asks		= asks;
			Bids		= bids;
			LastTrade	= lastTrade;
			TimeStamp	= timeStamp;
		}

		public	DOMData(string symbol,
				   PricePoint[] asks,
				   PricePoint[] bids,
				   DateTime timeStamp) : this(symbol, asks, bids, PricePoint.Empty, timeStamp) { }

		/// <summary>
		/// Returns an empty string for null. Otherwise each point goes on its own line, so ToString
		/// spans several lines.
		/// </summary>
		static	private	string	Dump(IEnumerable<PricePoint> data) {
			if (data == null)
			{
				return string.Empty;
			}
			var sb = new StringBuilder();
			foreach (var point in data)
			{
				sb.AppendLine(point.ToString());
			}
			return sb.ToString();
		}

		/// <summary>
		/// Arrays are compared by content and order, not by reference. Null equals only null, so a
		/// null array and an empty one are not equal.
		/// </summary>
		public	bool	Equals(DOMData obj) {
			var result = string.Equals(Symbol, obj.Symbol) && TimeStamp.Equals(obj.TimeStamp) && LastTrade.Equals(obj.LastTrade);
			if (result)
			{
				if (Asks != null && obj.Asks != null)
				{
					if (Asks.Length != obj.Asks.Length)
					{
						result = false;
					}
					else
					{
						for (int i = 0; i < Asks.Length; i++)
						{
							if (!Asks[i].Equals(obj.Asks[i]))
							{
								result = false;
								break;
							}
						}
					}
				}
				else
				{
					if (!(Asks == null && obj.Asks == null))
						result = false;
				}
			}
			if (result)
			{
				if (Bids != null && obj.Bids != null)
				{
					if (Bids.Length != obj.Bids.Length)
					{
						result = false;
					}
					else
					{
						for (int i = 0; i < Bids.Length; i++)
						{
							if (!Bids[i].Equals(obj.Bids[i]))
							{
								result = false;
								break;
							}
						}
					}
				}
				else
				{
					if (!(Bids == null && obj.Bids == null))
						result = false;
				}
			}
			return result;
		}

		public	override	bool	Equals(object obj) {
			if (obj.GetType() != typeof(DOMData)) return false;
			return Equals((DOMData)obj);
		}

		/// <summary>
		/// Null hashes to 0 and an empty array to 17. This keeps the two apart, as Equals does.
		/// </summary>
		static	private	int		HashOf(PricePoint[] data) {
			if (data == null)
			{
				return 0;
			}
			unchecked {
				int hash = 17;
				foreach (var point in data)
				{
					hash = (hash * 397) ^ point.GetHashCode();
				}
				return hash;
			}
		}

		public	override	int		GetHashCode() {
			unchecked {
				var result = Symbol != null ? Symbol.GetHashCode() : 0;

				result = (result * 397) ^ HashOf(Asks);
				result = (result * 397) ^ HashOf(Bids);
				result = (result * 397) ^ LastTrade.GetHashCode();
				result = (result * 397) ^ TimeStamp.GetHashCode();
				return result;
			}
		}

		public	static	bool	operator==(DOMData left, DOMData right) {
			return left.Equals(right);
		}

		public	static	bool	operator!=(DOMData left, DOMData right) {
			return !left.Equals(right);
		}

		public override string ToString() { return string.Format("Symbol: {0}, Asks: {1}, Bids: {2}, Last: {3}, TimeStamp: {4}",
			Symbol, Dump(Asks), Dump(Bids), LastTrade, TimeStamp); }
	}

	/// <summary>
	/// Request for history data
	/// </summary>
	[Serializable]
	public class HDataRequest : RTSymbolRequest {

		public HDataRequest(string symbol, FieldType field, Resolution resolution, DateTime from, DateTime to, int mReqId) : base(symbol, field) {
			From		= from;
			To			= to;
			Resolution	= resolution;
			RequestID	= mReqId;
		}

		/// <summary>
		/// Defaults to a trade minute request whose From and To are both the local time at
		/// construction.
		/// </summary>
		public HDataRequest(string symbol, int mReqId) : this(symbol, FieldType.Trade, Resolution.eR_MINUTE, DateTime.Now, DateTime.Now, mReqId) { }

		/// <summary>
		/// From date\time
		/// </summary>
		public	DateTime	From { get; set; }

		/// <summary>
		/// To date\time
		/// </summary>
		public	DateTime	To { get; set; }

		/// <summary>
		/// Data resolution
		/// </summary>
		public	Resolution	Resolution { get; set; }

		/// <summary>
		/// True when To falls on today's UTC date or later. To is taken as is, with no conversion
		/// of its Kind.
		/// </summary>
		public	bool		ToIsNow { get {
			var utcNow = DateTime.UtcNow;
			return utcNow.Date <= To.Date;
		} }

		public	int			RequestID {get; private set;}

		/// <summary>
		/// Leaves out From, To and RequestID, so requests differing only in range or id share this
		/// text. An example is "Instrument: ABC, Field: Trade Res: eR_MINUTE".
		/// </summary>
		public	string		Hash { get { return string.Format("{0} Res: {1}", base.ToString(), Resolution); } }

		public	bool		IsTickRequest { get { return Resolution.eR_TICK == Resolution; } }

		/// <summary>
		/// Returns a string that represents the current objec
		/// </summary>
		/// <returns></returns>
		public override string ToString() { return string.Format("{0}, [{1},{2}], Res: {3}, ReqID:{4}", base.ToString(), From, To, Resolution, RequestID); }
	}

	/// <summary>
	/// Units of history data
	/// </summary>
	[ProtoBuf.ProtoContract]
	[Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct HBar : IEquatable<HBar> {

		[ProtoBuf.ProtoMember(1)]
		public	readonly	DateTime	TimeStamp;

		[ProtoBuf.ProtoMember(2)]
		public	readonly	double		Open;

		[ProtoBuf.ProtoMember(3)]
		public	readonly	double		High;

		[ProtoBuf.ProtoMember(4)]
		public	readonly	double		Low;

		[ProtoBuf.ProtoMember(5)]
		public	readonly	double		Close;

		[ProtoBuf.ProtoMember(6)]
		public	readonly	double		UpVolume;

		[ProtoBuf.ProtoMember(7)]
		public	readonly	double		DownVolume;

		[ProtoBuf.ProtoMember(8)]
		public	readonly	double		UnchangedVolume;

		[ProtoBuf.ProtoMember(9)]
		public	readonly	double		UpTicks;

		[ProtoBuf.ProtoMember(10)]
		public	readonly	double		DownTicks;

		[ProtoBuf.ProtoMember(11)]
		public	readonly	double		UnchangedTicks;

		[ProtoBuf.ProtoMember(12)]
		public	readonly	double		OpenInterest;

		public	double		TotalVolume { get { return UpVolume + DownVolume + UnchangedVolume; } }

		/// <summary>
		/// Each part is truncated before the sum, so parts of 1.6, 1.6 and 1.6 give 3 here while
		/// TotalVolume gives 4.8.
		/// </summary>
		public	ulong		TotalVolumeUI { get { return (ulong)UpVolume + (ulong)DownVolume + (ulong)UnchangedVolume; } }

		public	double		TotalTicks { get { return UpTicks + DownTicks + UnchangedTicks; } }

		/// <summary>
		/// Same truncation as TotalVolumeUI. Each tick count is cut to a whole uint before adding.
		/// </summary>
		public	uint		TotalTicksUI { get { return (uint)UpTicks + (uint)DownTicks + (uint)UnchangedTicks; } }

		private static readonly HBar s_empty = new HBar();

		static	public	HBar	Empty { get { return s_empty; } }

		public	bool	IsEmpty { get { return this == Empty; } }

		public HBar(DateTime timeStamp,
				   double open,
				   double high,
				   double low,
				   double close,
				   double upVolume,
				   double downVolume,
				   double unchangedVolume,
				   double upTicks,
				   double downTicks,
				   double unchangedTicks,
				   double openInterest) {
			TimeStamp		= timeStamp;
			Open			= open;
			High			= high;
			Low				= low;
			Close			= close;
			UpVolume		= upVolume;
			DownVolume		= downVolume;
			UnchangedVolume	= unchangedVolume;
			UpTicks			= upTicks;
			DownTicks		= downTicks;
			UnchangedTicks	= unchangedTicks;
			OpenInterest	= openInterest;
		}

		/// <summary>
		/// The single volume is stored as unchanged volume, so TotalVolume equals it and the up and
		/// down parts are 0.
		/// </summary>
		public HBar(DateTime timeStamp,
				   double open,
				   double high,
				   double low,
				   double close,
				   double unchangedVolume) : this(timeStamp,
												  open,
												  high,
												  low,
												  close,
												  0,
												  0,
												  unchangedVolume,
												  0,
												  0,
												  0,
												  0) { }

		public HBar(DateTime timeStamp,
			double open,
			double high,
			double low,
			double close) : this(timeStamp, open, high, low, close, 0) { }

		public	SBar2		AsSBar2() { return Utils.HBar2SBar(this); }

		public	SBarEx2		AsSBarEx2() { return Utils.HBar2SBarEx(this); }

		public	SBarEx4		AsSBarEx4() { return Utils.HBar4SBarEx(this); }

		/// <summary>
		/// Only the four prices are checked. Volumes and tick counts may be zero.
		/// </summary>
		public	bool	Valid { get { return DateTime.MinValue < TimeStamp && DateTime.MaxValue > TimeStamp && Open > 0 && High > 0 && Close > 0 && Low > 0; } }

		public override string ToString() {
			return string.Format("TimeStamp: {0}, Open: {1}, High: {2}, Low: {3}, Close: {4}, UpVolume: {5}, DownVolume: {6}, UnchangedVolume: {7}, UpTicks: {8}, DownTicks: {9}, UnchangedTicks: {10}, OpenInterest: {11}",
				TimeStamp, Open, High, Low, Close, UpVolume, DownVolume, UnchangedVolume, UpTicks, DownTicks, UnchangedTicks, OpenInterest);
		}

		public bool Equals(HBar obj) {
			return TimeStamp.Equals(obj.TimeStamp) && Open == obj.Open && High == obj.High && Low == obj.Low && Close == obj.Close && UpVolume == obj.UpVolume && DownVolume == obj.DownVolume && UnchangedVolume == obj.UnchangedVolume && UpTicks == obj.UpTicks && DownTicks == obj.DownTicks && UnchangedTicks == obj.UnchangedTicks && OpenInterest == obj.OpenInterest;
		}

		public override bool Equals(object obj) {
			if (obj.GetType() != typeof(HBar)) return false;
			return Equals((HBar)obj);
		}

		public	override	int		GetHashCode() {
			unchecked {
				var result = TimeStamp.GetHashCode();

				result = (result * 397) ^ Open.GetHashCode();
				result = (result * 397) ^ High.GetHashCode();
				result = (result * 397) ^ Low.GetHashCode();
				result = (result * 397) ^ Close.GetHashCode();
				result = (result * 397) ^ UpVolume.GetHashCode();
				result = (result * 397) ^ DownVolume.GetHashCode();
				result = (result * 397) ^ UnchangedVolume.GetHashCode();
				result = (result * 397) ^ UpTicks.GetHashCode();
				result = (result * 397) ^ DownTicks.GetHashCode();
				result = (result * 397) ^ UnchangedTicks.GetHashCode();
				result = (result * 397) ^ OpenInterest.GetHashCode();
				return result;
			}
		}

		public	static	bool	operator==(HBar left, HBar right) {
			return left.Equals(right);
		}

		public	static	bool	operator!=(HBar left, HBar right) {
			return !left.Equals(right);
		}

	}

	/// <summary>
	/// Login information
	/// </summary>
	[Serializable]
	public sealed class LoginParams : IEquatable<LoginParams> {
		public bool Equals(LoginParams other) {
			if (ReferenceEquals(null, other)) return false;
			if (ReferenceEquals(this, other)) return true;
			// Equality needs both user name and password to match. Hash uses only the user name,
			// so two logins for one user with different passwords share a Hash but are not equal.
			return string.Equals(UserName, other.UserName) && string.Equals(Password, other.Password);
		}

		public override bool Equals(object obj) {
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			return obj is LoginParams && Equals((LoginParams) obj);
		}

		/// <summary>
		/// Setters are public. Changing a property of an instance already used as a dictionary key
		/// changes its hash.
		/// </summary>
		public override int GetHashCode() {
			unchecked {
				return ((UserName != null ? UserName.GetHashCode() : 0) * 397) ^ (Password != null ? Password.GetHashCode() : 0);
			}
		}

		public static bool operator ==(LoginParams left, LoginParams right) {
			return Equals(left, right);
		}

		public static bool operator !=(LoginParams left, LoginParams right) {
			return !Equals(left, right);
		}

		public LoginParams(string userName, string password) {
			UserName = userName;
			Password = password;
		}

		/// <summary>
		/// User Login
		/// </summary>
		public	string		UserName { get; set; }

		/// <summary>
		/// Password
		/// </summary>
		public	string		Password { get; set; }

		public	string		Hash { get { return UserName; } }

		/// <summary>
		/// One shared instance is returned by Default. Setting its properties changes Default for
		/// every caller.
		/// </summary>
		private static readonly LoginParams s_defaults = new LoginParams("", "");

		public static LoginParams Default { get { return s_defaults; } }

		/// <summary>
		/// Only the user name is checked; an empty password still counts as full.
		/// </summary>
		public	bool		IsFull { get { return !string.IsNullOrEmpty(UserName); } }

	}

	[Serializable]
	public sealed class SettingsSymbol {
		public string Symbol { get; set; }

		public decimal VolumeFactor { get; set; }

		public SettingsSymbol(string symbol, decimal volumeFactor) {
			Symbol = symbol;
			VolumeFactor = volumeFactor;
		}
	}

	[Serializable]
	public sealed class SettingsDataFeed {
		/// <summary>
		/// Reset Real-Time
		/// </summary>
		public bool ResetRTOnPassive { get; set; }

		/// <summary>
		/// Reset Real-Time on Passive 
		/// </summary>
		public int ResetRTOnPassiveSeconds { get; set; }

		/// <summary>
		/// HT Minute Bars from ticks
		/// </summary>
		public bool HTMinuteBarOfTicks { get; set; }

		/// <summary>
		/// Is Show Message Warning
		/// </summary>
		public bool IsShowMessageWarning { get; set; }

		public SettingsSymbol[] Symbols { get; set; }

		public SettingsDataFeed(bool htMinuteBarOfTicks, SettingsSymbol[] symbols, bool resetRTOnPassive, int resetRTOnPassiveSeconds, bool isShowMessageWarning) {
			this.HTMinuteBarOfTicks = htMinuteBarOfTicks;
			this.Symbols = symbols;
			this.ResetRTOnPassive = resetRTOnPassive;
			this.ResetRTOnPassiveSeconds = resetRTOnPassiveSeconds;
			this.IsShowMessageWarning = isShowMessageWarning;
		}
	}
}

namespace IxteTo {
	using global::System;
	using global::System.IO;
	using global::System.Collections.Generic;
	using global::System.Runtime.InteropServices;
	using global::System.Reflection;
	using global::System.Runtime.Remoting.Lifetime;

	using global::PoloniexServerProxy;
	using DataFeeds;

	public sealed class Utils {

		public	static	string	m_customStr_pluginID = "PluginID";

		public	static	string	InstrumentDelimeter = " =on= ";

		/// <summary>
		/// GetTempFileName creates the file on disk. Nothing here deletes it, so the caller owns
		/// its removal.
		/// </summary>
		public static	FileInfo	CreateClientCfgFile(string _content) {
			var tmppath = Path.GetTempFileName();
			File.WriteAllText(tmppath, _content);
			return new FileInfo(tmppath);
		}

		/// <summary>
		/// The object must be a COM wrapper. Marshal.ReleaseComObject rejects other objects, and
		/// null is skipped here.
		/// </summary>
		public static	void	ReleaseComRef<T>(T _ptr) {
			if (!ReferenceEquals(null, _ptr))
				Marshal.ReleaseComObject(_ptr);
		}

		/// <summary>
		/// Clears the caller's variable after release so the same reference cannot be released
		/// again through it.
		/// </summary>
		public static	void	ReleaseComRef<T>(ref T _ptr) {
			ReleaseComRef<T>(_ptr);
			_ptr = default(T);
		}

		[ComVisible(true)]
		public class MarshalByRefObjectInfiniteLifeTime : MarshalByRefObject {

			/// <summary>
			/// The lease is set while still in its initial state. A zero InitialLeaseTime gives a
			/// lease that never expires, so the remote object is not collected by lease timeout.
			/// </summary>
			public override object InitializeLifetimeService() {
				ILease lease = (ILease)base.InitializeLifetimeService();
				lease.InitialLeaseTime = TimeSpan.Zero;
				return lease;
			}
		}

		#region ==================================  Time factorization============================
		/// <summary>
		/// Milliseconds are dropped. For 13:45:30 the result is jt = 46800 + 2700 + 30 = 49530.
		/// </summary>
		public	static	void	DateTime2JulianDate(DateTime adSource,out int jd,out int jt) {
			// integer part: days since 1899-12-30T00:00:00 
			jd	= (int)adSource.ToOADate();

			// fraction part: seconds since midnight 
			jt	= (adSource.Hour*3600) + (adSource.Minute*60) + (adSource.Second);
		}
		#endregion

		
		#region ==================================      data type conversion           ==================
		/// <summary>
		/// Statuses run 42 (8|2|32) for real-time ticks and 44 (8|4|32) otherwise. The fractional
		/// part of the volume is dropped by the uint cast.
		/// </summary>
		public	static	STick2			RTTick2STick(RTTick data, bool _is_rt) {
			STick2	res;
			res = new STick2 {
				/*Ticks*/ Ticks	= data.TimeStamp.Ticks,
				/*Price*/ Price	= data.Data.PPoint.Price,
				/*Volume*/ Volume = (uint)data.Data.PPoint.Volume,
				/*Status*/ Status	= 8 | (_is_rt ? 2 : 4) | 32
			};
			return		res;
		}

		public	static	SBar2			HBar2SBar(HBar data) {
			var res = new SBar2 {
				Ticks				= data.TimeStamp.Ticks,
				Open				= data.Open,
				High				= data.High,
				Low					= data.Low,
				Close				= data.Close,
				TotalTicks			= data.TotalTicksUI,
				UpTicks				= (uint)data.UpTicks,
				DownTicks			= (uint)data.DownTicks,
				UnchangedTicks		= (uint)data.UnchangedTicks,
				TotalVolume			= (uint)data.TotalVolumeUI,
				UpVolume			= (uint)data.UpVolume,
				DownVolume			= (uint)data.DownVolume,
				UnchangedVolume		= (uint)data.UnchangedVolume
			};
			// 44 is the same value RTTick2STick gives a tick with _is_rt false.
			res.Status = 44;
			return		res;
		}

		public	static	SBarEx2			HBar2SBarEx(HBar data) {
			var res = new SBarEx2 {
				Ticks				= data.TimeStamp.Ticks,
				Open				= data.Open,
				High				= data.High,
				Low					= data.Low,
				Close				= data.Close,
				TotalTicks			= data.TotalTicksUI,
				UpTicks				= (uint)data.UpTicks,
				DownTicks			= (uint)data.DownTicks,
				UnchangedTicks		= (uint)data.UnchangedTicks,
				TotalVolume			= (uint)data.TotalVolumeUI,
				UpVolume			= (uint)data.UpVolume,
				DownVolume			= (uint)data.DownVolume,
				UnchangedVolume		= (uint)data.UnchangedVolume,
				OpenInterest		= (float)(uint)data.OpenInterest
			};
			res.Status = 44;
			return res;
		}

		/// <summary>
		/// The totals still include the unchanged ticks and volume, though those parts are not set
		/// separately. Volume keeps ulong width here rather than being narrowed to uint.
		/// </summary>
		public	static	SBarEx4			HBar4SBarEx(HBar data) {
			var res = new SBarEx4 {
				Ticks				= data.TimeStamp.Ticks,
				Open				= data.Open,
				High				= data.High,
				Low					= data.Low,
				Close				= data.Close,
				TotalTicks			= data.TotalTicksUI,
				UpTicks				= (uint)data.UpTicks,
				DownTicks			= (uint)data.DownTicks,
				TotalVolume			= data.TotalVolumeUI,
				UpVolume			= (ulong)data.UpVolume,
				DownVolume			= (ulong)data.DownVolume,
				OpenInterest		= (ulong)data.OpenInterest
			};
			res.Status = 13;
			return res;
		}

		/// <summary>
		/// Every value other than Bid and Ask maps to trade.
		/// </summary>
		public	static	Field		FromFieldType(FieldType field) {
			switch (field) {
				case FieldType.Bid: return	Field.eF_BID;
				case FieldType.Ask:	return	Field.eF_ASK;
				default: return				Field.eF_TRADE;
			}
		}
		/// <summary>
		/// Unknown values fall back to Trade, the same default as FromFieldType, so Ask, Bid and
		/// Trade round-trip.
		/// </summary>
		public	static	FieldType	FromField(Field field) {
			switch (field) {
				case Field.eF_ASK:		return	FieldType.Ask;
				case Field.eF_BID:		return	FieldType.Bid;
				case Field.eF_TRADE:	
				default: return				FieldType.Trade;
			}
		}
		#endregion
	}

	#region ======================================    SERIALIZAION HELPER   =======================
	/// <summary>
	/// Serialization helper for server
	/// </summary>
	public static class Packer {
		/// <summary>
		/// Items are always written as an array, even a single one, so the reader must use
		/// ProtoUnPack with the same T.
		/// </summary>
		public static byte[] ProtoPack<T>(params T[] _items) {
			using (var ms = new MemoryStream()) {
				ProtoBuf.Serializer.Serialize(ms, _items);
				return ms.ToArray();
			}
		}

		/// <summary>
		/// Returns an array even when one item was packed. The caller takes element 0 for a single
		/// value.
		/// </summary>
		public static T[] ProtoUnPack<T>(byte[] _data) {
			using (var ms = new MemoryStream(_data)) {
				return ProtoBuf.Serializer.Deserialize<T[]>(ms);
			}
		}
	}
	#endregion


	public static class ServerSide {
		public	static	bool	Value = default(bool);
	};

	
}

#pragma warning restore 1591
