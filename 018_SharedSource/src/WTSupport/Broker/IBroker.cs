/*
 * Defines the states an order can be in and the basic order types. Aliases give other names for
 * the same state values.
 */
namespace IxteTo.Broker
{
    public enum EOrderState
    {
        PreSubmitted,
        Submitted,
        Cancelled,
        Filled,
        Rejected,
        Sent,
        PreCancelled,
        PartiallyFilled,
        PreModified,

        /// <summary>
        /// Aliases share values with the states above, for example ORDER_STATUS_UNKNOWN equals
        /// PreSubmitted (0). Sent has no alias.
        /// </summary>
        ORDER_STATUS_UNKNOWN = PreSubmitted, ORDER_STATUS_OPEN = Submitted, ORDER_STATUS_PARTIALLY_FILLED = PartiallyFilled,
        ORDER_STATUS_FILLED = Filled, ORDER_STATUS_CANCELLING = PreCancelled, ORDER_STATUS_CUSTOM_CANCELLED = Cancelled,
        ORDER_STATUS_CUSTOM_REJECTED = Rejected,
    }

    public enum EOrderCategory
    {
        /// <summary>
        /// Unsupported is 0, so a default or uninitialized category reads as unsupported.
        /// </summary>
        Unsupported,
        Market,
        Stop,
        Limit,
        StopLimit
    }
}
