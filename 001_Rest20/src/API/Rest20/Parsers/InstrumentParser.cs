/*
 * Response shape holding an instrument list plus the last transaction ID as a long.
 */
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace RestApi20.Communications
{
    class InstrumentsResponse_v2
    {
        public List<DataTypes.Instrument_v2> instruments { get; set; }
        public long lastTransactionID { get; set; }
    }
}
