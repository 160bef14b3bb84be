namespace PRILEDEX
{
    // TORLAFENAvgPositionChangedEvent.m_Flags of a position update. OP_CHANGED_RECALC_UNREALIZED: the position's open P&L
    // is all its gain, the core recalculates the unrealized P&L itself (0x4, the bit the SAXO plug-in sets for it).
    public enum TORLAFENAvgPositionChangedFlags
    {   OP_CHANGED_RECALC_UNREALIZED = 0x4
    }
}
