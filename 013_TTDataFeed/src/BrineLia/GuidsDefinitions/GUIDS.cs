/*
 * Holds the COM identifiers other code refers to as string constants, grouped by kind: type
 * library, class, interface and application IDs, plus dialog adapter and extended ones. Because
 * each is const, it can be used as an attribute argument, and the compiler copies its value into
 * every assembly that reads it, so a changed value reaches those assemblies only when they are
 * rebuilt. Values come in two spellings, with and without surrounding braces; new Guid(string)
 * accepts both, but a plain string comparison does not match one spelling against the other.
 */
#region Defines
namespace IxteTo.GuidsDefinitions
{
    // Global GUIDS
    public static class GUIDS
    {
        //////////////////////////
        //  CMX32
        //////////////////////////
        public const string LIBID_DEFINE_tsTTDatafeed = "{a12c47c9-1c07-44a4-8989-506d10dc3777}"; // TTDatafeed

        //////////////////////////
        //  CLSID
        //////////////////////////

        /* TSSupplier/Src/plugins/TTDataFeedPlugin */
        public const string CLSID_DEFINE_TTDataFeedPlugin = "8fc6a99e-3b74-4bb3-ba9e-9b1253c9d16a"; // TTDataFeedPlugin

         /* TSSupplier/Src/fuds/efs/TTDataFeedProxy */
        public const string CLSID_DEFINE_TTDataFeedProxy = "54b2c40d-ea82-4ecd-97ef-129084a3ae94"; // TTDataFeedProxy

         /* TSSupplier/Src/fuds/efs/TTDataFeedImpl */
        public const string CLSID_DEFINE_TTDataFeedImpl = "76b969b4-e538-4e8c-a5d8-e3d4087ab4be"; // TTDatafeedImpl


        /// <summary>
        /// CLSID_TTServer is written with braces, while the two interface IDs after it are not.
        /// UUID_ITTServerHost holds the same value as the Guid attribute on the ITTProxy interface,
        /// so editing one without the other leaves the managed interface naming a different COM
        /// interface. UUID_ITTServerHost and UUID_CTTServerHost differ in name by one letter but
        /// hold different values.
        /// </summary>
        public const string CLSID_TTServer = "{f5229ee4-e68b-4220-8f8e-50197a1580bc}"; // TTDataFeedServer
        public const string UUID_ITTServerHost = "9cb9fcea-ff00-4bb1-84aa-0002a6a2a597"; // TTServerHost
        public const string UUID_CTTServerHost = "b8c1de00-24cd-4e79-bee0-150c46c716fb"; // TTDataFeedHost

