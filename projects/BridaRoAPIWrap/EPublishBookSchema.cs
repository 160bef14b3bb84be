namespace BridaRoAPI
{
    /// <summary>
    /// Field indexes of a T3 OPEN order-book record (function=subscribe_orderbook), at least 24 pipe-delimited fields.
    /// Fields the wrapper does not read lie between them (the gateway's other order attributes).
    /// </summary>
    public enum EPublishBookSchema
    {
        POF_RUBRICA = 0,
        POF_ORDER_NUMBER = 1,
        POF_STOCK_PAR_BRN = 2,
        POF_STOCK_PAR_MKT = 3,
        POF_STOCK_PAR_ID = 4,
        POF_STOCK_PAR_CODE = 5,
        POF_ACTION = 6,
        POF_ENTRY_TIME = 7,
        POF_QTY_IN = 8,
        POF_EXECUTED_QTY = 9,
        POF_LIMIT_PRICE = 10,
        POF_ACTIVATION_PRICE = 11,
        POF_STATE = 12,
    }
}
