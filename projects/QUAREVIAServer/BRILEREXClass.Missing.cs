// The parts of BRILEREXClass that none of its six first-commit files holds but they use: the event raisers (the files
// raise the declared OnX events through these names), the timer, contract-name helpers, accounts,
// history answers and the order base data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using SampleWebApp;
using WebAppClient;
using WebAPI_1;

namespace BRILEREX
{
    public enum EBarUnit { UnkBarUnit = 0, Year = 1, SemiAnnual = 2, Quarter = 3, Month = 4, Week = 5, Day = 6, Hour = 7, Min = 8 }

    public sealed partial class BRILEREXClass
    {
        // ---- event raisers: each stands for the declared event it raises ----
        private OnPriceChangedDelegate aa { get { return OnPriceChanged; } }
        private OnErrorDelegate ad { get { return OnError; } }
        private OnContractDataDelegate ae { get { return OnContractData; } }
        private OnOrderStateDelegate af { get { return OnOrderState; } }
        private OnOrderFilledDelegate ag { get { return OnOrderFilled; } }
        private OnAvgPositionChangedDelegate ah { get { return OnAvgPositionChanged; } }
        private OnContractStatusDelegate aj { get { return OnContractStatus; } }
        private OnOrderHistoryStateDelegate ak { get { return OnOrderHistoryState; } }
        private OnErrorDelegate SendLoginFailed { get { return OnError; } }
        private OnDisconnectedDelegate SendConnLost { get { return OnDisconnected; } }
        private OnConnectedDelegate SendLoginComplete
        {
            get
            {
                return delegate
                {
                    if (OnConnected != null)
                        OnConnected();
                    UpdateAccountList(true);
                };
            }
        }

        /// <summary>OnDOMChanged names the contract; the DOM builder knows its id.</summary>
        private void ai(int ContractID, OECDOMRowArr DOMData)
        {
            if (OnDOMChanged != null)
                OnDOMChanged(GetMCContrName(getFullSymbolNameByContractId((uint)ContractID)), DOMData);
        }

        // ---- state ----
        private bool m_first_connected = false;
        private bool m_first_loggedin = false;
        private static double INVALID_PRICE = NO_PRICE;
        private readonly object rt_lock = new object();
        private readonly object rt_lock2 = new object();
        private int m_TimerTicks = 0;

        private const string USD_CURRENCY = "USD";
        private const string NOT_ALLOWED_REG_VALUE = "NotAllowedBrand";
        private const string LOGGING_ONLY_LOGON_INFO_REG_VALUE = "LoggingOnlyLogonInfo";
        private const string LOGGING_RT_ACCOUNT_INFO_REG_VALUE = "LoggingRTAccountInfo";
        private const int TIMER_TICKS_PER_PNL_UPDATE = 40;    // 2 s at 50 ms
        private const int TIMER_TICKS_PER_PING = 600;         // 30 s

        // ---- timer ----
        private void OnTimedEvent(object source, EventArgs e)
        {
            ProcessAllData();
            if (!bLoginCompleted)
            {
                return;
            }
            m_TimerTicks++;
            if (bNeedReplayOrders)
            {
                bNeedReplayOrders = false;
                UpdateAccountList(false);
            }
            if (bNeedReplayPnL && (IsPosListRecved() || --ReplayTimeout <= 0))
            {
                bNeedReplayPnL = false;
                UpdatePositionList();
                UpdatePositionsData();
                RefreshAccountAttrs();
            }
            else if (0 == m_TimerTicks % TIMER_TICKS_PER_PNL_UPDATE && IsPosListRecved())
            {
                UpdatePositionList();
                UpdatePositionsData();
                RefreshAccountAttrs();
            }
            if (0 == m_TimerTicks % TIMER_TICKS_PER_PING)
            {
                DoPing();
            }
            if (m_LastOrderPlaceTime != new DateTime() && m_LastOrderPlaceTime.AddSeconds(10) < DateTime.Now)
            {
                ResetOrderPlaceTime();
                CheckNotProcOrders();
            }
        }

        private void ProcessAllData()
        {
            UpdateRT();
            UpdateDOM();
        }