        /// <summary>
        /// Only the first two class IDs in this run carry braces; the plugin, listener and helper
        /// IDs after them are bare, which matters wherever these strings are compared or joined as
        /// text rather than parsed into a Guid.
        /// </summary>
        public const string CLSID_DEFINE_QuoteManagerApp = "{20f1a962-58fb-4cef-b0ea-4a06c491047b}"; // CQuoteManagerApp
        public const string CLSID_DEFINE_QuoteManagerUniqueEvent = "{6cd00651-3be4-4b7f-a003-45355e3fc0e5}"; // CQuoteManagerUniqueEvent
        public const string CLSID_DEFINE_CqmAscMappingPlugin = "22971d57-2a57-4da7-8695-c4cc7898c3eb"; // CqmAscMappingPlugin
        public const string CLSID_DEFINE_CqmAddSymbolPlugin = "df819e90-4786-4199-8467-04fac76d03bb"; // CqmAddSymbolPlugin
        public const string CLSID_DEFINE_CqmAscExportPlugin = "42b51b99-d00e-4b2d-b4da-bf83bd7d4bbf"; // CqmAscExportPlugin
        public const string CLSID_DEFINE_CqmAscImportPlugin = "221aa233-ccf9-4af5-9343-58fbfdeb55f9"; // CqmAscImportPlugin
        public const string CLSID_DEFINE_CqmDownloaderPlugin = "e57037fb-5b04-4a95-ba59-02a6be5c496b"; // CqmDownloaderPlugin
        public const string CLSID_DEFINE_CqmDataFeedsPlugin = "416b41fe-d7a4-4cfb-9c07-53d8849c9363"; // CqmDataFeedsPlugin
        public const string CLSID_DEFINE_CqmDFAddSymbolPlugin = "82443b8e-9697-4bc1-96ac-b57b0ea4262c"; // CqmDFAddSymbolPlugin
        public const string CLSID_DEFINE_CqmEditSymbolPlugin = "3de29c2c-5c73-4246-a2c4-1b5d7d56eb67"; // CqmEditSymbolPlugin
        public const string CLSID_DEFINE_CqmExchangesPlugin = "c106634b-1c94-4c6c-975e-b0592606798f"; // CqmExchangesPlugin
        public const string CLSID_DEFINE_CqmSessionTemplatesPlugin = "11122c08-99f9-4da0-a923-ef19079c1bc1"; // CqmSessionTemplatesPlugin
        public const string CLSID_DEFINE_CqmEditDataPlugin = "87479c54-6246-4833-98a2-813213a985bd"; // CqmEditDataPlugin
        public const string CLSID_DEFINE_CqmHolidaysPlugin = "0d31d171-54f2-498b-ba00-d2ea54c505ba"; // CqmHolidaysPlugin
        public const string CLSID_DEFINE_CqmImportSymbolsPlugin = "3528e847-81db-4206-b96e-90a145b19fe1"; // CqmImportSymbolsPlugin
        public const string CLSID_DEFINE_CqmSymbolDictionaryPlugin = "cbb0f4eb-4579-4ac4-9a4b-53ef85f3b43d"; // CqmSymbolDictionaryPlugin
        public const string CLSID_DEFINE_CqmExpirationRulePlugin = "a83cac34-d29c-4277-b5c0-22760b0ff10c"; // CqmExpirationRulePlugin
        public const string CLSID_DEFINE_CqmImportExportPlugin = "c679a7e2-0cd6-47d9-98c5-263d13b15ed9"; // CqmImportExportPlugin
        /// <summary>
        /// UUID_DEFINE_IqmdExportData is an interface ID kept among the class IDs; the UUID_
        /// prefix, not the group a constant sits in, tells which kind it is.
        /// </summary>
        public const string UUID_DEFINE_IqmdExportData = "a19f64f1-17f7-4c83-8957-35163327f2aa"; // IqmdExportData
        /// <summary>
        /// The part after the underscore in these listener and sink names repeats a type library
        /// name from the LIBID group, such as qmExportData or qmDataFeeds.
        /// </summary>
        public const string CLSID_DEFINE_CCustomStorageNotifySink_AscMapping = "d4ce6728-ecb4-4c31-b87e-bf97edc10c0a"; // CCustomStorageNotifySink_AscMapping
        public const string CLSID_DEFINE_CtsPreviewListener_qmExportData = "049dd3f5-90d1-4a7f-aa80-b2896356871d"; // CtsPreviewListener_qmExportData
        public const string CLSID_DEFINE_CtsStorageListener_qmExportData = "e955dd94-91a3-444f-8f5b-64dea934a999"; // CtsStorageListener_qmExportData
        public const string CLSID_DEFINE_CConnectionStatusListener_qmDataFeeds = "e76a5db6-b1ae-49a6-af20-0d38eb166125"; // CConnectionStatusListener_qmDataFeeds
        public const string CLSID_DEFINE_CItsStorageListener_qmEditData = "994141af-d736-4e4b-961d-57a5427e90cf"; // CItsStorageListener_qmEditData
        public const string CLSID_DEFINE_CCustomStorageNotifySink_DataCollect = "186c04d1-c237-4f87-98be-0f8b9588bdd6"; // CCustomStorageNotifySink_DataCollect
        public const string CLSID_DEFINE_CSymbolDownloaderListener = "2569ee9d-c827-4440-9e0a-82b1c0aaddfc"; // CSymbolDownloaderListener
        public const string CLSID_DEFINE_CIqmDataSink_AscMapping = "d459c649-1ee1-4824-b1f3-4310d27d850d"; // CIqmDataSink_AscMapping
        public const string CLSID_DEFINE_CItemStateInfoHolder = "c457200b-8aea-43f4-988c-5895f1971382"; // CItemStateInfoHolder
        public const string CLSID_DEFINE_CSymbolList = "ca8305f9-a0ba-4d65-8ce5-550b31d08b7d"; // CSymbolList
        public const string CLSID_DEFINE_CtsSubMenu = "4bdf5102-9fcd-4dee-b498-9b6010e79690"; // CtsSubMenu
        public const string CLSID_DEFINE_CLogReader = "ff65f697-ed14-4122-ad5a-a12040f4fa6e"; // CLogReader
        /// <summary>
        /// CLSID_DEFINE_CLogWriter has the same value that Logger in TTDataFeedImpl passes to
        /// Type.GetTypeFromCLSID as a literal rather than through this constant, so changing the
        /// value here does not change which class that logger creates.
        /// </summary>
        public const string CLSID_DEFINE_CLogWriter = "0f3ea0d9-cbe2-42b9-9e8d-367615fb0434"; // CLogWriter
        public const string CLSID_DEFINE_CtsPlugins = "ffb6d8a9-23f7-47c7-b91d-5891d94e35c7"; // CtsPlugins

