// Stand-in for the platform core opening a data feed's settings (ItsSupplier.ShowProperties, the "Properties" button of
// the data-source list): the feed shows its own dialog; here, after a while, the dialog's fields are printed and its
// OK button (the button with DialogResult.OK, else its accept button) is clicked, as a user would. Needs a display
// (Xvfb). The trade command's "properties" step uses the same for a trading plug-in's settings window.
using System;
using System.Linq;
using System.Windows.Forms;

namespace PlatformHost
{
    public static class FeedProperties
    {
        /// <summary>feed-properties CLSID [SECONDS]: shows the feed's settings dialog, prints it and presses OK.</summary>
        public static int Run(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: PlatformHost feed-properties CLSID [SECONDS]");
                return 2;
            }
            object feed = Program.CreateComObject(args[0]);
            Console.WriteLine("Created " + feed.GetType().FullName);
            int seconds = args.Length > 1 ? int.Parse(args[1]) : 2;
            using (PressOkLater(seconds))
                ComCall.Try("ShowProperties", () => ComCall.Call(feed, "ItsSupplier", "ShowProperties", 1));
            return 0;
        }

        /// <summary>After SECONDS, prints the fields of the dialog a plug-in shows and presses its OK button, as a user would.</summary>
        public static Timer PressOkLater(int seconds)
        {
            var timer = new Timer { Interval = seconds * 1000 };
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault();
                if (form == null) return;
                timer.Stop();
                Console.WriteLine("Dialog \"" + form.Text + "\"");
                foreach (Control c in All(form).Where(c => c.Visible && (c is TextBox || c is CheckBox || c is RadioButton || c is ListBox || c is ComboBox)))
                {
                    string value = c is CheckBox ? ((CheckBox)c).Checked.ToString() : c is RadioButton ? ((RadioButton)c).Checked.ToString()
                        : c is ListBox ? "[" + string.Join("; ", ((ListBox)c).Items.Cast<object>()) + "]"
                        : c is TextBox && ((TextBox)c).UseSystemPasswordChar ? new string('*', c.Text.Length) : c.Text;
                    Console.WriteLine("  " + Caption(c) + " = " + value);
                }
                Button ok = All(form).OfType<Button>().FirstOrDefault(b => b.DialogResult == DialogResult.OK) ?? form.AcceptButton as Button;
                Console.WriteLine("Click " + (ok == null ? "(no OK button: close)" : ok.Name + " \"" + ok.Text + "\""));
                if (ok != null) ok.PerformClick(); else form.Close();
            };
            timer.Start();
            return timer;
        }

        /// <summary>A field's name: its Name, else its own text (check boxes) or the text of the label added before it.</summary>
        static string Caption(Control c)
        {
            if (c.Name != "" || c is ButtonBase)
                return c.Name != "" ? c.Name : c.Text;
            int i = c.Parent.Controls.IndexOf(c);
            Label label = i > 0 ? c.Parent.Controls[i - 1] as Label : null;
            return label != null ? label.Text : c.GetType().Name;
        }

        internal static System.Collections.Generic.IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control d in All(c)) yield return d;
            }
        }
    }
}
