/*
 * Builds Taiwan futures and options orders and sends them through a client. The constructors turn
 * a symbol's kind, the price type and the entry type into short protocol codes, and store them in
 * fields. Those fields are persisted, restored, and copied into the request text. SendOrderF
 * routes FCode "01" to a new order and "03" to a cancel. Each path signs the order, builds the
 * request with FutMessage, calls the client, logs the reply and returns "id=workid|code|detail",
 * where code 0 means the expected response code came back.
 */
using Fenvivia;
using TW = Almedor.PELRATOR.TW;

namespace FENBEREL.Concord
{
	using ucClient = global::Concord.API.Future.Client.ucClient;
	using ConcordsDigSgnCreater = global::Almedor.PELRATOR.DigSgn.Concords.ConcordsDigSgnCreater;
	using System.Runtime.InteropServices;

	[ComVisible(false)]
	class ConcordsOrderFut : ConcordsOrder
	{
		#region ConcordsOrderFut 成員

		public string OrdCond
		{
			get { return OrdCond_; }
		}
		
		#endregion
		//CommodityType：期貨商品類型(F=期貨,O=選擇權,S=股票期貨)
		//LegType：期交所主被動腳欄位(1=期單 2=期選單  3=期選雙 4=期期雙)
		//OrdCond：委託條件，I=IOC
		//OffSet：新倉或平倉 (" "=新倉,"1"=軋平,"2"=自動)
		//PriceType：M=市價 L=限價
		protected string CommodityType_, LegType_;
		protected string OrdCond_;
		protected string OffSet_;
		protected string PriceType_;

		public static readonly string PersistentName = "ConcordsFut";
		public override string RestorerName
		{
			get { return PersistentName; }
		}

		/// <summary>
		/// The five fields are appended after the base data in the same order that the restoring
		/// constructor reads them back with FetchStr; changing one order without the other shifts
		/// every restored value.
		/// </summary>
		protected override void BuildPersistentString(PersistentBuilder sb)
		{
			base.BuildPersistentString(sb);
			sb.Append(CommodityType_);
			sb.Append(LegType_);
			sb.Append(OrdCond_);
			sb.Append(OffSet_);
			sb.Append(PriceType_);
		}

		public ConcordsOrderFut(IBrokerOrderOwner owner, AccRec accRec, BrokerSymbol bsymb, PersistentSplitter ps)
			: base(owner, accRec, bsymb, ps)
		{
			CommodityType_ = ps.FetchStr();
			LegType_ = ps.FetchStr();
			OrdCond_ = ps.FetchStr();
			OffSet_ = ps.FetchStr();
			PriceType_ = ps.FetchStr();
		}
		public ConcordsOrderFut(IBrokerOrderOwner owner, AccRec accRec, BrokerSymbol bsymb, OrderPType ptype, double pri, int qty, OrderEType etype)
			: base(owner, accRec, bsymb, ptype, pri, qty, etype)
		{
			// Symbols that are not Future, Option or Spot keep their plain SymbolID and get
			// commodity "S", and this branch assigns no LegType_.
			switch (bsymb.Kind1)
			{
				default:
					OrderSymbolID_ = bsymb.SymbolID;
					CommodityType_ = "S";
					break;
				case BrokerSymbolKind.Future:
					OrderSymbolID_ = TW.MarketLoader.GetTwFutSymbolIDFull(bsymb);
					CommodityType_ = "F";
					// A second leg selects the spread leg code ("4" for futures, "3" for options);
					// otherwise the single-leg code is used.
					if (bsymb.HasLeg2)
						LegType_ = "4";
					else
						LegType_ = "1";
					break;
				case BrokerSymbolKind.Option:
				case BrokerSymbolKind.Spot:
					OrderSymbolID_ = TW.MarketLoader.GetTwFutSymbolIDFull(bsymb);
					CommodityType_ = "O";
					if (bsymb.HasLeg2)
						LegType_ = "3";
					else
						LegType_ = "2";
					break;
			}

			// Only plain Limit orders get "R"; every other price type, including AllLimit and
			// Market, gets "I".
			OrdCond_ = (ptype == OrderPType.Limit) ? "R" : "I";
			switch (etype)
			{
				case OrderEType.New:
					OffSet_ = " ";
					break;
				case OrderEType.Cover:
					OffSet_ = "1";
					break;
				case OrderEType.Auto:
					OffSet_ = "2";
					break;
				default:
					OffSet_ = " ";
					break;
			}
			// Market and any unlisted price type leave PriceType_ empty, and SendOrderF rejects
			// that before sending; AllLimit is sent as "M" with the price forced to 0.
			switch (ptype)
			{
				default:
					PriceType_ = string.Empty;
					break;
				case OrderPType.Limit:
					PriceType_ = "L";
					break;
				case OrderPType.AllLimit:
					PriceType_ = "M";
					Price_ = 0;
					break;
				case OrderPType.Market:
					PriceType_ = string.Empty;
					break;
			}
		}

