/*
 * Holds one account's balance and margin figures as a flat record. Money amounts and percentages
 * are doubles, counts and the currency decimal count are Int64, flags are bools, and two members
 * are nested records for collateral credit value and initial margin. The class has no logic: every
 * member is an auto-property with a public setter, so callers can fill or change any figure in any
 * order.
 */
using System;

namespace RestApi20.DataTypes
{
    public class BalanceActivityRec_v1
    {
        public string CalculationReliability { get; set; }
        public double CashAvailableForWithdrawal { get; set; }
        public double CashBalance { get; set; }
        public bool ChangesScheduled { get; set; }
        public Int64 ClosedPositionsCount { get; set; }
        public CollateralCreditValue_v1 CollateralCreditValue { get; set; }
        public double CostToClosePositions { get; set; }
        public string Currency { get; set; }
        /// <summary>
        /// The amounts above and below are unrounded doubles, and nothing here applies
        /// CurrencyDecimals to them, so any display precision must be applied by the reader.
        /// </summary>
        public Int64 CurrencyDecimals { get; set; }
        public InitialMargin_v1 InitialMargin { get; set; }
        public bool IsPortfolioMarginModelSimple { get; set; }
        public double MarginAvailableForTrading { get; set; }
        public double MarginCollateralNotAvailable { get; set; }
        public double MarginExposureCoveragePct { get; set; }
        public double MarginNetExposure { get; set; }
        public double MarginUsedByCurrentPositions { get; set; }
        public double MarginUtilizationPct { get; set; }
        public double NetEquityForMargin { get; set; }
        public Int64 NetPositionsCount { get; set; }
        public double NonMarginPositionsValue { get; set; }
        public Int64 OpenPositionsCount { get; set; }
        public double OptionPremiumsMarketValue { get; set; }
        public Int64 OrdersCount { get; set; }
        public double OtherCollateral { get; set; }
        public double TotalValue { get; set; }
        public double TTransactionsNotBooked { get; set; }
        public double UnrealizedMarginClosedProfitLoss { get; set; }
        public double UnrealizedMarginOpenProfitLoss { get; set; }
        public double UnrealizedMarginProfitLoss { get; set; }
        public double UnrealizedPositionsValue { get; set; }
    }
}
