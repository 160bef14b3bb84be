// Names of the host's price-scale codes (IxteTo.DataFeeds family A) for logs.
namespace IxteTo.DataFeeds
{
    public static class PriceScaleCodes2String
    {
        public static string ToString(PriceScaleCodes code)
        {
            return string.Format("{0} ('{1}')", code, (char)code);
        }
    }
}
