// Stand-in for the platform's launcher with a broker's login opener (IBelnoNo, e.g. BelnoNo.President64.12): it creates
// the opener by CLSID and asks it for the login (ShowLoginDialog). Here, after a while, the dialog's fields are printed,
// the user name and password typed and its login label clicked (or, without them, its exit label), as a user would;
// a refused login leaves the dialog open for another try, and the user then clicks exit.
// Needs a display (Xvfb).
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace PlatformHost
{
    public static class LoginOpener
    {
        /// <summary>login-opener CLSID [USER PASSWORD]: shows the opener's login dialog, fills it in and presses login (or exit).</summary>
        public static int Run(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: PlatformHost login-opener CLSID [USER PASSWORD]");
                return 2;
            }
            object opener = Program.CreateComObject(args[0]);
            Console.WriteLine("Created " + opener.GetType().FullName);
            var timer = new Timer { Interval = 1000 };
            bool loginClicked = false;
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                if (form == null) return;
                if (loginClicked)
                {
                    // the login was refused and the dialog stays open for another try: the user leaves it with exit
                    Control exit = FeedProperties.All(form).FirstOrDefault(c => c.Name == "labelExit");
                    if (exit == null) return;
                    timer.Stop();
                    Console.WriteLine("Login refused, click " + exit.Name);
                    typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(exit, new object[] { EventArgs.Empty });
                    return;
                }
                timer.Stop();
                Console.WriteLine("Dialog \"" + form.Text + "\" " + form.Size + ", icon " + (form.Icon == null ? "none" : form.Icon.Size.ToString()));
                foreach (Control c in FeedProperties.All(form).Where(c => c.Visible && (c is Label || c is TextBoxBase || c is ButtonBase)))
                    Console.WriteLine("  " + c.GetType().Name + " " + c.Name + " = \"" + c.Text + "\"" + (c is Label && ((Label)c).Image != null ? " image " + ((Label)c).Image.Size : ""));
                bool login = args.Length > 2;
                if (login)
                {
                    FeedProperties.All(form).First(c => c.Name == "txtUsername").Text = args[1];
                    FeedProperties.All(form).First(c => c.Name == "txtPassword").Text = args[2];
                }
                Control label = FeedProperties.All(form).First(c => c.Name == (login ? "labelLogin" : "labelExit"));
                Console.WriteLine("Click " + label.Name);
                typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(label, new object[] { EventArgs.Empty });
                if (login)
                {
                    loginClicked = true;
                    timer.Start();
                }
            };
            timer.Start();
            var result = new object[] { null, null };
            object ok = ComCall.Try("ShowLoginDialog", () => ComCall.Call(opener, "IBelnoNo", "ShowLoginDialog", result));
            Console.WriteLine("ShowLoginDialog = " + ok + ", user \"" + result[0] + "\", password \"" + result[1] + "\"");
            timer.Dispose();
            return 0;
        }
    }
}
