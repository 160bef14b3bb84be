/*
 * Maps values of Optimization.TypeBaseFunctions to and from their display strings. GetNameFunction
 * goes from enum to text with a switch that reads the resource property of the same name, and
 * returns the caller's default for anything else. GetTypeFunction goes from text to enum. It
 * normalizes the input with fStr, then tests a fixed chain of candidates in order, returning the
 * first whose normalized resource string or fixed English phrase appears anywhere in the input.
 * The class holds no state, so the two methods can be called in any order.
 */
using System;
using System.Linq;

namespace WFOReport.Helper
{
    /// <summary>
    /// Helper class for converting base functions between UI strings and enum types
    /// </summary>
    public static class BaseFunctionHelper
    {
        /// <summary>
        /// Converts a base function enum type to its corresponding UI display string
        /// </summary>
        /// <param name="funcType">The base function enum type</param>
        /// <param name="defName">Default name to return if function type is not recognized</param>
        /// <returns>Localized string representation of the function</returns>
        public static String GetNameFunction(Optimization.TypeBaseFunctions funcType, String defName)
        {
            // Every branch of the switch below assigns result, so this empty string is never what
            // gets returned.
            String result = "";
            // Each of the twenty listed enum values maps to the resource property with the same
            // name. TypeBaseFunctions.None, and any value not listed, falls to the default branch.
            switch (funcType)
            {
                case Optimization.TypeBaseFunctions.AvgBarsInLoser:
                    result = Properties.OptimizationResources.AvgBarsInLoser;
                    break;
                case Optimization.TypeBaseFunctions.AvgBarsInWinner:
                    result = Properties.OptimizationResources.AvgBarsInWinner;
                    break;
                case Optimization.TypeBaseFunctions.AvgLosingTrade:
                    result = Properties.OptimizationResources.AvgLosingTrade;
                    break;
                case Optimization.TypeBaseFunctions.AvgTrade:
                    result = Properties.OptimizationResources.AvgTrade;
                    break;
                case Optimization.TypeBaseFunctions.AvgWinningTrade:
                    result = Properties.OptimizationResources.AvgWinningTrade;
                    break;
                case Optimization.TypeBaseFunctions.CustomFitnessValue:
                    result = Properties.OptimizationResources.CustomFitnessValue;
                    break;
                case Optimization.TypeBaseFunctions.GrossLoss:
                    result = Properties.OptimizationResources.GrossLoss;
                    break;
                case Optimization.TypeBaseFunctions.GrossProfit:
                    result = Properties.OptimizationResources.GrossProfit;
                    break;
                case Optimization.TypeBaseFunctions.LosingTrades:
                    result = Properties.OptimizationResources.LosingTrades;
                    break;
                case Optimization.TypeBaseFunctions.MaxConsecutiveLosers:
                    result = Properties.OptimizationResources.MaxConsecutiveLosers;
                    break;
                case Optimization.TypeBaseFunctions.MaxConsecutiveWinners:
                    result = Properties.OptimizationResources.MaxConsecutiveWinners;
                    break;
                case Optimization.TypeBaseFunctions.MaxIntradayDrawdown:
                    result = Properties.OptimizationResources.MaxIntradayDrawdown;
                    break;
                case Optimization.TypeBaseFunctions.NetProfit:
                    result = Properties.OptimizationResources.NetProfit;
                    break;
                case Optimization.TypeBaseFunctions.ProcProfitable:
                    result = Properties.OptimizationResources.ProcProfitable;
                    break;
                case Optimization.TypeBaseFunctions.ProfitFactor:
                    result = Properties.OptimizationResources.ProfitFactor;
                    break;
                case Optimization.TypeBaseFunctions.ReturnOnAccount:
                    result = Properties.OptimizationResources.ReturnOnAccount;
                    break;
                case Optimization.TypeBaseFunctions.TotalTrades:
                    result = Properties.OptimizationResources.TotalTrades;
                    break;
                case Optimization.TypeBaseFunctions.WinLossRatio:
                    result = Properties.OptimizationResources.WinLossRatio;
                    break;
                case Optimization.TypeBaseFunctions.WinningTrades:
                    result = Properties.OptimizationResources.WinningTrades;
                    break;
                case Optimization.TypeBaseFunctions.CustomCriteria:
                    result = Properties.OptimizationResources.CustomCriteria;
                    break;
                default:
                    // The caller's fallback is returned exactly as passed, so a null defName
                    // yields null for unrecognised values.
                    result = defName;
                    break;
            }
            // The text comes from the resource class at call time, so the string returned depends
            // on the resource culture in effect when the call is made.
            return result;
        }

