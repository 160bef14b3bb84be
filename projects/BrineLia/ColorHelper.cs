using System.Windows.Media;

namespace BrineLia
{
    /// <summary>How the alpha channel is taken between an int colour and a WPF colour.</summary>
    public enum AlphaType
    {
        /// <summary>alpha not carried: colours are opaque, the int's high byte is 0</summary>
        Default,
        Ignore,
        DontUse,
        WithoutAlpha,
        Skip,
        AT_GDIBytesIgnoreHIByte,
        /// <summary>colours are opaque; an ARGB int gets 0xFF in its high byte</summary>
        Opaque,
        /// <summary>the int's high byte is the alpha</summary>
        Set,
        AT_GDIBytesWithHIByte,
        /// <summary>the int's high byte is the alpha; 0 there means opaque</summary>
        Ensure,
        /// <summary>the int's high byte is the alpha; the int 0 is "no colour" (transparent)</summary>
        EmptyColor
    }

    /// <summary>Byte order of an int colour.</summary>
    public enum ARGBScheme
    {
        /// <summary>0xAARRGGBB</summary>
        AS_ARGB,
        DialogARGB,
        /// <summary>0x00RRGGBB</summary>
        RGB,
        /// <summary>Win32 COLORREF 0x00BBGGRR, as the core keeps colours</summary>
        COREDEF,
        ColorRef,
        BGR,
        INT_REPO_TPO,
        Common
    }

    /// <summary>Converts the core's int colours to WPF colours and back.</summary>
    public static class ColorHelper
    {
        private static bool IsArgbOrder(ARGBScheme scheme)
        {
            return scheme == ARGBScheme.AS_ARGB || scheme == ARGBScheme.DialogARGB || scheme == ARGBScheme.RGB;
        }

        private static bool CarriesAlpha(AlphaType alpha)
        {
            return alpha == AlphaType.Set || alpha == AlphaType.AT_GDIBytesWithHIByte || alpha == AlphaType.Ensure || alpha == AlphaType.EmptyColor;
        }

        public static Color IntToMediaColor(this int value, AlphaType alpha, ARGBScheme scheme)
        {
            if (alpha == AlphaType.EmptyColor && value == 0)
                return Colors.Transparent;

            byte high = (byte)((value >> 24) & 0xFF);
            byte second = (byte)((value >> 16) & 0xFF);
            byte green = (byte)((value >> 8) & 0xFF);
            byte low = (byte)(value & 0xFF);

            byte a = 0xFF;
            if (CarriesAlpha(alpha) && !(alpha == AlphaType.Ensure && high == 0))
                a = high;

            return IsArgbOrder(scheme) ? Color.FromArgb(a, second, green, low) : Color.FromArgb(a, low, green, second);
        }

        public static int MediaColorToInt(this Color color, AlphaType alpha = AlphaType.Ensure, ARGBScheme scheme = ARGBScheme.RGB)
        {
            int high = 0;
            if (CarriesAlpha(alpha))
                high = color.A;
            else if (alpha == AlphaType.Opaque && IsArgbOrder(scheme) && scheme != ARGBScheme.RGB)
                high = 0xFF;

            return IsArgbOrder(scheme)
                ? (high << 24) | (color.R << 16) | (color.G << 8) | color.B
                : (high << 24) | (color.B << 16) | (color.G << 8) | color.R;
        }
    }
}
