/*
 * Groups GUID-format string constants with three small data holders for orders and symbols.
 * SAXO_UIDS has only constants, so callers read them without creating an instance. CIntOrderInfo
 * tracks completion and cancellation for one order keyed by a 64-bit id. SOrderInfo pairs a
 * contract string with its order parameters, and SymbolSpecSettings bundles four per-symbol
 * settings. None of these types calls another or shares state: constructors fill them and callers
 * read them.
 */
using System;

/// <summary>
/// Every member is a const string, so each value is fixed at compile time and inlined into
/// referencing code; changing one requires rebuilding code in other assemblies that uses it.
/// </summary>
class SAXO_UIDS
{
    //TypeLibrary
    public const string UUID_DEFINE_TypeLib = "dfb5d1d4-aedf-42c1-9864-339b5a1373c8";

    //SAXO
    public const string UUID_DEFINE_SAXODOMData = "370ad21f-defc-4cbb-b233-bb06211cfa45";

    public const string UUID_DEFINE_SAXOOrderType = "5eac990b-f82d-450d-a6d1-263ed9d91ccc";
    public const string UUID_DEFINE_SAXOOrderState = "16cc391f-a5a1-4b2c-9acc-4b4a99e047c6";
    public const string UUID_DEFINE_SAXOOrderTIF = "a021d222-6524-4c23-ab08-cf9bc5281238";
    public const string UUID_DEFINE_SAXOOrderAddParams = "3acdf603-c29e-475e-a13a-a07f45b0f291";
    public const string UUID_DEFINE_SAXOOrderParams = "b0582dd5-c51b-4aec-89d6-fb82e5aad751";
    public const string UUID_DEFINE_SAXOOrderBaseData = "a9081abe-736d-4af0-a77f-2d939f68fc77";

    public const string UUID_DEFINE_SAXOOrderCollType = "d59453e5-dc28-4b5e-a650-ea5d2bf1e080";
    public const string UUID_DEFINE_SAXOOrderCollParams = "57b7daf1-f0f0-454b-ac12-e45e608e5e57";

    public const string UUID_DEFINE_SAXOConnectParams = "aa6c8ed2-c1a0-4b53-9d90-6cf463612308";

    public const string UUID_DEFINE_SAXOHistoryType = "8b898cc2-97a9-4e8e-bf4a-0524ec42d241";
    public const string UUID_DEFINE_SAXOHistoryRequestParams = "f1efb72a-18e4-4b2a-a5a8-e48e7ee6a0d3";
    public const string UUID_DEFINE_SAXORTData = "cb30d55c-91c6-4c60-a2ea-0e04b600f18c";
    public const string UUID_DEFINE_SAXODataInfo = "1f70aa3e-687a-4df2-83d4-8dfb11f69175";

    public const string UUID_DEFINE_SAXOTickData = "c9af1c0d-e9af-4cfe-8fee-4f4771826a19";
    public const string UUID_DEFINE_SAXOTradeType = "e61af5fc-891f-4925-b8ae-5afc44e31b8a";

    public const string UUID_DEFINE_SAXOBarData = "d5bd2794-4293-4581-b1f4-1a567bff4a80";

    public const string UUID_DEFINE_SAXOContractType = "e21653c7-4cb0-4c41-874f-9979a46d8bd0";
    public const string UUID_DEFINE_SAXOContractData = "4e17eead-5f7f-489a-b451-770340f696d4";

    public const string UUID_DEFINE_SAXOSubscrType = "cfa24f2a-7acf-4531-8c7c-cc08e8cb75ad";

    public const string UUID_DEFINE_SAXOReplayType = "959054b2-a6ef-4924-bd62-1bcf137e8602";
    public const string UUID_DEFINE_SAXOOrderStateEvent = "e72e0f35-f348-4897-8c24-4ed71c6ebba2";
    public const string UUID_DEFINE_SAXOOrderFill = "50f192f8-52ac-40ed-99e0-0f9dc3324dfe";

