// A running request asks this whether its requester has gone (as 009 Interfaces/IRequestsMonitoring.cs).
namespace BitfinexServer.Interfaces
{
    public interface IRequestsMonitoring
    {
        bool GetIsRequestCancel();
    }
}
