/*
 * Code-behind for a WPF dialog that shows a message and an editable text value, and records
 * whether it was closed with OK or Cancel. The constructor sets Result to defaultResult, so
 * closing the window in any other way leaves that value in place.
 */
using System.Windows;

namespace CustomResolutionsManager.View
{
    /// <summary>
    /// Interaction logic for TextEditView.xaml
    /// </summary>
    public partial class TextEditView
    {
        /// <summary>
        /// Dependency properties let the XAML bind to the text and the message; both default to an
        /// empty string.
        /// </summary>
        public static readonly DependencyProperty TextValueProperty =
        DependencyProperty.Register("TextValue", typeof(string), typeof(TextEditView), new UIPropertyMetadata(string.Empty));
        public string TextValue
        {
            get { return (string)GetValue(TextValueProperty); }
            set { SetValue(TextValueProperty, value); }
        }

        public static readonly DependencyProperty TextValueMessageProperty =
        DependencyProperty.Register("TextValueMessage", typeof(string), typeof(TextEditView), new UIPropertyMetadata(string.Empty));

        public string TextValueMessage
        {
            get { return (string)GetValue(TextValueMessageProperty); }
            set { SetValue(TextValueMessageProperty, value); }
        }

        private TextEditResult _result = TextEditResult.Cancel;
        public TextEditResult Result
        {
            get { return _result; }
            set { _result = value; }
        }

        public TextEditView(string textValueMessage, string textValue, string title, TextEditResult defaultResult)
        {
            InitializeComponent();
            BrineLia.SyraRia.ButtonsHidder.CreateHidder(this);

            Result = defaultResult;
            TextValue = textValue;
            Title = title;
            TextValueMessage = textValueMessage;
        }

        /// <summary>
        /// Result is set before Close, so it is already final when code that opened the dialog
        /// reads it after the window closes.
        /// </summary>
        private void CancelBtnClick(object sender, RoutedEventArgs e)
        {
            Result = TextEditResult.Cancel;
            Close();
        }
        private void OKBtnClick(object sender, RoutedEventArgs e)
        {
            Result = TextEditResult.OK;
            Close();
        }
    }
}
