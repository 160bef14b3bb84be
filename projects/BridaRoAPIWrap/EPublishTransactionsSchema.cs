namespace BridaRoAPI
{
    /// <summary>
    /// Field indexes of a T3 OPEN portfolio record (function=subscribe_portfolio), at least 14 pipe-delimited fields.
    /// </summary>
    public enum EPublishTransactionsSchema
    {
        PTF_ACCOUNT = 0,
        PTF_STOCK_PAR_BRN = 1,
        PTF_STOCK_PAR_MKT = 2,
        PTF_STOCK_PAR_ID = 3,
        PTF_STOCK_PAR_CODE = 4,
        PTF_OPEN_PRICE = 5,
        PTF_ACTION = 6,
        PTF_QUANTITY = 7,
        PTF_CURRENCY = 8,
    }
}
