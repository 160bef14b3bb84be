/*
 * Holds fixed string identifiers in the 36-character hyphenated GUID text form, grouped by #region
 * into interface IDs, class IDs, a server part and an automated-trading-on-price part. The class
 * is static and has no methods or state, so callers only read its members by name. Every member is
 * a const string, which the compiler copies into each referencing assembly at build time; a
 * changed value reaches another assembly only after that assembly is rebuilt. Being const also
 * lets these values appear as attribute arguments, where a static readonly field could not.
 */
namespace IxteTo.GuidsDefinitions
{
	// Example: "016f4cdc-b262-45ae-9c29-bd3e473a9ac5"

	/// <summary>
	/// Dictionary of guids, clsids and names of modules clsids.
	/// Just for better access to them.
	/// </summary>
    public static class GUIDS
    {
        #region Interfaces Guids
        // Trading Center
        public const string _DEFINE_ITradingCenter_UUID_ = "7469138b-3cc8-417a-adcf-868af320ef68";
        /// <summary>
        /// ITC_TradeInfo
        /// </summary>
        public const string _DEFINE_ITC_TradeInfo_UUID_ = "f0775f45-1552-490e-bf27-102672a77dc0";
        /// <summary>
        /// Shares the OrderS stem with _DEFINE_ITC_OrderS_CLSID_ further down, but the two strings
        /// differ, so using the UUID where the CLSID is expected yields a different identifier
        /// rather than a compile error.
        /// </summary>
        public const string _DEFINE_ITC_OrderS_UUID_ = "161e505c-52cd-469e-b290-48b9514817b4";
        /// <summary>
        /// Singular Order and plural OrderS are separate constants with different values; a
        /// one-letter slip in the name silently selects the other one.
        /// </summary>
        public const string _DEFINE_ITC_Order_UUID_ = "ffea643a-56dd-4b33-a713-cc6303c3f4fe";
        public const string _DEFINE_ITC_StrategyOrder_UUID_ = "d207174b-a685-4807-8f77-c9e07bca83e0";
        //Strategy info
        public const string _DEFINE_ITC_StrategyInfo_UUID_ = "3ccaac16-f694-42b1-98b9-2b0922141bb7";
        public const string _DEFINE_ITC_Position_UUID_ = "1a2f7c38-50c5-41e0-bb5b-ad1a430a76b2";
        /// <summary>
        /// OpenPositionS has a matching CLSID further down with a different value, the same UUID
        /// and CLSID pairing as OrderS.
        /// </summary>
        public const string _DEFINE_ITC_OpenPositionS_UUID_ = "1d107a27-258f-47e6-8f7c-bd9cddfa5012";
        //Changes listeners
        public const string _DEFINE_ITC_ListItemsChanged_UUID_ = "bd2085e0-1eb4-4589-888e-93a96c7012c0";
        /// <summary>
        /// Log has its own CLSID and a separate LogList CLSID below, and the LogItem interface ID
        /// follows a few lines down; all of them are distinct strings.
        /// </summary>
        public const string _DEFINE_ITC_Log_UUID_ = "d7afeb22-b0b7-4383-852f-c32b5cd99bb8";
        /// <summary>
        /// ItemsChanged here and ListItemsChanged above are distinct constants with different
        /// values, so pick by the exact name.
        /// </summary>
        public const string _DEFINE_ITC_ItemsChanged_UUID_ = "4e40eae6-6529-452a-b940-877a26debd63";
        public const string _DEFINE_ITC_TradeManagement_UUID_ = "510ea3e5-ba1d-42e3-a1e4-df0872629ea4";
        /// <summary>
        /// Данный интерфейс реализуется элементом списка лога 
        /// и предоставляет информацию необходимую дл
        /// подсвечивания в зависмости от типа записи тв тд
        /// </summary>
        public const string _DEFINE_ITC_LogItem_UUID_ = "638173fd-e6f1-431e-bb68-131681ee5aec";