        //////////////////////////
        //  IID
        //////////////////////////
        public const string UUID_DEFINE_ItsEditSymbolPlugin = "50803e4b-d993-4922-a20a-ad633e58316b"; // IItsEditSymbolPlugin
        /// <summary>
        /// Interface IDs for the plugin, logger, column and view interfaces; like most class IDs
        /// above, they are bare strings without braces.
        /// </summary>
        public const string UUID_DEFINE_ISessionTemplatesPlugin = "c150a9c6-4338-4ffd-b7c4-b0674b408fae"; // ISessionTemplatesPlugin
        public const string UUID_DEFINE_ILogReader = "407e1b3a-9db3-4b7a-8d6a-5cd12c869f55"; // ILogReader
        public const string UUID_DEFINE_ILogWriter = "bf140317-1dc6-423d-a7b9-2cbec0f422f0"; // ILogWriter
        /// <summary>
        /// UUID_DEFINE_ItsPlugins and UUID_DEFINE_ItsPlugin differ in name only by the final s but
        /// hold different values, so a typo between them still compiles and selects the other
        /// interface.
        /// </summary>
        public const string UUID_DEFINE_ItsPlugins = "6b84639b-9bbe-4dd1-9165-051c84758785"; // ItsPlugins
        public const string UUID_DEFINE_ItsPlugin = "af729e37-67e0-48d3-aaa7-c1cf7f52893c"; // ItsPlugin
        public const string UUID_DEFINE_ItsColumnProvider = "a727e85d-be65-4f4e-a368-2a78f38f8bf8"; // ItsColumnProvider
        public const string UUID_DEFINE_ItsColumnContainer = "0f9608fa-635b-44bb-a192-4644a94751e9"; // ItsColumnContainer
        public const string UUID_DEFINE_IqmExpirationRulesPlugin = "e234db9b-92cc-4c26-98bb-938b8e5aa278"; // IqmExpirationRulesPlugin
        public const string UUID_DEFINE_IqmViewInfo = "b0c4db72-9aa5-4d39-aa64-8aa6c9d01d01"; // IqmViewInfo

