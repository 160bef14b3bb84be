namespace PaperTrading.Engine
{
    /// <summary>The data feeds the platform's data server offers for paper trading.</summary>
    internal class DataSource : IDataSource
    {
        public string[] DataFeedsList
        {
            get { return DataServerClient.QueryFeeds(); }
        }
    }
}