    public const string UUID_DEFINE_SAXOOrderFilledEvent = "c9235494-05fe-4dfc-a38a-126d568ff9fd";
    public const string UUID_DEFINE_SAXOOrderConfirmedEvent = "1484e472-bc26-4dc8-a8db-0a0fd7cdcc25";

    public const string UUID_DEFINE_SAXOAvgPositionChangedEvent = "4c089f79-a0ae-48b2-b6c4-517502cc8f40";

    //API
    public const string UUID_DEFINE_API4Interface = "7e9f7a6d-fc4b-48a1-8d6c-936b1435d9ce";
    public const string UUID_DEFINE_API4Events = "22f76f38-e9d9-4ef6-8b87-882020076079";
    public const string CLSID_DEFINE_APIClass = "c008ef7b-db0f-4c4c-9af5-a4c80ca2c22a";
    public const string CLSID_DEFINE_API20Class = "7405664f-70ca-45a0-8351-6580aa302d9a";
}

namespace SAXO_API
{
    #region CIntOrderInfo class
    public class CIntOrderInfo
    {
        /// <summary>
        /// Marshaled as an 8-byte signed integer, matching the Int64 type when passed to unmanaged
        /// code.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I8)]
        public Int64 m_IntOrderID;				// internal id
        public Boolean m_CompleteStatus;			// true if order has been answered
        /// <summary>
        /// The constructor does not set this, so it stays at default(DateTime), which is
        /// DateTime.MinValue, until a caller assigns it.
        /// </summary>
        public DateTime m_CompleteTime;			// order completion time
        public Boolean m_Cancelled;				// order is canceled

        /// <summary>
        /// A new record always starts unanswered and not cancelled; the caller supplies only the
        /// id.
        /// </summary>
        public CIntOrderInfo(Int64 IntOrderID)
        {
            m_IntOrderID = IntOrderID;
            m_CompleteStatus = false;
            m_Cancelled = false;
        }
    }
    #endregion
    #region SOrderInfo struct
    /// <summary>
    /// As a struct, default(SOrderInfo) has a null contract, which IsInitailized reports as false.
    /// </summary>
    public struct SOrderInfo
    {
        public string m_strContract;
        public TORLAFENOrderParams m_OrderParams;			//Torlafen specific order

        /// <summary>
        /// Copies both fields; whether the order parameters end up shared depends on whether
        /// TORLAFENOrderParams is a reference or value type.
        /// </summary>
        public SOrderInfo(SOrderInfo oi)
        {
            m_strContract = oi.m_strContract;
            m_OrderParams = oi.m_OrderParams;
        }
        /// <summary>
        /// Creates fresh order parameters with their parameterless constructor, so this overload
        /// never leaves m_OrderParams at its default.
        /// </summary>
        public SOrderInfo(string sContract)
        {
            m_strContract = sContract;
            m_OrderParams = new TORLAFENOrderParams();
        }

        public SOrderInfo(string sContract, TORLAFENOrderParams OrderParams)
        {
            m_strContract = sContract;
            m_OrderParams = OrderParams;
        }

        /// <summary>
        /// Checks only the contract string, not the order parameters. For example, null gives
        /// false, "" gives false, and any string of length 1 or more, such as "X", gives true.
        /// </summary>
        public bool IsInitailized()
        {
            // The null check must come first, since reading Length on a null string throws.
            if (m_strContract == null)return false;
            if (m_strContract.Length <= 0)return false;

            return true;
        }
    }
    #endregion

    #region SymbolSpecSettings struct
    /// <summary>
    /// Its constructor assigns all four fields without validation, so a null or empty exchange or
    /// currency is stored as given.
    /// </summary>
    public struct SymbolSpecSettings
    {
         public string m_Exchange;
         public string m_Currency;
         public Int32  m_dailyAlignment;
         public Int32 m_alignmentTimezone;

         public SymbolSpecSettings(string Exchange, string Currency, Int32 dailyAlignment, Int32 alignmentTimezone)
        {
            m_Exchange = Exchange;
            m_Currency = Currency;
            m_dailyAlignment = dailyAlignment;
            m_alignmentTimezone = alignmentTimezone;
        }
    }
    #endregion
}
