/*
 * Numbers the performance measures a result column can carry; GridSumaryControl uses them to pair
 * IS and OOS columns when it computes correlations.
 */
namespace Optimization
{
    public enum TypeBaseFunctions
    {
        /// <summary>
        /// A column marked None gets no correlation entry and no correlation label in
        /// GridSumaryControl.
        /// </summary>
        None                 = 0,
        NetProfit            = 1,
        GrossProfit          = 2,
        GrossLoss            = 3,
        AvgTrade             = 4,
        AvgWinningTrade      = 5,
        AvgLosingTrade       = 6,
        MaxIntradayDrawdown  = 7,
        WinLossRatio         = 8,
        ProfitFactor         = 9,
        ReturnOnAccount      = 10,
        TotalTrades          = 11,
        WinningTrades        = 12,
        LosingTrades         = 13,
        MaxConsecutiveWinners= 14,
        MaxConsecutiveLosers = 15,
        AvgBarsInWinner      = 16,
        AvgBarsInLoser       = 17,
        ProcProfitable       = 18,
        CustomFitnessValue   = 19,
        CustomCriteria       = 20
    };
}