        // ---- accounts ----
        public void TCAccountsReceived(AccountsReport report)
        {
            m_Events.Invoke(new MethodInvoker(() => { _TCAccountsReceived(report); }));
        }

        private void _TCAccountsReceived(AccountsReport report)
        {
            m_TradingData.AccountData = report;
            foreach (Brokerage br in report.brokerage)
            {
                foreach (SalesSeries ss in br.sales_series)
                {
                    foreach (Account acc in ss.account)
                    {
                        Log("ACCOUNT id= " + acc.account_id + " name= " + acc.name + " brokerage_account_id= " + acc.brokerage_account_id);
                        m_AccountsNameToIds[acc.name] = acc.account_id;
                        m_AccountsIdToNames[acc.account_id] = acc.name;
                    }
                }
            }
            SubscribeAccounts();
            SessionManager.GetManager().RequestStatementBalances();
        }

        /// <summary>Sends the account list (bSendList) and asks the trade subscription again, which replays order and position states.</summary>
        private void UpdateAccountList(bool bSendList)
        {
            if (bSendList && OnAccountList != null)
            {
                bAccountListRequested = true;
                string[] names = m_AccountsNameToIds.Keys.OrderBy(n => n).ToArray();
                string[] brokerageIds = new string[names.Length];
                for (int i = 0; i < names.Length; i++)
                {
                    brokerageIds[i] = names[i];
                    foreach (Brokerage br in m_TradingData.AccountData.brokerage)
                        foreach (SalesSeries ss in br.sales_series)
                            foreach (Account acc in ss.account)
                                if (acc.name == names[i])
                                    brokerageIds[i] = acc.brokerage_account_id;
                }
                OnAccountList(names, brokerageIds);
            }
            if (!bSendList)
            {
                SubscribeAccounts();
            }
        }

        // ---- contract names ----
        private static readonly Regex FuturePrefix = new Regex(@"^F\.[A-Z]{2}\.");
        private static readonly Regex MonthYear = new Regex(@"^(.+?)[FGHJKMNQUVXZ]\d{1,2}$");

        /// <summary>The platform's name of a broker symbol: futures lose the "F.US." kind/country prefix; stocks and indices keep theirs.</summary>
        private string GetMCContrName(string Symbol)
        {
            if (Symbol == null)
            {
                return "";
            }
            return FuturePrefix.Replace(Symbol, "");
        }

        private string GetMCSymbolName(ref InstrumentData Instrument)
        {
            return GetMCContrName(Instrument.Metadata.contract_symbol);
        }

        private string GetMCInvalidContrName(string Symbol)
        {
            return GetMCContrName(Symbol);
        }

        private string getFullSymbolNameByContractId(uint ContractID)
        {
            if (m_Instruments.ContainsKey(ContractID))
            {
                return m_Instruments[ContractID].Metadata.contract_symbol;
            }
            return "";
        }

        private string GetRootByName(string Symbol)
        {
            Match m = MonthYear.Match(GetMCContrName(Symbol));
            return m.Success ? m.Groups[1].Value : "";
        }

        private bool IsStock(string Symbol)
        {
            return Symbol != null && Symbol.StartsWith(NAME_PREFIX_STOCK_LIST);
        }

        private bool IsIndex(string Symbol)
        {
            return Symbol != null && Symbol.StartsWith(NAME_PREFIX_INDEX_LIST);
        }

        /// <summary>All platform names a contract is known by: its own and those it was requested under.</summary>
        private Hashtable GetContractName(ref ContractMetadata Metadata)
        {
            Hashtable names = new Hashtable();
            string name = GetMCContrName(Metadata.contract_symbol);
            names[name] = name;
            if (ReqFullNamesToContrs.ContainsKey(Metadata.contract_symbol))
            {
                foreach (string n in ((Hashtable)ReqFullNamesToContrs[Metadata.contract_symbol]).Keys)
                {
                    names[n] = n;
                }
            }
            return names;
        }

        private Dictionary<string, string> GetExchMap()
        {
            return new Dictionary<string, string> { { "US", "CME" }, { "EU", "EUREX" }, { "GB", "ICE" }, { "JP", "OSE" } };
        }

