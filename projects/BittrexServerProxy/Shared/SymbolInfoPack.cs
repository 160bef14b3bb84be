// Building and packing of the host's SymbolInfo records (IxteTo.DataFeeds family A) for ItsSymbolListSupplierListener.DataChanged.
using System;
using System.Text;

namespace IxteTo.DataFeeds
{
    public static class SymbolInfoPack
    {
        public static unsafe SymbolInfo CreateSymbolInfo(string name, SymbolCategory category, string root, string description,
            string exchange, DateTime expiry, string currency, PriceScaleCodes priceScale, double pointValue, double minMovement)
        {
            var info = new SymbolInfo();
            Put(info.symbol_name, 32, name);
            Put(info.root, 32, root);
            Put(info.description, 80, description);
            Put(info.secType, 10, SymbolCategory2String.ToString(category));
            Put(info.exchange, 32, exchange);
            Put(info.expiry, 32, expiry.ToString("yyyyMMdd"));
            Put(info.currency, 10, currency);
            info.priceScale = (int)priceScale;
            info.pointValue = pointValue;
            info.minMovement = minMovement;
            return info;
        }

        /// <summary>An option's record: the other fields plus strike and option type.</summary>
        public static unsafe SymbolInfo CreateSymbolInfo(string name, SymbolCategory category, string root, string description,
            string exchange, DateTime expiry, double strike, string optionType, string currency, PriceScaleCodes priceScale, double pointValue, double minMovement)
        {
            var info = CreateSymbolInfo(name, category, root, description, exchange, expiry, currency, priceScale, pointValue, minMovement);
            info.strike = strike;
            Put(info.option_type, 16, optionType);
            return info;
        }

        public static byte[] SymbolInfo2Bytes(SymbolInfo[] infos)
        {
            return BarsPack.Bars2Bytes(infos);
        }

        static unsafe void Put(sbyte* field, int size, string value)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(value ?? "");
            int length = Math.Min(bytes.Length, size - 1);
            for (int i = 0; i < length; i++) field[i] = (sbyte)bytes[i];
            field[length] = 0;
        }
    }
}