        // Base Interfaces
        /// <summary>
        /// Objects that implements this can be cleared
        /// </summary>
        public const string _DEFINE_ITC_Clearable_UUID_ = "9a8eb4d7-01eb-4ff6-b82b-39a02868edd2";
        /// <summary>
        /// objects that implements this can be serialized to XML
        /// </summary>
        public const string _DEFINE_ITC_Serializable_UUID_ = "b33209f6-c325-480a-a5f8-a5b03c433bb4";
        // filtering (IList realization)
        /// <summary>
        /// Содержимое для ListLikeFilter'а
        /// </summary>
        public const string _DEFINE_ITC_ListLikeFilterContent_UUID_ = "809f19a5-aa77-464b-991d-c4bd9c8918fe";
        /// <summary>
        /// Основа для фильтра типизированного списка
        /// </summary>
        public const string _DEFINE_ITC_ListLikeFilter_UUID_ = "f070f8f6-9073-4b98-a03c-ec07239322e8";
        /// <summary>
        /// Фильтр для отсечения по датам
        /// </summary>
        public const string _DEFINE_ITC_DateIntervalFilter_UUID_ = "1a1504ce-5ac2-40b7-8045-1cd3c6fa9697";
        /// <summary>
        /// Фильтр для отсечения по датам
        /// </summary>
        public const string _DEFINE_ITC_DateIntervalFilter2_UUID_ = "76826361-cfe3-4d49-81fa-06cff4e52a2d";
        /// <summary>
        /// фильтр для лога
        /// </summary>
        public const string _DEFINE_ITC_LogFilter_UUID_ = "30b1c3ce-3bad-4736-89ac-1af9af107fda";
        /// <summary>
        /// фильтр для заявок
        /// </summary>
        public const string _DEFINE_ITC_OrderSFilter_UUID_ = "9ddca542-c7d3-4bfb-b31b-9d4df024822c";
        /// <summary>
        /// фильтр для позиций
        /// </summary>
        public const string _DEFINE_ITC_PositionsFilter_UUID_ = "74615fd6-c886-4524-9915-ff999097c215";
        #endregion
        /// <summary>
        /// CLSID_ATCenterProxy
        /// </summary>
        #region CLSIDs
        public const string _DEFINE_ATCenterProxy_CLSID_ = "55292902-233f-493b-be58-3fcde78f43f3";
        /// <summary>
        /// Each value here is 36 characters: 32 hex digits in 8-4-4-4-12 groups joined by four
        /// hyphens, with no braces.
        /// </summary>
        public const string _DEFINE_ITC_Log_CLSID_ = "fc249433-ecd6-4e40-beff-68e39dc305c8";
        public const string _DEFINE_ITC_OrderS_CLSID_ = "1d926148-4a6a-4fb7-b79d-0fca27d11aa3";
        public const string _DEFINE_ITC_OpenPositionS_CLSID_ = "00a1f346-8b27-42c0-a56f-44d3d5d7901d";
        public const string _DEFINE_ITC_LogList_CLSID_ = "bfb959e6-8181-4a5d-ba9a-7de9c9b912dc";
        public const string _DEFINE_ITC_OrderList_CLSID_ = "c642afed-05b6-4ceb-894b-7dc2f429e869";
        public const string _DEFINE_ITC_OpenPositionList_CLSID_ = "1dab0419-cbaf-4d89-acfa-60661320f3f5";
        // filtering (IList realization)
        public const string _DEFINE_ITC_ListLikeStringFilter_CLSID_ = "f9d9d670-0bac-417f-97f7-c915cea9980e";
        public const string _DEFINE_ITC_ListLikeIntFilter_CLSID_ = "4fbd3974-9e05-4f86-abb0-a2a87b65ad8d";
        public const string _DEFINE_ITC_ListLikeMaskFilter_CLSID_ = "ea118cb1-98f9-413d-bfc6-a1d4f3ca37e6";
        /// <summary>
        /// Unlike its neighbours, this value is wrapped in braces, making it 38 characters. A plain
        /// string comparison between the braced and unbraced text of the same GUID would fail,
        /// while Guid.Parse accepts both forms. Only the three *_MODULE_CLSID_ constants in this
        /// class use braces.
        /// </summary>
        public const string _DEFINE_ATCenterProxy_MODULE_CLSID_ = "{4034b83e-981c-4e88-a923-83a66c53e95e}";

        // Account
        public const string _DEFINE_ITC_AccountItem_UUID_ = "b750f8e3-baae-47d7-a098-f72e67dbbaaf";
        /// <summary>
        /// AccountList is defined both as an interface UUID and, on the next line, as a CLSID with
        /// a different value. The pair sits inside the CLSIDs region even though the UUID is an
        /// interface ID.
        /// </summary>
        public const string _DEFINE_ITC_AccountList_UUID_ = "fd80fe67-0019-4e51-b475-0b38fcb7b4af";
        public const string _DEFINE_ITC_AccountList_CLSID_ = "57015671-a408-4a34-941d-e79557eee71c";
        public const string _DEFINE_ITC_ItemContent_UUID_ = "0c7abd54-82eb-48c0-a392-a3c39ba3ca4a";
        // Manual trading
        public const string _DEFINE_ITC_ManualTrading_UUID_ = "8b7d0001-dcd5-4b89-aa1c-32e116c36da2";
        /// <summary>
        /// This constant and the next two have neither a _UUID_ nor a _CLSID_ suffix, so a search
        /// for either suffix skips them.
        /// </summary>
        public const string _DEFINE_ITC_TradingProfile = "93bc1531-a4f6-4649-a51c-02ca3188da12";
        public const string _DEFINE_ITC_TradingProfileDataChange = "5f79b01b-82d6-41ef-8c45-d4603a5d9946";
        public const string _DEFINE_ITC_TradingProfileS = "c35fa75b-de3f-46e0-a3a9-b3870e701f4d";
        public const string _DEFINE_ITC_TradingInfoContext_UUID_ = "93c4f037-1a04-4114-85e2-481b2040c569";