        private int GetNumDigs(uint DisplayPriceScale)
        {
            return DisplayPriceScale <= 15 ? (int)DisplayPriceScale : 0;
        }

        private bool GetContrData(ref InstrumentData Instrument, string ContrName, ref TORLAFENContractData ContrData)
        {
            if (Instrument == null || Instrument.Metadata == null)
            {
                return false;
            }
            ContractMetadata meta = Instrument.Metadata;
            ContrData.m_Symbol = ContrName;
            ContrData.m_BaseSymbol = GetRootByName(ContrName);
            ContrData.m_ID = (int)meta.contract_id;
            ContrData.m_Type = IsStock(meta.contract_symbol) ? TORLAFENContractType.ContractType_Stock
                : IsIndex(meta.contract_symbol) ? TORLAFENContractType.ContractType_Index
                : meta.cfi_code != null && meta.cfi_code.StartsWith("O") ? TORLAFENContractType.ContractType_Option
                : TORLAFENContractType.ContractType_Future;
            ContrData.m_Description = meta.description;
            ContrData.m_PriceScale = meta.correct_price_scale;
            ContrData.m_Currency = meta.currency;
            string country = meta.contract_symbol.Length > 4 && meta.contract_symbol[1] == '.' ? meta.contract_symbol.Substring(2, 2) : meta.country_code;
            ContrData.m_Exchange = country != null && exch_map.ContainsKey(country) ? exch_map[country] : (meta.mic ?? country ?? "");
            ContrData.m_ContrMonth = meta.last_trading_date != 0 ? m_BaseTime.AddMilliseconds(meta.last_trading_date) : new DateTime();
            ContrData.m_ExpMonth = meta.maturity_month_year ?? "";
            ContrData.m_MinTick = meta.tick_size;
            ContrData.m_TickSize = meta.tick_value;
            ContrData.m_UnderlContract = meta.underlying_contract_symbol ?? "";
            ContrData.m_bIsSpreadSymbol = meta.strategy_definition != null;
            ContrData.m_Adjusted = false;
            return true;
        }

        // ---- orders ----
        private bool GetManualOrderBaseData(OrderStatus o, ref TORLAFENOrderBaseData BaseData)
        {
            if (o == null || o.order == null)
            {
                return false;
            }
            Int64 IntOrderID = GetOrderIntID(o);
            long gwID;
            if (o.order_id != null && long.TryParse(o.order_id, out gwID))
            {
                IntOrderIDToGWID[IntOrderID] = gwID;
            }
            SOrderInfo info = GetOrderInfo(IntOrderID);
            double scale = m_Instruments.ContainsKey(o.order.contract_id) ? m_Instruments[o.order.contract_id].Metadata.correct_price_scale : 1;
            BaseData.m_IntOrderID = (int)IntOrderID;
            BaseData.m_BrokerOrderID = GetBrokerOrderID(o);
            BaseData.m_OCOID = GetOCOID(o);
            BaseData.m_Contract = info.m_strContract != null && info.m_strContract.Length > 0 ? info.m_strContract : GetOrderContract(o);
            BaseData.m_Account = GetOrderAccount(o);
            BaseData.m_FilledQuantity = (int)o.fill_qty;
            BaseData.m_TotalQuantity = (int)o.order.qty;
            BaseData.m_AvgPrice = o.avg_fill_price * scale;
            BaseData.m_IsEntry = info.m_OrderParams.m_bEntry;
            BaseData.m_IsBuy = (uint)Order.Side.BUY == o.order.side;
            BaseData.m_Type = GetOrderIntType((Order.OrderType)o.order.order_type);
            BaseData.m_Price = TORLAFENOrderType.StopOrder == BaseData.m_Type || TORLAFENOrderType.StopLimitOrder == BaseData.m_Type ? o.order.stop_price * scale : o.order.limit_price * scale;
            BaseData.m_Price2 = TORLAFENOrderType.StopLimitOrder == BaseData.m_Type ? o.order.limit_price * scale : 0;
            switch ((Order.Duration)o.order.duration)
            {
                case Order.Duration.GTC: BaseData.m_Flags = TORLAFENOrderTIF.OrderGTC; break;
                case Order.Duration.GTD: BaseData.m_Flags = TORLAFENOrderTIF.OrderGTD; break;
                case Order.Duration.FOK: BaseData.m_Flags = TORLAFENOrderTIF.OrderFOK; break;
                default: BaseData.m_Flags = TORLAFENOrderTIF.OrderDAY; break;
            }
            BaseData.m_Expiry = o.order.good_thru_date != 0 ? m_BaseTime.AddMilliseconds(o.order.good_thru_date) : new DateTime();
            BaseData.m_IsManual = o.order.is_manual;
            return true;
        }

