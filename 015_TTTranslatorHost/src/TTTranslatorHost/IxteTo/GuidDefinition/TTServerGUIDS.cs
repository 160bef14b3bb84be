/*
 * Groups three GUID strings as constants, and only the first one keeps its surrounding braces.
 */
namespace IxteTo.GuidsDefinitions
{
    public static class GUIDS
    {
        public const string CLSID_TTServer = "{f5229ee4-e68b-4220-8f8e-50197a1580bc}";
        public const string UUID_ITTServerHost = "9cb9fcea-ff00-4bb1-84aa-0002a6a2a597";
        public const string UUID_CTTServerHost = "b8c1de00-24cd-4e79-bee0-150c46c716fb";
    }
}
