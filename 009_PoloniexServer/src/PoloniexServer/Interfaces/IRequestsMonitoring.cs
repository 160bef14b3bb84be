/*
 * One yes/no query, GetIsRequestCancel, answered by implementers on demand.
 */
namespace PoloniexServer.Interfaces
{
    public interface IRequestsMonitoring
    {
        bool GetIsRequestCancel();
    }
}