        // ---- history ----
        private bool GetBarUnit(TORLAFENHistoryRequestParams HistoryRequestParams, out EBarUnit BarUnit)
        {
            switch (HistoryRequestParams.m_Type)
            {
                case TORLAFENHistoryType.MinuteHistory: BarUnit = EBarUnit.Min; return true;
                case TORLAFENHistoryType.DayHistory: BarUnit = EBarUnit.Day; return true;
            }
            BarUnit = EBarUnit.UnkBarUnit;
            return false;
        }

        private static bool IsTickHistory(TORLAFENHistoryType Type)
        {
            return TORLAFENHistoryType.TickHistory == Type || TORLAFENHistoryType.AskTickHistory == Type || TORLAFENHistoryType.BidTickHistory == Type;
        }

        private TORLAFENDataInfo GetHistoryDataInfo(TORLAFENHistoryRequestParams HistoryRequestParams)
        {
            TORLAFENDataInfo info = new TORLAFENDataInfo();
            info.m_Contract = HistoryRequestParams.m_Contract;
            info.m_SubscrType = IsTickHistory(HistoryRequestParams.m_Type) ? TORLAFENSubscrType.SubscrType_Tick
                : TORLAFENHistoryType.MinuteHistory == HistoryRequestParams.m_Type ? TORLAFENSubscrType.SubscrType_Minute : TORLAFENSubscrType.SubscrType_DailyDefault;
            info.m_Interv = 1;
            info.m_From = HistoryRequestParams.m_StartTime;
            info.m_Till = HistoryRequestParams.m_FinishTime;
            return info;
        }

        /// <summary>Answers a history request that cannot be served with an empty result.</summary>
        private void SendNoHTData(TORLAFENHistoryRequestParams HistoryRequestParams)
        {
            TORLAFENDataInfo info = GetHistoryDataInfo(HistoryRequestParams);
            if (IsTickHistory(HistoryRequestParams.m_Type))
            {
                TORLAFENTickData ticks = new TORLAFENTickData();
                ticks.m_Time = new DateTime[0]; ticks.m_Price = new double[0]; ticks.m_Size = new int[0];
                ticks.m_Type = new int[0]; ticks.m_AskPrice = new double[0]; ticks.m_BidPrice = new double[0];
                if (OnTicksReceived != null) OnTicksReceived(info, ticks);
            }
            else
            {
                TORLAFENBarData bars = NewBarData(0);
                if (OnBarsReceived != null) OnBarsReceived(info, bars);
            }
        }

        private static TORLAFENBarData NewBarData(int n)
        {
            TORLAFENBarData bars = new TORLAFENBarData();
            bars.m_Time = new DateTime[n]; bars.m_Open = new double[n]; bars.m_High = new double[n]; bars.m_Low = new double[n];
            bars.m_Close = new double[n]; bars.m_Volume = new double[n]; bars.m_UpVolume = new double[n]; bars.m_DownVolume = new double[n];
            bars.m_Ticks = new int[n]; bars.m_UpTicks = new int[n]; bars.m_DownTicks = new int[n];
            return bars;
        }

        public void HDTimeBarReportReceived(TimeBarReport report)
        {
            m_Events.Invoke(new MethodInvoker(() => { _HDTimeBarReportReceived(report); }));
        }

