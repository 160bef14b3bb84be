/*
 * Holds text constants for a component-based program: GUID strings, named with CLSID, IID, UUID or
 * GUID prefixes or suffixes, plus four ProgID strings. The class has no methods or state, and
 * every member is a public const string, so callers read the values directly. The C# compiler
 * copies each value into any assembly that references it. Most GUIDs are written bare in
 * 8-4-4-4-12 hex form; two carry surrounding braces.
 */
namespace IxteTo.GuidsDefinitions
{
    /// <summary>
    /// used to define GUIDS for all managed classes, e.g. COM-based classes (use GUIDGEN.exe to get GUIDs)
    /// </summary>
    public static class GUIDS
    {
        /// <summary>
        /// Values in this group are bare GUID text without braces. System.Guid parsing accepts this
        /// form just as it accepts the braced one, so either form yields the same Guid when parsed.
        /// </summary>
        public const string CLSID_DEFINE_TTPluginPlugin = "c1985515-90ae-427c-a490-ec7fbcb81fe1";
        public const string CLSID_DEFINE_TTPlugin = "64707fe3-6366-4879-be6a-193c2875fcc0";

        /// <summary>
        /// These are constants rather than static readonly fields. Editing a value here has no
        /// effect on an assembly already built against it until that assembly is recompiled.
        /// </summary>
        public const string CLSID_DEFINE_PropWindow = "2ccfe909-e8fd-4d18-86ac-a4bbfb078fba";
        public const string CLSID_DEFINE_ConnectionParams = "29587192-008e-49bd-aa41-67c01ecc2469";
        public const string CLSID_DEFINE_AdditionalParams = "f1d70ab0-cb27-404a-ad95-bf9cdc4ab62e";
        /// <summary>
        /// class TTService
        /// </summary>
        public const string CLSID_TTServer = "{f5229ee4-e68b-4220-8f8e-50197a1580bc}";

        /// <summary>
        /// server host interface
        /// </summary>
        public const string UUID_ITTServerHost = "9cb9fcea-ff00-4bb1-84aa-0002a6a2a597";

        /// <summary>
        /// Server host coclass
        /// </summary>
        public const string UUID_CTTServerHost = "b8c1de00-24cd-4e79-bee0-150c46c716fb";

        /// <summary>
        /// Each value must stay unique across the class. Reusing a GUID would give two names the
        /// same identity, and anything keyed on the string could no longer tell them apart.
        /// </summary>
        public const string CLSID_DEFINE_CMCDlgInitializer = "a8e6b25d-74a2-439e-a183-580cc17fb175";
        public const string CLSID_DEFINE_CDrawingList = "34fbe2f0-babc-40d3-8dc0-cbaeed04d7c0";
        public const string CLSID_DEFINE_CMCFormatSymbol_Settings = "fa55c260-d4c9-435f-a7e3-abf01ea2551a";
        public const string CLSID_DEFINE_CMCFormatSymbol_Style = "d8bbbcf4-17b0-42ef-a9f0-5a69ece09245";
        public const string CLSID_DEFINE_CMCFormatSymbol_Symbol = "b68e1653-0933-4577-8469-e99d8248a819";

        /// <summary>
        /// A new entry needs a freshly generated GUID, not an edited copy of a neighbour. A value
        /// altered by one digit is still a valid GUID, so nothing would signal a collision.
        /// </summary>
        public const string CLSID_DEFINE_CMCBackgroundProperty = "d3ca70e6-c9f7-48c5-801e-14f46534802c";
        public const string CLSID_DEFINE_CMCDividerProperty = "af9ddee5-dcad-4591-85ba-4d7ecfaf16fb";
        public const string CLSID_DEFINE_CMCPriceScaleProperty = "414681a5-2f94-4ebb-af49-fb62db5b13a3";
        public const string CLSID_DEFINE_CMCStatusLineProperty = "a33d8529-c0c1-4b6d-93e5-42df259159c7";
        public const string CLSID_DEFINE_CMCTimeScaleProperty = "e724e037-61de-4a26-a93f-50c35c41b832";
        public const string CLSID_DEFINE_CMCVolumeScaleProperty = "376014b6-2d92-436b-94b6-15aeec4516d9";

