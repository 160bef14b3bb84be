namespace BeldeRia.PreferencesTrading.ViewModel
{
    /// <summary>How the platform works stop and stop-limit orders (IBrokerSettings Emulate_Stop / Emulate_Stop_Limit as index).</summary>
    public enum EStopOrdersEmulation
    {
        /// <summary>
        /// Stored by index, so the order of members must not change.
        /// </summary>
        Native,
        EmulateBidAsk,
        EmulateTrade
    }

    /// <summary>How the platform works limit orders (IBrokerSettings Emulate_Limit as index).</summary>
    public enum ELimitOrdersEmulation
    {
        /// <summary>
        /// Stored by index, so the order of members must not change.
        /// </summary>
        Native,
        LimitByBidAsk,
        LimitByTrade,
        MarketByBidAsk,
        MarketByTrade
    }
}
