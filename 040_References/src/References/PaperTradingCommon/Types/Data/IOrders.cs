/*
 * Order collection that raises events for messages with error codes and for order state changes,
 * and tells whether an account has a market order.
 */
using System.Collections.Generic;
using ATPluginInterfaceInterop;

namespace PaperTrading
{
    public delegate void TOnOrderMessage(int trader_id, string msg, MTPA_ErrorCodes err_code);
    public delegate void TOnOrderState(Order order);

    public interface IOrders : ICollection<Order>, IQueryProcessor
    {
        event TOnOrderMessage OnMessage;
        event TOnOrderState OnOrderState;

        bool ContainMarketOrder(string account_id);
    }
}
