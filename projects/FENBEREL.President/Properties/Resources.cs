using System.Drawing;

namespace FENBEREL.President.Properties
{
    /// <summary>Resources of the President login dialog: registry key, main order server, and the dialog's button and
    /// background images (plain drawn images in place of the artwork, which is not in the repository).</summary>
    internal static class Resources
    {
        internal static string CommonRegKey { get { return "Software\\IxteTo\\President Braravex64\\TraderServer\\President64"; } }
        internal static string MainServerAddress { get { return "orders.futures-broker.example:7003"; } }

        static Bitmap Plain(int w, int h, Color c, string text)
        {
            var b = new Bitmap(w, h);
            using (Graphics g = Graphics.FromImage(b))
            {
                g.Clear(c);
                if (text != null)
                    using (var f = new Font(FontFamily.GenericSansSerif, 9f))
                        g.DrawString(text, f, Brushes.White, 4, 4);
            }
            return b;
        }

        internal static Bitmap pnlTest_BackgroundImage { get { return Plain(360, 240, Color.FromArgb(24, 48, 96), null); } }
        internal static Bitmap labelSetup_Image { get { return Plain(80, 28, Color.SteelBlue, "Setup"); } }
        internal static Bitmap labelSetup2_Image { get { return Plain(80, 28, Color.RoyalBlue, "Setup"); } }
        internal static Bitmap labelExit_Image { get { return Plain(80, 28, Color.SteelBlue, "Exit"); } }
        internal static Bitmap labelExit2_Image { get { return Plain(80, 28, Color.RoyalBlue, "Exit"); } }
        internal static Bitmap labelLogin_Image { get { return Plain(80, 28, Color.SteelBlue, "Login"); } }
        internal static Bitmap labelLogin2_Image { get { return Plain(80, 28, Color.RoyalBlue, "Login"); } }
    }
}
