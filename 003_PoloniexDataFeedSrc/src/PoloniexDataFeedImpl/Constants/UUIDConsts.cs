/*
 * Holds GUID strings as compile-time constants in one static class, grouped by prefix into module,
 * class, interface, type-library and application identifiers. Being const, each value is inlined
 * into any code that reads it and can be passed where C# demands a constant, such as an attribute
 * argument. Some values carry surrounding braces and others do not, so the text form differs
 * between groups even though both forms parse to a Guid. The class has no state and no methods, so
 * nothing depends on call order.
 */
namespace IxteTo.GuidsDefinitions
{
    /// <summary>
    /// Static, so it cannot be instantiated. Changing a value here only reaches other assemblies
    /// after they are rebuilt, because const values are copied into the referencing code at compile
    /// time.
    /// </summary>
    public static class GUIDS
    {
        /// <summary>
        /// The first three entries pair a braced value with two unbraced ones. Comparing them as
        /// raw strings to a GUID written in the other form fails, so parse with Guid.Parse, which
        /// accepts both the braced and the plain hyphenated forms, before comparing.
        /// </summary>
        public const string CPoloniexDFProxyModule = "{dadd3ad5-f39c-4ebf-862f-3b4c9d6e522f}";
        public const string CPoloniexDFProxyClass = "320b3184-b6f3-45ce-8625-0fdc52a10530";
        public const string CPoloniexDFImpl = "a7d8a725-a5db-4cce-9405-5c3bab694b62";

        /// <summary>
        /// Same layout for this run of three: a braced module value comes first, then two unbraced
        /// values.
        /// </summary>
        public const string CLSID_PoloniexServerHost_MODULE = "{f589a7ba-8087-4233-a575-8c3613b17a37}";
        public const string UUID_IPoloniexServerHost = "da7a9d43-03be-4754-a991-9665af11f6e2";
        public const string CLSID_CPoloniexServerHost = "4c01df8f-65bc-4d57-bc20-abdf6897f3f5";

        /// <summary>
        /// Only the first two CLSID_DEFINE entries are braced, and every later one through
        /// CLSID_DEFINE_CQMDExport is plain, so code that strips or adds braces must handle both
        /// forms.
        /// </summary>
        public const string CLSID_DEFINE_QuoteManagerApp = "{c2fe2395-93f4-47ff-ab6e-16cebe1faf41}";
        public const string CLSID_DEFINE_QuoteManagerUniqueEvent = "{b5b7572b-67da-462c-9681-c03daab6fb34}";
        public const string CLSID_DEFINE_CqmAscMappingPlugin = "63ce7392-5da3-4cd2-9768-2ccca055ea3b";
        public const string CLSID_DEFINE_CqmAddSymbolPlugin = "4e55fc5a-b844-4cba-b6b8-2fd793f721a9";
        public const string CLSID_DEFINE_CqmAscExportPlugin = "015841c0-8d50-4525-a508-6f209d96a024";
        public const string CLSID_DEFINE_CqmAscImportPlugin = "e6835fb6-5afe-48c0-84d5-7c647fc87745";
        public const string CLSID_DEFINE_CqmDownloaderPlugin = "7d706f80-5459-4d47-846f-7be6d128b785";
        public const string CLSID_DEFINE_CqmDataFeedsPlugin = "0e81ccfb-8f2c-4dae-806c-c25bb7047740";
        public const string CLSID_DEFINE_CqmDFAddSymbolPlugin = "4beff317-cffc-404c-a4e0-c8ee3dbf8068";
        public const string CLSID_DEFINE_CqmEditSymbolPlugin = "0689117a-1440-466e-8cc6-7b132afa3e3d";
        public const string CLSID_DEFINE_CqmExchangesPlugin = "b051049e-31e8-45f4-9872-0fadd4639f04";
        public const string CLSID_DEFINE_CqmSessionTemplatesPlugin = "75d3c5ea-ac41-45ec-8c85-96e5ea7c7ef7";
        public const string CLSID_DEFINE_CqmEditDataPlugin = "9e47f959-8eb1-4887-9724-374c7e8118ad";
        public const string CLSID_DEFINE_CqmHolidaysPlugin = "c743a8c6-3859-425b-b8ef-302dafed67d1";
        public const string CLSID_DEFINE_CqmImportSymbolsPlugin = "2070865f-0b02-440c-a525-36ad4269eb1c";
        public const string CLSID_DEFINE_CqmSymbolDictionaryPlugin = "294ed339-0f96-41bf-9d62-82124ec76c38";
        public const string CLSID_DEFINE_CqmExpirationRulePlugin = "fed140d8-799e-40c8-aa00-dbe10576b29c";
        public const string CLSID_DEFINE_CqmImportExportPlugin = "abd6b645-e648-4435-9384-e6bad931b7e9";
        public const string CLSID_DEFINE_CQMDExport = "4d6dbb55-eb99-4ba4-a960-d1d45fb07313";