        //ATM Tradin
        public const string _DEFINE_ITC_ATMTrading_UUID_ = "a7936326-d01a-4e46-b243-3e02544d12cf";
        /// <summary>
        /// Like the trading profile entries above, this name has no suffix, while its neighbours in
        /// the group do.
        /// </summary>
        public const string _DEFINE_ITC_ATMTradingDataChange = "458f4807-1a09-42e0-869d-a5348b2ec79c";
        public const string _DEFINE_ITC_ATMTradingContext_UUID_ = "e819eced-dd3c-4d35-b73a-76f35ee4a710";

        public const string _DEFINE_ITC_PauseAAState_UUID_ = "e7b90f0a-99c2-4b0c-b32d-2dd718ef1b77";

        //Manual Trading Info
        public const string _DEFINE_ITC_ManualTradingInfoA_UUID_ = "929c9183-6d01-4e86-90eb-9018525b51bb";
        public const string _DEFINE_ITC_ManualTradingInfoH_UUID_ = "676592a1-64ab-42de-9872-e09ad2dee71e";
        public const string _DEFINE_ITC_PositionH_UUID_ = "fec88640-be63-414e-bc17-f6c5ccbc575b";
        /// <summary>
        /// ManualTradingInfo, ManualTradingInfoA and ManualTradingInfoH are three separate values;
        /// the A and H endings are part of the names and change the identifier.
        /// </summary>
        public const string _DEFINE_ITC_ManualTradingInfo_UUID_ = "80d445ab-507b-487c-9e46-c0fa92efa5a5";

        //Commands
        public const string _DEFINE_ITC_CommandsFactory_UUID_ = "fbce2a69-4c7e-46f1-9367-7de529e84ef3";
        public const string _DEFINE_ITC_Command_UUID_ = "9d88820e-167f-4b00-a2e1-088ec4d8efba";
        public const string _DEFINE_ITC_CommandChanged_UUID_ = "4527f842-d102-4d51-8a16-a7aa0c093e33";
        /// <summary>
        /// The command-specific IDs sit beside the generic Command ID above, and each one is a
        /// distinct string.
        /// </summary>
        public const string _DEFINE_ITC_OrderPriceModifyCommand_UUID_ = "20e2ea07-307d-46d2-b8dc-4c1df57015fe";
        public const string _DEFINE_ITC_AttachATMStrategyCommand_UUID_ = "74ef80f4-7e7d-4016-b0a3-3979eb639c87";