        /// <summary>
        /// The FormatShape group shares the prefix CLSID_DEFINE_CMCFormatShape_ followed by a
        /// suffix. Each suffix maps to its own distinct value, so a new suffix needs a new GUID.
        /// </summary>
        public const string CLSID_DEFINE_CMCFormatShape_ArcData = "44f7bde1-8632-4b1a-9989-882aa7ec8109";
        public const string CLSID_DEFINE_CMCFormatShape_ArrowStyle = "6288a5a6-f066-4e47-a41f-17f25f4bf8c8";
        public const string CLSID_DEFINE_CMCFormatShape_EquidistantChannelProperties = "df7600f7-3a01-4ddc-af7a-81ddee0f70c6";
        public const string CLSID_DEFINE_CMCFormatShape_FibTimeLinesData = "acc4431b-f224-4685-bec3-80231b54cf7d";
        public const string CLSID_DEFINE_CMCFormatShape_FibTrendPriceExtLinesData = "031b0a1c-2179-44f4-9db8-ecf6a42a8f3d";
        public const string CLSID_DEFINE_CMCFormatShape_GannFanProperties = "1b99b390-ff6f-4da2-8f46-3c3364c49922";
        public const string CLSID_DEFINE_CMCFormatShape_HorzProperties = "b9a840fc-3257-426d-b720-7fb3d879daf6";
        public const string CLSID_DEFINE_CMCFormatShape_Label = "d13cb128-cc3c-482b-92b8-b5d89479a2c2";
        public const string CLSID_DEFINE_CMCFormatShape_Properties = "286368bf-b8e1-479d-a820-8d6d3802cbeb";
        public const string CLSID_DEFINE_CMCFormatShape_RectStyle = "bf3ea0b3-4da1-4dcf-acbb-e3060f71a639";
        public const string CLSID_DEFINE_CMCFormatShape_RegressionChannelProperties = "55fcff8a-bec8-4ed5-8f19-c635fcde8091";
        public const string CLSID_DEFINE_CMCFormatShape_SpeedRArcsData = "eedee43f-2ac5-4ec5-bdc9-95cf798fdc02";
        public const string CLSID_DEFINE_CMCFormatShape_SpeedRFanData = "f5b9dde9-2ff7-4979-8578-86b2e0b26ad6";
        public const string CLSID_DEFINE_CMCFormatShape_Style = "58842b6b-3e62-46aa-b929-09b4e72a20a4";
        public const string CLSID_DEFINE_CMCFormatShape_Text = "b9195d11-e83e-4acb-9426-1fff528afe93";
        public const string CLSID_DEFINE_CMCFormatShape_TrendLineProperties = "b4a035db-b1a6-4ac4-938b-d316f19e18d4";
        public const string CLSID_DEFINE_CMCFormatShape_VertProperties = "66cc0e01-59d0-4cd4-83a4-8f75d2f6b6e8";
        public const string CLSID_DEFINE_CRetracementCalc = "7c686e21-4892-4b97-b2f6-77207dc4abde";
        public const string CLSID_DEFINE_CMCFormat_Scaling = "38d95cc2-4688-44f3-92e4-9397ced8607b";

        /// <summary>
        /// The StudyList names share one stem and differ only after the underscore. As plain
        /// strings, one mistyped suffix at a call site compiles but resolves to a different
        /// identity.
        /// </summary>
        public const string CLSID_DEFINE_CIndicatorProperties = "ed421953-4c66-478a-a832-04c5ecab9194";
        public const string CLSID_DEFINE_CIndicatorStyles = "00bdb2b8-1339-4693-85e0-fa5d39c7a1a5";
        public const string CLSID_DEFINE_CStudyList_Indicator = "a78a6a70-9b6f-4caa-8107-4b2c1ed0cf78";
        public const string CLSID_DEFINE_CStudyList_ShowMe = "3350c251-3de8-45c1-9146-3c260ce29ae2";
        public const string CLSID_DEFINE_CStudyList_PaintBar = "d8a0386b-f03f-4d3f-b7d4-bd0bb30174bf";
        public const string CLSID_DEFINE_CStudyList_Signal = "1b30d032-5de2-4a82-adef-9553109efca1";
        public const string CLSID_DEFINE_CStudyList_Addons = "3e7d6f0a-2c13-4f22-bd4c-962d557a5aa7";
        public const string CLSID_DEFINE_CMCFormatVolumeProperty = "ddd21418-c5b3-4674-b3d6-4d27e2c03f63";
        public const string CLSID_DEFINE_CMCFormatVolumePropertySymbol = "a30e41be-bf33-4428-b45c-d333ea4fceec";

