// Names of the host's symbol categories (IxteTo.DataFeeds family A) as the core passes them in SEC_TYPE.
using System;
using System.Linq;

namespace IxteTo.DataFeeds
{
    public static class SymbolCategory2String
    {
        /// <summary>The eSC_ name without its prefix ("CRYPTO"), whatever alias the value also has.</summary>
        public static string ToString(SymbolCategory category)
        {
            string name = Enum.GetNames(typeof(SymbolCategory))
                .FirstOrDefault(n => n.StartsWith("eSC_") && Enum.Parse(typeof(SymbolCategory), n).Equals(category));
            return name != null ? name.Substring(4) : ((int)category).ToString();
        }

        /// <summary>A category name ("CRYPTO", "eSC_CRYPTO") or number; eSC_STOCK when the text names none.</summary>
        public static SymbolCategory FromString(string text)
        {
            text = (text ?? "").Trim();
            int number;
            if (int.TryParse(text, out number)) return (SymbolCategory)number;
            string name = Enum.GetNames(typeof(SymbolCategory))
                .FirstOrDefault(n => string.Equals(n, text, StringComparison.OrdinalIgnoreCase) || string.Equals(n, "eSC_" + text, StringComparison.OrdinalIgnoreCase));
            return name != null ? (SymbolCategory)Enum.Parse(typeof(SymbolCategory), name) : SymbolCategory.eSC_STOCK;
        }
    }
}
