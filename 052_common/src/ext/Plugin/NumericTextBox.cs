using System.Linq;
using System.Windows.Forms;

namespace PaperTrading.Plugin
{
    public class NumericTextBox : TextBox
    {
        private const int WM_KEYDOWN = 0x100;
        private const int WM_PASTE = 0x302;

        public override bool PreProcessMessage(ref Message msg)
        {
            if (msg.Msg == WM_KEYDOWN) // Only process key-down messages
            {
                Keys keyCode = (Keys) msg.WParam.ToInt32(); // The key that was pressed

                // Numbers check: we only allow numbers 0-9, not shift+a number
                var isNumeric = ((keyCode >= Keys.D0 && keyCode <= Keys.D9) ||
                                 (keyCode >= Keys.NumPad0 && keyCode <= Keys.NumPad9))
                                && (Control.ModifierKeys != Keys.Shift);
                var isCtrl = keyCode == Keys.Control;

                // Tab/Enter and Esc-key (for shortcuts along with control-tab or return key)
                if (keyCode == Keys.Tab || (keyCode == Keys.Tab && Control.ModifierKeys == Keys.Control)
                    || keyCode == Keys.Return || keyCode == Keys.Escape)
                    return base.PreProcessMessage(ref msg);

                // Paste check or undo
                // Check if control is pressed
                bool isUndo = keyCode == Keys.Z && Control.ModifierKeys == Keys.Control;
                bool isCut = keyCode == Keys.X && Control.ModifierKeys == Keys.Control;
                bool isCopy = keyCode == Keys.C && Control.ModifierKeys == Keys.Control;
                bool isPaste = keyCode == Keys.V && Control.ModifierKeys == Keys.Control;

                // Other special characters which are okay
                var isDeleteKey = keyCode == Keys.Delete;
                var isBackKey = keyCode == Keys.Back;
                var isInfoKey = keyCode == Keys.Up
                                || keyCode == Keys.Down
                                || keyCode == Keys.Left
                                || keyCode == Keys.Right;

                // Check if this key is allowed, if yes: always say that it is not handled yet because we want to continue search for more handlers for this control
                if (isNumeric || isCtrl || isDeleteKey || isBackKey || isInfoKey
                    || isCopy || isCut || isUndo)
                    return false;

                if (isPaste)//paste
                {
                    IDataObject iData = Clipboard.GetDataObject(); // Gets the data from clipboard
                    string stringData = (string) iData.GetData(typeof (string));
                    if (stringData == null)
                        return false;

                    // if we have only numbers in our clipboard, then we can continue
                    foreach (var c in stringData)
                    {
                        if (!char.IsDigit(c))
                            return true;
                    }
                    return false;
                }
                return true;
            }
            return base.PreProcessMessage(ref msg);
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_PASTE)//paste
            {
                IDataObject iData = Clipboard.GetDataObject(); // Gets the data from clipboard
                var stringData = (string)iData.GetData(typeof(string));

                // if we have only numbers in our clipboard, then we can continue
                if (stringData != null && stringData.Any(c => !char.IsDigit(c)))
                {
                    m.Result = new System.IntPtr(0);
                    return;
                }
            }
            base.WndProc(ref m);
        }
    }
}
