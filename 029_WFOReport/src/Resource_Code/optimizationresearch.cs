/*
 * Plain data holder for five settable strings with no validation or defaults, so each starts null.
 */
namespace Optimization {
    public class ContextInfo
    {
        public string DataFeed { get; set; }
        public string Exchange { get; set; }
        public string ResolutionName { get; set; }
        public string ResolutionSizeId { get; set; }
        public string Symbol { get; set; }
    }
}
