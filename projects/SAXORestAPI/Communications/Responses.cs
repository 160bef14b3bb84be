using System.Collections.Generic;
using RestApi20.DataTypes;

namespace RestApi20.Communications
{
    // The error body a failed request answers with (SAXO library's own copy of 001's RequestError_v2).
    public class RequestError_v2
    {
        public string errorMessage { get; set; }
    }

    /// <summary>POST/PATCH trade/v2/orders: the order placed (and its related orders).</summary>
    public class OrderInfoExResponse_v2
    {
        public string OrderId { get; set; }
        public List<OrderInfoExResponse_v2> Orders { get; set; }

        public long GetFirstOrderID()
        {
            long id;
            if (OrderId != null && long.TryParse(OrderId, out id))
                return id;
            if (Orders != null)
                foreach (OrderInfoExResponse_v2 o in Orders)
                    if (o.OrderId != null && long.TryParse(o.OrderId, out id))
                        return id;
            return 0;
        }
    }

    /// <summary>DELETE trade/v2/orders/{ids}: the orders cancelled.</summary>
    public class OrderExResponse_v2
    {
        public List<OrderInfoExResponse_v2> Orders { get; set; }
    }

    /// <summary>An order request refused: {"ErrorInfo":{"ErrorCode":..,"Message":..}}.</summary>
    public class OrderErrorResponse_v2
    {
        public OrderErrorInfo_v2 ErrorInfo { get; set; }

        public bool IsRejectError()
        {
            return ErrorInfo != null && !string.IsNullOrEmpty(ErrorInfo.ErrorCode);
        }
    }

    /// <summary>A data request refused: {"ErrorCode":..,"Message":..}.</summary>
    public class DataErrorInfo_v2
    {
        public string ErrorCode { get; set; }
        public string Message { get; set; }
    }
}
