namespace IxteTo.GuidsDefinitions
{
    public static class GUIDS
    {
        /// <summary>
        /// Основной GUID центра сообщений
        /// </summary>
        public const string CLSID_MessageCenterNet = "223b7cdc-e9bb-446d-b393-5db5e55c3b5e";
    }
}