        //ATM
        public const string _DEFINE_ITC_ATMStrategyItem_GUID_ = "934c3011-898c-474f-8df0-bcfede33a99e";
        /// <summary>
        /// The ATM group uses a _GUID_ suffix instead of _UUID_. The exceptions are
        /// _DEFINE_ITC_ActiveATMsList_UUID_ and its CLSID, so a lookup by suffix has to cover all
        /// three spellings.
        /// </summary>
        public const string _DEFINE_ITC_ATMStrategiesList_GUID_ = "b6b0de08-334e-4341-8616-86f69ac60a21";
        public const string _DEFINE_ITC_ATMStrategiesStorage_GUID_ = "ed917e9d-29b4-4298-a157-9249a898486f";
        public const string _DEFINE_ITC_ATMStrategyContext_GUID_ = "d572c1e4-7167-4868-a82f-4895394fbf3a";
        public const string _DEFINE_ITC_ATMActiveStrategy_GUID_ = "4a5e4fb3-5b70-4d5e-8a11-478c39e0de6c";
        public const string _DEFINE_ITC_ATM_Level_GUID_ = "6d82880d-42bb-429c-96fd-a1520c8ce886";
        /// <summary>
        /// Level and Level2 are separate constants with different values. DateIntervalFilter and
        /// DateIntervalFilter2, and AlertItem and AlertItem2, follow the same pattern.
        /// </summary>
        public const string _DEFINE_ITC_ATM_Level2_GUID_ = "ef20706a-bb0b-4bbe-8bdf-7723116d85e0";
        public const string _DEFINE_ITC_ATMStrategyStopLoss_GUID_ = "7e115da5-5a09-4cd6-82b9-97a822115e69";
        /// <summary>
        /// This name and the two ATM_ names below drop the ITC_ part that the rest of the group
        /// carries.
        /// </summary>
        public const string _DEFINE_StopLossOrderParams_GUID_ = "580b92e3-ff98-49f6-8045-0b7d3087de10";
        public const string _DEFINE_ITC_ATMStrategyProfitTarget_GUID_ = "db96efbf-64dd-4e1d-a972-9ca630719d27";
        public const string _DEFINE_ITC_ATMStrategyBreakEven_GUID_ = "c0100105-8de3-4625-80b9-3f277571b0e3";
        public const string _DEFINE_ITC_ATMStrategyBrackets_GUID_ = "794e2cae-f184-49d7-a02e-2eff0012f436";
        public const string _DEFINE_ATM_Offset_GUID_ = "ece3744e-b5f3-4713-806d-9714c1d225ed";
        public const string _DEFINE_ATM_Quantity_GUID_ = "e01da947-f992-49df-9fc2-b2718135f239";
        public const string _DEFINE_ITC_ATMStrategyBracketsLegs_GUID_ = "7d9019b6-19ff-400d-9190-da770d4eaf0e";
        public const string _DEFINE_ITC_ActiveATMsList_UUID_ = "cc046fce-a0b7-48b9-8f91-513acea0eb19";
        public const string _DEFINE_ITC_ATMStrategyTrailingsLegs_GUID_ = "4f0522ec-c97b-4961-88f1-aed25f387275";
        public const string _DEFINE_ITC_ATMStrategyTrailingStop_GUID_ = "d907fee5-59e2-41b5-9754-2a0f4be0f345";
        /// <summary>
        /// This is the CLSID counterpart of the ActiveATMsList interface UUID three lines up, and
        /// the two values differ.
        /// </summary>
        public const string _DEFINE_ITC_ActiveATMsList_CLSID_ = "69459382-9c5d-4c15-bfa1-7d97476df498";
        public const string _DEFINE_ITC_ATMStrategyBreakOut_GUID_ = "adb85542-9ce6-4181-abca-d0ecb7ae493a";
        public const string _DEFINE_ITC_ATMStrategyBreakOutFade_GUID_ = "6d1cfe7f-2f89-48de-bc97-62c735b83b9a";
        public const string _DEFINE_ITC_ATMStrategyBOutFadeLong_GUID_ = "56d3766a-c94b-443b-96d6-7b99d970d89b";
        public const string _DEFINE_ITC_ATMStrategyBOutFadeShort_GUID_ = "74e513d9-37f4-48b6-a7bd-4f358486fa7d";
        public const string _DEFINE_ITC_ATMStrategyFade_GUID_ = "ee4d8d1d-bae0-4cec-bdea-3dd7b8954c89";

        // Order List Extended
        public const string _DEFINE_ITC_OrderListEx_UUID_ = "582dd0c8-7ec7-41ed-87a1-aafdbf346b0b";
        public const string _DEFINE_ITC_OrderEx_UUID_ = "5649f53d-187f-4fad-ba33-c79cd2bd4176";
        public const string _DEFINE_ITC_PositionEx_UUID_ = "52138cdb-89bb-4936-b253-5971b32bb5cb";

        // Alerts
        public const string _DEFINE_ITC_AlertItem_UUID_ = "3532ceb2-fd65-47cd-a6fc-c296899ea7d4";
        public const string _DEFINE_ITC_AlertItem2_UUID_ = "c12f59dd-c87d-4f22-b265-3cbbcc2359f6";
        /// <summary>
        /// AlertList has both an interface UUID here and, two lines down, a CLSID with a different
        /// value.
        /// </summary>
        public const string _DEFINE_ITC_AlertList_UUID_ = "6ccd8a25-01aa-4cb9-b6f3-19bae2062aba";
        public const string _DEFINE_ITC_AlertFilter_UUID_ = "0a6e1d09-2257-4422-bf97-3d103a5aef1f";
        public const string _DEFINE_ITC_AlertList_CLSID_ = "f1a53972-ca2b-477a-b6f8-b005a9b8f04a";