        /// <summary>
        /// Converts a UI display string to its corresponding base function enum type
        /// </summary>
        /// <param name="name">Display string for the function</param>
        /// <returns>Corresponding base function enum type</returns>
        public static Optimization.TypeBaseFunctions GetTypeFunction(String name)
        {
            // Stays None when no candidate phrase is found in the input, so callers can test for
            // None to detect unrecognised text.
            Optimization.TypeBaseFunctions result = Optimization.TypeBaseFunctions.None;
            // The input is normalized once, and every candidate below is passed through the same
            // fStr. Matching therefore ignores letter case and ordinary spaces, and a null name
            // throws at this point.
            string normalized = fStr(name);
            // Each candidate is tested in two forms: the current resource string and a hard-coded
            // English phrase. Text in either form resolves to the same enum value. The test is
            // substring containment, not equality, so surrounding text is tolerated; for example
            // "Avg Bars in Loser (bars)" becomes "avgbarsinloser(bars)" and still matches.
            if (normalized.Contains(fStr(Properties.OptimizationResources.AvgBarsInLoser))
                || normalized.Contains(fStr("Avg Bars in Loser")))
            {
                result = Optimization.TypeBaseFunctions.AvgBarsInLoser;
            }
            else if (normalized.Contains(fStr(Properties.OptimizationResources.AvgBarsInWinner))
                || normalized.Contains(fStr("Avg Bars in Winner")))
            {
                result = Optimization.TypeBaseFunctions.AvgBarsInWinner;
            }
            else if (normalized.Contains(fStr(Properties.OptimizationResources.AvgLosingTrade))
                || normalized.Contains(fStr("Avg Losing Trade")))
            {
                // Matching is first-hit in this order, so an input naming two functions resolves
                // to the earlier one. For example "Avg Losing Trade vs Net Profit" returns
                // AvgLosingTrade, because that branch is tested before NetProfit.
                result = Optimization.TypeBaseFunctions.AvgLosingTrade;
            }
            else if (normalized.Contains(fStr(Properties.OptimizationResources.AvgTrade))
                || normalized.Contains(fStr("Avg Trade")))
            {
                // "Avg Trade" is not a substring of "Avg Losing Trade" or "Avg Winning Trade" once
                // spaces are removed. The three averages ("avgtrade", "avglosingtrade",
                // "avgwinningtrade") therefore do not shadow one another.
                result = Optimization.TypeBaseFunctions.AvgTrade;
            }
            else if (normalized.Contains(fStr(Properties.OptimizationResources.AvgWinningTrade))
                || normalized.Contains(fStr("Avg Winning Trade")))
            {
                result = Optimization.TypeBaseFunctions.AvgWinningTrade;
            }
            else if (normalized.Contains(fStr(Properties.OptimizationResources.CustomFitnessValue))
                || normalized.Contains(fStr("Custom Fitness Value")))
            {
                result = Optimization.TypeBaseFunctions.CustomFitnessValue;
            }
            else if (normalized.Contains(fStr(Properties.OptimizationResources.GrossLoss))
                || normalized.Contains(fStr("Gross Loss")))
            {
                result = Optimization.TypeBaseFunctions.GrossLoss;
            }
            else if (normalized.Contains(fStr(Properties.OptimizationResources.GrossProfit))
                || normalized.Contains(fStr("Gross Profit")))
            {
                result = Optimization.TypeBaseFunctions.GrossProfit;
            }
            else if (normalized.Contains(fStr(Properties.OptimizationResources.LosingTrades))
                || normalized.Contains(fStr("Losing Trades")))
            {
                // The singular "Avg Losing Trade" normalizes to "avglosingtrade", which lacks the
                // plural "losingtrades". Text for the average is therefore caught by the earlier
                // branch and cannot reach this one by containment.
                result = Optimization.TypeBaseFunctions.LosingTrades;
            }
            else if (normalized.Contains(fStr(Properties.OptimizationResources.MaxConsecutiveLosers))
                || normalized.Contains(fStr("Max Consecutive Losers")))
            {
                result = Optimization.TypeBaseFunctions.MaxConsecutiveLosers;
            }
            else if (normalized.Contains(fStr(Properties.OptimizationResources.MaxConsecutiveWinners))
                || normalized.Contains(fStr("Max Consecutive Winners")))
            {
                result = Optimization.TypeBaseFunctions.MaxConsecutiveWinners;
            }
            else if (normalized.Contains(fStr(Properties.OptimizationResources.MaxIntradayDrawdown))
                || normalized.Contains(fStr("Max Intraday Drawdown")))
            {
                result = Optimization.TypeBaseFunctions.MaxIntradayDrawdown;
            }
            else if (normalized.Contains(fStr(Properties.OptimizationResources.NetProfit))
                || normalized.Contains(fStr("Net Profit")))
            {
                // "Gross Profit" normalizes to "grossprofit", which does not contain "netprofit",
                // so the two profit totals stay distinct regardless of order.
                result = Optimization.TypeBaseFunctions.NetProfit;
            }
            else if (normalized.Contains(fStr(Properties.OptimizationResources.ProcProfitable))
                || normalized.Contains(fStr("% Profitable")))
            {
                // The percent sign is kept by fStr, so "% Profitable (All)" becomes
                // "%profitable(all)" and matches. The same words written without the sign match
                // only through the resource string.
                result = Optimization.TypeBaseFunctions.ProcProfitable;
            }
            else if (normalized.Contains(fStr(Properties.OptimizationResources.ProfitFactor))
                || normalized.Contains(fStr("Profit Factor")))
            {
                result = Optimization.TypeBaseFunctions.ProfitFactor;
            }
            else if (normalized.Contains(fStr(Properties.OptimizationResources.ReturnOnAccount))
                || normalized.Contains(fStr("Return on Account")))
            {
                result = Optimization.TypeBaseFunctions.ReturnOnAccount;
            }
            else if (normalized.Contains(fStr(Properties.OptimizationResources.TotalTrades))
                || normalized.Contains(fStr("Total Trades")))
            {
                result = Optimization.TypeBaseFunctions.TotalTrades;
            }
            else if (normalized.Contains(fStr(Properties.OptimizationResources.WinLossRatio))
                || normalized.Contains(fStr("Win/Loss Ratio")))
            {
                // The slash survives normalization, giving "win/lossratio". Input written as
                // "Win-Loss Ratio" or "Win Loss Ratio" does not match the English form.
                result = Optimization.TypeBaseFunctions.WinLossRatio;
            }
            else if (normalized.Contains(fStr(Properties.OptimizationResources.WinningTrades))
                || normalized.Contains(fStr("Winning Trades")))
            {
                result = Optimization.TypeBaseFunctions.WinningTrades;
            }
            else if (normalized.Contains(fStr(Properties.OptimizationResources.CustomCriteria))
                || normalized.Contains(fStr("Custom Criteria")))
            {
                // This is the last candidate tested. Input that matched nothing above falls
                // through with result still None.
                result = Optimization.TypeBaseFunctions.CustomCriteria;
            }
            // Returns the first matching value, or None.
            return result;
        }

        /// <summary>
        /// Lowercases with the invariant culture, then removes only the ordinary space character.
        /// Tabs, non-breaking spaces and punctuation are left in place. For example "Max Intraday
        /// Drawdown" becomes "maxintradaydrawdown". Calling ToLowerInvariant on a null value throws
        /// a NullReferenceException, so both the input and each resource string must be non-null.
        /// </summary>
        private static string fStr(string value)
        {
            return value.ToLowerInvariant().Replace(" ", "");
        }
    }
}
