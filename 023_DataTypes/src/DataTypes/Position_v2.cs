/*
 * Describes a position per instrument with overall profit figures and an average price. Two
 * members of the same PositionSide_v2 type hold the long and short sides. Each side keeps its own
 * units, average price, trade id list and profit figures.
 */
using System.Collections.Generic;

namespace RestApi20.DataTypes
{
    public class Position_v2
    {
        public string instrument { get; set; }

        public double pl { get; set; }

        public double unrealizedPL { get; set; }

        public double resettablePL { get; set; }

        public double avgPrice { get; set; }

        public PositionSide_v2 longP { get; set; }

        public PositionSide_v2 shortP { get; set; }
    }

    public class PositionSide_v2
    {
        public int units { get; set; }

        public double averagePrice { get; set; }

        /// <summary>
        /// tradeIDs is a List&lt;int&gt; that nothing here creates, so it is null until assigned.
        /// </summary>
        public List<int> tradeIDs { get; set; }

        public double pl { get; set; }

        public double unrealizedPL { get; set; }

        public double resettablePL { get; set; }
    }
}
