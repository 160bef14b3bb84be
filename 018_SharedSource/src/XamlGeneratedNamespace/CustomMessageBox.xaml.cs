/*
 * Lists the choices for a custom message box: the buttons and check boxes it can show, the button
 * sets to ask for, the image, the result returned, and where a custom view is placed. Aliases at
 * the end of some enums share values with earlier members, so they compare equal to them.
 */
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;

namespace WPFControls
{
    public enum CustomMessageBoxContent
    {
        BtnOK,
        BtnApply,
        BtnYes,
        BtnRetry,
        BtnAbort,
        BtnNo,
        BtnCancel,
        BtnIgnore,
        ChkAllType,
        ChkAll,
        ChkNotAsk
    }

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
        RetryAbort, 
        ApplyCancel,
        ApplyCancelNotAsk,
        RetryAbortIgnore,
        RetryCancel,
        /// <summary>
        /// These aliases reuse existing sets, for example YesNoCheck and
        /// YesNoYesnowhenotherundosession both equal YesNoNotAsk.
        /// </summary>
        YesNoYesToAllNoToAll = All,
        YesNoCheck = YesNoNotAsk,
        YesNoYesnowhenotherundosession = YesNoNotAsk,
        YesnocancelCancel = YesNoCancel,
    }

    public enum CustomMessageBoxImage
    {
        None,
        Information,
        Warning,
        Error,
        Question,
        Exclamation,
        /// <summary>
        /// Asterisk equals Information, so the two cannot be told apart by value.
        /// </summary>
        Asterisk = Information,
    }

    public enum CustomMessageBoxResult
    {
        /// <summary>
        /// None is 0, the default when no result has been set.
        /// </summary>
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
        Abort,
        Apply,
        ApplyNotAsk,
        Ignore,
        YesToall = YesAll,
        /// <summary>
        /// NoToall equals NoType, while NoToAll2 equals NoAll, so the two names do not compare
        /// equal.
        /// </summary>
        NoToall = NoType,
        NoToAll2 = NoAll,
        Check = YesNotAsk,
        YesAlways = YesNotAsk,
        NoSession = No,
        /// <summary>
        /// Undo equals NoNotAsk, and NoSession equals plain No.
        /// </summary>
        Undo = NoNotAsk,
    }

    public enum CustomMessageBoxCustomViewPosition
    {
        None,
        Top,
        TopInScroll,
        BottomInScroll,
        Bottom,
        /// <summary>
        /// None is 0, the default position.
        /// </summary>
        StretchOnly,
    }
}