		/// <summary>
		/// Always IOC, new-position offset and "M" price type; a non-zero newDeliveryYYYYMM appends
		/// "/" plus the code for that month to the leg-1 symbol and switches to the spread leg
		/// codes.
		/// </summary>
		public ConcordsOrderFut(IBrokerOrderOwner owner, AccRec accRec, BrokerSymbol bsymb, int newDeliveryYYYYMM, int qtyInventory)
			: base(owner, accRec, bsymb, qtyInventory)
		{
			OrderSymbolID_ = TW.MarketLoader.GetTwFutSymbolIDLeg1(bsymb);
			CommodityType_ = (bsymb.Kind1 == BrokerSymbolKind.Future) ? "F" : "O";

			if (newDeliveryYYYYMM != 0)
			{
				OrderSymbolID_ = OrderSymbolID_ + "/" + TW.MarketLoader.ToTwFutCode(newDeliveryYYYYMM, BrokerSymbolKind.Future);
				LegType_ = (bsymb.Kind1 == BrokerSymbolKind.Future) ? "4" : "3";
			}
			else
				LegType_ = (bsymb.Kind1 == BrokerSymbolKind.Future) ? "1" : "2";

			OrdCond_ = "I";
			OffSet_ = " ";
			PriceType_ = "M";
		}
		/// <summary>
		/// LegType_ is fixed at "1" and OffSet_ at " ", and neither depends on etype here; kinds
		/// other than Future, Option or Spot leave CommodityType_ unassigned.
		/// </summary>
		public ConcordsOrderFut(IBrokerOrderOwner owner, AccRec accRec, BrokerSymbol bsymb, int newDeliveryYYYYMM, int qtyInventory, OrderEType etype)
			: base(owner, accRec, bsymb, qtyInventory, etype)
		{
			OrderSymbolID_ = TW.MarketLoader.GetTwFutSymbolIDLeg1(bsymb);
			LegType_ = "1";

			switch (bsymb.Kind1)
			{
				case BrokerSymbolKind.Future:
					CommodityType_ = "F";
					break;
				case BrokerSymbolKind.Option:
				case BrokerSymbolKind.Spot:
					CommodityType_ = "O";
					break;
			}

			OrdCond_ = "I";
			OffSet_ = " ";
			PriceType_ = "M";
		}

		#region BrokerOrder 成員

		/// <summary>
		/// The side is carried in the sign of the quantity: qty 3 on an original "B" order gives 3,
		/// and on any other side gives -3.
		/// </summary>
		public override Fenvivia.BrokerOrder CreateChgPriOrder(uint qty, OrderPType ptype, double newPri)
		{
			return new ConcordsOrderFut(BrokerOrderOwner, AccRec
				, new BrokerSymbol(BrokerSymbolKey), ptype, newPri, StrOrigBS == "B" ? (int)qty : -(int)qty, OrigEType
				);
		}

		#endregion

		#region ConcordsOrder 成員

