// Stand-in for the platform core opening a data feed's settings (ItsSupplier.ShowProperties, the "Properties" button of
// the data-source list): the feed shows its own dialog; here, after a while, the dialog's fields are printed and its
// OK button (the button with DialogResult.OK) is clicked, as a user would. Needs a display (Xvfb).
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
            var timer = new Timer { Interval = seconds * 1000 };
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault();
                if (form == null) return;
                timer.Stop();
                Console.WriteLine("Dialog \"" + form.Text + "\"");
                foreach (Control c in All(form).Where(c => c.Visible && (c is TextBox || c is CheckBox || c is RadioButton || c is ListBox)))
                {
                    string value = c is CheckBox ? ((CheckBox)c).Checked.ToString() : c is RadioButton ? ((RadioButton)c).Checked.ToString()
                        : c is ListBox ? "[" + string.Join("; ", ((ListBox)c).Items.Cast<object>()) + "]" : c.Text;
                    Console.WriteLine("  " + c.Name + " = " + value);
                }
                Button ok = All(form).OfType<Button>().FirstOrDefault(b => b.DialogResult == DialogResult.OK);
                Console.WriteLine("Click " + (ok == null ? "(no OK button: close)" : ok.Name + " \"" + ok.Text + "\""));
                if (ok != null) ok.PerformClick(); else form.Close();
            };
            timer.Start();
            ComCall.Try("ShowProperties", () => ComCall.Call(feed, "ItsSupplier", "ShowProperties", 1));
            timer.Dispose();
            return 0;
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
