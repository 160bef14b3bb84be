using System;

namespace RestApi20.DataTypes
{
    // The OANDA shape of the order properties (023 has a SAXO copy with a string account): accounts are numbered by
    // Account_v2.GetAccountIDByName.
    public interface IOrderProperties
    {
        int GetIntID();
        Int64 GetID();
        int AccountID();
        bool IsBuy();
        double Price();
        double AvgPrice();
        int Qty();
        int FilledQty();
        double PL();
        DateTime Time();
        string Instrument();
        string TIF();
        DateTime GTDTime();
    }
}
