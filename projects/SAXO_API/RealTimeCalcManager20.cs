using System;
using System.Collections.Generic;
using RestApi20.DataTypes;

namespace SAXO_API
{
    /// <summary>One RealTimeCalc20 per contract: turns chart and info-price updates into quotes, and (for the status
    /// line) asks for the contract's daily bars once it is subscribed so the calc knows the previous and current day.</summary>
    public class RealTimeCalcManager20
    {
        const int FIRST_CALC_REQUEST_ID = -1000000;   // the platform's history ids are positive

        readonly Dictionary<string, RealTimeCalc20> m_Calcs = new Dictionary<string, RealTimeCalc20>();
        readonly Dictionary<string, bool> m_NeedDailyBars = new Dictionary<string, bool>();
        readonly Dictionary<int, string> m_Requests = new Dictionary<int, string>();
        int m_NextRequestID = FIRST_CALC_REQUEST_ID;

        RealTimeCalc20 GetCalc(string strContract)
        {
            RealTimeCalc20 calc;
            if (!m_Calcs.TryGetValue(strContract, out calc))
            {
                calc = new RealTimeCalc20();
                m_Calcs[strContract] = calc;
            }
            return calc;
        }

        public List<OECRTData> UpdateOnRealTime(string strContract, string Account, string AssetType, OECRTData curBar, ChartUpdate_v1 price, InfoPricesRec_v1 infoPricesRec)
        {
            return GetCalc(strContract).UpdateOnRealTime(strContract, Account, AssetType, curBar, price, infoPricesRec);
        }

        public List<OECRTData> UpdateOnInfoPrices(string strContract, string Account, string AssetType, OECRTData curBar, InfoPricesRec_v1 infoPricesRec)
        {
            return GetCalc(strContract).UpdateOnInfoPrices(strContract, Account, AssetType, curBar, infoPricesRec);
        }

        /// <summary>A contract was subscribed: its daily bars are wanted.</summary>
        public void OnSubscribe(string strContract)
        {
            GetCalc(strContract);
            if (!m_NeedDailyBars.ContainsKey(strContract))
                m_NeedDailyBars[strContract] = true;
        }

        public bool IsCalcRequestID(int id)
        {
            return m_Requests.ContainsKey(id);
        }

        /// <summary>The daily bars of a request of ours: the last two are the previous and the current day.</summary>
        public void OnHistoryCallback(int id, ref ChartRec_v1[] ht)
        {
            string strContract;
            if (!m_Requests.TryGetValue(id, out strContract))
                return;
            m_Requests.Remove(id);
            if (ht == null || ht.Length == 0)
            {
                m_NeedDailyBars[strContract] = true;   // asked again on the next round
                return;
            }
            ChartRec_v1 prev = ht.Length > 1 ? ht[ht.Length - 2] : new ChartRec_v1();
            GetCalc(strContract).Update(prev, ht[ht.Length - 1]);
        }

        /// <summary>Asks the API for the daily bars of the contracts subscribed since the last round.</summary>
        public void UpdateRealTimeCalcs(SAXO20_APIClass api)
        {
            foreach (string strContract in new List<string>(m_NeedDailyBars.Keys))
            {
                if (!m_NeedDailyBars[strContract])
                    continue;
                m_NeedDailyBars[strContract] = false;
                TORLAFENHistoryRequestParams req = new TORLAFENHistoryRequestParams();
                req.m_ID = m_NextRequestID--;
                req.m_Type = TORLAFENHistoryType.DayHistory;
                req.m_Contract = strContract;
                req.m_FinishTime = DateTime.UtcNow;
                req.m_StartTime = req.m_FinishTime.AddDays(-7);
                m_Requests[req.m_ID] = strContract;
                if (1 != api.RequestHistory(req))
                    m_Requests.Remove(req.m_ID);
            }
        }
    }
}
