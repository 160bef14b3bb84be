/*
 * Holds GUID strings as compile-time constants, which lets them appear in attribute arguments.
 */
namespace IxteTo.GuidsDefinitions
{
    public static class GUIDS
    {
        public const string CPoloniexDFProxyModule = "{dadd3ad5-f39c-4ebf-862f-3b4c9d6e522f}";

        /// <summary>
        /// Written without braces, unlike the module constants; Guid.Parse accepts either form.
        /// </summary>
        public const string CPoloniexDFProxyClass = "320b3184-b6f3-45ce-8625-0fdc52a10530";

        public const string CPoloniexDFImpl = "a7d8a725-a5db-4cce-9405-5c3bab694b62";

        public const string CLSID_PoloniexServerHost_MODULE = "{f589a7ba-8087-4233-a575-8c3613b17a37}";

        public const string UUID_IPoloniexServerHost = "da7a9d43-03be-4754-a991-9665af11f6e2";

        public const string CLSID_CPoloniexServerHost = "4c01df8f-65bc-4d57-bc20-abdf6897f3f5";
    }
}
