/*
 * Abstract base for one data-feed transaction of a symbol inside a view of a DatafeedCenter, plus
 * static helpers that translate SvcGuide fields into MdcCSApi quotation types and pull time, price
 * and volume out of MdcCSApi records. Subclasses supply doStart, doStop and doOne. WorkStart,
 * WorkStop and onRepair drive the WorkState machine under a lock on the instance, and onRepair
 * returns a WorkRequest older than 30 seconds to NotWork. The Guide's Refresh parameter decides
 * whether doOne runs from pleaseDoOne (value 0) or from onRefresh (any other value). TryGetMdcInfo
 * resolves the transaction's Symbol into a MiddSymbol through the exchange table, continuous-month
 * mapping and a symbol-file reload. ParameterBase holds the resolution and field settings of a
 * request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IxteTo.DataFeeds;
using IxteTo.Structure;

using MdcCSApi;

using SvcGuide;
using DataFeed.ToConMon;

namespace DataFeed
{
	/// <summary>
	/// Id[int( 1Bytes )] Id2[int( 1Bytes )]是view的Id，unique於DatafeedCenter。Id[int( 2Bytes )]是TransactionId，unique於View。
	/// </summary>
	public abstract class TransactionBase
	{
		#region 建構子
		/// <summary>
		/// dfc has no null check and is used at once to resolve the View, so the View is fixed at
		/// construction from viewId and a later change in dfc's view table does not reach this
		/// object.
		/// </summary>
		protected TransactionBase(DatafeedCenter dfc, int viewId, int id, Symbol symb, TransactionMode mode, object parameter)
		{
			// symb and parameter are required; either being null throws ArgumentNullException
			// before any property is assigned.
			if (null == symb)
				throw new ArgumentNullException("symb");

			if (null == parameter)
				throw new ArgumentNullException("parameter");

			this.DatafeedCenter = dfc;
			this.View = dfc.GetView(viewId);
			this.Id = id;
			this.Symbol = symb;
			this.Mode = mode;
			this.m_Parameter = parameter;

			// Assigned through the property, but NotWork does not stamp WorkRequestTime_, which
			// keeps its default until the first WorkRequest.
			this.State = WorkState.NotWork;
		}
		#endregion 建構子

		#region 成員
		public DatafeedCenter DatafeedCenter { get; private set; }
		public View View { get; private set; }
		public int Id { get; private set; }
		public TransactionMode Mode { get; private set; }
		/// <summary>
		/// The reference never changes after construction, but TryGetMdcInfo rewrites Symbol.Name
		/// for a while and then restores it.
		/// </summary>
		public Symbol Symbol { get; private set; }

		/// <summary>
		/// Kept as a plain object for subclasses; the constructor guarantees it is non-null, and
		/// ToString prints it.
		/// </summary>
		protected object m_Parameter;
		//兄弟物件互通訊息
		protected CConSmybol m_ConSmybol;
		#endregion 成員

		#region 抽象方法
		/// <summary>
		/// Called by WorkStart under the instance lock, and only while State is NotWork; it must
		/// move State away from NotWork, or WorkStart reports false.
		/// </summary>
		protected abstract void doStart();
		/// <summary>
		/// Called by WorkStop under the instance lock while State is WorkRequest or Working;
		/// WorkStop reports success only if this leaves State at Done.
		/// </summary>
		protected abstract void doStop();
		/// <summary>
		/// Runs one unit of work; it is reached through pleaseDoOne in subscription mode or through
		/// onRefresh in refresh mode, never through both for the same RealtimeWork value.
		/// </summary>
		protected abstract void doOne();
		#endregion 抽象方法

		#region 屬性
		/// <summary>
		/// Subclasses change the state through the protected setter; each assignment of
		/// WorkRequest, even a repeated one, restarts the timeout clock that onRepair checks.
		/// </summary>
		public WorkState State
		{
			get 
			{
				return this.State_;
			}

			protected set 
			{
				if (value == WorkState.WorkRequest)
					this.WorkRequestTime_ = DateTime.Now;

				this.State_ = value;
			}
		}
		private WorkState State_;
		
		/// <summary>
		/// Local wall-clock time of the most recent move into WorkRequest; onRepair compares it
		/// with DateTime.Now.
		/// </summary>
		private DateTime WorkRequestTime_;
		#endregion 屬性
		
		#region 動作
		/// <summary>
		/// Returns true only when the call found State at NotWork and doStart left it elsewhere; a
		/// call in any other state does nothing and returns false, so a second start of a running
		/// transaction is ignored.
		/// </summary>
		public bool WorkStart()
		{
			try
			{
				// WorkStop and onRepair take the same lock, so start, stop and repair of one
				// instance never overlap.
				lock (this) { //lock是保證在同一個時刻中，只有一個執行緒會進入完成派斥計數的處理大括號內。
					if (WorkState.NotWork == this.State)
					{
						this.doStart();

						return WorkState.NotWork != this.State;
					}
				}
			}
			catch (Exception x)
			{
				// An exception from doStart leaves the transaction in CancelWork; no code in this
				// class moves CancelWork back to NotWork, so later WorkStart calls return false.
				this.State = WorkState.CancelWork;
				Log.Write(x);
			}

			return false;
		}
		
		/// <summary>
		/// Stops only a transaction that is requesting or working; from NotWork, Done or CancelWork
		/// it returns false without calling doStop.
		/// </summary>
		public bool WorkStop()
		{
			try
			{
				lock (this)
				{
					if (WorkState.WorkRequest == this.State || WorkState.Working == this.State)
					{
						this.doStop();

						return WorkState.Done == this.State;
					}
				}
			}
			catch (Exception x)
			{
				// A failing doStop is logged and marked CancelWork, and the method returns false.
				this.State = WorkState.CancelWork;
				Log.Write(x);
			}

			return false;
		}

		/// <summary>
		/// Refresh equal to 0 selects subscription mode; any other value, for example 5, makes this
		/// false and hands the work to onRefresh. Subclasses may override it.
		/// </summary>
		protected virtual bool RealtimeWork
		{
            //是否判斷為訂閱模式
			get
			{
				return 0==this.DatafeedCenter.Guide.Params.Refresh;
			}
		}

		
		/// <summary>
		/// Subclasses call this when data arrives; in refresh mode the call is ignored, because
		/// onRefresh does the work there.
		/// </summary>
		protected void pleaseDoOne()
		{
			if (RealtimeWork)
				doOne();
		}

		/// <summary>
		/// Internal entry point for periodic refresh; it runs doOne only when RealtimeWork is
		/// false, the mirror of pleaseDoOne.
		/// </summary>
		internal void onRefresh()
		{
            if (false == RealtimeWork)
            {
                doOne();
            }
		}


		/// <summary>
		/// Clears a stuck request: if State is still WorkRequest more than 30 seconds after it was
		/// set, it returns to NotWork so that a later WorkStart can try again. Every other state is
		/// left as it is.
		/// </summary>
		protected internal virtual void onRepair()
        {
            lock (this)
            {
                switch (this.State)
                {
                    case WorkState.WorkRequest:
                        // The comparison is strict: a request stamped at t=0 is still kept when
                        // checked at t=30.0 s and reset at t=30.5 s.
                        if (((TimeSpan)(DateTime.Now - this.WorkRequestTime_)).TotalSeconds > WorkRequest_Timeout_Second_)
                            this.State = WorkState.NotWork;
                        break;

                    case WorkState.NotWork:
                        break;
                }
            }
        }

		/// <summary>
		/// Timeout in seconds used by onRepair for the WorkRequest state.
		/// </summary>
		private const int WorkRequest_Timeout_Second_ = 30;
		#endregion 動作
		#region 靜態方法
		/// <summary>
		/// NotWork is the initial and retryable state, WorkRequest is time-stamped by the State
		/// setter, Done is what WorkStop treats as success, and CancelWork is set after an
		/// exception in start or stop.
		/// </summary>
		public enum WorkState { NotWork, WorkRequest, Working, Done, CancelWork }
		/// <summary>
		/// Shared aliases so that subclasses name the Trade, DealExtra, QT_TOP_5 and DepthExtra
		/// quotation types through this class.
		/// </summary>
		public static readonly MdcCSApi.QuotationType MdcTypeTrade = MdcCSApi.QuotationType.Trade;
		public static readonly MdcCSApi.QuotationType MdcTypeTradeExtra = MdcCSApi.QuotationType.DealExtra;
		public static readonly MdcCSApi.QuotationType MdcTypeTen = MdcCSApi.QuotationType.QT_TOP_5;
		public static readonly MdcCSApi.QuotationType MdcTypeTenExtra = MdcCSApi.QuotationType.DepthExtra;
		/// <summary>
		/// Chooses the MdcCSApi data type for a request. A symbol whose MdcField is between 1 and
		/// 10 always gets Quotation; a null symbol or one with field 0 or 11 and above gets a type
		/// by resolution. For example, field 12 with eR_MINUTE gives MinuteBar.
		/// </summary>
		public static MdcCSApi.DataType MdcDataType(SvcGuide.MiddSymbol symb, IxteTo.DataFeeds.Resolution r)
		{
			// The null test comes first, so MdcField is never read on a null symbol.
			if (null == symb || 0 == symb.MdcField || 11 <= (int)symb.MdcField)
			{
				switch (r)
				{
					case Resolution.eR_TICK:
						return MdcCSApi.DataType.Last;

					case Resolution.eR_MINUTE:
						return MdcCSApi.DataType.MinuteBar;

					case Resolution.eR_DAY:
						return MdcCSApi.DataType.DayBar;
				}

				// Any resolution other than tick, minute or day also falls back to Last.
				return MdcCSApi.DataType.Last;
			}

			return MdcCSApi.DataType.Quotation;
		}

		/// <summary>
		/// Maps a SvcGuide field to the MdcCSApi quotation type that carries it: each of the ten
		/// price levels has its own type, trade price and volume share Trade, the deal counters
		/// share DealExtra and the depth counters share DepthExtra.
		/// </summary>
		public static MdcCSApi.QuotationType MdcField2Type(SvcGuide.DataField field)
		{
			switch (field)
			{
                case SvcGuide.DataField.BidPrice1:  
					return MdcCSApi.QuotationType.BidPrice1;   //16
                case SvcGuide.DataField.AskPrice1:  
                    return MdcCSApi.QuotationType.AskPrice1;   //512
                case SvcGuide.DataField.BidPrice2:  
                    return MdcCSApi.QuotationType.BidPrice2;
                case SvcGuide.DataField.AskPrice2: 
                    return MdcCSApi.QuotationType.AskPrice2;
                case SvcGuide.DataField.BidPrice3:  
                    return MdcCSApi.QuotationType.BidPrice3;
                case SvcGuide.DataField.AskPrice3: 
                    return MdcCSApi.QuotationType.AskPrice3;
                case SvcGuide.DataField.BidPrice4:  
                    return MdcCSApi.QuotationType.BidPrice4;
                case SvcGuide.DataField.AskPrice4: 
                    return MdcCSApi.QuotationType.AskPrice4;
                case SvcGuide.DataField.BidPrice5:  
                    return MdcCSApi.QuotationType.BidPrice5;
                case SvcGuide.DataField.AskPrice5:  
                    return MdcCSApi.QuotationType.AskPrice5;
                case SvcGuide.DataField.TradePrice:
                case SvcGuide.DataField.TradeVolume:
                    return MdcCSApi.QuotationType.Trade;

                case SvcGuide.DataField.BidCount:
                case SvcGuide.DataField.AskCount:
                case SvcGuide.DataField.InnVolume:
                case SvcGuide.DataField.OutVolume:
                    return MdcCSApi.QuotationType.DealExtra;
                case SvcGuide.DataField.DepthBid:
                case SvcGuide.DataField.DepthAsk:
                case SvcGuide.DataField.BidCount2:
                case SvcGuide.DataField.AskCount2:
                    return MdcCSApi.QuotationType.DepthExtra;

                // Every field not listed above, including ones added to the enum later, maps to
                // DepthQuote.
                default:
                    return MdcCSApi.QuotationType.DepthQuote;
			}
		}

		/// <summary>
		/// Converts where a trade price sits against the book into a bar status; case order does
		/// not matter in a C# switch, and any value not named, like BidToAsk, gives the
		/// between-ask-and-bid status.
		/// </summary>
		public static IxteTo.DataFeeds.BarStatus PriceInDepth2BarStatus(MdcCSApi.PriceInDepth PriceInDepth)
		{
			switch (PriceInDepth)
			{
				case MdcCSApi.PriceInDepth.EqBid:
					return BarStatus.eBS_BAR_TRADE_BID;

				case MdcCSApi.PriceInDepth.GeAsk: //價格大於等於搓賣方
					return BarStatus.eBS_BAR_TRADE_ABOVE_ASK;   

				case MdcCSApi.PriceInDepth.BidToAsk:
				default:
					return BarStatus.eBS_BAR_TRADE_BETWEEN_ASK_BID;

				case MdcCSApi.PriceInDepth.LeBid:
					return BarStatus.eBS_BAR_TRADE_BELOW_BID;

				case MdcCSApi.PriceInDepth.EqAsk:
					return BarStatus.eBS_BAR_TRADE_ASK;
			}
		}
		#endregion 靜態方法

		#region 輔助商品代碼

        /// <summary>
        /// Resolves this transaction's Symbol into a MiddSymbol. A null Symbol or Exchange returns
        /// null whatever the flags say; an unknown exchange throws C001 or returns null; a symbol
        /// not found after lookup, reload and name translation throws C002 or returns null.
        /// </summary>
        protected SvcGuide.MiddSymbol TryGetMdcInfo(bool throwQcMarket = true, bool throwQcName = true, RequestMode iMode = RequestMode.eRM_RealTime)
        {
            if (null == this.Symbol || null == this.Symbol.Exchange)
            {
                return null;
            }

            MCExchange mcExchange = null;
            if (false == this.DatafeedCenter.Guide.SymbolCenter.McExchanges.TryGetValue(this.Symbol.Exchange.Name, out mcExchange))
            {
                if (throwQcMarket)
                {
                    StringBuilder sb = new StringBuilder();
                    // The C001 message lists every exchange key the symbol center knows, or states
                    // that the table is empty, to show what names would have been accepted.
                    if (0 == this.DatafeedCenter.Guide.SymbolCenter.McExchanges.Count)
                    {
                        sb.Append("SymbolCentrt.McExchanges.Count = 0");
                    }
                    else
                    {
                        foreach (KeyValuePair<string, MCExchange> kvp in this.DatafeedCenter.Guide.SymbolCenter.McExchanges)
                        {
                            sb.Append(" ");
                            sb.Append( kvp.Key );
                        }
                    }
                    throw new Exception(string.Format("[C001]不支援 {0} 交易所的行情[{1}]", 
                        this.Symbol.Exchange.Name, sb.ToString()));
                }
                return null;
            }


            SvcGuide.MiddSymbol symb = null;

            string orgSymbol = this.Symbol.Name;
            string ConSymbol = this.Symbol.Name;
            MdcCSApi.Condition mCondition = Condition.None;
            // Because && binds tighter than ||, mapping happens for an unknown-category name that
            // chkContiFut accepts, or for any option category whatever its name.
            if (chkContiFut(this.Symbol.Name) && (IxteTo.DataFeeds.SymbolCategory.eSC_UNKNOWN == this.Symbol.Category) ||
                (IxteTo.DataFeeds.SymbolCategory.eSC_INDEXOPTION == this.Symbol.Category ||
                IxteTo.DataFeeds.SymbolCategory.eSC_FUTUREOPTION == this.Symbol.Category ||
                IxteTo.DataFeeds.SymbolCategory.eSC_STOCKOPTION == this.Symbol.Category)
                )
            {
                // A null result throws C003 only when throwQcName is set.
                ConSymbol = this.DatafeedCenter.Guide.ContiuousCodeGet(this.Symbol.Exchange.Name, this.Symbol.Name, false);
                if (throwQcName && null == ConSymbol)
                {
                    throw new Exception(string.Format("[C003]無法轉換 {0} 連續月商品代碼",
                        this.Symbol.Name));
                }
                // When the mapped code differs, the returned symbol is marked Rollover, and in
                // real-time mode Symbol.Name is switched to the mapped code until it is restored
                // below.
                if (this.Symbol.Name != ConSymbol)
                {
                    mCondition = MdcCSApi.Condition.Rollover;
                    if (RequestMode.eRM_RealTime == iMode)
                    {
                        Log.Write(LogFlag.PublicWork, String.Format("[Continuous change] Sybmol {0} => {1}", this.Symbol.Name, ConSymbol));
                        this.Symbol.Name = ConSymbol;
                    }
                }
            }
            // For everything except options, the lookup key goes back to Symbol.Name. Trace for
            // name A mapped to B: in real-time mode Name is B, so B is looked up; in other modes
            // Name is still A, so A is looked up, yet the condition stays Rollover.
            if (this.Symbol.Category != IxteTo.DataFeeds.SymbolCategory.eSC_INDEXOPTION &&
                this.Symbol.Category != IxteTo.DataFeeds.SymbolCategory.eSC_FUTUREOPTION &&
                this.Symbol.Category != IxteTo.DataFeeds.SymbolCategory.eSC_STOCKOPTION)
                ConSymbol = this.Symbol.Name;
        
            // A miss triggers a reload of the exchange's symbol file and a second lookup before
            // falling back to name translation.
            if (!mcExchange.Symbols.TryGetValue(ConSymbol, out symb))
            {
                symb = this.DatafeedCenter.Guide.GetSymbolItem(ConSymbol);
                mcExchange.LoadSymbolFile(SvcGuide.EnBrokerage.President);
                if (!mcExchange.Symbols.TryGetValue(ConSymbol, out symb))
                {
                    SvcGuide.DataField mdcField;
                    string mcName;
                    // Last resort: the exchange translates the name, and a non-empty result builds
                    // a new MiddSymbol from the translated name, the field it reports and the
                    // condition found above.
                    string mdcName = mcExchange.McName2Mdc(ConSymbol, out mcName, out mdcField);
                    if (!string.IsNullOrEmpty(mdcName))
                    {
                        symb = new MiddSymbol( this.Symbol.Exchange.Name, ConSymbol, this.Symbol.Description, //'-1' add week.
                             mcName, -1/*MCSymbol.Week*/, mcExchange.ExchCode, mdcName, mdcField, 0, mCondition, "NTD", 0.0, "P");
                    }
                }
            }
            // Restores the original name so that the rename at the real-time branch never outlives
            // this call.
            if (orgSymbol != this.Symbol.Name)
            {
                this.Symbol.Name = orgSymbol; // Change back symbol after use.  
            }
            // Thrown after the name is restored, so the Symbol is already back to its original
            // name when C002 is raised.
            if(throwQcName && null == symb)
                throw new Exception(string.Format("[C002]無法轉換 {0} 商品代碼，請嘗試重新載入商品清單", ConSymbol));
            
            if (null == symb)
                return null;
            // The returned symbol always carries the condition worked out here, None or Rollover,
            // replacing whatever it held.
            symb.MdcCondition = mCondition;
            // True for an option mapped to another code; McName and McDesc then show the caller's
            // original name. In the futures trace above ConSymbol equals Symbol.Name, so they are
            // left alone.
            if (ConSymbol != this.Symbol.Name)
            {
                symb.McName = this.Symbol.Name;
                symb.McDesc = this.Symbol.Name;
            }
            return symb;
        }
        /// <summary>
        /// Looks at the last character of the part before the first underscore: "AB1_X" checks
        /// "AB1" and gives true, "AB3" gives false. A name that is empty or starts with '_' gives
        /// an empty first part and an index of -1, which throws.
        /// </summary>
        private bool chkContiFut(string symbol)
        {
            string[] arrstr = symbol.Split('_');
            if (arrstr[0][arrstr[0].Length - 1] == '1' || arrstr[0][arrstr[0].Length - 1] == '2')
            {
                return true;
            }
            else
            {
                return false;
            }
        }

      	/// <summary>
      	/// Reads one price level from a depth record: the field chooses the level, and every level
      	/// shares the record's DateTime. A field that is not a price level returns false with
      	/// DateTime.MinValue and zeros.
      	/// </summary>
      	public static bool GetDatetimePriceVolume(ref MdcCSApi.Mdcs_Depth Depth, SvcGuide.DataField field, out DateTime outDateTime, out double outPrice, out uint outVolume)
		{
			switch (field)
			{
				case DataField.BidPrice1:  // Bid1:
					outDateTime = Depth.DateTime;
					outPrice = Depth.BidPrice1;
					outVolume = Depth.BidVolume1;
					return true;
				case DataField.AskPrice1:  // Ask1:
					outDateTime = Depth.DateTime;
					outPrice = Depth.AskPrice1;
					outVolume = Depth.AskVolume1;
					return true;
				case DataField.BidPrice2:  // Bid2:
					outDateTime = Depth.DateTime;
					outPrice = Depth.BidPrice2;
					outVolume = Depth.BidVolume2;
					return true;
				case DataField.AskPrice2:  // Ask2:
					outDateTime = Depth.DateTime;
					outPrice = Depth.AskPrice2;
					outVolume = Depth.AskVolume2;
					return true;
				case DataField.BidPrice3:  // Bid3:
					outDateTime = Depth.DateTime;
					outPrice = Depth.BidPrice3;
					outVolume = Depth.BidVolume3;
					return true;
				case DataField.AskPrice3:  // Ask3:
					outDateTime = Depth.DateTime;
					outPrice = Depth.AskPrice3;
					outVolume = Depth.AskVolume3;
					return true;
				case DataField.BidPrice4:  // Bid4:
					outDateTime = Depth.DateTime;
					outPrice = Depth.BidPrice4;
					outVolume = Depth.BidVolume4;
					return true;
				case DataField.AskPrice4:  // Ask4:
					outDateTime = Depth.DateTime;
					outPrice = Depth.AskPrice4;
					outVolume = Depth.AskVolume4;
					return true;
				case DataField.BidPrice5:  // Bid5:
					outDateTime = Depth.DateTime;
					outPrice = Depth.BidPrice5;
					outVolume = Depth.BidVolume5;
					return true;
				case DataField.AskPrice5:  // Ask5:
					outDateTime = Depth.DateTime;
					outPrice = Depth.AskPrice5;
					outVolume = Depth.AskVolume5;
					return true;
				default:
					outDateTime = DateTime.MinValue;
					outPrice = 0;
					outVolume = 0;
					return false;
			}
		}

		/// <summary>
		/// Reads the value named by symbol.MdcField from a quotation. The outputs are reset first,
		/// so every false return leaves MinValue and zeros; symbol must not be null because
		/// MdcField is read without a check.
		/// </summary>
		public static bool GetDatetimePriceVolume(ref MdcCSApi.Mdcs_Quotation Quotation, SvcGuide.MiddSymbol symbol, out DateTime outDateTime, out double outPrice, out uint outVolume)
		{
			outDateTime = DateTime.MinValue;
			outPrice = 0;
			outVolume = 0;

			switch (symbol.MdcField)
				{
					case DataField.TradePrice: // Deal:
					case DataField.TradeVolume:
						// A trade is reported only when both the time and the last-price columns
						// exist in the record.
						if (!Quotation.Deal._flag.IsExistAll(QuotColumnDeal.Time | QuotColumnDeal.LastPrice))
							return false;
						outDateTime = Quotation.Deal.DateTime;
						outPrice = Quotation.Deal.LastPrice;
						//volume int
						if (4 == symbol.McCate)
						{
							outVolume = (uint)Quotation.Deal.Amount;
						}
						else
						{
							outVolume = (uint)Quotation.Deal.Volume;
						}
						return true;

					case DataField.BidPrice1:  // Bid1:
                        // Depth levels need the time and price columns to exist and, unlike the
                        // overload with outOpenPrice, also need this level's price to be updated
                        // in this record, so an unchanged level returns false.
                        if (!Quotation.Depth._flag.IsExistAll(QuotColumnDepth.Time | QuotColumnDepth.Price))
							return false;

						if (!Quotation.Depth._flag.IsUpdateSome(QuotColumnDepth.BidPrice1))
							return false;

						outDateTime = Quotation.Depth.DateTime;
						outPrice = Quotation.Depth.BidPrice1;
						outVolume = Quotation.Depth.BidVolume1;
						return true;

					case DataField.AskPrice1:  // Ask1:
                        if (!Quotation.Depth._flag.IsExistAll(QuotColumnDepth.Time | QuotColumnDepth.Price))
							return false;

						if (!Quotation.Depth._flag.IsUpdateSome(QuotColumnDepth.AskPrice1))
							return false;

						outDateTime = Quotation.Depth.DateTime;
						outPrice = Quotation.Depth.AskPrice1;
						outVolume = Quotation.Depth.AskVolume1;
						return true;

					case DataField.BidPrice2:  // Bid2:
                        if (!Quotation.Depth._flag.IsExistAll(QuotColumnDepth.Time | QuotColumnDepth.Price))
							return false;

						if (!Quotation.Depth._flag.IsUpdateSome(QuotColumnDepth.BidPrice2))
							return false;

						outDateTime = Quotation.Depth.DateTime;
						outPrice = Quotation.Depth.BidPrice2;
						outVolume = Quotation.Depth.BidVolume2;
						return true;

					case DataField.AskPrice2:  // Ask2:
                        if (!Quotation.Depth._flag.IsExistAll(QuotColumnDepth.Time | QuotColumnDepth.Price))
							return false;

						if (!Quotation.Depth._flag.IsUpdateSome(QuotColumnDepth.AskPrice2))
							return false;

						outDateTime = Quotation.Depth.DateTime;
						outPrice = Quotation.Depth.AskPrice2;
						outVolume = Quotation.Depth.AskVolume2;
						return true;

					case DataField.BidPrice3:  // Bid3:
                        if (!Quotation.Depth._flag.IsExistAll(QuotColumnDepth.Time | QuotColumnDepth.Price))
							return false;

						if (!Quotation.Depth._flag.IsUpdateSome(QuotColumnDepth.BidPrice3))
							return false;

						outDateTime = Quotation.Depth.DateTime;
						outPrice = Quotation.Depth.BidPrice3;
						outVolume = Quotation.Depth.BidVolume3;
						return true;

					case DataField.AskPrice3:  // Ask3:
                        if (!Quotation.Depth._flag.IsExistAll(QuotColumnDepth.Time | QuotColumnDepth.Price))
							return false;

						if (!Quotation.Depth._flag.IsUpdateSome(QuotColumnDepth.AskPrice3))
							return false;

						outDateTime = Quotation.Depth.DateTime;
						outPrice = Quotation.Depth.AskPrice3;
						outVolume = Quotation.Depth.AskVolume3;
						return true;

					case DataField.BidPrice4:  // Bid4:
                        if (!Quotation.Depth._flag.IsExistAll(QuotColumnDepth.Time | QuotColumnDepth.Price))
							return false;

						if (!Quotation.Depth._flag.IsUpdateSome(QuotColumnDepth.BidPrice4))
							return false;

						outDateTime = Quotation.Depth.DateTime;
						outPrice = Quotation.Depth.BidPrice4;
						outVolume = Quotation.Depth.BidVolume4;
						return true;

					case DataField.AskPrice4:  // Ask4:
                        if (!Quotation.Depth._flag.IsExistAll(QuotColumnDepth.Time | QuotColumnDepth.Price))
							return false;

						if (!Quotation.Depth._flag.IsUpdateSome(QuotColumnDepth.AskPrice4))
							return false;

						outDateTime = Quotation.Depth.DateTime;
						outPrice = Quotation.Depth.AskPrice4;
						outVolume = Quotation.Depth.AskVolume4;
						return true;

					case DataField.BidPrice5:  // Bid5:
                        if (!Quotation.Depth._flag.IsExistAll(QuotColumnDepth.Time | QuotColumnDepth.Price))
							return false;

						if (!Quotation.Depth._flag.IsUpdateSome(QuotColumnDepth.BidPrice5))
							return false;

						outDateTime = Quotation.Depth.DateTime;
						outPrice = Quotation.Depth.BidPrice5;
						outVolume = Quotation.Depth.BidVolume5;
						return true;

					case DataField.AskPrice5:  // Ask5:
                        if (!Quotation.Depth._flag.IsExistAll(QuotColumnDepth.Time | QuotColumnDepth.Price))
							return false;

						if (!Quotation.Depth._flag.IsUpdateSome(QuotColumnDepth.AskPrice5))
							return false;

						outDateTime = Quotation.Depth.DateTime;
						outPrice = Quotation.Depth.AskPrice5;
						outVolume = Quotation.Depth.AskVolume5;
						return true;

					// The counter fields put their value in outPrice and leave outVolume at 0;
					// they require the time and price columns of Deal_Extra.
					case DataField.AskCount: //13 TC的INPUT取名為AskCount:// Ask:
					if (!Quotation.Deal_Extra._flag.IsExistAll(QuotColumnDealExtra.Time | QuotColumnDealExtra.Price))
						return false;
					outDateTime = Quotation.Deal_Extra.DateTime;
					outPrice = Quotation.Deal_Extra.AskCount;
					return true;

					case DataField.BidCount://12 TC的INPUT取名為BidCount: // Bid:
					if (!Quotation.Deal_Extra._flag.IsExistAll(QuotColumnDealExtra.Time | QuotColumnDealExtra.Price))
						return false;
					outDateTime = Quotation.Deal_Extra.DateTime;
					outPrice = Quotation.Deal_Extra.BidCount;
					return true;

					case DataField.InnVolume: // Vol:  
					if (!Quotation.Deal_Extra._flag.IsExistAll(QuotColumnDealExtra.Time | QuotColumnDealExtra.Price))
						return false;
					outDateTime = Quotation.Deal_Extra.DateTime;
					outPrice = Quotation.Deal_Extra.InnVolume;
					return true;

					case DataField.OutVolume: // Vol:  
					if (!Quotation.Deal_Extra._flag.IsExistAll(QuotColumnDealExtra.Time | QuotColumnDealExtra.Price))
						return false;
					outDateTime = Quotation.Deal_Extra.DateTime;
					outPrice = Quotation.Deal_Extra.OutVolume;
					return true;

					// The depth counters read Depth_Extra, not Deal_Extra: DepthAsk and DepthBid
					// take its AskCount and BidCount.
					case DataField.DepthAsk: //17  TC的INPUT取名為DepthAsk:// Ask:
					if (!Quotation.Depth_Extra._flag.IsExistAll(QuotColumnDepthExtra.Time | QuotColumnDepthExtra.Price))
						return false;
					outDateTime = Quotation.Depth_Extra.DateTime;
					outPrice = Quotation.Depth_Extra.AskCount;
					return true;

					case DataField.DepthBid: //16  TC的INPUT取名為DepthBid: // Bid:
					if (!Quotation.Depth_Extra._flag.IsExistAll(QuotColumnDepthExtra.Time | QuotColumnDepthExtra.Price))
						return false;
					outDateTime = Quotation.Depth_Extra.DateTime;
					outPrice = Quotation.Depth_Extra.BidCount;
					return true;

					// AskCount2 and BidCount2 take the AskVolume and BidVolume of Depth_Extra,
					// again returned through outPrice.
					case DataField.AskCount2: // Ask:  
					if (!Quotation.Depth_Extra._flag.IsExistAll(QuotColumnDepthExtra.Time | QuotColumnDepthExtra.Price))
						return false;
					outDateTime = Quotation.Depth_Extra.DateTime;
					outPrice = Quotation.Depth_Extra.AskVolume;
					return true;

					case DataField.BidCount2: // Bid:  
					if (!Quotation.Depth_Extra._flag.IsExistAll(QuotColumnDepthExtra.Time | QuotColumnDepthExtra.Price))
						return false;
					outDateTime = Quotation.Depth_Extra.DateTime;
					outPrice = Quotation.Depth_Extra.BidVolume;
					return true;
					
					default:
						return false;
				}
		}

		/// <summary>
		/// Same dispatch as the overload without outOpenPrice, with two differences: depth levels
		/// only check that the time and price columns exist, not whether the level was updated, and
		/// outOpenPrice receives the open counterpart of trade and counter fields.
		/// </summary>
		public static bool GetDatetimePriceVolume(ref MdcCSApi.Mdcs_Quotation Quotation, SvcGuide.MiddSymbol symbol, out DateTime outDateTime, out double outPrice, out uint outVolume, out double outOpenPrice)
		{
			outDateTime = DateTime.MinValue;
			outPrice = 0;
			outVolume = 0;
			outOpenPrice = 0;

			switch (symbol.MdcField)
			{
				case DataField.TradePrice: // Deal:
				case DataField.TradeVolume:
					if (!Quotation.Deal._flag.IsExistAll(QuotColumnDeal.Time | QuotColumnDeal.LastPrice))
						return false;
					outDateTime = Quotation.Deal.DateTime;
					outPrice = Quotation.Deal.LastPrice;
					//volume int
					outOpenPrice = Quotation.Deal.OpenPrice;
					if (4 == symbol.McCate)
					{
						outVolume = (uint)Quotation.Deal.Amount;
					}
					else
					{
						outVolume = (uint)Quotation.Deal.Volume;
					}
					return true;

				case DataField.BidPrice1:  // Bid1:
					if (!Quotation.Depth._flag.IsExistAll(QuotColumnDepth.Time | QuotColumnDepth.Price))
						return false;

					outDateTime = Quotation.Depth.DateTime;
					outPrice = Quotation.Depth.BidPrice1;
					outVolume = Quotation.Depth.BidVolume1;
					return true;

				case DataField.AskPrice1:  // Ask1:
					if (!Quotation.Depth._flag.IsExistAll(QuotColumnDepth.Time | QuotColumnDepth.Price))
						return false;
					outDateTime = Quotation.Depth.DateTime;
					outPrice = Quotation.Depth.AskPrice1;
					outVolume = Quotation.Depth.AskVolume1;
					return true;

				case DataField.BidPrice2:  // Bid2:
					if (!Quotation.Depth._flag.IsExistAll(QuotColumnDepth.Time | QuotColumnDepth.Price))
						return false;

					outDateTime = Quotation.Depth.DateTime;
					outPrice = Quotation.Depth.BidPrice2;
					outVolume = Quotation.Depth.BidVolume2;
					return true;

				case DataField.AskPrice2:  // Ask2:
					if (!Quotation.Depth._flag.IsExistAll(QuotColumnDepth.Time | QuotColumnDepth.Price))
						return false;

					outDateTime = Quotation.Depth.DateTime;
					outPrice = Quotation.Depth.AskPrice2;
					outVolume = Quotation.Depth.AskVolume2;
					return true;

				case DataField.BidPrice3:  // Bid3:
					if (!Quotation.Depth._flag.IsExistAll(QuotColumnDepth.Time | QuotColumnDepth.Price))
						return false;

					outDateTime = Quotation.Depth.DateTime;
					outPrice = Quotation.Depth.BidPrice3;
					outVolume = Quotation.Depth.BidVolume3;
					return true;

				case DataField.AskPrice3:  // Ask3:
					if (!Quotation.Depth._flag.IsExistAll(QuotColumnDepth.Time | QuotColumnDepth.Price))
						return false;

					outDateTime = Quotation.Depth.DateTime;
					outPrice = Quotation.Depth.AskPrice3;
					outVolume = Quotation.Depth.AskVolume3;
					return true;

				case DataField.BidPrice4:  // Bid4:
					if (!Quotation.Depth._flag.IsExistAll(QuotColumnDepth.Time | QuotColumnDepth.Price))
						return false;

					outDateTime = Quotation.Depth.DateTime;
					outPrice = Quotation.Depth.BidPrice4;
					outVolume = Quotation.Depth.BidVolume4;
					return true;

				case DataField.AskPrice4:  // Ask4:
					if (!Quotation.Depth._flag.IsExistAll(QuotColumnDepth.Time | QuotColumnDepth.Price))
						return false;

					outDateTime = Quotation.Depth.DateTime;
					outPrice = Quotation.Depth.AskPrice4;
					outVolume = Quotation.Depth.AskVolume4;
					return true;

				case DataField.BidPrice5:  // Bid5:
					if (!Quotation.Depth._flag.IsExistAll(QuotColumnDepth.Time | QuotColumnDepth.Price))
						return false;

					outDateTime = Quotation.Depth.DateTime;
					outPrice = Quotation.Depth.BidPrice5;
					outVolume = Quotation.Depth.BidVolume5;
					return true;

				case DataField.AskPrice5:  // Ask5:
					if (!Quotation.Depth._flag.IsExistAll(QuotColumnDepth.Time | QuotColumnDepth.Price))
						return false;

					outDateTime = Quotation.Depth.DateTime;
					outPrice = Quotation.Depth.AskPrice5;
					outVolume = Quotation.Depth.AskVolume5;
					return true;

				case DataField.AskCount: //13 TC的INPUT取名為AskCount:// Ask:
					if (!Quotation.Deal_Extra._flag.IsExistAll(QuotColumnDealExtra.Time | QuotColumnDealExtra.Price))
						return false;
					outDateTime = Quotation.Deal_Extra.DateTime;
					outPrice = Quotation.Deal_Extra.AskCount;
					// Each counter case pairs the current counter with its Open counterpart from
					// the same extra record.
					outOpenPrice = Quotation.Deal_Extra.OpenAskCount;
					return true;

				case DataField.BidCount://12 TC的INPUT取名為BidCount: // Bid:
					if (!Quotation.Deal_Extra._flag.IsExistAll(QuotColumnDealExtra.Time | QuotColumnDealExtra.Price))
						return false;
					outDateTime = Quotation.Deal_Extra.DateTime;
					outPrice = Quotation.Deal_Extra.BidCount;
					outOpenPrice = Quotation.Deal_Extra.OpenBidCount;
					return true;

				case DataField.InnVolume: // Vol:  
					if (!Quotation.Deal_Extra._flag.IsExistAll(QuotColumnDealExtra.Time | QuotColumnDealExtra.Price))
						return false;
					outDateTime = Quotation.Deal_Extra.DateTime;
					outPrice = Quotation.Deal_Extra.InnVolume;
					outOpenPrice = Quotation.Deal_Extra.OpenInnVolume;
					return true;

				case DataField.OutVolume: // Vol:  
					if (!Quotation.Deal_Extra._flag.IsExistAll(QuotColumnDealExtra.Time | QuotColumnDealExtra.Price))
						return false;
					outDateTime = Quotation.Deal_Extra.DateTime;
					outPrice = Quotation.Deal_Extra.OutVolume;
					outOpenPrice = Quotation.Deal_Extra.OpenOutVolume;
					return true;

				case DataField.DepthAsk: //17  TC的INPUT取名為DepthAsk:// Ask:
					if (!Quotation.Depth_Extra._flag.IsExistAll(QuotColumnDepthExtra.Time | QuotColumnDepthExtra.Price))
						return false;
					outDateTime = Quotation.Depth_Extra.DateTime;
					outPrice = Quotation.Depth_Extra.AskCount;
					outOpenPrice = Quotation.Depth_Extra.OpenAskCount;
					return true;

				case DataField.DepthBid: //16  TC的INPUT取名為DepthBid: // Bid:
					if (!Quotation.Depth_Extra._flag.IsExistAll(QuotColumnDepthExtra.Time | QuotColumnDepthExtra.Price))
						return false;
					outDateTime = Quotation.Depth_Extra.DateTime;
					outPrice = Quotation.Depth_Extra.BidCount;
					outOpenPrice = Quotation.Depth_Extra.OpenBidCount;
					return true;

				case DataField.AskCount2: // Ask:  
					if (!Quotation.Depth_Extra._flag.IsExistAll(QuotColumnDepthExtra.Time | QuotColumnDepthExtra.Price))
						return false;
					outDateTime = Quotation.Depth_Extra.DateTime;
					outPrice = Quotation.Depth_Extra.AskVolume;
					outOpenPrice = Quotation.Depth_Extra.OpenAskVolume;
					return true;

				case DataField.BidCount2: // Bid:  
					if (!Quotation.Depth_Extra._flag.IsExistAll(QuotColumnDepthExtra.Time | QuotColumnDepthExtra.Price))
						return false;
					outDateTime = Quotation.Depth_Extra.DateTime;
					outPrice = Quotation.Depth_Extra.BidVolume;
					outOpenPrice = Quotation.Depth_Extra.OpenBidVolume;
					return true;

				default:
					return false;
			}
		}
        

		#endregion 輔助商品代碼
        #region ToString
        /// <summary>
        /// Ids print in hexadecimal: view 3 and transaction 26 give "Id=3-1A".
        /// </summary>
        public override string ToString()
		{
			return string.Format("Id={0:X}-{1:X} Symb=[{2}] Mode={3} Parameter=[{4}]", 
				this.View.Id, this.Id, this.Symbol, Log.str_enum(this.Mode), this.m_Parameter);
		}

		/// <summary>
		/// The same hexadecimal view-transaction id pair as ToString, without the symbol, mode and
		/// parameter.
		/// </summary>
		public string ToStringId()
		{
			return string.Format("{0:X}-{1:X}", this.View.Id, this.Id);
		}
		#endregion ToString
	}

	/// <summary>
	/// Immutable request settings: the datafeed, resolution, resolution size and field are stored
	/// as given, with no validation, and cannot change after construction.
	/// </summary>
	public abstract class ParameterBase
	{
		protected ParameterBase(Fenvivia64V2 datafeed, int resolutionSize, Resolution resolution, Field field)
		{
			this.Datafeed = datafeed;
			this.ResolutionSize = resolutionSize;
			this.Resolution = resolution;
			this.Field = field;
		}

		public Fenvivia64V2 Datafeed { get; private set; }
		public int ResolutionSize { get; private set; }
		public Resolution Resolution { get; private set; }
		public Field Field { get; private set; }

		/// <summary>
		/// Enum values are formatted through Log.str_enum, while the resolution size prints as a
		/// plain integer.
		/// </summary>
		public override string ToString()
		{
			return string.Format("Resolution={0} ResolutionSize={1} Field={2}", Log.str_enum(this.Resolution), this.ResolutionSize, Log.str_enum(this.Field));
		}
	}    
}
