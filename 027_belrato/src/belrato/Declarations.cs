using System;
using System.Xml.Serialization;

using System.Net.Sockets;
using System.Threading;

using System.Runtime.InteropServices;

namespace belrato
{
	#region Data structures
	///<summary>Предоставляет данные о контракте.</summary>
	/// <remarks>
	///		<para>
	///		Параметры:
	///		<list type="bullet">
	///		<item>
	///		<description>m_Symbol - Краткий символьный код торгуемого инструмента.</description>
	///		</item>
	///		<item>
	///		<description>m_ExchangeCode - Код биржи.</description>
	///		</item>
	///		<item>
	///		<description>m_Description - Полное наименование тогуемого инструмента.</description>
	///		</item>
	///		<item>
	///		<description>m_ExpMonth - Месяц экспирации.</description>
	///		</item>
	///		<item>
	///		<description>m_TickIncr - Минимальный шаг цены.</description>
	///		</item>
	///		<item>
	///		<description>m_BaseCode - Валюта, в которой торгуется контракт.</description>
	///		</item>
	///		<item>
	///		<description>m_UnitCode - Минимален шаг цены.</description>
	///		</item>
	///		<item>
	///		<description>m_PointValue - Размер пункта цены в денежном выражении.</description>
	///		</item>
	///		</list>
	///	</para>
	/// </remarks>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	[ComVisible(true), Guid("610ce44a-c47b-47b8-8b26-c62f9ec94376")]
	public struct BCContractData
	{
		[MarshalAs(UnmanagedType.BStr)]
		public string m_Symbol;
		[MarshalAs(UnmanagedType.BStr)]
		public string m_ExchangeCode;
		[MarshalAs(UnmanagedType.BStr)]
		public string m_Description;
		/// <summary>
		/// A C# char is two bytes, but I1 marshals it as a single byte, so only one-byte values
		/// cross unchanged; m_BaseCode follows the same rule.
		/// </summary>
		[MarshalAs(UnmanagedType.I1)]
		public char m_ExpMonth;
		[MarshalAs(UnmanagedType.I4)]
		public int m_TickIncr;
		[MarshalAs(UnmanagedType.I1)]
		public char m_BaseCode;
		[MarshalAs(UnmanagedType.I4)]
		public int m_UnitCode;
		/// <summary>
		/// The double and DateTime fields have no MarshalAs, so their native form is the
		/// marshaler's default for those types.
		/// </summary>
		public double m_PointValue;
		public DateTime m_ExpDate;
	}