        /// <summary>
        /// This group and the UUID_DEFINE group below are written without braces throughout.
        /// Guid.Parse or new Guid(string) gives the same result for them as for a braced string
        /// once the text is parsed.
        /// </summary>
        public const string CLSID_DEFINE_CCustomStorageNotifySink_AscMapping = "b4702e77-1757-426e-957c-a4c5efb47464";
        public const string CLSID_DEFINE_CtsPreviewListener_qmExportData = "da876e6f-7c58-4835-a2d1-ea6373c323ca";
        public const string CLSID_DEFINE_CtsStorageListener_qmExportData = "00967403-51db-445b-8737-1d4e3958e030";
        public const string CLSID_DEFINE_CConnectionStatusListener_qmDataFeeds = "f2ac0098-d2a1-4268-8b43-3634af8b8dc0";
        public const string CLSID_DEFINE_CItsStorageListener_qmEditData = "134ba9f6-99ab-4e33-9dcf-93bb6eac8972";
        public const string CLSID_DEFINE_CCustomStorageNotifySink_DataCollect = "8cd90bb4-5007-4c54-bd49-81ed6cdb7ad8";
        public const string CLSID_DEFINE_CSymbolDownloaderListener = "68a8f24c-3c0b-46fb-8019-63726243375e";
        public const string CLSID_DEFINE_CIqmDataSink_AscMapping = "331c691f-bbd1-461f-bd01-ab3e0b9319d6";
        public const string CLSID_DEFINE_CItemStateInfoHolder = "30b4e6ca-4edb-4e3b-9945-cce11732b186";
        public const string CLSID_DEFINE_CSymbolList = "ddd48ad9-c566-46b8-b86b-658834bc7341";
        public const string CLSID_DEFINE_CtsSubMenu = "dadfd5d8-90b9-4c3c-8314-bb3ea3670efc";
        public const string CLSID_DEFINE_CLogReader = "83a2dc9b-e3a7-4b69-afeb-702aaef6303c";
        public const string CLSID_DEFINE_CLogWriter = "a68c5a63-39ba-443d-99ea-1b181e342cac";
        public const string CLSID_DEFINE_CtsPlugins = "9c632c67-303a-4df9-abf9-52503770072d";

        /// <summary>
        /// Each UUID_DEFINE string is 36 characters in the hyphenated 8-4-4-4-12 hex layout, which
        /// new Guid(string) accepts directly.
        /// </summary>
        public const string UUID_DEFINE_ItsEditSymbolPlugin = "bef9bf12-968b-45c0-a04d-d4b64a00eb59";
        public const string UUID_DEFINE_ISessionTemplatesPlugin = "fc88f60f-489c-4251-b24c-7d5d1f75555f";
        public const string UUID_DEFINE_ILogReader = "befb5302-251d-4a48-8c4a-1dbd1dec1113";
        public const string UUID_DEFINE_ILogWriter = "0782038f-24da-43db-aa64-eaa02dbcffc1";
        public const string UUID_DEFINE_ItsPlugins = "e93bdb57-eb6a-4cde-ae38-1dd8cfe193f9";
        public const string UUID_DEFINE_ItsPlugin = "c79fefa5-1b26-48ed-9541-09e76fd1fb6d";
        public const string UUID_DEFINE_ItsColumnProvider = "f9abb5f9-2734-41f1-971c-6538251c3333";
        public const string UUID_DEFINE_ItsColumnContainer = "3f79fd5a-133e-4247-a27c-a35a72c4e8f7";
        public const string UUID_DEFINE_IqmExpirationRulesPlugin = "d8d7f0dd-f1c6-41ce-9743-c96405fe81e9";
        public const string UUID_DEFINE_IqmViewInfo = "d38e1ded-0c05-4efd-a081-fea32602234e";
        public const string UUID_DEFINE_IqmdExportData = "e30ea99e-7309-4ec2-b90d-ae2778dac6dc";

