// Stand-in for the core's automation answering a plug-in's modal message boxes: with the option --close-message-boxes
// (anywhere on the command line) a WinForms timer on the command's UI thread prints each message box a plug-in shows
// there (caption and text) and presses its default button, so the command goes on to its end. Needs a display (Xvfb).
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace PlatformHost
{
    public static class MessageBoxes
    {
        public const string Option = "--close-message-boxes";

        /// <summary>The arguments without the option; when it was given, starts the timer on this thread.</summary>
        public static string[] Take(string[] args)
        {
            if (!args.Contains(Option))
                return args;
            var timer = new Timer { Interval = 300 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                    if (form.GetType().DeclaringType == typeof(MessageBox))
                        Answer(form);
            };
            timer.Start();
            return args.Where(a => a != Option).ToArray();
        }

        static void Answer(Form box)
        {
            FieldInfo text = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            Button button = box.Controls.OfType<Button>().FirstOrDefault(b => b == box.AcceptButton) ?? box.Controls.OfType<Button>().FirstOrDefault();
            Console.WriteLine("MessageBox \"{0}\": {1}", box.Text, text == null ? "" : text.GetValue(box));
            Console.WriteLine("  -> " + (button == null ? "close" : button.Text));
            if (button != null) button.PerformClick(); else box.Close();
        }
    }
}
