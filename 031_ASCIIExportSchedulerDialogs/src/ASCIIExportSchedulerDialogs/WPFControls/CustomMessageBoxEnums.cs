namespace WPFControls
{
#region CustomMessageBox Custom enums

        /// <summary>
        /// Wraper for the Buttons enumeration in order to be able to rotate them in the combobox.
        /// </summary>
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
        };

        public enum CustomMessageBoxImage
        {
            None,
            Information,
            Warning,
            Error,
            Question,
        }

        /// <summary>
        /// Wraper for the DialogResult enumeration in order to be able to rotate them in the combobox.
        /// </summary>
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

        public enum CustomMessageBoxCustomViewPosition
        {
            None,
            Top,
            TopInScroll,
            BottomInScroll,
            Bottom
        };

#endregion
}