		public const string CLSID_DEFINE_CInputPage = "a6839741-0879-4ece-a137-c0f3562b59cd";
		public const string CLSID_DEFINE_CEntrySignalStylePage = "b6c284b2-9fe5-41f0-b85b-09680668c051";
		public const string CLSID_DEFINE_CExitSignalStylePage = "28e2e961-dd00-4305-95ca-c50634ccfe12";
		public const string CLSID_DEFINE_CMTHistOrdersStylePage = "a773a3cc-0ced-4707-84b5-939bbc2a2b9b";
		public const string CLSID_DEFINE_CMTCommonSettingsPage = "3ffa8e2e-710c-424e-a3bb-be7762fb0966";
        public const string CLSID_DEFINE_CMTAOnPStylePage = "8df6bdfb-91e2-4701-ae7a-375a2bc8cd6c";

        public const string CLSID_DEFINE_CSymbolList = "91864f9d-ced0-438b-b7e1-4d90f6216d87";
        public const string CLSID_DEFINE_CSignalList = "a3a4d515-19f3-43d4-83e8-651a2c6e6dfb";
        public const string CLSID_DEFINE_CStudiesList = "7e736686-90d8-4e90-83bd-476c95012ff5";
        public const string CLSID_DEFINE_COrderSeries = "defc3fcb-a14e-47b5-9ff2-d6c733c403b2";
        public const string CLSID_DEFINE_CStrategyPropertyPage = "610e19f1-a889-4ae6-9203-b5ef5c4425be";
        public const string CLSID_DEFINE_CBackTestingPropertyPage = "37740aa9-99eb-4e2f-911c-922c55437397";
        public const string CLSID_DEFINE_CAlertPage = "cacfd42e-3c37-4dea-8005-6e921ddd35a3";
		public const string CLSID_DEFINE_CBarsBeforeAlertPage = "1908f697-3de5-4ee4-8208-aa7f2833b841";
        public const string CLSID_DEFINE_CStudyTemplateManagerDialog = "38f3ba7f-c1e0-4b4b-a655-4e5e12547dfc"; 
        public const string CLSID_DEFINE_COptimizeProperties = "8f5523b8-9192-44bc-b6bf-d1a15802b28a";
        public const string CLSID_DEFINE_COptimizationProgress = "f5638ebe-962f-4d30-b87d-c70eba9f3ebb";
        public const string CLSID_DEFINE_COptimizationAlgorithms = "0204d4ac-c723-4d98-909d-7a41543aa602";
        public const string CLSID_DEFINE_COptimizationCriteria = "a08bc57c-0521-4d7d-a703-d20ecddd2023";
		public const string CLSID_DEFINE_COptimizerGAProperties = "0269f3f0-80a1-4751-bcbe-ae3b30d3f40d";

        public const string CLSID_DEFINE_CIntefaceToDlgCLSIDTranslator = "00a87faa-abb3-48a2-a450-afba5b637dc0";
		
		public const string CLSID_DEFINE_CTWSSettings = "7c9ce33a-f60e-40e1-a226-767d54437f68";

		/// <summary>
		/// Version-independent ProgID. By COM convention it omits the version number, so it equals
		/// the versioned ProgID on the next line without its trailing .1.
		/// </summary>
		public const string VI_PROGID_DEFINE_CTWSSettings = "TorleLio.CTWSSettings";
		/// <summary>
		/// Versioned ProgID. The two strings change together: by COM convention the
		/// version-independent name refers to the current versioned one, so bumping to .2 means
		/// updating the pair consistently.
		/// </summary>
		public const string PROGID_DEFINE_CTWSSettings = "TorleLio.CTWSSettings.1";	

		public const string CLSID_DEFINE_CTradingSettings = "9d5e70e9-12bb-4962-8fbf-f05165862dfb";

