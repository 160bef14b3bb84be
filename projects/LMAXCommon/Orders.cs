// Orders of the LMAX server's contract: what a plug-in asks to place (OrderPlaceParams) and the order as the server
// tracks it from the vendor API's order and execution events (Order).
using System;
using System.Globalization;
using ATPluginInterfaceInterop;
using Com.Lmax.Api;
using ApiOrder = Com.Lmax.Api.Order;

namespace LMAX.Common
{
    [Serializable]
    public sealed class OrderPlaceParams
    {
        public OrderPlaceParams(long _account_id, long _instrument_id, OrderCategory _category, OrderAction _action, decimal _contracts, TimeInForce _tif)
            : this(_account_id, _instrument_id, _category, _action, _contracts, 0, _tif) { }

        public OrderPlaceParams(long _account_id, long _instrument_id, OrderCategory _category, OrderAction _action, decimal _contracts, double _price, TimeInForce _tif)
        {
            AccountID = _account_id;
            InstrumentID = _instrument_id;
            Category = _category;
            Action = _action;
            Conracts = _contracts;
            Price = _price;
            TIF = _tif;
        }

        public long AccountID { get; private set; }
        public long InstrumentID { get; private set; }
        public OrderCategory Category { get; private set; }
        public OrderAction Action { get; private set; }
        public decimal Conracts { get; private set; }
        /// <summary>Limit price of a limit order, stop price of a stop order.</summary>
        public double Price { get; private set; }
        public TimeInForce TIF { get; private set; }

        /// <summary>The LMAX quantity: signed, negative sells.</summary>
        public decimal SignedQuantity { get { return Action == OrderAction.Buy ? Conracts : -Conracts; } }
    }

    /// <summary>An order of the account. OrderId is the instruction id it was placed with (the id the plug-ins track),
    /// BrokerOrderId the exchange's order id.</summary>
    [Serializable]
    public sealed class Order : IEquatable<Order>, ICloneable<Order>, IEntity<Order>
    {
        public Order(ApiOrder.Order _order)
        {
            Fill(_order);
        }

        public Order(ApiOrder.Execution _execution)
        {
            Fill(_execution.Order);
            if (_execution.Quantity != 0)
                FilledPriceD = (double)_execution.Price;
        }

        public Order(OrderPlaceParams _params, string _order_id)
        {
            InstructionId = _order_id;
            BrokerOrderId = string.Empty;
            AccountId = _params.AccountID;
            InstrumentId = _params.InstrumentID;
            Category = _params.Category;
            Action = _params.Action;
            Quantity = _params.Conracts;
            if (_params.Category != OrderCategory.Market)
                Price = (decimal)_params.Price;
            TIF = _params.TIF;
            State = MTPA_OrdrsStatus.MTPAORSTATUS_NEW;
        }

        void Fill(ApiOrder.Order _order)
        {
            InstructionId = _order.InstructionId;
            BrokerOrderId = _order.OrderId;
            AccountId = _order.AccountId;
            InstrumentId = _order.InstrumentId;
            Category = Utils.OrderType2Category(_order.OrderType);
            Action = _order.Quantity < 0 ? OrderAction.Sell : OrderAction.Buy;
            Quantity = Math.Abs(_order.Quantity);
            FilledQuantity = Math.Abs(_order.FilledQuantity);
            Price = Category == OrderCategory.Limit ? _order.LimitPrice : Category == OrderCategory.Stop ? _order.StopReferencePrice : null;
            TIF = _order.TimeInForce;
            State = _order.GetState();
        }

        public string ID { get { return InstructionId; } }
        public string InstructionId { get; private set; }
        public string OrderId { get { return InstructionId; } }
        public string BrokerOrderId { get; private set; }
        public long AccountId { get; private set; }
        public long InstrumentId { get; private set; }
        public OrderCategory Category { get; private set; }
        public OrderAction Action { get; private set; }
        public decimal Quantity { get; private set; }
        public decimal FilledQuantity { get; private set; }
        public double FilledPriceD { get; private set; }
        public decimal? Price { get; private set; }
        public TimeInForce TIF { get; private set; }
        public MTPA_OrdrsStatus State { get; private set; }
        public string RejectReason { get; private set; }

        public bool IsFinalState { get { return ApiOrderExtensions.IsFinal(State); } }

        /// <summary>This order updated by a newer report of it; the average fill price is kept when the report has none.</summary>
        public Order Merge(Order _newer)
        {
            var res = _newer.Clone();
            if (0 == res.FilledPriceD) res.FilledPriceD = FilledPriceD;
            if (string.IsNullOrEmpty(res.BrokerOrderId)) res.BrokerOrderId = BrokerOrderId;
            return res;
        }

        public void OnReject(string _reason)
        {
            State = MTPA_OrdrsStatus.MTPAORSTATUS_REJECTED;
            RejectReason = _reason;
        }

        public Order Clone() { return (Order)MemberwiseClone(); }

        public bool Equals(Order other)
        {
            return !ReferenceEquals(null, other) && ID == other.ID && State == other.State && FilledQuantity == other.FilledQuantity && Quantity == other.Quantity && Price == other.Price;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3} @ {4} [{5}] filled {6} @ {7} ({8})", OrderId, Action, Quantity, Category, Price, InstrumentId, FilledQuantity, FilledPriceD, State);
        }
    }

    public static class ApiOrderExtensions
    {
        /// <summary>The platform's state of a vendor order from its filled and cancelled quantities.</summary>
        public static MTPA_OrdrsStatus GetState(this ApiOrder.Order _order)
        {
            decimal qty = Math.Abs(_order.Quantity), filled = Math.Abs(_order.FilledQuantity), cancelled = Math.Abs(_order.CancelledQuantity);
            if (qty > 0 && filled >= qty) return MTPA_OrdrsStatus.MTPAORSTATUS_FILLED;
            if (cancelled > 0 && filled + cancelled >= qty) return MTPA_OrdrsStatus.MTPAORSTATUS_CANCELED;
            if (filled > 0) return MTPA_OrdrsStatus.MTPAORSTATUS_PARTIALLY_FILLED;
            return MTPA_OrdrsStatus.MTPAORSTATUS_WORKING;
        }

        public static bool IsFinalState(this ApiOrder.Order _order)
        {
            return IsFinal(_order.GetState());
        }

        internal static bool IsFinal(MTPA_OrdrsStatus _state)
        {
            return _state == MTPA_OrdrsStatus.MTPAORSTATUS_FILLED || _state == MTPA_OrdrsStatus.MTPAORSTATUS_CANCELED || _state == MTPA_OrdrsStatus.MTPAORSTATUS_REJECTED;
        }
    }
}