        /// <summary>
        /// Every LIBID_DEFINE value is braced and 38 characters long. To get the plain form, parse
        /// it with Guid.Parse and call ToString(), which returns the unbraced hyphenated layout.
        /// </summary>
        public const string LIBID_DEFINE_AscMapping = "{de148da2-5821-425f-af70-59e95e26cc79}";
        public const string LIBID_DEFINE_qmAddSymbol = "{b33d60a1-5cb8-446d-940a-0c75baa0ed04}";
        public const string LIBID_DEFINE_qmExportData = "{a89c8e84-5ffe-4f7c-9bd1-c70107f37c32}";
        public const string LIBID_DEFINE_qmImportData = "{661f9eb9-40b8-4429-b068-8c22cc77c3a2}";
        public const string LIBID_DEFINE_qmSymbolDownLoader = "{e438e780-f74c-421b-a6a3-f8fe446eb4da}";
        public const string LIBID_DEFINE_qmDataFeeds = "{cf8203c7-644b-424d-a1fe-79d4742e2af3}";
        public const string LIBID_DEFINE_qmDFAddSymbol = "{c5ce6a08-27c8-4e89-a200-72a84d72a9d3}";
        public const string LIBID_DEFINE_qmEditSymbol = "{64672615-a442-43c5-84e6-13af0d7e90e5}";
        public const string LIBID_DEFINE_qmExchanges = "{b4511ce9-4c65-44db-aa42-09d28f827775}";
        public const string LIBID_DEFINE_qmSessionTemplates = "{8fda8723-34a9-4c7f-9d5f-6200d0cdeaf0}";
        public const string LIBID_DEFINE_qmtsEditData = "{0f65e1ef-ac33-438b-b02d-4af42e80a519}";
        public const string LIBID_DEFINE_qmHolidays = "{f19873f6-1e9d-4f17-bf79-a4dcb07723fe}";
        public const string LIBID_DEFINE_qmImportSymbols = "{15bd8313-0ca4-4923-a83f-4e77a1f6696e}";
        public const string LIBID_DEFINE_qmSymbolDictionary = "{d6743019-7fe0-4071-a52f-cf705212c84e}";
        public const string LIBID_DEFINE_qmExpirationRules = "{02e7a79b-9d17-4186-9e63-9c13105bcf62}";
        public const string LIBID_DEFINE_qmIEPlugin = "{d4022a0c-c6ef-4ad5-9b9e-f2e50c039b0b}";
        public const string LIBID_DEFINE_qmPortfolio = "{60a8a681-8fa5-491c-8796-df1eb53116b2}";
        public const string LIBID_DEFINE_tsLogger = "{6a701883-19d2-4fed-a100-9ac86ee9dc3b}";
        public const string LIBID_DEFINE_tsPlugins = "{191babab-861f-466b-9da4-1a527e2c8fd7}";

        /// <summary>
        /// The APPID_DEFINE entries are braced like the LIBID ones. Guid.Parse turns either form
        /// into an equal Guid, so compare parsed values rather than strings across groups.
        /// </summary>
        public const string APPID_DEFINE_qmAscMapping = "{5e535b43-ea40-48c8-b52b-37a89c589415}";
        public const string APPID_DEFINE_qmExportData = "{2261d62e-7d64-49a0-b532-e88dbdf3b7ff}";
        public const string APPID_DEFINE_qmSymbolDownLoader = "{03aeed89-4b07-4d63-8b54-7f41ea70eb63}";
        public const string APPID_DEFINE_qmDataFeeds = "{942c1479-4b14-44e5-8bad-58a36d7d07ba}";
        public const string APPID_DEFINE_qmDFAddSymbol = "{efc720a3-0994-4b28-9035-5300004fe223}";
        public const string APPID_DEFINE_qmtsEditData = "{ceaa190f-9bcc-4dc5-95b8-ac8fbc0d1ae6}";
    }
}