		/// <summary>
		/// This pair follows the same pattern as above. The class part of the text is
		/// TradingSettings, not CTradingSettings as the constant name suggests, whereas the
		/// CTWSSettings ProgIDs keep the C. The ProgID text therefore cannot be derived from the
		/// identifier.
		/// </summary>
		public const string VI_PROGID_DEFINE_CTradingSettings = "TorleLio.TradingSettings";
		public const string PROGID_DEFINE_CTradingSettings = "TorleLio.TradingSettings.1";

        public const string CLSID_DEFINE_ShowAssignInitialMPatBroker = "df2fde55-8f29-4af1-b757-fe5de23c8981";

		public const string CLSID_DEFINE_CCalculationPage = "065051c2-bba2-4111-a6f1-be0d54a39a5a";

		public const string CLSID_DEFINE_CSignalConnectLinePage = "fba7c4d7-6637-4ba9-b538-d2c8e388ce0e";

		public const string CLSID_DEFINE_CExportDataToFileDialog = "011141aa-fa39-4c41-b063-d67f75b9c1b4";
        
		public const string CLSID_DEFINE_CInsertStudyDialog = "9193c2d4-ce4f-404a-9fdc-c147b065ad18";

		/// <summary>
		/// From here on, prefix forms (IID_DEFINE_, UUID_DEFINE_) mix with suffix forms (_CLSID,
		/// _UUID, _GUID). A search for one naming pattern alone will miss entries.
		/// </summary>
		public const string IID_DEFINE_IBrokerSettings = "29f8e8c0-939b-4fd2-b314-b03e80ad4370";

		// IResolveDlg interface
		public const string IResolveDlg_UUID       = "00ab4844-0286-445d-a075-4d92103d854b";

		// CComCalcStrategyDialog
		public const string CComCalcStrategyDialog_CLSID = "ed6eb7ce-9545-40ed-9f99-bcb41713c41a";

		// CComOptimizeStrategyDialog
		public const string CComOptimizeStrategyDialog_CLSID = "95e97816-35cf-482c-ada3-bd003ea15c93";

		// IShowOptResults interface
		public const string IID_DEFINE_IShowOptResults = "90a7285c-c8d0-4380-b5d7-6a5f9b173962";

		// CComShowOptResultsDlg
		public const string CComShowOptReportDlg_CLSID      = "3727d1a0-7695-4e7c-828a-937408461fbb";

		// IWaitForLIBCompleteDlg
		public const string IWaitForLIBCompleteDlg_UUID    = "fbd161a5-8b21-4dea-84aa-afe18d721b55";
		/// <summary>
		/// Pairs with the interface value just above. The I-named entry and the C-named entry hold
		/// two different GUIDs, so neither can stand in for the other.
		/// </summary>
		public const string CWaitForLIBCompleteDlg_CLSID   = "31c8f3c1-c4a5-4bcd-b9d9-164d732635f4";

		/// <summary>
		/// Related entries are spread through the class: this dialog's I-named counterpart appears
		/// much further down as IManageProfilesDlg_GUID. Check the whole class before adding a
		/// value for an existing name.
		/// </summary>
		public const string CManageProfilesDlg_CLSID           = "a44998a1-8d6a-40be-881e-7e984faa976f";
		public const string CDisconnectProfileWarnDlg_CLSID    = "5db2b5f3-100d-43f7-b205-f922b0d69221";

		public const string CTradeBarLookupDlg_CLSID        = "f8f20578-09c8-4b94-b518-44c9eb6a863b";
		public const string CTradeBarLookupWithDFDlg_CLSID  = "0f407be8-1831-431e-8dca-9d9251afad52";

		public const string COutOfMemoryDlg_CLSID           = "7185b879-1314-45d9-9d8f-afff9c8e98a3";

