namespace PRILEDEX
{
    // The fields set in a row of OECDOMRowArr (its Flags): the same bits as E_DOMFlag, under the names the plug-in uses.
    public enum E_DOMRow
    {   SET_ASK         = 0x1,
        SET_ASKSIZE     = 0x2,
        SET_ASKTIME     = 0x4,
        SET_BID         = 0x8,
        SET_BIDSIZE     = 0x10,
        SET_BIDTIME     = 0x20,
        SET_MARKETMAKER = 0x40,
        SET_BEST_ASK    = 0x80,
        SET_BEST_BID    = 0x100,
        SET_LAST        = 0x200,
        SET_LASTSIZE    = 0x400
    }
}
