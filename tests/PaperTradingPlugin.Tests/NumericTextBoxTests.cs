using System.Windows.Forms;
using PaperTrading.Plugin;
using Xunit;

/// <summary>The digits-only text box, in a form (under Xvfb).</summary>
public class NumericTextBoxTests
{
    const int WM_KEYDOWN = 0x100;

    static bool KeyDown(NumericTextBox box, Keys key)
    {
        // The message needs a real window handle, so the control must sit in a shown form.
        Message msg = Message.Create(box.Handle, WM_KEYDOWN, (System.IntPtr)(int)key, System.IntPtr.Zero);
        return box.PreProcessMessage(ref msg);
    }

    [Fact]
    public void OnlyDigitAndEditingKeysPass()
    {
        using (var form = new Form())
        {
            var box = new NumericTextBox();
            form.Controls.Add(box);
            form.Show();
            // PreProcessMessage returns false for keys let through: digits, keypad digits and
            // Backspace. It returns true for swallowed keys such as letters and the period.
            Assert.False(KeyDown(box, Keys.D7));
            Assert.False(KeyDown(box, Keys.NumPad0));
            Assert.False(KeyDown(box, Keys.Back));
            Assert.True(KeyDown(box, Keys.A));
            Assert.True(KeyDown(box, Keys.OemPeriod));
        }
    }
}
