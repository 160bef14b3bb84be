using System;

namespace RestApi20.DataTypes
{
    // OANDA copy of 023 Heartbeat.cs: the account is the number Account_v2.GetAccountIDByName gives.
    [Serializable]
    public delegate void HeartbeatCallback(Heartbeat hbit);

    public class HeartbeatData
    {
        public HeartbeatData()
        {
            last_trans_id = -1;
            account = 0;
            time = DateTime.MinValue;
        }
        public DateTime time;
        public int account;
        public Int64 last_trans_id;

        public bool IsTimeInited()
        {
            return DateTime.MinValue != time;
        }
    }

    public class Heartbeat
    {
        public Heartbeat()
        {
            need_reconnect = false;
            heartbeat = new HeartbeatData();
        }

        public HeartbeatData heartbeat;
        public bool need_reconnect;
    }
}
