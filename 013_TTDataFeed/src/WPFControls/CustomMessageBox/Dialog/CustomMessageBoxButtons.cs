/*
 * Names the button sets a custom message box can offer, from a single OK to retry and abort.
 */
namespace WPFControls
{
    public enum CustomMessageBoxButtons
    {
        OK,
        OKNotAsk,
        Cancel,
        Yes,
        YesType,
        YesAll,
        No,
        NoType,
        NoAll,
        OKCancel,
        OKCancelNotAsk,
        YesNo,
        YesNoCancel,
        All,
        AllNoTypes,
        YesNoNotAsk,
        RetryAbort
    }
}
