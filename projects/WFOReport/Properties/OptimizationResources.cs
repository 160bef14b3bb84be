namespace WFOReport.Properties
{
    /// <summary>Names of the strategy performance functions (the report's base functions).</summary>
    internal class OptimizationResources
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("WFOReport.Properties.OptimizationResources", typeof(OptimizationResources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string AvgBarsInLoser
        {
            get { return ResourceManager.GetString("AvgBarsInLoser", resourceCulture); }
        }

        internal static string AvgBarsInWinner
        {
            get { return ResourceManager.GetString("AvgBarsInWinner", resourceCulture); }
        }

        internal static string AvgLosingTrade
        {
            get { return ResourceManager.GetString("AvgLosingTrade", resourceCulture); }
        }

        internal static string AvgTrade
        {
            get { return ResourceManager.GetString("AvgTrade", resourceCulture); }
        }

        internal static string AvgWinningTrade
        {
            get { return ResourceManager.GetString("AvgWinningTrade", resourceCulture); }
        }

        internal static string CustomCriteria
        {
            get { return ResourceManager.GetString("CustomCriteria", resourceCulture); }
        }

        internal static string CustomFitnessValue
        {
            get { return ResourceManager.GetString("CustomFitnessValue", resourceCulture); }
        }

        internal static string GrossLoss
        {
            get { return ResourceManager.GetString("GrossLoss", resourceCulture); }
        }

        internal static string GrossProfit
        {
            get { return ResourceManager.GetString("GrossProfit", resourceCulture); }
        }

        internal static string LosingTrades
        {
            get { return ResourceManager.GetString("LosingTrades", resourceCulture); }
        }

        internal static string MaxConsecutiveLosers
        {
            get { return ResourceManager.GetString("MaxConsecutiveLosers", resourceCulture); }
        }

        internal static string MaxConsecutiveWinners
        {
            get { return ResourceManager.GetString("MaxConsecutiveWinners", resourceCulture); }
        }

        internal static string MaxIntradayDrawdown
        {
            get { return ResourceManager.GetString("MaxIntradayDrawdown", resourceCulture); }
        }

        internal static string NetProfit
        {
            get { return ResourceManager.GetString("NetProfit", resourceCulture); }
        }

        internal static string ProcProfitable
        {
            get { return ResourceManager.GetString("ProcProfitable", resourceCulture); }
        }

        internal static string ProfitFactor
        {
            get { return ResourceManager.GetString("ProfitFactor", resourceCulture); }
        }

        internal static string ReturnOnAccount
        {
            get { return ResourceManager.GetString("ReturnOnAccount", resourceCulture); }
        }

        internal static string TotalTrades
        {
            get { return ResourceManager.GetString("TotalTrades", resourceCulture); }
        }

        internal static string WinLossRatio
        {
            get { return ResourceManager.GetString("WinLossRatio", resourceCulture); }
        }

        internal static string WinningTrades
        {
            get { return ResourceManager.GetString("WinningTrades", resourceCulture); }
        }
    }
}
