/*
 * Exposes the name of a single data feed as a string.
 */
namespace PaperTrading
{
    public interface IDataFeedProvider
    {
        string DataFeed { get; }
    }
}