		/// <summary>
		/// UUID_DEFINE_ covers both I-prefixed names and, further down, MTCommonSettingsCoClass.
		/// The prefix alone therefore does not distinguish interface from class entries.
		/// </summary>
		public const string UUID_DEFINE_IMTCommonSettings		= "540721b0-c4a3-412a-ae70-0c9ab05a5b6f";
		public const string UUID_DEFINE_ISignalStyle			= "12190926-8d7a-4fed-89e9-c49b01c90d72";
		public const string UUID_DEFINE_IMTSettingsContainer	= "d2c46d8d-ec0f-4744-b8a4-eb3314bc1f87";
		public const string UUID_DEFINE_IMTPositionsStyle		= "b812db42-fc7d-4e5f-8e7a-b22e96e5ec2e";
		public const string UUID_DEFINE_ILineAttributes			= "31404a04-4f6f-43ce-af31-bb8ba0cf3a2c";
		public const string UUID_DEFINE_MTCommonSettingsCoClass = "aca754df-6ca4-4d8d-bea1-36aaf9cf11a5";
        public const string UUID_DEFINE_IMTActiveOrdersStyle    = "7686fafc-35c8-4a1b-9c0f-2950818121f0";

		/// <summary>
		/// The orders confirmator entries use UUID_DEFINE_ for the I-name and CLSID_DEFINE_ for the
		/// class name. The same split repeats for the quantity calculator just below.
		/// </summary>
		public const string UUID_DEFINE_IMTOrdersConfirmator	= "20447c30-d1e3-4882-a0e2-67ba92494a51";
		public const string CLSID_DEFINE_MTOrdersConfirmator	= "55a68e11-4447-4a80-9dcf-1473a546e07a";

		public const string UUID_DEFINE_IQtyCalculatorWnd    = "b31b3f66-9b3d-4c70-94b2-d8314fd2126d";
		public const string CLSID_DEFINE_CQtyCalculatorWnd   = "568b74b5-a3f3-43b9-9a9a-e418a3ce93aa";

		public const string IManageProfilesDlg_GUID          = "6f0f2fdd-ea79-4983-b618-dc63fc32f7c0";
		public const string UUID_DEFINE_IMTSettingsListener  = "535e5bbc-39e8-4066-9885-68615273a605";

		/// <summary>
		/// These I-named values pair with CDisconnectProfileWarnDlg_CLSID and COutOfMemoryDlg_CLSID
		/// defined earlier, each pair holding two distinct GUIDs.
		/// </summary>
		public const string IDisconnectProfileWarnDlg_GUID   = "315cf2cf-4c91-4509-8496-9b1f742b477a";
		public const string IOutOfMemoryDlg_GUID             = "c8c1b133-2472-43c5-ba0e-c508c47c4b82";

		/// <summary>
		/// These two names differ only by the leading I, yet hold different values. Swapping them
		/// at a call site compiles without error, because both are plain strings.
		/// </summary>
		public  const string UUID_DEFINE_MTActiveOrdersAndPositionsSettings = "145b64c2-f958-4e28-9080-564009660922";
		public  const string UUID_DEFINE_IMTActiveOrdersAndPositionsSettings= "82b3c185-5163-45ef-bb92-6d047b876dcd";

		public const string UUID_DEFINE_ExpertCommentaryWnd = "36ba8d1c-3bbb-4c6b-8dcf-95aab97f58fd";

		public const string UUID_DEFINE_IInsertStudyDlg = "9349fb30-25d8-4b2c-9423-f67eda25ed81";
		public const string CLSID_DEFINE_GoToBarDlg	    = "697f16d7-8c44-4101-a258-7e1994b787f7";
		public const string CLSID_DEFINE_RemoveTechConfirm = "9d2d8435-de31-49f3-a784-a128187e26dc";
		
		/// <summary>
		/// The parametrizer's class and interface entries use two further name forms: a
		/// CLSID_DEFINE_ prefix and a _GUID suffix.
		/// </summary>
		public const string CLSID_DEFINE_PSParametrizer = "03d8f9e0-c8d2-4712-93c7-2233ecaccffd";
		public const string IPSParametrizer_GUID        = "9715077e-ec75-4006-8b03-c04ddf473d11";

		public const string CLSID_DEFINE_CLocalEmailSettingsDlg = "fd1794a2-2b35-4e3d-84a6-91220df7908a";
		/// <summary>
		/// Unlike its neighbour, this value is wrapped in braces. Guid parsing treats both forms
		/// alike, but an ordinal string comparison against the bare form of the same GUID would not
		/// match, so compare parsed Guid values when mixing entries.
		/// </summary>
		public const string CLSID_DEFINE_CCustomLocalEmailSettingsDlg = "{a812e02b-99da-4420-9c5c-af0bdb65b1bd}";
    }
}