        //////////////////////////
        //  ProgID
        //////////////////////////
        public const string CLSID_DEFINE_CQMDExport = "855ba9c4-fa34-43fd-a76d-e6af69d7b843"; // CQuoteManagerData
        //////////////////////////
        // LIBID
        /////////////////////////
        public const string LIBID_DEFINE_AscMapping = "{7dd291c1-027f-4a4f-a035-82d00befe2b4}"; // AscMapping
        /// <summary>
        /// Every type library ID in the class, including LIBID_DEFINE_tsTTDatafeed at the top and
        /// LIBID_DEFINE_tsudfcom at the end, is written with braces.
        /// </summary>
        public const string LIBID_DEFINE_qmAddSymbol = "{8d38f51b-bee3-4056-84d5-95f5c7536322}"; // qmAddSymbol
        public const string LIBID_DEFINE_qmExportData = "{43c02ed0-55fa-47e8-8f38-24039ff2ee99}"; // qmExportData
        public const string LIBID_DEFINE_qmImportData = "{ed1e222f-0009-491b-9524-45cae1ced5bc}"; // qmImportData
        public const string LIBID_DEFINE_qmSymbolDownLoader = "{0adc15dc-b160-4c03-919d-3da90130b5b7}"; // qmSymbolDownLoader
        public const string LIBID_DEFINE_qmDataFeeds = "{d62746cb-b889-4311-900d-03374b9bacf8}"; // qmDataFeeds
        public const string LIBID_DEFINE_qmDFAddSymbol = "{cb9a7658-bd6d-4de4-8441-de8e53fb425c}"; // qmDFAddSymbol
        public const string LIBID_DEFINE_qmEditSymbol = "{eb052c58-3268-41ff-8ce4-f7d10937d19b}"; // qmEditSymbol
        public const string LIBID_DEFINE_qmExchanges = "{a1bf8d61-da19-4526-9e01-49c1b13a48a2}"; // qmExchanges
        public const string LIBID_DEFINE_qmSessionTemplates = "{15b3db49-6665-4479-a984-1930d77db21c}"; // qmSessionTemplates
        public const string LIBID_DEFINE_qmtsEditData = "{42d8fe62-279c-4e31-9aa6-d86054b5d782}"; // qmtsEditData
        public const string LIBID_DEFINE_qmHolidays = "{92ef8c60-8293-4266-9297-35012eb88a0d}"; // qmHolidays
        public const string LIBID_DEFINE_qmImportSymbols = "{50ef892b-87af-4373-96a8-ca6fc9094beb}"; // qmImportSymbols
        public const string LIBID_DEFINE_qmSymbolDictionary = "{7ced1d2b-4bb4-40a2-9f58-5c02eb85243f}"; // qmSymbolDictionary
        public const string LIBID_DEFINE_qmExpirationRules = "{a7d5f8f3-e244-44d0-96a8-8fc13b9ca830}"; // qmExpirationRules
        public const string LIBID_DEFINE_qmIEPlugin = "{9bd9c938-2fc2-4861-a272-49215a5a5e6d}"; // qmIEPlugin
        public const string LIBID_DEFINE_qmPortfolio = "{cc1c9938-b20a-4cc6-93dc-54b5ff7f910e}"; // qmPortfolio
        public const string LIBID_DEFINE_tsLogger = "{70551ea0-d4ce-47d5-ab13-6afa859136f8}"; // tsLogger
        public const string LIBID_DEFINE_tsPlugins = "{d7ddb801-dfe4-429e-97ed-271e105cc607}"; // tsPlugins
        //////////////////////////
        // APPID
        //////////////////////////
        public const string APPID_DEFINE_qmAscMapping = "{67e14b7f-c0ed-475d-abb9-82e0f8e228ab}"; // qmAscMapping
        /// <summary>
        /// Application IDs are braced as well; apart from the first, each name ends in the same
        /// word as a type library constant above.
        /// </summary>
        public const string APPID_DEFINE_qmExportData = "{87d3805b-5163-4b0b-b2ad-e39489af35ce}"; // qmExportData
        public const string APPID_DEFINE_qmSymbolDownLoader = "{9ff29c2e-1019-4874-a471-1d42d09112d2}"; // qmSymbolDownLoader
        public const string APPID_DEFINE_qmDataFeeds = "{449ff3fc-534c-4e7c-bec7-90168806f557}"; // qmDataFeeds
        public const string APPID_DEFINE_qmDFAddSymbol = "{1de1fb36-6c74-4c05-9ae0-4354984e4cfe}"; // qmDFAddSymbol
        public const string APPID_DEFINE_qmtsEditData = "{10740a0f-383a-4204-90ab-204242036d80}"; // qmtsEditData
        ////////////////////
        // CLSID DLG ADAPTERS
        ////////////////////
        public const string CLSID_DEFINE_CExchangeEditAdpt = "c76fba0b-44f5-4efa-8eff-a0877e3efc0f"; // CExchangeEditAdpt
        /// <summary>
        /// Three dialog adapter class IDs, followed by three adapter interface IDs; none of the six
        /// has braces.
        /// </summary>
        public const string CLSID_DEFINE_CAddSymbolAdpt = "4bb4bc1c-c6f7-45af-b4e2-623cdd65db60"; // CAddSymbolAdpt
        public const string CLSID_DEFINE_CEditSymbolAdpt = "cb564a13-eea5-404e-9e6e-aa23b5e18859"; // CEditSymbolAdpt
        ////////////////////
        // UUID DLG ADAPTERS
        ////////////////////
        public const string UUID_DEFINE_ItsExchangeEditDlgAdapt = "44911693-9c41-4856-a299-94d6d7414de2"; // ItsExchangeEditDlgAdapt
        public const string UUID_DEFINE_ItsAddSymbolDlgAdapt = "838e5710-4cea-40ec-a3e4-4ef4077543d2"; // ItsAddSymbolDlgAdapt
        public const string UUID_DEFINE_ItsEditSymbolDlgAdapt = "472d5c49-56de-41dd-acf4-5e6d3814e39c"; // ItsEditSymbolDlgAdapt 
        //////////////////////
        // Extended CLSIDs
        //////////////////////
        public const string CLSID_DEFINE_CAnswer = "68679677-1d07-45eb-b779-faf7abcfa81b"; // CAnswer
        /// <summary>
        /// Extended class IDs, written bare like the interface IDs in the next group, which is the
        /// same form the Guid attribute on ITTProxy uses.
        /// </summary>
        public const string CLSID_DEFINE_CField = "6c198e4e-d143-48c1-b88a-c52d9245ada3"; // CField
        public const string CLSID_DEFINE_CRequest = "bdd5262c-0ea4-4743-9b68-8fe5cd8aaf34"; // CRequest
        public const string CLSID_DEFINE_CTable = "4575a8fe-e2a8-4029-9699-2f9bfab8670f"; // CTable
        public const string CLSID_DEFINE_CTransaction = "b27456f4-e9a7-46c8-a150-c0eaaf2de941"; // CTransaction
        //////////////////////
        // Extended UUIDs
        //////////////////////
        public const string UUID_DEFINE_ItsAnswer = "ed2ee4ad-7348-4f3c-b282-90df5443bedb"; // ItsAnswer
        public const string UUID_DEFINE_ItsField = "e20c96dc-98cf-4d1e-95ca-9194c200c3a2"; // ItsField
        public const string UUID_DEFINE_ItsTable = "d825a7b1-7f06-4807-9e40-28ed138b18b0"; // ItsTable
        public const string UUID_DEFINE_ItsTransaction = "744e0bf1-c4f0-4d99-be15-fa3fa6137297"; // ItsTransaction
        public const string UUID_DEFINE_ItsRequestSymbolInfo = "d6a02a3f-d57d-4440-bb35-5a261442f042"; // ItsRequestSymbolInfo
        public const string UUID_DEFINE_ItsRequestMessageQueueInfo = "7184c57a-8541-4cb3-b97d-ae8cb255097b"; // ItsRequestMessageQueueInfo
        //////////////////////
        // Libraries
        //////////////////////
        public const string LIBID_DEFINE_tsudfcom = "{61b3b79c-0c6a-4b7e-8452-cef237f9e761}";
    }
}
#endregion
