/*
 * Four request types extend the ddfplus historical client's end-of-day, minute, nearby-minute and
 * tick requests and implement IBC_HistoryRequest. Each adds a transaction id, which starts at -1,
 * and a method that returns the symbol. The two minute types switch on format T output in their
 * constructors. The nearby type reports its symbol with an "@" prefix.
 */
using ddfplus.Historical.Client;
using ddfplus.Historical.Client.Indicators;
using ddfplus.Historical.Client.Predicates;

namespace belrato
{
	public class CBC_HistoryEODRequest : EODRequest, IBC_HistoryRequest
	{
		protected long m_TransID;

		/// <summary>
		/// Only this type needs EODData, which it hands to the base constructor. The other three
		/// types take no arguments.
		/// </summary>
		public CBC_HistoryEODRequest(EODData data)
			: base(data)
		{
			// The id stays -1 until a caller passes one to SetTransID.
			SetTransID(-1);
		}

		public void SetTransID(long TransID)
		{
			m_TransID = TransID;
		}

		public long GetTransID()
		{
			return m_TransID;
		}

		public string GetReqSymb()
		{
			return Symbol;
		}
	}

	public class CBC_HistoryMinuteRequest : MinuteRequest, IBC_HistoryRequest
	{
		protected long m_TransID;

		public CBC_HistoryMinuteRequest()
			: base()
		{
			SetTransID(-1);

			FormT = true;	// tell the request to return format T data
		}

		public void SetTransID(long TransID)
		{
			m_TransID = TransID;
		}

		public long GetTransID()
		{
			return m_TransID;
		}

		public string GetReqSymb()
		{
			return Symbol;
		}
	}

	public class CBC_HistoryNearbyMinuteRequest : NearbyMinuteRequest, IBC_HistoryRequest
	{
		protected long m_TransID;

		public CBC_HistoryNearbyMinuteRequest()
			: base()
		{
			SetTransID(-1);

			FormT = true;	// tell the request to return format T data
		}

		public void SetTransID(long TransID)
		{
			m_TransID = TransID;
		}

		public long GetTransID()
		{
			return m_TransID;
		}

		public string GetReqSymb()
		{
			// The symbol carries an "@" prefix here, unlike the other three types, so Symbol "XY"
			// is returned as "@XY".
			return "@" + Symbol;
		}
	}

	public class CBC_HistoryTickRequest : TickRequest, IBC_HistoryRequest
	{
		protected long m_TransID;

		public CBC_HistoryTickRequest()
			: base()
		{
			SetTransID(-1);
		}

		public void SetTransID(long TransID)
		{
			m_TransID = TransID;
		}

		public long GetTransID()
		{
			return m_TransID;
		}

		public string GetReqSymb()
		{
			return Symbol;
		}
	}
}