	///<summary>Предоставляет данные о текущем состоянии биржевого стакана</summary>
	/// <remarks>
	/// <para>
	///<list type="bullet">
	///<item><description><b>m_Symbol</b> - символьный код торгуемого инструмента.
	///<para>Например, символьный код для контракта Sber-6.12 равен "Sber-6.12".</para></description></item>
	///<item><description><b>m_Last</b> - последняя цена сделки.</description></item>
	///<item><description><b>m_LastVol</b> - объем последней сделки.</description></item>
	///<item><description><b>m_Ask</b> - лучшая цена предложения (продавца).</description></item>
	///<item><description><b>m_AskVol</b> - объем по лучшей цене предложения (продавца).</description></item>
	///<item><description><b>m_Bid</b> - лучшая цена спроса (покупателя).</description></item>
	///<item><description><b>m_BidVol</b> - объем по лучшей цене спроса (покупателя).</description></item>
	///<item><description><b>m_Open</b> - цена открытия торгов по инструменту.</description></item>
	///<item><description><b>m_High</b> - максимальная цена сделки за торговую сессию.</description></item>
	///<item><description><b>m_Low</b> - минимальная цена сделки за торговую сессию.</description></item>
	///<item><description><b>m_Prev</b> - цена закрытия предыдущей торговой сессии.</description></item>
	///<item><description><b>m_TotalVol</b> - объем контрактов из сделок за торговую сессию.</description></item>
	///<item><description><b>m_LastTime</b> - время последней сделки в формате GMT</description></item>
	///<item><description><b>m_ExchangeCode</b> - код биржи.</description></item>
	///<item><description><b>m_LastTimeLocal</b> - локальная метка времени сделки в формате локального времени.</description></item>
	///<item><description><b>m_Element</b> - элемент расширения, в текущей реализации не используется и может содержать в себе "null".</description></item>
	///</list>
	///</para>
	/// </remarks>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	[ComVisible(true), Guid("7db3df38-3787-4692-993f-da6b0ae1446c")]
	public struct BCRTData
	{
		[MarshalAs(UnmanagedType.BStr)]
		public string m_Symbol;
		public float m_Last;
		public uint m_LastVol;
		public float m_Ask;
		public uint m_AskVol;
		public float m_Bid;
		public uint m_BidVol;
		public float m_Open;
		public float m_High;
		public float m_Low;
		public float m_Prev;
		public uint m_TotalVol;
		public DateTime m_LastTime;
		/// <summary>
		/// With no MarshalAs, CharSet.Unicode marshals this char as two bytes, unlike the one-byte
		/// char fields in BCContractData; m_Element behaves the same way.
		/// </summary>
		public char m_ExchangeCode;
		public DateTime m_LastTimeLocal;
		public char m_Element;
	}
	#endregion

	#region Definitions
	/// <summary>
	/// Only HT_Tick is set explicitly; HT_Minute and HT_Day take 1 and 2 from their position, so
	/// inserting or reordering members changes their numeric values.
	/// </summary>
	public enum EHistoryRequestType
	{
		HT_Tick = 0,
		HT_Minute,
		HT_Day
	}
	#endregion