		protected override string SendOrderF(ucClient client, string FCode)
		{
			// This check runs before FCode is examined, so an order with no price type fails for
			// both new and cancel requests.
			if (string.IsNullOrEmpty(PriceType_))
				return "|99999999|台灣期權不支援停止單";

			switch (FCode)
			{
				case "01":
					return SendNewOrderFut(client);
				case "03":
					return SendCancelFut(client);
			}

			return string.Format("|99999999|不支援的FCode={0}", FCode);
		}
		private string SendNewOrderFut(ucClient client)
		{
			AccRec accRec = AccRec;

			// Entry type maps to a position code for signing: New→'D', Cover→'A', Auto→'C', and
			// anything else→'A'.
			char cIdxPos = (OrigEType == OrderEType.New) ? 'D' : (OrigEType == OrderEType.Cover) ? 'A' : (OrigEType == OrderEType.Auto) ? 'C' : 'A';

			FutMessage m = new FutMessage();
			string workid = m.WorkID;
			// Only a one-character OrdCond_ is passed to signing; any other length becomes ' '.
			char chIOC = (OrdCond_.Length == 1) ? OrdCond_.ToCharArray()[0] : ' ';//' ' normal, 'I' IOC, 'F' FOK

			accRec.BrokerConnection.WriteLogMsg(MessageLevel.Info, string.Format("簽章作業. WorkID={0}", workid));

			ConcordsDigSgnCreater dsc = accRec.DigSgnCreater as ConcordsDigSgnCreater;
			string pin1 = dsc.SignNewBrokerOrder(this, Symb_, OrigPType, cIdxPos, chIOC, 0);
			// ClearText, CertNo and IDNO are read after the signing call, alongside its result.
			string clrTxt = dsc.ClearText;
			string sCertNo = dsc.CertNo;
			string sIDNO = dsc.IDNO;

			string strAeNo = ((ConcordsConnection)accRec.BrokerConnection).GetAeNo(accRec);

			string requestText = m.NewOrder(
				accRec.BrokerNo, accRec.AccNo, CommodityType_, LegType_,
				OrderSymbolID_, OrdCond_, OffSet_, PriceType_,
				StrBSCode1, OrigQuantity.ToString(), Price_,
				strAeNo, clrTxt, pin1, sCertNo, sIDNO
			);

			if (accRec.BrokerConnection.LogDetailFlag >= LogDetailFlags.LogOrderSend)
			{
				accRec.BrokerConnection.WriteLogMsg(MessageLevel.Info, requestText);
			}

			string responseCode, responseResult;
			responseCode = client.FOrderNew(requestText, out responseResult);
			accRec.BrokerConnection.WriteLogMsg(MessageLevel.Info, string.Format("FOrderNew[{0}] {1}. WorkID={2}", responseCode, responseResult, workid));

			// Only response "121" counts as success and reports code 0; any other reply reports
			// 0xff000004 with the response code and text.
			if (responseCode == "121")
				return string.Format("id={0}|{1}|{2}", workid, 0, responseCode);
			return string.Format("id={0}|{1}|{2}", workid, 0xff000004, string.Format("{0} {1}", responseCode, responseResult));
		}

		private string SendCancelFut(ucClient client)
		{
			AccRec accRec = AccRec;

			ConcordsDigSgnCreater dsc = accRec.DigSgnCreater as ConcordsDigSgnCreater;
			// The cancel is signed with price 0 and quantity 0.
			string pin1 = dsc.SignChgBrokerOrder(this, Symb_, 0/*double pri*/, 0);
			string clrTxt = dsc.ClearText;
			string sCertNo = dsc.CertNo;
			string sIDNO = dsc.IDNO;
			string strAeNo = ((ConcordsConnection)accRec.BrokerConnection).GetAeNo(accRec);

			FutMessage m = new FutMessage();
			string requestText = m.CancelOrder(
				OrigOrderKey, OrderNo,
				accRec.BrokerNo, accRec.AccNo, CommodityType_, LegType_,
				OrderSymbolID_, OrdCond_, OffSet_, PriceType_,
				StrBSCode1, OrigQuantity.ToString(), Price_,
				strAeNo, clrTxt, pin1, sCertNo, sIDNO
			);

			if (accRec.BrokerConnection.LogDetailFlag >= LogDetailFlags.LogOrderSend)
			{
				accRec.BrokerConnection.WriteLogMsg(MessageLevel.Info, requestText);
			}

			string responseCode, responseResult;
			string workid = m.WorkID;
			responseCode = client.FOrderDelete(requestText, out responseResult);
			accRec.BrokerConnection.WriteLogMsg(MessageLevel.Info, string.Format("FOrderDelete[{0}] {1}. WorkID={2}", responseCode, responseResult, workid));
			// Only "123" counts as a successful delete; other replies report 0xff000005 with the
			// code and text.
			if (responseCode == "123")
				return string.Format("id={0}|{1}|{2}", workid, 0, responseCode);
			return string.Format("id={0}|{1}|{2}", workid, 0xff000005, string.Format("{0} {1}", responseCode, responseResult));
		}
		#endregion
	}
}
