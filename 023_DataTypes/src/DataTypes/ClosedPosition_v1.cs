/*
 * Describes closed positions: opening and closing ids and prices, costs, and profit or loss in two
 * currencies. Records are nested three levels deep: an update holds a Snapshot, the snapshot holds
 * a Data array, and each element wraps one record, so a record is reached as
 * update.Snapshot.Data[i].ClosedPosition.
 */
using System;

namespace RestApi20.DataTypes
{
    public class ClosedPositionRec_v1
    {
        public string AccountId { get; set; }
        public double Amount { get; set; }
        public string AssetType { get; set; }
        public string ClientId { get; set; }
        public Int64 Uic { get; set; }
        public double ClosedProfitLoss { get; set; }
        public double ClosedProfitLossInBaseCurrency { get; set; }
        public string ClosingMethod { get; set; }
        public string ClosingPositionId { get; set; }
        public double ClosingPrice { get; set; }
        public double CostClosing { get; set; }
        public double CostClosingInBaseCurrency { get; set; }
        public double CostOpening { get; set; }
        public double CostOpeningInBaseCurrency { get; set; }
        /// <summary>
        /// ExecutionTimeClose is a non-nullable DateTime, so an unset value reads as
        /// default(DateTime) rather than null.
        /// </summary>
        public DateTime ExecutionTimeClose { get; set; }
        public string OpeningPositionId { get; set; }
        public double OpenPrice { get; set; }
    }

    /// <summary>
    /// Adds one level of wrapping around a single record and holds nothing else.
    /// </summary>
    public class ClosedPosition_v1
    {
        public ClosedPositionRec_v1 ClosedPosition { get; set; }
    }

    public class ClosedPositionSnapshot_v1
    {
        public ClosedPosition_v1[] Data { get; set; }
    }

    public class ClosedPositionUpdate_v1
    {
        public string ContextId { get; set; }
        public string ReferenceId { get; set; }
        public ClosedPositionSnapshot_v1 Snapshot { get; set; }
        public string State { get; set; }
    }
}
