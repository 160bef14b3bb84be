/*
 * A single method that asks the implementer to request fresh updates.
 */
namespace PaperTrading
{
    public interface IQueryProcessor
    {
        void RequestUpdates();
    }
}