        private void _HDTimeBarReportReceived(TimeBarReport report)
        {
            if (!HistReqIDs.ContainsKey(report.request_id))
            {
                return;
            }
            TORLAFENHistoryRequestParams HistoryRequestParams = (TORLAFENHistoryRequestParams)HistReqIDs[report.request_id];
            Log("HistoryBars req_id= " + report.request_id + " status= " + report.status_code + " count= " + report.time_bar.Count + " msg= " + report.text_message);
            if (report.is_report_complete)
            {
                HistReqIDs.Remove(report.request_id);
            }
            uint contr_id;
            if (report.status_code >= (uint)TimeBarReport.StatusCode.FAILURE || !m_SymbolToID.TryGetValue(GetMCContrName(HistoryRequestParams.m_Contract), out contr_id) || !m_Instruments.ContainsKey(contr_id))
            {
                SendNoHTData(HistoryRequestParams);
                return;
            }
            double scale = m_Instruments[contr_id].Metadata.correct_price_scale;
            bool bDays = TORLAFENHistoryType.DayHistory == HistoryRequestParams.m_Type;
            TORLAFENBarData bars = NewBarData(report.time_bar.Count);
            for (int i = 0; i < report.time_bar.Count; i++)
            {
                TimeBar bar = report.time_bar[i];
                DateTime start = m_BaseTime.AddMilliseconds(bar.bar_utc_time);
                bars.m_Time[i] = bDays ? start.Date : start.AddMinutes(1);
                bars.m_Open[i] = bar.open_price * scale;
                bars.m_High[i] = bar.high_price * scale;
                bars.m_Low[i] = bar.low_price * scale;
                bars.m_Close[i] = bar.close_price * scale;
                bars.m_Volume[i] = bar.volume;
                bars.m_UpVolume[i] = bar.volume;
                bars.m_Ticks[i] = (int)bar.tick_volume;
            }
            if (OnBarsReceived != null)
            {
                OnBarsReceived(GetHistoryDataInfo(HistoryRequestParams), bars);
            }
        }

        public void HDTimeAndSalesReportReceived(TimeAndSalesReport report)
        {
            m_Events.Invoke(new MethodInvoker(() => { _HDTimeAndSalesReportReceived(report); }));
        }

        private void _HDTimeAndSalesReportReceived(TimeAndSalesReport report)
        {
            if (!HistReqIDs.ContainsKey(report.request_id))
            {
                return;
            }
            TORLAFENHistoryRequestParams HistoryRequestParams = (TORLAFENHistoryRequestParams)HistReqIDs[report.request_id];
            Log("HistoryTS req_id= " + report.request_id + " result= " + report.result_code + " count= " + report.quote.Count);
            if (report.is_report_complete)
            {
                HistReqIDs.Remove(report.request_id);
            }
            uint contr_id;
            if (report.result_code >= 101 || !m_SymbolToID.TryGetValue(GetMCContrName(HistoryRequestParams.m_Contract), out contr_id) || !m_Instruments.ContainsKey(contr_id))
            {
                SendNoHTData(HistoryRequestParams);
                return;
            }
            double scale = m_Instruments[contr_id].Metadata.correct_price_scale;
            List<Quote> trades = report.quote.Where(q => (uint)Quote.Type.TRADE == q.type).ToList();
            TORLAFENTickData ticks = new TORLAFENTickData();
            ticks.m_Time = new DateTime[trades.Count]; ticks.m_Price = new double[trades.Count]; ticks.m_Size = new int[trades.Count];
            ticks.m_Type = new int[trades.Count]; ticks.m_AskPrice = new double[trades.Count]; ticks.m_BidPrice = new double[trades.Count];
            double ask = INVALID_PRICE, bid = INVALID_PRICE;
            int t = 0;
            foreach (Quote q in report.quote)
            {
                if ((uint)Quote.Type.BESTASK == q.type) { ask = q.price * scale; continue; }
                if ((uint)Quote.Type.BESTBID == q.type) { bid = q.price * scale; continue; }
                if ((uint)Quote.Type.TRADE != q.type) continue;
                ticks.m_Time[t] = m_BaseTime.AddMilliseconds(q.quote_utc_time);
                ticks.m_Price[t] = q.price * scale;
                ticks.m_Size[t] = (int)q.volume;
                ticks.m_AskPrice[t] = ask;
                ticks.m_BidPrice[t] = bid;
                t++;
            }
            if (OnTicksReceived != null)
            {
                OnTicksReceived(GetHistoryDataInfo(HistoryRequestParams), ticks);
            }
        }
    }
}
