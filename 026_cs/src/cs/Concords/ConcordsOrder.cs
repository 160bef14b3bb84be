/*
 * Base for orders sent through a ucClient. Subclasses implement SendOrderF, and SendNewOrder and
 * SendCancel call it with "01" or "03". Each send returns a "key|code|message" string, and
 * ParseResult splits it to set WorkID, the result and OrigOrderKey. OrderSymbolID_ and Price_ are
 * persisted after the base fields and read back in the same order.
 */
using System;
using System.Runtime.InteropServices;
using Fenvivia;

namespace FENBEREL.Concord
{
	using ucClient = global::Concord.API.Future.Client.ucClient;

	[ComVisible(false)]
	public abstract class ConcordsOrder : BrokerOrder
	{
		protected string OrderSymbolID_;

		protected double Price_;
		protected string WorkID_;

		#region 實作函式

		protected abstract string SendOrderF(ucClient client, string FCode);

		protected override void BuildPersistentString(PersistentBuilder sb)
		{
			base.BuildPersistentString(sb);
			sb.Append(OrderSymbolID_);
			sb.Append(Price_);
		}

		#endregion
		/// <summary>
		/// Reads the two fields in the order BuildPersistentString wrote them. A price text that
		/// fails to parse leaves Price_ at 0.
		/// </summary>
		protected ConcordsOrder(IBrokerOrderOwner owner, AccRec accRec, BrokerSymbol bsymb, PersistentSplitter ps)
			: base(owner, accRec, bsymb, ps)
		{
			OrderSymbolID_ = ps.FetchStr();
			double.TryParse(ps.FetchStr(), out Price_);
		}
		public ConcordsOrder(IBrokerOrderOwner owner, AccRec accRec, BrokerSymbol brokerSymbol
			, OrderPType ptype, double pri, int qty, OrderEType etype)
			: base(owner, accRec, brokerSymbol, pri, qty, etype)
		{
			Price_ = OrigPrice;
			ChgNewPtype = ptype;
		}
		protected ConcordsOrder(IBrokerOrderOwner owner, AccRec accRec, BrokerSymbol brokerSymbol, int qty)
			: base(owner, accRec, brokerSymbol, qty)
		{
			Price_ = 0;
		}
		protected ConcordsOrder(IBrokerOrderOwner owner, AccRec accRec, BrokerSymbol brokerSymbol, int qty, OrderEType etype)
			: base(owner, accRec, brokerSymbol, qty, etype)
		{
			Price_ = 0;
		}

		#region ConcordsOrder 成員

		public virtual string SendNewOrder(ucClient client)
		{
			return SendOrderF(client, "01");
		}

		public virtual string SendCancel(ucClient client)
		{
			return SendOrderF(client, "03");
		}

		/// <summary>
		/// Needs at least three '|' fields. A first field longer than three characters that starts
		/// with "id=" becomes WorkID; any other such field becomes the original key. OrigOrderKey
		/// is overwritten on every parsed reply, so it becomes null when an id is given. For
		/// "|99999999|msg" the split gives "", "99999999" and "msg", so WorkID is empty and the key
		/// is null.
		/// </summary>
		public bool ParseResult(string result, BrokerResultType resultType)
		{
			if (string.IsNullOrEmpty(result))
				return false;

			string src = result;
			string[] parts = src.Split('|');
			if (parts.Length < 3)
				return false;

			WorkID_ = string.Empty;
			string origKey = null;
			if (parts[0].Length > 3)
			{
				if (parts[0].Substring(0, 3).CompareTo("id=") == 0)
					WorkID_ = parts[0].Substring(3);
				else
					origKey = parts[0];
			}
			string strResult = parts[1].Trim();
			string strMessage = parts[2].Trim();
			if (strResult == "90000101")//這是Confirm前，客戶端的缺口。客戶端先回傳這個給我們，表示處理中...。
				SetResult((BrokerResultCode)0xff000000, strMessage, resultType);
			else
				SetResult(strResult, strMessage, resultType);

			OrigOrderKey = origKey;
			return true;
		}

		public string WorkID
		{
			get { return WorkID_; }
		}

		#endregion
	}
}
