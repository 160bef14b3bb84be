namespace PaperTrading.Engine
{
    /// <summary>What PaperTradingPlugin's EngineWrapper looks up in PaperTradingEngine.dll.</summary>
    public static class Factory
    {
        public static IBroker Create(IDataFeedProvider Provider)
        {
            return new Broker(Provider);
        }

        public static IDataSource Create()
        {
            return new DataSource();
        }
    }
}