	#region Events declaration
	/// <summary>
	/// On a dual interface, method order sets the vtable slots, so adding or reordering members
	/// breaks compiled clients unless the Guid also changes.
	/// </summary>
	[Guid("75b9eaf3-4ad0-4e91-a00e-e6120c3ca152")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IBC_APIEvents : System.IDisposable
	{
		void OnConnectionReady();
		void OnConnectionError();
		void OnConnectionLost();
		void OnDisconnected();
		void OnError(string strError);
		void OnPriceChanged(BCRTData[] RTData);
		void OnSymbolList(string strSymbol, string strExchange, BCContractData[] ContrData);
	}

	public interface IBC_HistoryRequest
	{
		void SetTransID(Int64 TransID);
		Int64 GetTransID();
		string GetReqSymb();
	}

	[Guid("f54be119-03a7-4366-b3b0-b1f80ef0c6de")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IBC_APIHTEvents : System.IDisposable
	{
		void OnConnectionReady();
		void OnConnectionError();
		void OnConnectionLost();
		void OnDisconnected();
		void OnError(string strError);

		void OnTicksReceived(Int64 TransID, string strSymbol, DateTime[] TickTime,
												 float[] TickPrice, int[] TickSize);
		void OnMinutesReceived(Int64 TransID, string strSymbol, 
													 DateTime[] MinuteTime, 
													 float[] Open, float[] High, float[] Low, 
													 float[] Close, int[] Volume);
		void OnDaysReceived(Int64 TransID, string strSymbol, DateTime[] DayTime, 
												float[] Open, float[] High, float[] Low,	float[] Close, 
												int[] Volume);
		void OnHistoryRequestCanceled(Int64 TransID, string strSymbol);
		void OnHistoryRequestCompleted(Int64 TransID, string strSymbol);
	}

	/// <summary>
	/// This differs from IBC_APIHTEvents only in the extra OI array of OnDaysReceived; a separate
	/// Guid lets both event contracts be registered side by side.
	/// </summary>
	[Guid("01fec872-c47a-4f0b-ba51-fdaffc4e85fd")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IBC_APIHTEvents2 : System.IDisposable
	{
		void OnConnectionReady();
		void OnConnectionError();
		void OnConnectionLost();
		void OnDisconnected();
		void OnError(string strError);

		void OnTicksReceived(Int64 TransID, string strSymbol, DateTime[] TickTime, 
												 float[] TickPrice, int[] TickSize);
		void OnMinutesReceived(Int64 TransID, string strSymbol, 
													 DateTime[] MinuteTime, 
													 float[] Open, float[] High, float[] Low, 
													 float[] Close, int[] Volume);
		void OnDaysReceived(Int64 TransID, string strSymbol, DateTime[] DayTime, 
												float[] Open, float[] High, float[] Low, float[] Close, 
												int[] Volume, int[] OI);
		void OnHistoryRequestCanceled(Int64 TransID, string strSymbol);
		void OnHistoryRequestCompleted(Int64 TransID,  string strSymbol);
	}
	#endregion

	#region Interfaces
	/// <summary>
	/// With no InterfaceType attribute, COM exposure uses the default interface type, and method
	/// order still fixes each member's slot.
	/// </summary>
	[Guid("2cb92a22-ffef-409c-b89c-58fcccb36cb4")]
	public interface IBC_APIInterface
	{
		int Connect(string strServer, UInt16 numPort, string strLogin, string strPassword);
		int SetHistoryServer(string strServer);
		int SetHistoryTimeout(UInt16 Timeout);
		int Disconnect();
		int Subscribe(string strContract);
		int Unsubscribe(string strContract);
		/// <summary>
		/// long here and Int64 in the event signatures are the same type, so a TransID passes
		/// between requests and callbacks without conversion.
		/// </summary>
		int RequestTicks(long TransID, string strContract, string strExchange, 
										 DateTime StartTime, DateTime FinishTime);
		int RequestMinutes(long TransID, string strContract, string strExchange, 
											 DateTime StartTime, DateTime FinishTime);
		int RequestDays(long TransID, string strContract, string strExchange, 
										DateTime StartTime, DateTime FinishTime);
		int CancelHistoryRequest(long TransID);
		int OnDestroy();
		int SendRTRequests();
		int RequestSymbolList(string strSymbol, string strExchange);
		int StartDisconnect();
	}
	#endregion

	#region Delegates
	public delegate void OnConnectionErrorDelegate();
	public delegate void OnConnectionLostDelegate();
	public delegate void OnConnectionReadyDelegate();
	/// <summary>
	/// The trailing OI parameter matches OnDaysReceived in IBC_APIHTEvents2, not the shorter one in
	/// IBC_APIHTEvents, so a handler built from this delegate fits only the second contract.
	/// </summary>
	public delegate void OnDaysReceivedDelegate(Int64 TransID, string strSymbol, 
																								DateTime[] DayTime,
																								float[] Open, float[] High, 
																								float[] Low, float[] Close, 
																								int[] Volume, int[] OI);
	public delegate void OnDisconnectedDelegate();
	public delegate void OnErrorDelegate(string strError);
	public delegate void OnHistoryRequestCanceledDelegate(Int64 TransID, string strSymbol);
	public delegate void OnHistoryRequestCompletedDelegate(Int64 TransID, string strSymbol);
	public delegate void OnMinutesReceivedDelegate(Int64 TransID, string strSymbol, 
																								 DateTime[] MinuteTime,
																								 float[] Open, float[] High, 
																								 float[] Low, float[] Close, 
																								 int[] Volume);
	public delegate void OnPriceChangedDelegate(BCRTData[] RTData);
	public delegate void OnSymbolListDelegate(string strSymbol, string strExchange, 
																						BCContractData[] ContrData);
	public delegate void OnTicksReceivedDelegate(Int64 TransID, string strSymbol, 
																							 DateTime[] TickTime,
																							 float[] TickPrice, 
																							 int[] TickSize);
	#endregion
}
