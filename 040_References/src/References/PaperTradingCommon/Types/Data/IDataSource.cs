/*
 * Exposes the names of the available data feeds as an array.
 */
namespace PaperTrading
{
    public interface IDataSource
    {
        string[] DataFeedsList { get; }
    }
}
