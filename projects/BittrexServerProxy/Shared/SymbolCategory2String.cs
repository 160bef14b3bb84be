// Names of the host's symbol categories (IxteTo.DataFeeds family A) as the core passes them in SEC_TYPE.
using System;

namespace IxteTo.DataFeeds
{
    public static class SymbolCategory2String
    {
        public static string ToString(SymbolCategory category)
        {
            string name = Enum.GetName(typeof(SymbolCategory), category) ?? ((int)category).ToString();
            return name.StartsWith("eSC_") ? name.Substring(4) : name;
        }

        /// <summary>A category name ("CRYPTO", "eSC_CRYPTO") or number; eSC_STOCK when the text names none.</summary>
        public static SymbolCategory FromString(string text)
        {
            text = (text ?? "").Trim();
            int number;
            if (int.TryParse(text, out number)) return (SymbolCategory)number;
            foreach (SymbolCategory category in Enum.GetValues(typeof(SymbolCategory)))
                if (string.Equals(ToString(category), text, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(category.ToString(), text, StringComparison.OrdinalIgnoreCase))
                    return category;
            return SymbolCategory.eSC_STOCK;
        }
    }
}
