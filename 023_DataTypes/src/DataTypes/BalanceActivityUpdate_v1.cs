/*
 * Wraps one balance record in Snapshot, next to string identifiers, a state, a tag and an Int64
 * inactivity timeout.
 */
using System;

namespace RestApi20.DataTypes
{
    public class BalanceActivityUpdate_v1
    {
        public string ContextId { get; set; }
        public Int64 InactivityTimeout { get; set; }
        public string ReferenceId { get; set; }
        public BalanceActivityRec_v1 Snapshot { get; set; }
        public string State { get; set; }
        public string Tag { get; set; }
    }
}
