// Stand-in for the project-modified Bittrex.Net client library: the caller's cancel check that the modified
// client takes with each REST request (namespace as BittrexServer's callers name it).
namespace BittrexServer.Interfaces
{
    public interface IRequestsMonitoring
    {
        bool GetIsRequestCancel();
    }
}
