using System.Drawing;
using System.Windows.Forms;

namespace MonteCarloEngine
{
    /// <summary>Invisible WinForms host the WPF warm-up puts a BeldeRia WPF control into.</summary>
    public class FormFake : Form
    {
        public FormFake()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Location = new Point(-32000, -32000);
            Size = new Size(100, 100);
        }
    }
}
