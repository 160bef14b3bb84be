/*
 * Pairs a net position id with a base record and a view record, and builds a contract name from
 * them. Every constructor allocates both records, so they start non-null. The copying constructor
 * gives a new id to shallow clones of another position's records. Snapshot, list and activity
 * wrappers carry arrays of these positions.
 */
using System;

namespace RestApi20.DataTypes
{
    public class NetPositionInfo_v1
    {
        public NetPositionInfo_v1()
        {
            NetPositionBase = new NetPositionBaseRec_v1();
            NetPositionView = new NetPositionViewRec_v1();
        }

        public NetPositionInfo_v1( string _NetPositionId)
        {
            NetPositionId = _NetPositionId;
            NetPositionBase = new NetPositionBaseRec_v1();
            NetPositionView = new NetPositionViewRec_v1();
        }

        /// <summary>
        /// p, p.NetPositionBase and p.NetPositionView must be non-null, or a NullReferenceException
        /// follows. The clones use MemberwiseClone and so are independent copies of the value and
        /// string members.
        /// </summary>
        public NetPositionInfo_v1(NetPositionInfo_v1 p, string _NetPositionId)
        {
            NetPositionId = _NetPositionId;
            NetPositionBase = p.NetPositionBase.Clone() as NetPositionBaseRec_v1;
            NetPositionView = p.NetPositionView.Clone() as NetPositionViewRec_v1;
        }

        public NetPositionBaseRec_v1 NetPositionBase { get; set; }
        public string NetPositionId { get; set; }
        public NetPositionViewRec_v1 NetPositionView { get; set; }

        /// <summary>
        /// Takes the part of NetPositionId before the first "__" as the trader, or "" if there is
        /// none, then adds AssetType and Uic joined by commas. FxForwards also gets the ValueDate
        /// as yyyy-MM-dd. For example, "ABC__7" with Stock and Uic 211 gives "ABC,Stock,211", and
        /// "7" gives ",Stock,211". A null NetPositionId throws.
        /// </summary>
        public string GetContractName()
        {
            Int32 traderPos = NetPositionId.IndexOf("__");
            string sTrader = "";
            if( -1 != traderPos )
            {
                sTrader = NetPositionId.Substring(0, traderPos);
            }
            return sTrader + "," + NetPositionBase.AssetType + "," + NetPositionBase.Uic 
                + ((("FxForwards" == NetPositionBase.AssetType) ? "," + NetPositionBase.ValueDate.ToString("yyyy-MM-dd") : ""));
        }

    }

    public class NetPositionSnapshot_v1
    {
        public NetPositionInfo_v1[] Data { get; set; }
    }

    public class NetPositionList_v1
    {
        public NetPositionInfo_v1[] Data { get; set; }
        /// <summary>
        /// __next is a public field, not a property, unlike Data.
        /// </summary>
        public string __next;
    }

    public class NetPositionActivity_v1
    {
        public string ReferenceId { get; set; }
        public NetPositionSnapshot_v1 Snapshot { get; set; }
        public string State { get; set; }
    }
}
