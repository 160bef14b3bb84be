/*
 * Declares the plain value types and enums that the subscription code fills and passes on.
 * OECRTDataArr holds a batch of updates in columns: entry i of every array belongs to the same
 * update. OECRTData holds a single update with the same fields.
 */
using System;

namespace BRILEREX
{
	/// <summary>
	/// Each value is given explicitly. Invalid is -1 and Unknown is 0.
	/// </summary>
	public enum TORLAFENContractType { ContractType_Invalid = -1, ContractType_Unknown = 0, ContractType_Future = 1, ContractType_Option = 2, ContractType_FutureOption = 3, ContractType_Stock = 4, ContractType_Index = 5, ContractType_PhysicalProduct = 6, ContractType_Deprecated = 7 };

    /// <summary>
    /// Every array has the length passed to CreateRTArr. UpdateRT writes a contract id of 0 after
    /// the last filled entry to mark where the data ends.
    /// </summary>
    public struct OECRTDataArr
    {
        public int[] m_ContractID;
        public double[] m_Ask;
        public double[] m_Bid;
        public double[] m_Last;
        public int[] m_AskVol;
        public int[] m_BidVol;
        public int[] m_LastVol;
        public double[] m_Change;
        public double[] m_ChangePercent;
        public double[] m_Open;
        public double[] m_High;
        public double[] m_Low;
        public double[] m_Prev;
        public bool[] m_RTTick;
        public int[] m_TotalVol;
        public DateTime[] m_LastTime;
        public DateTime[] m_LastTimeLocal;
        public int[] m_OpenInt;
        public int[] m_SubscrType;
        public int[] m_Interval;

        public int[] m_UpVol;
        public int[] m_DownVol;
        public int[] m_UpTicks;
        public int[] m_DownTicks;
    };

    /// <summary>
    /// Because this is a struct, reading it out of a Hashtable produces a copy.
    /// </summary>
    public struct OECRTData
    {
        public int m_ContractID;
        public double m_Ask;
        public double m_Bid;
        public double m_Last;
        public int m_AskVol;
        public int m_BidVol;
        public int m_LastVol;
        public double m_Change;
        public double m_ChangePercent;
        public double m_Open;
        public double m_High;
        public double m_Low;
        public double m_Prev;
        public bool m_RTTick;
        public int m_TotalVol;
        public DateTime m_LastTime;
        public DateTime m_LastTimeLocal;
        public int m_OpenInt;
        public int m_SubscrType;
        public int m_Interval;

        public int m_UpVol;
        public int m_DownVol;
        public int m_UpTicks;
        public int m_DownTicks;
    };

	/// <summary>
	/// GetSubscrKey puts these names into subscription keys as text, so renaming a member changes
	/// the keys.
	/// </summary>
	public enum TORLAFENSubscrType { SubscrType_Invalid = -1, SubscrType_Unknown = 0, SubscrType_Status = 1, SubscrType_Minute = 2, SubscrType_Intraday = 3, SubscrType_DailyDefault = 4, SubscrType_DailyAdjusted = 5, SubscrType_Tick = 6, SubscrType_DailyUnadjusted = 7, SubscrType_DOM = 8 };

    /// <summary>
    /// Subscribe and Unsubscribe use m_Contract, m_SubscrType and m_Interv to build subscription
    /// keys.
    /// </summary>
    public struct TORLAFENDataInfo
    {
        public string m_Contract;
        public TORLAFENSubscrType m_SubscrType;
        public int m_Interv;
        public DateTime m_From;
        public DateTime m_Till;
    };

    public struct TORLAFENContractData
    {
        public string m_Symbol;
        public string m_BaseSymbol;
        public int m_ID;
        public TORLAFENContractType m_Type;
        public string m_Description;
        public DateTime m_ContrMonth;
        public double m_PriceScale;
        public string m_Currency;
        public string m_Exchange;
        public string m_ExpMonth;
        public int m_MinHistory;
        public double m_MinTick;
        public string m_UnderlContract;
        public bool m_bIsSpreadSymbol;
        public double m_TickSize;
        public bool m_Adjusted;
    };

	public struct OECDOMPrice
	{
		public double m_Ask;
		public int m_AskVol;
		public double m_Bid;
		public int m_BidVol;
	};

    /// <summary>
    /// m_DOMPrices holds the depth price levels, and m_DOMSize is kept beside it as a separate
    /// field.
    /// </summary>
    public struct OECDOMPricesArr
    {
        public OECDOMPrice[] m_DOMPrices;
        public int m_DOMSize;
        public bool m_DOMUpdated;

        public bool m_UpdatedFill;
    };

	public struct TORLAFENBar
	{
		public double m_Open;
		public double m_High;
		public double m_Low;
		public double m_Close;
		public int m_Volume;
		public int m_OpenInt;
		public DateTime m_Time;
	};
}
