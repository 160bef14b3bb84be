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
    }

    public enum EOrderCategory
    {
        Unsupported,
        Market,
        Stop,
        Limit,
        StopLimit
    }
}