        // additional filters
        public const string _DEFINE_ITC_ListLikeAccountFilter_CLSID_ = "98a000bb-2a44-48d1-9c51-f83e86992b8c";
        /// <summary>
        /// Together with the account filter CLSID above, this closes the CLSIDs region. Both sit
        /// apart from the filtering group near the top of the region.
        /// </summary>
        public const string _DEFINE_ITC_ListLikeZerrorFilter_CLSID_ = "2cef060e-3a94-4c6c-86b6-f7f77053eddd";
        #endregion

        /// <summary>
        /// Server part
        /// </summary>
        #region Server part
        #region Interfaces Guids
        public const string _DEFINE_ITradingCenterServer_UUID_ = "04da1e24-f4f2-43e6-9108-53c52e224a7c";
        /// <summary>
        /// The server part repeats the Interfaces Guids and CLSIDs region names inside an outer
        /// Server part region, so the region names alone do not tell client and server sections
        /// apart.
        /// </summary>
        public const string _DEFINE_ITCS_GlobalDataAcceptor_UUID_ = "0c933ac1-dc6a-4905-9c48-3e7e83bcb9bf";
        public const string _DEFINE_ITCS_StrategyDataAcceptor_UUID_ = "b547f2bf-d42f-43a8-b434-3b5a93fefae8";
        public const string _DEFINE_ITCS_StrategyDataAcceptorsManager_UUID_ = "2fa40578-9668-4bb1-82e3-3eb18c290468";
        public const string _DEFINE_ITCS_DataProviderRequest_UUID_ = "017b9494-3bc6-4f65-8fc0-9c649422d09d";
        /// <summary>
        /// Uses the ITC_ stem of the client interfaces even though it sits among the ITCS_ server
        /// entries.
        /// </summary>
        public const string _DEFINE_ITC_DataChangesReciever_UUID_ = "8afcd498-6d04-4c0c-92d6-95130a0c9b69";
        public const string _DEFINE_ITCS_DataProvider_UUID_ = "47003af0-3e9f-4774-8a3b-d3f8f6dc5764";
        public const string _DEFINE_ITCS_StrategyCommands_UUID_ = "af9084f0-ce3a-473c-a517-00e752a71de1";
        public const string _DEFINE_ITCS_CommandsProvider_UUID_ = "bfdf672d-834c-4664-b060-b2a11d8b8d63";
        #endregion

        #region CLSIDs
        public const string _DEFINE_TradingCenterServer_CLSID_ = "339d6164-4076-4445-927b-c1024fff9c9a";

        /// <summary>
        /// This is the second of the three braced MODULE constants and is 38 characters long.
        /// </summary>
        public const string _DEFINE_ATCenterServer_MODULE_CLSID_ = "{e5ef9665-a1b7-44db-b0af-4f0040df8c42}";
        /// <summary>
        /// An interface UUID placed in the server CLSIDs region; as elsewhere in this class, the
        /// region does not decide the kind of ID.
        /// </summary>
        public const string _DEFINE_ITCS_ProfileDataAcceptor_UUID_ = "3d094410-7d3a-45ee-a4c5-87fd5da29ebd";
        #endregion
        #endregion

        /// <summary>
        /// Automated Trading On Price
        /// </summary>
        #region Automated Trading On Price
        public const string IATOnPTCreator_UUID = "a9bf7188-5825-4455-891e-dd7462dd22f7";
        /// <summary>
        /// This region drops the _DEFINE_ prefix and the underscores around the suffix, so a search
        /// for _DEFINE_ misses most of its entries.
        /// </summary>
        public const string IATOnPTAccess_UUID = "85257c95-4880-452b-ae2e-a65f3bc6e6ce";
        public const string IATOnPViewSettings_UUID = "5e7978a1-58ac-41c1-908d-6c999fc6deb1";
        public const string IATOnPViewEventSink_UUID = "6f743ae5-6a6f-4d7d-8337-c5ebbdde7d50";
        public const string IATOnPViewCmd_UUID = "343b3cb6-ded0-4b32-9fca-6a6aca0cf7e3";

        /// <summary>
        /// Class IDs here end in a _CLSID suffix with no trailing underscore, unlike the _CLSID_
        /// form used above.
        /// </summary>
        public const string CATPTViewController_CLSID = "6c45b49c-ab9f-462b-adea-b033a05ef4e9";
        public const string CAccountViewAdapter_CLSID = "26e6e5eb-6a30-4326-8072-04fad33913e6";
        /// <summary>
        /// Returns to the _DEFINE_ prefix and, like the other two MODULE constants, carries braces.
        /// </summary>
        public const string _DEFINE_MCATOnPTracker_MODULE_CLSID_ = "{c6f610f1-9bbf-4585-8592-c617bc40b3a6}";
        
        #endregion
    }
}
