/*
 * Names the answers a custom message box returns; None is zero, the default value.
 */
namespace WPFControls
{
    public enum CustomMessageBoxResult
    {
        None,
        OK,
        OKNotAsk,
        Cancel,
        Yes,
        YesType,
        YesAll,
        YesNotAsk,
        No,
        NoType,
        NoAll,
        NoNotAsk,
        Retry,
        Abort
    }
}
