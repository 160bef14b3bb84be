/*
 * Manages real-time price subscriptions and buffers the incoming ticks for the host. Info-price
 * subscriptions are grouped per account and asset type. The subscribed contracts in RTSubscr are
 * gathered into a UIC list, one REST subscription is opened for them, and the returned reference
 * ID is recorded in assetTypeInfoPricesRT, ridAssetTypes, infoPricesRefIDAssetTypes and
 * uicAssetContractNames, which the unsubscribe paths clear again. Ticks pass through UpdateRT into
 * the CurPrices cache and are appended under rt_lock to the column arrays of m_RTData, which grow
 * by UPDATE_TICK_COUNT; the flush hands them to OnPriceChanged with an empty contract ID after the
 * last tick. The file also holds token and auth-error handling with reconnects, countdown-driven
 * resubscribe retries, JSON field getters and price rounding helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using Newtonsoft.Json.Linq;
using System.Web.Script.Serialization;
using RestApi20.Communications;
using RestApi20.DataTypes;
using RestApi20;

namespace SAXO_API
{
    public sealed partial class SAXO20_APIClass : ITS_APIInterface
    {
        //-----------------------subscriptions for InfoPrices

        private void Subscribe_InfoPricesRT(string Account, string AssetType)
        {
            // An empty key together with a non-empty account name means the name could not be
            // resolved to an account.
            string AccountKey = GetAccountKey(Account);

            // The subscription still goes ahead with the empty key. The user is only told when
            // IsAccountNameExist also fails for the name.
            if (AccountKey.Length == 0 && Account.Length > 0)
            {
                Log("!!!!Subscribe_InfoPricesRT UNK account= " + Account);
                if (!IsAccountNameExist(Account))
                {
                    // invalidAccNames is used as a set, so OnInvalidAccount fires once per account
                    // name for as long as the map keeps that entry.
                    if (!invalidAccNames.ContainsKey(Account))
                    {
                        invalidAccNames[Account] = Account;
                        OnInvalidAccount(Account);
                    }
                }
            }


            string uics = "";
            string names = "";
            // uics and names are parallel lists, one entry per distinct UIC. uics is
            // comma-separated and names is tab-separated, so position r in both refers to the same
            // contract.
            GetAssetTypeRTUics(AssetType, out uics, out names);
            // When no subscribed contract has this asset type, no request is sent and no map is
            // touched.
            if (uics.Length > 0)
            {
                Log("Subscribe_InfoPricesRT AccountKey= " + AccountKey + " AssetType= " + AssetType + " uics= " + uics);
                // The callback runs when the initial snapshot arrives. It stores each snapshot
                // record under its UIC, replacing any placeholder created further down.
                string refID = Rest20.Subscribe_InfoPricesRT(AccountKey, AssetType, uics, (string responseString) =>
                {
                    Log("InfoPricesRT_INIT " + responseString);
                    var respInfo = JsonConvert.DeserializeObject<InfoPricesRT_v1>(responseString);
                    if (respInfo != null && respInfo.Snapshot != null)
                    {
                        OnUpdateSubscr(respInfo.ReferenceId);

                        // The callback may run before or after the bookkeeping below creates this
                        // entry, so both places create it only if it is absent.
                        if (!infoPricesRefIDAssetTypes.ContainsKey(respInfo.ReferenceId))
                        {
                            infoPricesRefIDAssetTypes[respInfo.ReferenceId] = new Dictionary<long, InfoPricesRec_v1>();
                        }

                        foreach (var rec in respInfo.Snapshot.Data)
                        {
                            infoPricesRefIDAssetTypes[respInfo.ReferenceId][rec.Uic] = rec;
                        }
                    }
                });
                // An empty refID means no subscription was made, so none of the bookkeeping is
                // done.
                if (refID.Length > 0)
                {
                    // assetTypeInfoPricesRT maps account, then asset type, to refID.
                    // Unsubscribe_InfoPricesRT(Account, AssetType) uses this lookup to find what
                    // to cancel.
                    if (!assetTypeInfoPricesRT.ContainsKey(Account))
                    {
                        assetTypeInfoPricesRT[Account] = new Dictionary<string, string>();
                    }
                    if (assetTypeInfoPricesRT.ContainsKey(Account))
                    {
                        assetTypeInfoPricesRT[Account][AssetType] = refID;
                    }

                    // ridAssetTypes maps the refID back to its asset type and account. The
                    // parameterless unsubscribe reads its keys to know which refIDs to cancel.
                    ridAssetTypes[refID] = new InfoPricesSubscrInfo(AssetType, Account);

                    if (!infoPricesRefIDAssetTypes.ContainsKey(refID))
                    {
                        infoPricesRefIDAssetTypes[refID] = new Dictionary<long, InfoPricesRec_v1>();
                    }
                    if (infoPricesRefIDAssetTypes.ContainsKey(refID))
                    {
                        // Example: uics "101,202" with names "A\tB" gives the pairs (101,"A") and
                        // (202,"B"). Math.Min keeps r in range for both arrays, and long.Parse
                        // throws on a non-numeric UIC.
                        var uicList = uics.Split(',');
                        var nameList = names.Split('\t');
                        for (int r = 0; r < Math.Min(uicList.Length, nameList.Length); r++)
                        {
                            var uic = long.Parse(uicList[r]);
                            // A placeholder record holding only AssetType is added for a UIC that
                            // has no data yet. A record the snapshot callback already stored is
                            // not overwritten.
                            if (!infoPricesRefIDAssetTypes[refID].ContainsKey(uic))
                            {
                                InfoPricesRec_v1 newRec = new InfoPricesRec_v1();
                                newRec.AssetType = AssetType;
                                infoPricesRefIDAssetTypes[refID][uic] = newRec;
                            }
                            // uicAssetContractNames maps a UIC, then an asset type, to the full
                            // contract key it was subscribed under.
                            if (!uicAssetContractNames.ContainsKey(uic))
                            {
                                uicAssetContractNames[uic] = new Dictionary<string, string>();
                            }
                            if (uicAssetContractNames.ContainsKey(uic))
                            {
                                uicAssetContractNames[uic][AssetType] = nameList[r];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cancels every info-price subscription. The refIDs are copied before the maps are cleared
        /// so the loop still has them; the Remove calls inside the single-refID overload then find
        /// nothing left to remove.
        /// </summary>
        private void Unsubscribe_InfoPricesRT()
        {
            var refIDs_1 = new Dictionary<string, InfoPricesSubscrInfo>(ridAssetTypes);
            assetTypeInfoPricesRT.Clear();
            ridAssetTypes.Clear();
            infoPricesRefIDAssetTypes.Clear();

            foreach (var item in refIDs_1.Keys)
            {
                Log("UnSubscribe_InfoPricesRT refID= " + item);
                Unsubscribe_InfoPricesRT(item);
            }
        }

        /// <summary>
        /// Cancels one refID with the REST layer and drops its snapshot records and its
        /// ridAssetTypes entry. The account and asset type entry in assetTypeInfoPricesRT is not
        /// touched.
        /// </summary>
        private void Unsubscribe_InfoPricesRT(string rid)
        {
            Rest20.Unsubscribe_InfoPricesRT(rid);
            infoPricesRefIDAssetTypes.Remove(rid);
            ridAssetTypes.Remove(rid);
        }

        /// <summary>
        /// Cancels the subscription for one account and asset type, if one is recorded. The per-UIC
        /// records are cleared, but the emptied dictionary stays in infoPricesRefIDAssetTypes under
        /// the refID.
        /// </summary>
        private void Unsubscribe_InfoPricesRT(string Account, string AssetType)
        {
            Log("START UnSubscribe_InfoPricesRT AssetType= " + AssetType + " Account= " + Account);
            if (assetTypeInfoPricesRT.ContainsKey(Account) && assetTypeInfoPricesRT[Account].ContainsKey(AssetType))
            {
                var refID = assetTypeInfoPricesRT[Account][AssetType];
                assetTypeInfoPricesRT[Account].Remove(AssetType);
                if (infoPricesRefIDAssetTypes.ContainsKey(refID))
                {
                    infoPricesRefIDAssetTypes[refID].Clear();
                }
                ridAssetTypes.Remove(refID);
                Log("UnSubscribe_InfoPricesRT AssetType= "+ AssetType+" Account= " + Account + " refID = " + refID);
                Rest20.Unsubscribe_InfoPricesRT(refID);
            }
            // This check runs even when nothing was found to cancel. ResetHeartbeatTime is called
            // once no contract in RTSubscr reports itself subscribed.
            if (!IsTradeSubscriptionExist())
            {
                Log("LAST_TRADE_SUBSCRIPTION_!!!");
                ResetHeartbeatTime();
            }
        }
        //-----------------------subscriptions for InfoPrices

        private bool ReSubscribeSymbols()
        {
            // Returns true unless an exception is thrown. The actual work is driven by the retry
            // counts held in NeedCancelSymbols and NeedResubscrSymbols.
            bool bRet = false;
            Log("Check ReSubscribeSymbols Start");
            try
            {
                //cancel subscribe for rids
                int cnt0 = 1;
                // The loop iterates over a copy because it writes counts back into
                // NeedCancelSymbols. Each pass lowers a key's count by one and cancels its refID
                // again; a key already at 0 is skipped but stays in the map.
                var NeedCancelSymbols_1 = new Dictionary<string, int>(NeedCancelSymbols);
                foreach (var kv in NeedCancelSymbols_1)
                {
                    int cnt = kv.Value - 1;
                    if (cnt >= 0)
                    {
                        Log("!!!ReCancel rid= " + kv.Key + " count= " + cnt);
                        NeedCancelSymbols[kv.Key] = cnt;
                        _UnsubscribeREFID_RT(kv.Key);
                        cnt0++;
                    }
                    // cnt0 starts at 1 and rises once per action, so a pass stops when cnt0
                    // reaches a multiple of REPLAY_TIMEOUT. For example, with REPLAY_TIMEOUT 10 a
                    // single call does at most 9 cancels.
                    if (cnt0 % REPLAY_TIMEOUT == 0) break;
                }

                //resubscribe by Symbol
                cnt0 = 1;
                // Contracts use the same countdown: each one is unsubscribed, its count is
                // lowered, and it is requested again through NewInstrument with a flag of true.
                var NeedResubscrSymbols_1 = new Dictionary<string, int>(NeedResubscrSymbols);
                foreach (var kv in NeedResubscrSymbols_1)
                {
                    int cnt = kv.Value - 1;
                    if (cnt >= 0)
                    {
                        Log("!!!ReSubscribe Contr= " + kv.Key + " count= " + cnt);
                        _Unsubscribe_RT(kv.Key);
                        NeedResubscrSymbols[kv.Key] = cnt;
                        NewInstrument(kv.Key, true);
                        cnt0++;
                    }
                    if (cnt0 % REPLAY_TIMEOUT == 0) break;
                }

                // The flag is set while either map holds any entry, including entries whose count
                // has reached 0.
                if (NeedCancelSymbols.Count > 0 || NeedResubscrSymbols.Count > 0)
                {
                    bNeedCheckReSubscribe = true;
                }
                bRet = true;
            }
            catch (Exception ex)
            {
                Log("ReSubscribeSymbols", ex);
            }
            Log("Check ReSubscribeSymbols Finish");
            return bRet;
        }

        /// <summary>
        /// Each subscribed contract in RTSubscr is checked against the requested asset type. The
        /// keys are copied to a list before the loop starts.
        /// </summary>
        private void GetAssetTypeRTUics(string AssetType, out string uics,out string names)
        {
            uics = "";
            names = "";

            Dictionary<string, string> tmp = new Dictionary<string, string>();
            var rtsubkeys = RTSubscr.Keys.ToList();
            foreach (var curcontr in rtsubkeys)
            {
                if (RTSubscr[curcontr].IsSubscribed())
                {
                    string assetType = "";
                    string symbol = "";
                    string contractName = "";
                    // ParseSymbolName splits the contract key into asset type, symbol and contract
                    // name. GetUIC then strips a trailing '#' from the symbol to get the UIC.
                    Rest20.ParseSymbolName(curcontr, ref assetType, ref symbol, ref contractName);
                    symbol = GetUIC(symbol);
                    // tmp removes duplicate UICs, so two contract keys with the same UIC add a
                    // single entry. names receives the full contract key, not the parsed
                    // contractName that is stored in tmp.
                    if (assetType == AssetType && !tmp.ContainsKey(symbol))
                    {
                        if (uics.Length > 0) uics += ",";
                        uics += symbol;
                        tmp[symbol] = contractName;
                        if (names.Length > 0) names += "\t";
                        names += curcontr;
                        Log("GetAssetTypeRTUics SUBSCRIBED!!!!! AssetType= " + AssetType + " names = " + names);
                    }
                }
                else
                {
                    Log("GetAssetTypeRTUics NOT_SUBSCRIBED!!!!! Symbol= " + curcontr);
                }
            }
        }

        /// <summary>
        /// Returns true at the first contract in RTSubscr that reports itself subscribed, and false
        /// for an empty map.
        /// </summary>
        private bool IsTradeSubscriptionExist()
        {
            foreach (var item in RTSubscr.Keys)
            {
                if (RTSubscr[item].IsSubscribed())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Caches the newest tick per contract and account in CurPrices and buffers every tick.
        /// Once the buffer holds more than UPDATE_TICK_COUNT ticks, ProcessAllData is called. An
        /// empty list changes nothing.
        /// </summary>
        private void UpdateRT(string strContract, string Account, List<OECRTData> RTData)
        {
            bool bUpdateRTNow = false;

            if (RTData.Count > 0)
            {
                if (!CurPrices.ContainsKey(strContract))
                {
                    CurPrices[strContract] = new Dictionary<string, OECRTData>();
                }
                //самый свежий кеш
                CurPrices[strContract][Account] = RTData.Last();

                foreach (OECRTData rt in RTData)
                {
                    // A local copy is needed because a foreach iteration variable cannot be passed
                    // by ref.
                    OECRTData rt_ = rt;
                    OnRTTick(ref rt_);
                }
                // m_CurRTIndex counts the buffered ticks. For example, with UPDATE_TICK_COUNT 100,
                // the call that leaves 101 ticks buffered triggers ProcessAllData.
                bUpdateRTNow = (m_CurRTIndex > UPDATE_TICK_COUNT);
                if (bUpdateRTNow)
                    Log("LIMIT_RT!!!!!!!");
            }
            if (bUpdateRTNow)
            {
                ProcessAllData();
            }
        }

        /// <summary>
        /// Example: "12345#" becomes "12345". An empty string, or one without a trailing '#', is
        /// returned unchanged.
        /// </summary>
        private string GetUIC(string UICParam)
        {
            if (UICParam.Length > 0 && UICParam[UICParam.Length - 1] == '#')
            {
                return UICParam.Substring(0, UICParam.Length - 1);
            }
            return UICParam;
        }

        /// <summary>
        /// Returns 0 and never writes to RTData.
        /// </summary>
        public int GetCurPrices(string strContract, ref OECRTDataArr RTData)
        {
            return 0;
        }

        /// <summary>
        /// Copies one record into column Index of every array, including m_UpVol and m_DownVol.
        /// Index must be less than the array length.
        /// </summary>
        private void InitRTTick(ref OECRTDataArr RTData, ref OECRTData Rec, int Index)
        {
            RTData.m_ContractID[Index] = Rec.m_ContractID;
            RTData.m_Ask[Index] = Rec.m_Ask;
            RTData.m_Bid[Index] = Rec.m_Bid;
            RTData.m_Last[Index] = Rec.m_Last;
            RTData.m_AskVol[Index] = Rec.m_AskVol;
            RTData.m_BidVol[Index] = Rec.m_BidVol;
            RTData.m_LastVol[Index] = Rec.m_LastVol;
            RTData.m_Change[Index] = Rec.m_Change;
            RTData.m_ChangePercent[Index] = Rec.m_ChangePercent;
            RTData.m_Open[Index] = Rec.m_Open;
            RTData.m_High[Index] = Rec.m_High;
            RTData.m_Low[Index] = Rec.m_Low;
            RTData.m_Prev[Index] = Rec.m_Prev;
            RTData.m_TotalVol[Index] = Rec.m_TotalVol;
            RTData.m_UpVol[Index] = Rec.m_UpVol;
            RTData.m_DownVol[Index] = Rec.m_DownVol;
            RTData.m_LastTime[Index] = Rec.m_LastTime;
            RTData.m_LastTimeLocal[Index] = Rec.m_LastTimeLocal;
            RTData.m_OpenInt[Index] = Rec.m_OpenInt;
            RTData.m_SubscrType[Index] = (int)Rec.m_SubscrType;
            RTData.m_RTTick[Index] = Rec.m_RTTick;
            RTData.m_Interval[Index] = Rec.m_Interval;
            RTData.m_Account[Index] = Rec.m_Account;
        }

        /// <summary>
        /// Hands this instance to realTimeCalcManager, which does all the work.
        /// </summary>
        private void UpdateRealTimeCalcs()
        {
            realTimeCalcManager.UpdateRealTimeCalcs(this);
        }

        /// <summary>
        /// Records two things under the full name: the subscription key, and the contract name
        /// produced by GetMCContrName. Both inner dictionaries act as sets, so repeated calls add
        /// nothing new, and any exception is swallowed.
        /// </summary>
        private void AddSubscrKey(string strKey, string strContract, string strFullName)
        {
            try
            {
                Log("AddSubscrKey strKey= " + strKey+ " strContract= "+ strContract+ " strFullName= "+ strFullName);
                //fullname - ключ подписки
                if (!ReqFullNamesToRTContrs.ContainsKey(strFullName))
                {
                    ReqFullNamesToRTContrs[strFullName] = new Dictionary<string, string>();
                    Log("AddFullNamesToRTContrs: Instrument.FullName= " + strFullName + " strKey= " + strKey);
                }
                ReqFullNamesToRTContrs[strFullName][strKey] = strKey;

                if (!ReqFullNamesToContrs.ContainsKey(strFullName))
                {
                    ReqFullNamesToContrs[strFullName] = new Dictionary<string, string>();
                }
                string rtContrName = GetMCContrName(strContract);
                ReqFullNamesToContrs[strFullName][rtContrName] = rtContrName;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Removes one subscription key for the full name and returns true only when it was the
        /// last key for that name. Returns false for an unknown name or on an exception, and
        /// ReqFullNamesToContrs is left unchanged.
        /// </summary>
        private bool RemoveSubscrKey(string strKey, string strContract, string strFullName)
        {
            try
            {
                Log("RemoveSubscrKey: Instrument.FullName= " + strFullName + " strKey= " + strKey);
                //fullname - ключ подписки
                if (ReqFullNamesToRTContrs.ContainsKey(strFullName))
                {
                    ReqFullNamesToRTContrs[strFullName].Remove(strKey);
                    return ReqFullNamesToRTContrs[strFullName].Count == 0;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// The key is the contract followed by a tab and a type suffix. Example: contract "X" of
        /// Minute type gives "X\tAM" for m_Field 202 (the same key as AskMinute), "X\tBM" for 200,
        /// and "X\tTM" otherwise; any type not listed gives "\tS".
        /// </summary>
        private string GetSubscrKey(TORLAFENDataInfo SubscrInfo)
        {
            return SubscrInfo.m_Contract + (TORLAFENSubscrType.SubscrType_DOM == SubscrInfo.m_SubscrType ? "\tD" :
                TORLAFENSubscrType.SubscrType_Tick == SubscrInfo.m_SubscrType ? "\tT" :
TORLAFENSubscrType.SubscrType_AskMinute == SubscrInfo.m_SubscrType ? "\tAM" :
TORLAFENSubscrType.SubscrType_BidMinute == SubscrInfo.m_SubscrType ? "\tBM" :
TORLAFENSubscrType.SubscrType_DefaultStatus == SubscrInfo.m_SubscrType ? "\tDS" :
TORLAFENSubscrType.SubscrType_Minute == SubscrInfo.m_SubscrType ? (202 == SubscrInfo.m_Field ? "\tAM" : (200 == SubscrInfo.m_Field ? "\tBM" : "\tTM")) : "\tS");
        }

        /// <summary>
        /// Tears down the info-price subscriptions and their maps, including uicAssetContractNames.
        /// It then clears ReqContrsToInstruments and unsubscribes every contract in RTSubscr.
        /// </summary>
        private void CancelRTSubscriptions()
        {
            Log("CancelRTSubscriptions Start");
            Unsubscribe_InfoPricesRT();
            assetTypeInfoPricesRT.Clear();
            infoPricesRefIDAssetTypes.Clear();
            uicAssetContractNames.Clear();

            ReqContrsToInstruments.Clear();
            UnsubscribeRTSubscriptions();
            Log("CancelRTSubscriptions Finish");
        }

        private void UnsubscribeRTSubscriptions()
        {
            // The keys are copied to a list so the loop does not iterate RTSubscr itself while
            // _Unsubscribe_RT runs.
            var rtsubkeys = RTSubscr.Keys.ToList();
            foreach (var contr in rtsubkeys)
            {
                _Unsubscribe_RT(contr);
            }
        }

        /// <summary>
        /// Sends no requests itself. It gives each contract in RTSubscr a count of 5 in
        /// NeedResubscrSymbols and sets the flag, so that ReSubscribeSymbols works through them.
        /// </summary>
        private void ResubscribeRTSubscriptions()
        {
            bNeedCheckReSubscribe = true;
            foreach (var item in RTSubscr.Keys)
            {
                NeedResubscrSymbols[item] = 5;
            }
        }

        /// <summary>
        /// Re-buffers the cached last tick of every contract and account through AddRTTick, reading
        /// from a copy of CurPrices. It does not flush and always returns 1.
        /// </summary>
        public int SendCurrentPrices()
        {
            var currentPrices = CopyRTDataDict();
            foreach (var symb in currentPrices.Values)
            {
                foreach (OECRTData pRT in symb.Values)
                {
                    OECRTData rt = pRT;
                    AddRTTick(ref rt);
                }
            }
            return 1;
        }

        /// <summary>
        /// Both dictionary levels are copied, so the caller iterates collections that are separate
        /// from CurPrices.
        /// </summary>
        private Dictionary<string, Dictionary<string, OECRTData>> CopyRTDataDict()
        {
            Dictionary<string, Dictionary<string, OECRTData>> curPrices = new Dictionary<string, Dictionary<string, OECRTData>>();
            foreach (var kv in CurPrices)
            {
                curPrices[kv.Key] = new Dictionary<string, OECRTData>(kv.Value);
            }
            return curPrices;
        }

        /// <summary>
        /// Flushes the buffer under rt_lock: an empty contract ID and account are written after the
        /// last tick as the end marker, the arrays go to OnPriceChanged, and the count is reset. An
        /// empty buffer is not sent.
        /// </summary>
        private void UpdateRT()
        {
            lock (rt_lock)
            {
                if (m_CurRTIndex > 0)
                {
                    m_RTData.m_ContractID[m_CurRTIndex] = "";//end of collection
                    m_RTData.m_Account[m_CurRTIndex] = "";
                    OnPriceChanged(m_RTData);
                    m_CurRTIndex = 0;

                    // Arrays that have grown past 5000 columns are replaced by fresh ones of
                    // UPDATE_TICK_COUNT columns, which gives up the grown capacity after each
                    // flush.
                    if (GetRTArrLength() > 5000)
                    {
                        CreateRTArr(UPDATE_TICK_COUNT);
                    }
                }
            }
        }

        private bool IsIncorrectContract(string strContract)
        {
            return IncorrectContrs.ContainsKey(strContract);
        }

        /// <summary>
        /// A later call for the same contract overwrites the stored full name.
        /// </summary>
        private void AddIncorrectContr(string strContract, string strFullName)
        {
            //запомнили неадекватный
            IncorrectContrs[strContract] = strFullName;
            Log("Incorrect Symbol " + strFullName + " " + strContract);
        }

        /// <summary>
        /// Gives the same result as IsIncorrectContract.
        /// </summary>
        private bool IsNoRTContract(string strContract)
        {
            //не адекватный
            return IsIncorrectContract(strContract);
        }

        /// <summary>
        /// Reports the symbol as a base contract with an empty exchange and description. It then
        /// reports its status as false, passing the symbol for both name arguments.
        /// </summary>
        private void OnIncorrectSymbol(string Symbl)
        {
            Log("OnIncorrectSymbol " + Symbl);

            TORLAFENContractData CData = default(TORLAFENContractData);

            CData.m_BaseSymbol = CData.m_Symbol = Symbl;
            CData.m_Type = TORLAFENContractType.BaseContract;

            CData.m_Exchange = "";
            CData.m_Description = "";

            OnContractData(CData);
            OnContractStatus(Symbl, Symbl, false);
        }

        /// <summary>
        /// Tries two error shapes in order: DataErrorInfo_v2, which needs ErrorCode and Message,
        /// then OrderErrorResponse_v2 with ErrorInfo.Message. The first match goes to ErrorCallback
        /// with code 0; if neither matches, the text is only logged.
        /// </summary>
        private void OnTradeSubscriptionError(string responseString, string subscrType, string AccountID)
        {
            string strTmp = subscrType + " subscribe error - Account: " + GetAccountAliasByID(AccountID);
            var errObj = JsonConvert.DeserializeObject<DataErrorInfo_v2>(responseString.ToString());

            if (errObj != null && errObj.ErrorCode != null && errObj.Message != null)
            {
                ErrorCallback(0, strTmp + "; Message: " + errObj.Message);
                return;
            }

            var errResp = JsonConvert.DeserializeObject<OrderErrorResponse_v2>(responseString.ToString());
            if (errResp != null && errResp.ErrorInfo != null && errResp.ErrorInfo.Message != null)
            {
                ErrorCallback(0, strTmp + "; Message: " + errResp.ErrorInfo.Message);
                return;
            }
            Log(strTmp + "; responseString= " + responseString);
        }

        /// <summary>
        /// An exception thrown by the OnError handler is caught here and logged.
        /// </summary>
        private void OnInvalidAccount(string Account)
        {
            //invalid account
            try
            {
                if (OnError != null)
                {
                    OnError("Invalid account " + Account + ". Choose a valid account in the broker profile settings in order to access the realtime data for the trading interfaces");
                }
            }
            catch (Exception)
            {
                Log("OnInvalidAccount exception");
            }
        }

        /// <summary>
        /// The field getters share one pattern. A null token or a JSON null gives the default value
        /// (0, false, DateTime.MinValue or an empty string), while a value that cannot be converted
        /// makes the explicit JToken cast throw.
        /// </summary>
        private static double GetDoubleValue(IDictionary<string, JToken> fields, string fName)
        {
            return (double)((double?)fields[fName] ?? 0);
        }
        private static long GetLongValue(IDictionary<string, JToken> fields, string fName)
        {
            return (long)((long?)fields[fName] ?? 0);
        }
        private static bool GetBoolValue(IDictionary<string, JToken> fields, string fName)
        {
            return (bool)((bool?)fields[fName] ?? false);
        }

        private static DateTime GetDateTimeValue(IDictionary<string, JToken> fields, string fName)
        {
            return (DateTime)((DateTime?)fields[fName] ?? DateTime.MinValue);
        }

        private static string GetStringValue(IDictionary<string, JToken> fields, string fName)
        {
            return (string)(string)fields[fName] ?? "";
        }

        /// <summary>
        /// Example: 0.25 gives "0.25", so 4 - 2 = 2 digits; 1E-05 gives 5 from the exponent. A
        /// MinTick of 1 or more returns its integer part, so 5.0 gives 5.
        /// </summary>
        private int GetNumDigits(double MinTick)
        {
            if (MinTick >= 1.0)
            {
                return (int)MinTick;
            }
            var strMinTick = MinTick.ToString();
            int Pos = strMinTick.IndexOf("E-");
            int nDigits = 1;

            if (-1 != Pos)
            {
                nDigits = Int32.Parse(strMinTick.Substring(Pos + 2));
            }
            else
            {
                //strip '0.'
                nDigits = strMinTick.Length - 2;
            }
            return nDigits;
        }

        //эмуляция округления цены до заданной десятины; возвр ближайшую к n известную цену
        private double _Round(double n, int nd)
        {
            // Example: n 1.23456 with nd 2 gives mult 100, Math.Round(123.456) = 123, and a result
            // of 1.23. Math.Round rounds exact halves to even, so 0.125 with nd 2 gives 0.12.
            double mult = Math.Pow(10, nd);
            return Math.Round(n * mult) / mult;
        }

        private double GetPrice(double price, int num_digs)
        {
            return _Round(price, num_digs);
        }

        /// <summary>
        /// Null or empty input returns default(DateTime). Any other string goes to DateTime.Parse
        /// with the current culture, which throws on an unrecognized format.
        /// </summary>
        private DateTime GetExpDate(string sExp)
        {
            if (sExp == null) return new DateTime();
            if (sExp.Length == 0) return new DateTime();

            return DateTime.Parse(sExp);
        }

        /// <summary>
        /// Capacity is read from m_ContractID alone, which relies on every column array having the
        /// same length.
        /// </summary>
        private int GetRTArrLength()
        {
            return m_RTData.m_ContractID.Length;
        }
        /// <summary>
        /// Grows the buffer by UPDATE_TICK_COUNT columns. The old arrays are kept in a local, new
        /// larger ones are allocated through CreateRTArr, and the first nOld columns are copied
        /// across.
        /// </summary>
        private bool ExpRTArr()
        {
            //резервная копия
            OECRTDataArr RTDataOld = this.m_RTData;
            int nOld = GetRTArrLength();

            //новый расширенный
            if (!CreateRTArr(nOld + UPDATE_TICK_COUNT))
            {
                // A false result here makes AddRTTick drop the tick it was about to store.
                return false;
            }
            Log("ExpRTArr len= " + GetRTArrLength());

            for (int n = 0; n < nOld; n++)
            {
                m_RTData.m_ContractID[n] = RTDataOld.m_ContractID[n];
                m_RTData.m_Ask[n] = RTDataOld.m_Ask[n];
                m_RTData.m_Bid[n] = RTDataOld.m_Bid[n];
                m_RTData.m_Last[n] = RTDataOld.m_Last[n];
                m_RTData.m_AskVol[n] = RTDataOld.m_AskVol[n];
                m_RTData.m_BidVol[n] = RTDataOld.m_BidVol[n];
                m_RTData.m_LastVol[n] = RTDataOld.m_LastVol[n];
                m_RTData.m_Change[n] = RTDataOld.m_Change[n];
                m_RTData.m_ChangePercent[n] = RTDataOld.m_ChangePercent[n];
                m_RTData.m_Open[n] = RTDataOld.m_Open[n];
                m_RTData.m_High[n] = RTDataOld.m_High[n];
                m_RTData.m_Low[n] = RTDataOld.m_Low[n];
                m_RTData.m_Prev[n] = RTDataOld.m_Prev[n];
                m_RTData.m_TotalVol[n] = RTDataOld.m_TotalVol[n];
                m_RTData.m_LastTime[n] = RTDataOld.m_LastTime[n];
                m_RTData.m_LastTimeLocal[n] = RTDataOld.m_LastTimeLocal[n];
                m_RTData.m_OpenInt[n] = RTDataOld.m_OpenInt[n];
                m_RTData.m_SubscrType[n] = RTDataOld.m_SubscrType[n];
                m_RTData.m_RTTick[n] = RTDataOld.m_RTTick[n];
                m_RTData.m_Interval[n] = RTDataOld.m_Interval[n];
                m_RTData.m_Account[n] = RTDataOld.m_Account[n];
            }
            // The end marker is written at index nOld, directly after the copied data.
            m_RTData.m_ContractID[nOld] = "";
            m_RTData.m_Account[nOld] = "";
            return true;
        }
        /// <summary>
        /// Appends one tick at m_CurRTIndex under rt_lock. Growing as soon as the count reaches
        /// length - 1 keeps one free slot for the end marker UpdateRT writes; for example, a length
        /// of 100 with 99 ticks grows to 100 + UPDATE_TICK_COUNT.
        /// </summary>
        private void AddRTTick(ref OECRTData RTData)
        {
            lock (rt_lock)
            {
                if (m_CurRTIndex >= GetRTArrLength() - 1)
                {
                    if (!ExpRTArr())
                    {
                        return;
                    }
                }
                m_RTData.m_ContractID[m_CurRTIndex] = RTData.m_ContractID;
                m_RTData.m_Ask[m_CurRTIndex] = RTData.m_Ask;
                m_RTData.m_Bid[m_CurRTIndex] = RTData.m_Bid;
                m_RTData.m_Last[m_CurRTIndex] = RTData.m_Last;
                m_RTData.m_AskVol[m_CurRTIndex] = RTData.m_AskVol;
                m_RTData.m_BidVol[m_CurRTIndex] = RTData.m_BidVol;
                m_RTData.m_LastVol[m_CurRTIndex] = RTData.m_LastVol;
                m_RTData.m_Change[m_CurRTIndex] = RTData.m_Change;
                m_RTData.m_ChangePercent[m_CurRTIndex] = RTData.m_ChangePercent;
                m_RTData.m_Open[m_CurRTIndex] = RTData.m_Open;
                m_RTData.m_High[m_CurRTIndex] = RTData.m_High;
                m_RTData.m_Low[m_CurRTIndex] = RTData.m_Low;
                m_RTData.m_Prev[m_CurRTIndex] = RTData.m_Prev;
                m_RTData.m_TotalVol[m_CurRTIndex] = RTData.m_TotalVol;
                m_RTData.m_LastTime[m_CurRTIndex] = RTData.m_LastTime;
                m_RTData.m_LastTimeLocal[m_CurRTIndex] = RTData.m_LastTimeLocal;
                m_RTData.m_OpenInt[m_CurRTIndex] = RTData.m_OpenInt;
                m_RTData.m_SubscrType[m_CurRTIndex] = (int)RTData.m_SubscrType;
                m_RTData.m_RTTick[m_CurRTIndex] = RTData.m_RTTick;
                m_RTData.m_Interval[m_CurRTIndex] = RTData.m_Interval;
                m_RTData.m_Account[m_CurRTIndex] = RTData.m_Account;

                m_CurRTIndex++;
            }
        }

        private void OnRTTick(ref OECRTData RTData)
        {
            // Every incoming tick is only buffered; sending happens in the flush.
            AddRTTick(ref RTData);
        }

        //-----------------

        private void ResetDOMRow(ref OECDOMRowArr rows, int r)
        {
            // Zeroes the prices and sizes of depth row r and empties its market maker.
            rows.Ask[r] = 0;
            rows.AskSize[r] = 0;
            rows.Bid[r] = 0;
            rows.BidSize[r] = 0;
            rows.MarketMaker[r] = "";
            rows.bDepthL2[r] = 0;
        }

        /// <summary>
        /// Replaces m_RTData with new arrays of Count columns; the previous contents are not kept.
        /// </summary>
        private bool CreateRTArr(long Count)
        {
            return CreateRTArr(Count, ref m_RTData);
        }
        /// <summary>
        /// Returns false if any allocation throws, for example when Count is negative.
        /// </summary>
        private static bool CreateRTArr(long Count, ref OECRTDataArr RTData)
        {
            try
            {
                RTData = new OECRTDataArr();
                RTData.m_ContractID = new string[Count];
                RTData.m_Ask = new double[Count];
                RTData.m_Bid = new double[Count];
                RTData.m_Last = new double[Count];
                RTData.m_AskVol = new int[Count];
                RTData.m_BidVol = new int[Count];
                RTData.m_LastVol = new int[Count];
                RTData.m_Change = new double[Count];
                RTData.m_ChangePercent = new double[Count];
                RTData.m_Open = new double[Count];
                RTData.m_High = new double[Count];
                RTData.m_Low = new double[Count];
                RTData.m_Prev = new double[Count];

                RTData.m_RTTick = new bool[Count];
                RTData.m_TotalVol = new int[Count];
                RTData.m_LastTime = new DateTime[Count];
                RTData.m_LastTimeLocal = new DateTime[Count];
                RTData.m_OpenInt = new int[Count];
                RTData.m_Interval = new int[Count];
                RTData.m_SubscrType = new int[Count];
                RTData.m_UpVol = new int[Count];
                RTData.m_DownVol = new int[Count];
                RTData.m_UpTicks = new int[Count];
                RTData.m_DownTicks = new int[Count];
                RTData.m_Account = new string[Count];
                return true;
            }
            catch (Exception)
            {
            }
            return false;

        }

        /// <summary>
        /// Runs after a new token is received. It resets AuthErrCount, installs the token in
        /// RestBase and loads the user info.
        /// </summary>
        private void OnAccessTokenReceivedEvent(string token, long expires_in, long refresh_token_expires_in)
        {
            try
            {
                AuthErrCount = 0;
                bool bDemoMode = IsDemoMode(ConnParams);
                AccessTokenUpdateTime = DateTime.UtcNow;

                RestBase.SetAccessToken(saxo_auth.GetAccessToken(), bDemoMode);
                Log(">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>> Logon_20 START  bDemoMode= " + bDemoMode + " expires_in= " + expires_in+ " refresh_token_expires_in= "+ refresh_token_expires_in);

                Log("UpdateUserInfo Start");
                bool bReAuth = false;
                UpdateUserInfo(ref bReAuth);
                Log("UpdateUserInfo Finish");

                // With user info loaded, client info and the trade level are set and
                // bNeedSendConnected is raised before CheckLoginCompleted. Without it, client and
                // account data are dropped, the auth object is rebuilt only when UpdateUserInfo
                // asked for re-authentication, and a reconnect is started.
                if (user_info != null)
                {
                    Log("UpdateClientInfo Start");
                    UpdateClientInfo();
                    Log("UpdateClientInfo Finish");

                    SetTradeLevel();

                    Log(">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>> Logon FINISH");
                    Log("IsIntradayNettingMode= "+IsIntradayNettingMode());
                    bNeedSendConnected = true;

                    CheckLoginCompleted();
                }
                else
                {
                    client_info = null;
                    acc_list = null;


                    Log("StartReconnect OnAccessTokenReceived");
                    if (bReAuth)
                    {
                        // A fresh SAXOAuth needs all three handlers attached again, or its token
                        // and error events would not reach this class.
                        saxo_auth = new SAXOAuth();
                        saxo_auth.OnAccessTokenReceived += OnAccessTokenReceivedEvent;
                        saxo_auth.OnAccessTokenRefreshed += OnAccessTokenRefreshedEvent;
                        saxo_auth.OnAuthError += OnAuthErrorEvent;
                        RestBase.Reset();
                    }
                    StartReconnect();
                    Log("StartReconnect Fin");
                }
            }
            catch (Exception ex)
            {
                Log("OnAccessTokenReceivedEvent", ex);
            }
        }

        /// <summary>
        /// If Rest20.UpdateAccessToken fails, AccessTokenUpdateTime is set to 15 seconds after its
        /// previous value instead of now. When there was no previous value (default DateTime), it
        /// keeps the new time. Exceptions are swallowed.
        /// </summary>
        private void OnAccessTokenRefreshedEvent(string token, long expires_in, long refresh_token_expires_in)
        {
            try
            {
                AuthErrCount = 0;
                bool bDemoMode = IsDemoMode(ConnParams);
                Log("bDemoMode= " + bDemoMode + " expires_in= " + expires_in + " refresh_token_expires_in= " + refresh_token_expires_in);

                var saveAccessTokenUpdateTime = AccessTokenUpdateTime;
                AccessTokenUpdateTime = DateTime.UtcNow;
                RestBase.SetAccessToken(saxo_auth.GetAccessToken(), bDemoMode);
                if (!Rest20.UpdateAccessToken(bDemoMode, saxo_auth.GetRefreshToken()))
                {
                    //непонятная ошибка - возвращаем старую
                    if (saveAccessTokenUpdateTime != new DateTime())
                    {
                        AccessTokenUpdateTime = saveAccessTokenUpdateTime.AddSeconds(15);
                        Log("NOT_REFRESHED!!!! AccessTokenUpdateTime= " + AccessTokenUpdateTime);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each error increments AuthErrCount and replaces the auth object. A reconnect starts only
        /// while the count is 1 to 3, and both token handlers reset the count to 0; OnError is
        /// raised on every error.
        /// </summary>
        private void OnAuthErrorEvent(string error)
        {
            try
            {
                AuthErrCount++;

                client_info = null;
                acc_list = null;
                Log("OnAuthErrorEvent error= "+ error);

                saxo_auth = new SAXOAuth();
                saxo_auth.OnAccessTokenReceived += OnAccessTokenReceivedEvent;
                saxo_auth.OnAccessTokenRefreshed += OnAccessTokenRefreshedEvent;
                saxo_auth.OnAuthError += OnAuthErrorEvent;
                RestBase.Reset();
                if (AuthErrCount < 4)
                {
                    Log("StartReconnect OnAuthError");
                    StartReconnect();
                    Log("StartReconnect Fin");
                }

                if (OnError != null)
                {
                    OnError(error);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// saxo_auth must be static, since this static method uses it. OAuth is started in demo or
        /// live mode according to the connection params, and the method always returns true.
        /// </summary>
        private static bool CheckAuthorize(ref TORLAFENConnectParams Conn_Params)
        {
            saxo_auth.doOAuth(IsDemoMode(Conn_Params));
            return true;
        }
        //-----------------
    }
}
