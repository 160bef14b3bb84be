/*
 * Routes decoded streaming WebSocket messages to handlers chosen by their reference id, and keeps
 * the id-keyed subscription tables in step with the server. Ids that begin with an underscore are
 * control messages (heartbeat, reset, disconnect). Any other id is looked up in the subscription
 * dictionaries (RTRefSubscr, infoPricesRefIDAssetTypes, AccountRefSubscr, OpenOrderRefSubscr,
 * BalanceRefSubscr, PositionRefSubscr, ClosedPositionRefSubscr) to choose the chart, info-price,
 * order, balance or position handler. Resets unsubscribe a stream, mark the old id in
 * CancelledSubscr, then subscribe again, so late data on the old id only triggers a cancel.
 * SubscrUpdateTimes records when each stream last showed activity, and CheckTimeoutedUpdateSubscr
 * resets streams that stay silent for more than 60 seconds.
 */
using System;
using System.Text;
using System.Runtime.InteropServices; // DllImport
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.Script.Serialization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using WebSocketSharp;
using RestApi20;
using RestApi20.DataTypes;
using System.Threading;
using Newtonsoft.Json.Converters;

namespace SAXO_API
{
    public sealed partial class SAXO20_APIClass : ITS_APIInterface
    {
        /// <summary>
        /// Entry point for every parsed frame. The control check runs first; data messages are
        /// handled only when PayloadFormat is 0, the only format this code decodes as UTF-8 JSON
        /// text. Any exception from a handler is caught and logged here, so one bad frame does not
        /// escape to the caller.
        /// </summary>
        public void _DispatchParsedMessage(WebSocketMessage parsedMessage)
        {
            try
            {
                if (IsControlMessage(parsedMessage))
                {
                    Log("!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!ControlMessage");
                    // Only a format-0 control payload is turned into text for the log;
                    // ControlMessageCallBack runs whatever the format is.
                    if (parsedMessage.PayloadFormat == 0)
                    {
                        string messagePayload = Encoding.UTF8.GetString(parsedMessage.Payload);
                        Log(parsedMessage.MessageId + " : " + messagePayload);
                    }
                    ControlMessageCallBack(parsedMessage);
                }
                else if (parsedMessage.PayloadFormat == 0)
                {
                    var messagePayload = Encoding.UTF8.GetString(parsedMessage.Payload);
                    // Logging filter: closed-position data is never logged here; real-time and
                    // info-price data is logged only when _LogLevel is LogActivity; every other
                    // data message is always logged.
                    if (!ClosedPositionRefSubscr.ContainsKey(parsedMessage.ReferenceId))
                        if ((!RTRefSubscr.ContainsKey(parsedMessage.ReferenceId) && !infoPricesRefIDAssetTypes.ContainsKey(parsedMessage.ReferenceId)) || _LogLevel == LogLevel.LogActivity)//Disable InfoPrices logging
                            Log(parsedMessage.MessageId + "  referenceId= " + parsedMessage.ReferenceId + " : " + messagePayload);

                    // The cancelled check must come before the type lookups. An id in
                    // CancelledSubscr belongs to a stream replaced by a reset, so its data is not
                    // processed. The id is removed from the set, and CancelSubscription
                    // unsubscribes it once, using its prefix type.
                    if (CancelledSubscr.ContainsKey(parsedMessage.ReferenceId))
                    {
                        Log("CANCELLED_DATA!!!! referenceId= " + parsedMessage.ReferenceId + " messagePayload= " + messagePayload);
                        CancelledSubscr.Remove(parsedMessage.ReferenceId);
                        CancelSubscription(parsedMessage.ReferenceId);
                    }
                    else if (RTRefSubscr.ContainsKey(parsedMessage.ReferenceId))//"RT"
                    {
                        UpdateHeartbeatTime();
                        OnUpdateSubscr(parsedMessage.ReferenceId);
                        OnWSRealTime(parsedMessage);
                    }
                    else if (infoPricesRefIDAssetTypes.ContainsKey(parsedMessage.ReferenceId))//"IP"
                    {
                        UpdateHeartbeatTime();
                        OnUpdateSubscr(parsedMessage.ReferenceId);
                        OnWSInfoPricesRealTime(parsedMessage);
                    }
                    else if (AccountRefSubscr.ContainsKey(parsedMessage.ReferenceId))//"AS"
                    {
                        OnUpdateSubscr(parsedMessage.ReferenceId);
                        OnWSOrderEvent(parsedMessage);
                    }
                    else if (OpenOrderRefSubscr.ContainsKey(parsedMessage.ReferenceId))//"OS"
                    {
                        Log("OPEN_ORDER_ACTIVITY!!!! referenceId= " + parsedMessage.ReferenceId + " messagePayload= " + messagePayload);
                        UpdateOrderHeartbeatTime();
                        OnWSOpenOrderEvent(parsedMessage);
                    }
                    else if (BalanceRefSubscr.ContainsKey(parsedMessage.ReferenceId))//"BS"
                    {
                        UpdateBalHeartbeatTime();
                        OnWSBalanceEvent(parsedMessage);

                    }
                    else if (PositionRefSubscr.ContainsKey(parsedMessage.ReferenceId))//"PS"
                    {
                        UpdatePosHeartbeatTime();
                        OnWSPositionEvent(parsedMessage.ReferenceId, parsedMessage);
                    }
                    else if (ClosedPositionRefSubscr.ContainsKey(parsedMessage.ReferenceId))//"CPS"
                    {
                        OnWSClosedPositionEvent(parsedMessage.ReferenceId, parsedMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                Log("!!!DispatchParsedMessage error= " + ex.Message);
            }
        }

        /// <summary>
        /// Connection-close handler. It clears the subscription state, raises OnDisconnected(true),
        /// flags every account for an update and clears bLoginCompleted, so login has to complete
        /// again before the session counts as ready.
        /// </summary>
        void wbs_OnClose(object sender, CloseEventArgs e)
        {
            Log("wbs_OnClose");
            // 1005 is the WebSocket close status meaning no status code was received, so a close
            // reason is logged only when the peer sent a real code.
            if (e.Code != 1005)
                Log(String.Format("WebSocket Closed message: {0}", e.Reason));
            ClearSubscr();
            if (OnDisconnected != null)
                OnDisconnected(true);
            NeedUpdateAllAccounts();
            bLoginCompleted = false;
        }

        void wbs_OnError(object sender, WebSocketSharp.ErrorEventArgs e)
        {
            Log("wbs_OnError");
        }

        /// <summary>
        /// Control messages are recognised only by a leading underscore in ReferenceId, for example
        /// "_heartbeat" or "_disconnect".
        /// </summary>
        bool IsControlMessage(WebSocketMessage webSocketMessage)
        {
            return webSocketMessage.ReferenceId.StartsWith("_");
        }

        /// <summary>
        /// Shared decoder for control payloads: the payload bytes are read as UTF-8 JSON and
        /// deserialized straight into T, which is an array type for both heartbeat and reset
        /// messages.
        /// </summary>
        T DecodeWebSocketMessagePayload<T>(WebSocketMessage webSocketMessage)
        {
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(webSocketMessage.Payload));
        }

        /// <summary>
        /// Handles chart data for a symbol subscription. It merges the update with the cached
        /// info-price record for the instrument and with the previous price, then publishes the
        /// results through UpdateRT.
        /// </summary>
        private void OnWSRealTime(WebSocketMessage parsedMessage)
        {
            var messagePayload = Encoding.UTF8.GetString(parsedMessage.Payload);

            if (!RTRefSubscr.ContainsKey(parsedMessage.ReferenceId))
                return;

            // While a reference id is listed in ResetSubscr, its data is only logged and dropped;
            // the reset paths add ids to that table.
            if (ResetSubscr.ContainsKey(parsedMessage.ReferenceId))
            {
                Log("!!!!!RESET_RT_DATA " + parsedMessage.ReferenceId);
                return;
            }

            string symbol = RTRefSubscr[parsedMessage.ReferenceId];

            // Data arriving for the symbol shows its subscription is alive, so the symbol no
            // longer needs a resubscribe.
            NeedResubscrSymbols.Remove(symbol);

            // The raw payload is wrapped as the Data member of a JSON object, for example {"Data":
            // <payload>}, so it can be deserialized through ChartUpdate_v1's Data property.
            // Info-price, open-order and trading-activity payloads use the same wrapping.
            RestApi20.DataTypes.ChartUpdate_v1 ChartUpdate = JsonConvert.DeserializeObject<RestApi20.DataTypes.ChartUpdate_v1>("{\"Data\": " + messagePayload + "}");

            if (ChartUpdate != null)
            {
                string accountAlias = "";
                string accountID = "";
                string AssetType = "";
                // ParseSymbolName splits the symbol into three parts. The part returned in
                // accountID is parsed as a long and used as the instrument key (uic) of the
                // info-price records; text that is not numeric throws, and the dispatcher catches
                // it.
                Rest20.ParseSymbolName(symbol, ref accountAlias, ref accountID, ref AssetType);
                var uic = (long)(Int64.Parse(accountID));
                string defaultAccount = GetDefaultAccount();
                InfoPricesRec_v1 infoPricesRec = null;
                string RID = "";
                // The matching info-price record is found in two steps. The default account's
                // table maps accountAlias to an IP reference id, and that id's table maps uic to
                // the record. A miss at any step leaves infoPricesRec null, and UpdateOnRealTime
                // then receives null.
                if (assetTypeInfoPricesRT.ContainsKey(defaultAccount))
                {
                    RID = assetTypeInfoPricesRT[defaultAccount].ContainsKey(accountAlias) ? assetTypeInfoPricesRT[defaultAccount][accountAlias] : "";
                    if (infoPricesRefIDAssetTypes.ContainsKey(RID))
                        if (infoPricesRefIDAssetTypes[RID].ContainsKey(uic))
                        {
                            infoPricesRec = infoPricesRefIDAssetTypes[RID][uic];
                        }
                }

                OECRTData Prevdt = new OECRTData();
                // This path reads and stores prices under the empty account key "", so
                // CurPrices[symbol][""] supplies Prevdt. On the first update a new OECRTData is
                // used instead.
                string account = "";
                if (!CurPrices.ContainsKey(symbol))
                    CurPrices[symbol] = new Dictionary<string, OECRTData>();
                if ( CurPrices[symbol].ContainsKey (account) )
                    Prevdt = CurPrices[symbol][account];

                // UpdateOnRealTime returns a list, and every record in it is passed to UpdateRT
                // under the same symbol and account key.
                List<OECRTData> rec = realTimeCalcManager.UpdateOnRealTime(symbol, account, accountAlias, Prevdt, ChartUpdate, infoPricesRec);
                UpdateRT(symbol, account, rec);
            }
        }
        /// <summary>
        /// Handles info-price updates. The reference id must be present in both
        /// infoPricesRefIDAssetTypes and ridAssetTypes. Each record is merged into the cached
        /// record for its uic, and prices are then recomputed for the contract that the uic and
        /// asset type map to.
        /// </summary>
        private void OnWSInfoPricesRealTime(WebSocketMessage parsedMessage)
        {
            if (!infoPricesRefIDAssetTypes.ContainsKey(parsedMessage.ReferenceId) || !ridAssetTypes.ContainsKey(parsedMessage.ReferenceId))
                return;
            var subscrInfo = ridAssetTypes[parsedMessage.ReferenceId];
            var account = subscrInfo.Account;

            string messagePayload = Encoding.UTF8.GetString(parsedMessage.Payload);
            RestApi20.DataTypes.InfoPricesSnapshot_v1 InfoPricesSnapshot = JsonConvert.DeserializeObject<RestApi20.DataTypes.InfoPricesSnapshot_v1>("{\"Data\": " + messagePayload + "}");
            if (InfoPricesSnapshot != null)
            {
                if (InfoPricesSnapshot.Data != null)
                {
                    foreach(var rec in InfoPricesSnapshot.Data)
                    {
                        // A record for a uic that is not already cached is skipped; this handler
                        // never adds new uics to the cache.
                        if (infoPricesRefIDAssetTypes[parsedMessage.ReferenceId].ContainsKey(rec.Uic))
                        {
                            var prevInfoPricesRec = infoPricesRefIDAssetTypes[parsedMessage.ReferenceId][rec.Uic];
                            // Null sub-objects on the cached record are created first, so the
                            // field merges below can assign into them.
                            if (prevInfoPricesRec.PriceInfo == null)
                                prevInfoPricesRec.PriceInfo = new PriceInfo_v1();
                            if (prevInfoPricesRec.PriceInfoDetails == null)
                                prevInfoPricesRec.PriceInfoDetails = new PriceInfoDetails_v1();
                            if (prevInfoPricesRec.Quote == null)
                                prevInfoPricesRec.Quote = new QuoteRT();
                            if (prevInfoPricesRec.PriceSource == null)
                                prevInfoPricesRec.PriceSource = "";
                            if (rec.PriceInfoDetails!=null)
                                prevInfoPricesRec.PriceInfoDetails.Volume = rec.PriceInfoDetails.Volume;
                            // A value of zero is treated as not sent: High, Low, Ask, Bid and Mid
                            // are overwritten only by non-zero values, so a partial update keeps
                            // earlier values. NetChange is taken when it is non-zero, or when High
                            // and Low are both zero. With High=0, Low=0 and NetChange=0, NetChange
                            // becomes 0; with High=101.5, Low=0 and NetChange=0, the old NetChange
                            // is kept.
                            if (rec.PriceInfo != null)
                            {
                                if (0.0 != rec.PriceInfo.High)
                                    prevInfoPricesRec.PriceInfo.High = rec.PriceInfo.High;
                                if (0.0 != rec.PriceInfo.Low)
                                    prevInfoPricesRec.PriceInfo.Low = rec.PriceInfo.Low;
                                if (0.0 != rec.PriceInfo.NetChange || (0.0 == rec.PriceInfo.High && 0.0 == rec.PriceInfo.Low))
                                    prevInfoPricesRec.PriceInfo.NetChange = rec.PriceInfo.NetChange;
                            }
                            if (rec.PriceInfoDetails != null)
                            {
                                prevInfoPricesRec.PriceInfoDetails.Volume = rec.PriceInfoDetails.Volume;
                            }
                            if (rec.Quote != null)
                            {
                                if (0.0 != rec.Quote.Ask)
                                    prevInfoPricesRec.Quote.Ask = rec.Quote.Ask;
                                if (0.0 != rec.Quote.Bid)
                                    prevInfoPricesRec.Quote.Bid = rec.Quote.Bid;
                                if (0.0 != rec.Quote.Mid)
                                    prevInfoPricesRec.Quote.Mid = rec.Quote.Mid;
                            }
                            // LastUpdated is copied from every record without any check.
                            prevInfoPricesRec.LastUpdated = rec.LastUpdated;

                            if (ridAssetTypes.ContainsKey(parsedMessage.ReferenceId))
                            {
                                var assetType = subscrInfo.AssetType;
                                // FxForwards instruments also update the contract under the empty
                                // account key through UpdateOnRealTime with no chart update. This
                                // is the same "" key the chart path uses, and the CurPrices entry
                                // for the contract is created first if it is absent.
                                if ("FxForwards" == assetType && uicAssetContractNames.ContainsKey(rec.Uic))
                                {
                                    string contract = uicAssetContractNames[rec.Uic][assetType];
                                    OECRTData Prevdt = new OECRTData();
                                    if (!CurPrices.ContainsKey(contract))
                                        CurPrices[contract] = new Dictionary<string, OECRTData>();
                                    if ( CurPrices.ContainsKey(contract) && CurPrices[contract].ContainsKey(account))
                                        Prevdt = CurPrices[contract][account];

                                    List<OECRTData> retEOD = realTimeCalcManager.UpdateOnRealTime(contract, "", assetType, Prevdt, null, prevInfoPricesRec);
                                    UpdateRT(contract, "", retEOD);
                                }

                                // If a calculation manager exists for the subscription's account,
                                // the contract is also recomputed with UpdateOnInfoPrices under
                                // that account's key. The CurPrices entry is not created on this
                                // branch, so the first time it runs, Prevdt is a new OECRTData.
                                if (infoPricesCalcManagers.ContainsKey(account))
                                {
                                    var rt = infoPricesCalcManagers[account];
                                    if (uicAssetContractNames.ContainsKey(rec.Uic))
                                    {
                                        string contract = uicAssetContractNames[rec.Uic][assetType];
                                        OECRTData Prevdt = new OECRTData();
                                        if (CurPrices.ContainsKey(contract) && CurPrices[contract].ContainsKey(account))
                                            Prevdt = CurPrices[contract][account];

                                        List<OECRTData> ret = rt.UpdateOnInfoPrices(contract, account, assetType, Prevdt, prevInfoPricesRec);
                                        UpdateRT(contract, account, ret);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matches the exact control reference id; any unknown id is only logged.
        /// </summary>
        void ControlMessageCallBack(WebSocketMessage webSocketMessage)
        {
            switch (webSocketMessage.ReferenceId)
            {
                case "_heartbeat":
                    OnHeartbeatControlMessageCallBack(webSocketMessage);
                    break;
                case "_resetsubscriptions":
                    OnResetsubscriptionsControlMessageCallBack(webSocketMessage);
                    break;
                case "_disconnect":
                    OnDisconnectControlMessageCallBack(webSocketMessage);
                    break;
                default:
                    Log("Unknown control message reference id: " + webSocketMessage.ReferenceId);
                    break;
            }
        }

        /// <summary>
        /// A heartbeat payload is an array of messages, and each message holds a Heartbeats list.
        /// The originating ids are flattened and deduplicated, so each subscription is refreshed
        /// once per frame; for example, ids RT1, RT1 and PS2 give RT1 and PS2. The query is
        /// evaluated again by Join, Count and the loop.
        /// </summary>
        void OnHeartbeatControlMessageCallBack(WebSocketMessage webSocketMessage)
        {
            var heartbeatControlMessages = DecodeWebSocketMessagePayload<HeartbeatControlMessage[]>(webSocketMessage);

            IEnumerable<string> heartbeatReferenceIds = heartbeatControlMessages
                .Select(h => h.Heartbeats.Select(h1 => h1.OriginatingReferenceId))
                .SelectMany(ids => ids)
                .Distinct();

            string referenceIdsJoined = string.Join(",", heartbeatReferenceIds);

            Log(string.Format("MessageId= {0} - HeartBeat control message received for reference ids {1}. Count= {2}", webSocketMessage.MessageId, referenceIdsJoined, heartbeatReferenceIds.Count()));

            // A heartbeat counts as activity. RT, IP and AS ids refresh their per-id times, which
            // keeps CheckTimeoutedUpdateSubscr from resetting them; OS, PS and BS refresh their
            // own heartbeat times. An id that matches no table is ignored.
            foreach (var rid in heartbeatReferenceIds)
            {
                if (RTRefSubscr.ContainsKey(rid) || infoPricesRefIDAssetTypes.ContainsKey(rid))
                {
                    Log("RT_HEARTBEAT rid= " + rid);
                    OnUpdateSubscr(rid);
                    UpdateHeartbeatTime();
                }
                else if ( OpenOrderRefSubscr.ContainsKey(rid))
                {
                    Log("ORDER_HEARTBEAT rid= " + rid);
                    UpdateOrderHeartbeatTime();
                }
                else if (PositionRefSubscr.ContainsKey(rid))
                {
                    Log("POS_HEARTBEAT rid= " + rid);
                    UpdatePosHeartbeatTime();
                }
                else if (BalanceRefSubscr.ContainsKey(rid))
                {
                    Log("BAL_HEARTBEAT rid= " + rid);
                    UpdateBalHeartbeatTime();
                }
                else if (AccountRefSubscr.ContainsKey (rid))
                {
                    OnUpdateSubscr(rid);
                }
            }
        }

        /// <summary>
        /// The reset is reported through OnError before any work starts. Each decoded message
        /// either lists target ids, which are reset one by one, or has a null or empty list, which
        /// resets everything. For example, TargetReferenceIds ["RT12","PS3"] leads to two
        /// OnResetsubscription calls.
        /// </summary>
        void OnResetsubscriptionsControlMessageCallBack(WebSocketMessage webSocketMessage)
        {
            string text = string.Format("MessageId= {0} - Reset Subscription control message received.", webSocketMessage.MessageId);
            Log(text);
            if (OnError != null)
                OnError(text);

            var resetControlMessages = DecodeWebSocketMessagePayload<ResetSubscriptionsControlMessage[]>(webSocketMessage);
            foreach (var resetcontrol in resetControlMessages)
            {
                if (resetcontrol.TargetReferenceIds != null && resetcontrol.TargetReferenceIds.Length > 0)
                {
                    foreach (string rid in resetcontrol.TargetReferenceIds)
                    {
                        OnResetsubscription(rid);
                    }
                }
                else
                {
                    OnResetALLSubscriptions();
                }
            }
            Log("Reset Subscription finish.");
        }

        /// <summary>
        /// Full reset. Every RT id is marked in ResetSubscr so its data is dropped, the five event
        /// streams are unsubscribed, and WaitForUnsubscribed runs before any resubscribe, so the
        /// old streams end before the new ones are requested. RT symbols and info prices are then
        /// resubscribed, followed by the event streams.
        /// </summary>
        void OnResetALLSubscriptions()
        {
            Log("OnResetsubscriptionsALL");
            foreach (String rid in RTRefSubscr.Keys)
                ResetSubscr[rid] = "";

            UnsubscribePositionEvents();
            UnsubscribeClosedPositionEvents();
            UnsubscribeBalancesEvents();
            UnsubscribeOpenOrdersEvents();
            UnsubscribeAccountEvents();
            WaitForUnsubscribed();

            ResubscribeRTSubscriptions();
            ReSubscribeInfoPricesRT();

            // A subscribe call counts as successful only when it returns 1. All five calls run
            // even if an earlier one fails, and any failure leads to ReconnectOnSubscrFailed.
            bool bAccountSubscribed = (1 == SubscribeAccountEvents(true));
            bool bOpenOrderSubscribed = (1 == SubscribeOpenOrdersEvents());
            bool bPositionSubscribed = (1 == SubscribePositionEvents());
            bool bClosedPositionSubscribed = (1 == SubscribeClosedPositionEvents());
            bool bBalanceSubscribed = (1 == SubscribeBalancesEvents());
            if ( !bAccountSubscribed || !bOpenOrderSubscribed || !bPositionSubscribed || !bClosedPositionSubscribed || !bBalanceSubscribed )
                ReconnectOnSubscrFailed();

            Log("OnResetsubscriptionsALL END");
        }

        /// <summary>
        /// Resets one subscription, chosen by the prefix of its reference id; for example, "CPS7"
        /// gives "CPS". A prefix with no case does nothing, and exceptions are logged instead of
        /// thrown.
        /// </summary>
        void OnResetsubscription(string rid)
        {
            Log("Resetsubscription " + rid);
            try
            {
                string refIDType = GetRefIDPrefix(rid);
                switch (refIDType)
                {
                    case "RT":
                        // Only RT ids are added to ResetSubscr on this path, so data on the old RT
                        // id is dropped while it is being replaced.
                        ResetSubscr[rid] = "";
                        On_RT_Resetsubscription(rid);
                        break;
                    case "IP":
                        On_IP_Resetsubscription(rid);
                        break;
                    case "AS":
                        On_AS_Resetsubscription(rid);
                        break;
                    case "OS":
                        On_OS_Resetsubscription(rid);
                        break;
                    case "BS":
                        On_BS_Resetsubscription(rid);
                        break;
                    case "PS":
                        On_PS_Resetsubscription(rid);
                        break;
                    case "CPS":
                        On_CPS_Resetsubscription(rid);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log("OnResetsubscription", ex);
            }
            Log("Resetsubscription " + rid + " END");
        }

        /// <summary>
        /// Pattern shared by the RT, AS and OS resets. The old id is unsubscribed,
        /// WaitForUnsubscribed is called with the id and its table, the id is marked in
        /// CancelledSubscr so later data on it triggers a cancel, and then a new subscription is
        /// made. The symbol is read first, while the table still has the entry.
        /// </summary>
        void On_RT_Resetsubscription(string rid)
        {
            if (RTRefSubscr.ContainsKey(rid))
            {
                string sn = RTRefSubscr[rid];
                Log("On_RT_Resetsubscription " + rid + " " + sn);
                _UnsubscribeREFID_RT(rid);
                WaitForUnsubscribed(rid, RTRefSubscr);
                CancelledSubscr[rid] = "";
                NewInstrument(sn, true);
            }
        }

        /// <summary>
        /// IP reset. The recorded subscribe time for this account and asset type is cleared before
        /// subscribing again. Unlike the other resets, it does not call WaitForUnsubscribed; a
        /// fixed 100 ms sleep separates the unsubscribe from the new subscribe.
        /// </summary>
        void On_IP_Resetsubscription(string rid)
        {
            if (ridAssetTypes.ContainsKey(rid))
            {
                var subscrInfo = ridAssetTypes[rid];
                var account = subscrInfo.Account;
                var assetType = subscrInfo.AssetType;

                Log("On_IP_Resetsubscription " + rid + " " + account + " " + assetType);
                if (lastSubscribeTime.ContainsKey(account))
                {
                    if (lastSubscribeTime[account].ContainsKey(assetType))
                        lastSubscribeTime[account].Remove(assetType);
                }
                Unsubscribe_InfoPricesRT(rid);
                CancelledSubscr[rid] = "";
                Thread.Sleep(100);
                Subscribe_InfoPricesRT(account, assetType);
            }
        }

        /// <summary>
        /// Account-event reset. The new subscription comes from SubscribeAccountEvents(true) and
        /// does not use the old id.
        /// </summary>
        void On_AS_Resetsubscription(string rid)
        {
            if (AccountRefSubscr.ContainsKey(rid))
            {
                Log("On_AS_Resetsubscription " + rid);
                UnsubscribeAccountEvents(rid);
                WaitForUnsubscribed(rid, AccountRefSubscr);
                CancelledSubscr[rid] = "";
                SubscribeAccountEvents(true);
            }
        }

        /// <summary>
        /// Open-order reset. The new subscription comes from SubscribeOpenOrdersEvents with no
        /// arguments.
        /// </summary>
        void On_OS_Resetsubscription(string rid)
        {
            if (OpenOrderRefSubscr.ContainsKey(rid))
            {
                Log("On_OS_Resetsubscription " + rid);
                UnsubscribeOpenOrdersEvents(rid);
                WaitForUnsubscribed(rid, OpenOrderRefSubscr);
                CancelledSubscr[rid] = "";
                SubscribeOpenOrdersEvents();
            }
        }

        /// <summary>
        /// The account id comes from m_Account of the stored balance item; an id not in
        /// BalanceRefSubscr is only logged.
        /// </summary>
        void On_BS_Resetsubscription(string rid)
        {
            Log("BS_Resetsubscription " + rid);
            if (BalanceRefSubscr.ContainsKey(rid))
            {
                string AccountID = BalanceRefSubscr[rid].m_Account;

                On_BS_Resetsubscription(rid, AccountID);
            }

        }

        /// <summary>
        /// An empty AccountID skips everything, including the unsubscribe. If the account has no
        /// alias, the old stream stays cancelled and no new balance subscription is made.
        /// </summary>
        void On_BS_Resetsubscription(string rid, string AccountID)
        {
            if ("" != AccountID)
            {
                Log("On_BS_Resetsubscription " + rid + " " + AccountID);
                UnsubscribeBalancesEvents(rid);
                WaitForUnsubscribed(rid, BalanceRefSubscr);
                CancelledSubscr[rid] = "";

                string accountAlias = GetAccountNameByID(AccountID);
                Log("On_BS_Resetsubscription " + accountAlias);
                if ("" != accountAlias)
                {
                    SubscribeBalanceEvents(client_info.ClientKey, accountAlias, AccountID);
                }
            }
        }

        void On_PS_Resetsubscription(string rid)
        {
            Log("PS_Resetsubscription " + rid);
            if (PositionRefSubscr.ContainsKey(rid))
            {
                string AccountID = PositionRefSubscr[rid];
                On_PS_Resetsubscription(rid, AccountID);
            }
        }

        /// <summary>
        /// Unlike the balance overload, this does not check for an empty AccountID before
        /// unsubscribing. Resubscribing still requires a non-empty alias.
        /// </summary>
        void On_PS_Resetsubscription(string rid, string AccountID)
        {
            Log("On_PS_Resetsubscription " + rid + " " + AccountID);
            UnsubscribePositionEvents(rid);
            WaitForUnsubscribed(rid, PositionRefSubscr);
            CancelledSubscr[rid] = "";

            string accountAlias = GetAccountNameByID(AccountID);
            Log("On_PS_Resetsubscription " + accountAlias);
            if ("" != accountAlias)
            {
                SubscribePositionEvents(client_info.ClientKey, accountAlias, AccountID);
            }
        }

        void On_CPS_Resetsubscription(string rid)
        {
            Log("CPS_Resetsubscription " + rid);
            if (ClosedPositionRefSubscr.ContainsKey(rid))
            {
                string AccountID = ClosedPositionRefSubscr[rid];
                On_CPS_Resetsubscription(rid, AccountID);
            }
        }

        /// <summary>
        /// Same steps as the position reset, applied to the closed-position tables.
        /// </summary>
        void On_CPS_Resetsubscription(string rid, string AccountID)
        {
            Log("On_CPS_Resetsubscription " + rid + " " + AccountID);
            UnsubscribeClosedPositionEvents(rid);
            WaitForUnsubscribed(rid, ClosedPositionRefSubscr);
            CancelledSubscr[rid] = "";

            string accountAlias = GetAccountNameByID(AccountID);
            Log("On_CPS_Resetsubscription " + accountAlias);
            if ("" != accountAlias)
            {
                SubscribeClosedPositionEvents(client_info.ClientKey, accountAlias, AccountID);
            }
        }

        //Cancel
        void CancelSubscription(string rid)
        {
            // Uses the same prefix dispatch as the reset path but only unsubscribes and never
            // resubscribes. The dispatcher calls it for cancelled ids whose data still arrives.
            Log("CancelSubscription " + rid);
            try
            {
                string refIDType = GetRefIDPrefix(rid);
                switch (refIDType)
                {
                    case "RT":
                        On_RT_CancelSubscription(rid);
                        break;
                    case "IP":
                        On_IP_CancelSubscription(rid);
                        break;
                    case "AS":
                        On_AS_CancelSubscription(rid);
                        break;
                    case "OS":
                        On_OS_CancelSubscription(rid);
                        break;
                    case "BS":
                        On_BS_CancelSubscription(rid);
                        break;
                    case "PS":
                        On_PS_CancelSubscription(rid);
                        break;
                    case "CPS":
                        On_CPS_CancelSubscription(rid);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log("CancelSubscription", ex);
            }
            Log("CancelSubscription " + rid + " END");
        }

        void On_RT_CancelSubscription(string rid)
        {
            _UnsubscribeREFID_RT(rid);
        }

        void On_IP_CancelSubscription(string rid)
        {
            Unsubscribe_InfoPricesRT(rid);
        }

        void On_AS_CancelSubscription(string rid)
        {
            UnsubscribeAccountEvents(rid);
        }

        void On_OS_CancelSubscription(string rid)
        {
            UnsubscribeOpenOrdersEvents(rid);
        }

        void On_BS_CancelSubscription(string rid)
        {
            UnsubscribeBalancesEvents(rid);
        }

        void On_PS_CancelSubscription(string rid)
        {
            UnsubscribePositionEvents(rid);
        }

        void On_CPS_CancelSubscription(string rid)
        {
            UnsubscribeClosedPositionEvents(rid);
        }

        /// <summary>
        /// Stores the UTC time of the latest data or heartbeat for an id;
        /// CheckTimeoutedUpdateSubscr reads these times.
        /// </summary>
        void OnUpdateSubscr(string rid)
        {
            SubscrUpdateTimes[rid] = DateTime.UtcNow;
        }

        void OnRemoveSubscr(string rid)
        {
            SubscrUpdateTimes.Remove(rid);
        }

        /// <summary>
        /// Timeout sweep. It loops over a copy because OnRemoveSubscr and the reset handlers change
        /// SubscrUpdateTimes during the loop. An entry times out when its time plus 60 seconds is
        /// earlier than now; for example, an update at 10:00:00 and a check at 10:01:01 trigger a
        /// reset. AS is checked first, then RT, then IP; an id found in none of these tables is
        /// removed from tracking.
        /// </summary>
        void CheckTimeoutedUpdateSubscr()
        {
            try
            {
                DateTime now = DateTime.UtcNow;
                Dictionary<string, DateTime> SubscrUpdateTimesCopy = new Dictionary<string, DateTime>(SubscrUpdateTimes);
                foreach (KeyValuePair<string, DateTime> entry in SubscrUpdateTimesCopy)
                {
                    if (entry.Value.AddSeconds(60.0) < now)
                    {
                        if (AccountRefSubscr.ContainsKey(entry.Key))//"AS"
                        {
                            Log("Timeouted!!! AccountEvents Subscription");
                            On_AS_Resetsubscription(entry.Key);
                            Log("Reset!!! AccountEvents Subscription");
                        }
                        else if (RTRefSubscr.ContainsKey(entry.Key))//"RT"
                        {
                            Log("Timeouted!!! RT Subscription rid= " + entry.Key);
                            On_RT_Resetsubscription(entry.Key);
                            Log("Reset!!! RT Subscription");
                        }
                        else if (ridAssetTypes.ContainsKey(entry.Key))//"IP"
                        {
                            Log("Timeouted!!! IP Subscription rid= " + entry.Key);
                            On_IP_Resetsubscription(entry.Key);
                            Log("Reset!!! IP Subscription");
                        }
                        else
                        {
                            Log("rid " + entry.Key + " unsubscribed");
                            OnRemoveSubscr(entry.Key);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log("CheckTimeoutedUpdateSubscr", ex);
            }
        }

        /// <summary>
        /// Disconnect request. It is reported through OnError, then the token is refreshed, all
        /// subscriptions are removed and the socket is closed, in that order. Nothing here
        /// reconnects.
        /// </summary>
        void OnDisconnectControlMessageCallBack(WebSocketMessage webSocketMessage)
        {
            string text = string.Format("MessageId= {0} - Disconnect control message received.", webSocketMessage.MessageId);
            Log(text);
            if (OnError != null)
                OnError(text);
            DoRefreshToken();
            UnsubscribeAll();
            Close();
            Log("Disconnect finish.");
        }

        /// <summary>
        /// Returns the leading characters of the id up to its first digit; for example, "CPS12"
        /// gives "CPS" and "RT5" gives "RT". An id with no digits returns in full, and an empty id
        /// returns "", which matches no case in the switches that use it.
        /// </summary>
        static String GetRefIDPrefix(string rid)
        {
            string pref = "";
            for (int i = 0; i < rid.Length; i++)
            {
                if (Char.IsDigit(rid[i]))
                    break;
                pref += rid[i];
            }
            return pref;
        }
        /// <summary>
        /// The open-order payload is wrapped as Data, and each record is passed to OnNewOrderState
        /// in order.
        /// </summary>
        private void OnWSOpenOrderEvent(WebSocketMessage parsedMessage)
        {
            var messagePayload = Encoding.UTF8.GetString(parsedMessage.Payload);

            RestApi20.DataTypes.OpenOrderActivity_v1 TAUpdate = JsonConvert.DeserializeObject<RestApi20.DataTypes.OpenOrderActivity_v1>("{\"Data\": " + messagePayload + "}");
            if (TAUpdate != null)
            {
                if (TAUpdate.Data != null)
                {
                    foreach (var rec in TAUpdate.Data)
                    {
                        OnNewOrderState(rec);
                    }
                }
            }
        }
        /// <summary>
        /// Only records whose ActivityType is "Orders" reach OnNewOrderState; other types are only
        /// logged. An exception on one record is dropped, and the loop goes on to the next.
        /// </summary>
        private void OnWSOrderEvent(WebSocketMessage parsedMessage)
        {
            var messagePayload = Encoding.UTF8.GetString(parsedMessage.Payload);

            RestApi20.DataTypes.TradingActivityUpdate_v1 TAUpdate = JsonConvert.DeserializeObject<RestApi20.DataTypes.TradingActivityUpdate_v1>("{\"Data\": " + messagePayload + "}");
            if (TAUpdate != null)
            {
                if (TAUpdate.Data != null)
                {
                    foreach (var rec in TAUpdate.Data)
                    {
                        Log("TRADING_ACTIVITY!!!! AccountId= " + rec.AccountId + " ActivityType= " + rec.ActivityType);
                        try
                        {
                            string ActivityType = rec.ActivityType;
                            switch (ActivityType)
                            {
                                case "Orders":
                                    OnNewOrderState(rec);
                                    break;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Balance payloads are handled only when they are a JSON object. The closed-position count
        /// is compared with PrevClosedPosCount, and a change into or out of zero refreshes the
        /// client info. If the netting mode changed, the position and order caches are cleared,
        /// every subscription is reset and nothing is published. Otherwise the balance is published
        /// through OnAvgPositionChanged. All exceptions are dropped.
        /// </summary>
        private void OnWSBalanceEvent(WebSocketMessage parsedMessage)
        {
            try
            {
                var messagePayload = Encoding.UTF8.GetString(parsedMessage.Payload);
                Log("Balance!!!! " + messagePayload);

                JContainer marr = JsonConvert.DeserializeObject(messagePayload) as JContainer;
                if (null != marr)
                {
                    if (marr.Type == JTokenType.Object)
                    {
                        IDictionary<string, JToken> jpos = marr as IDictionary<string, JToken>;
                        if ((null != jpos) && (BalanceRefSubscr.ContainsKey(parsedMessage.ReferenceId)))
                        {
                            if (jpos.ContainsKey(BALANCE_CLOSED_POS_COUNT) || jpos.ContainsKey(BALANCE_OPEN_POS_COUNT))
                            {
                                long ln_CLOSED = 0;
                                long OpenPos = 0;
                                if (jpos.ContainsKey(BALANCE_OPEN_POS_COUNT))
                                {
                                    OpenPos = GetLongValue(jpos, BALANCE_OPEN_POS_COUNT);
                                }
                                if (jpos.ContainsKey(BALANCE_CLOSED_POS_COUNT))
                                {
                                    long ln_prev = PrevClosedPosCount;
                                    ln_CLOSED = GetLongValue(jpos, BALANCE_CLOSED_POS_COUNT);

                                    PrevClosedPosCount = ln_CLOSED;
                                    // The mode check runs only when the count crosses zero. Going
                                    // from 0 to 3 checks it, 3 to 5 does not, 3 to 0 checks it,
                                    // and 0 to 0 does not. PrevClosedPosCount is updated before
                                    // the comparison, so each value is compared only once.
                                    if (ln_prev == 0 || ln_CLOSED == 0)
                                    {
                                        if (ln_prev != ln_CLOSED)
                                        {
                                            bool exprevmode = IsIntradayNettingMode();
                                            UpdateClientInfo();//Тут же обновляется жлвый IsIntradayNettingMode
                                            if (exprevmode != IsIntradayNettingMode())
                                            {
                                                Log("!!!!!UpdateClientInfo IsIntradayNettingMode= " + IsIntradayNettingMode() + " CLOSED_POS_COUNT= " + ln_CLOSED + " OPEN_POS_COUNT= " + OpenPos);
                                                PrevPositions.Clear();
                                                PlacedOrderContracts.Clear();
                                                OnResetALLSubscriptions();
                                                return;

                                            }
                                        }
                                    }
                                }
                            }
                            // The stored item has m_Contract cleared and is filled by
                            // InitBalanceAccountInfo. It is written back to BalanceRefSubscr
                            // before m_Account is replaced by the account alias for the published
                            // event.
                            TORLAFENAvgPositionChangedEvent BalanceRefSubscrItem = BalanceRefSubscr[parsedMessage.ReferenceId];
                            BalanceRefSubscrItem.m_Contract = "";

                            InitBalanceAccountInfo(BalanceRefSubscrItem.m_Account, jpos, ref BalanceRefSubscrItem);
                            BalanceRefSubscr[parsedMessage.ReferenceId] = BalanceRefSubscrItem;

                            BalanceRefSubscrItem.m_Account = GetAccountAliasByID(BalanceRefSubscrItem.m_Account);
                            if (OnAvgPositionChanged != null)
                                OnAvgPositionChanged(BalanceRefSubscrItem);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Position payloads are handled only when they are a JSON array. Each object element goes
        /// to UpdatePosInfo with the subscription's reference id, and UpdateBalances runs after
        /// every element, so three elements give three calls. A payload that is not an array is
        /// ignored, and exceptions are dropped.
        /// </summary>
        void OnWSPositionEvent(string RefID, WebSocketMessage parsedMessage)
        {
            try
            {
                var messagePayload = Encoding.UTF8.GetString(parsedMessage.Payload);

                JContainer marr = JsonConvert.DeserializeObject(messagePayload) as JContainer;
                if (null != marr)
                {
                    if (marr.Type == JTokenType.Array)
                    {
                        for (int i = 0; i < marr.Count; i++)
                        {
                            IDictionary<string, JToken> jpos = marr[i] as IDictionary<string, JToken>;
                            if (null != jpos)
                            {
                                UpdatePosInfo(RefID, jpos);

                                UpdateBalances();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

    }//class SAXO20_APIClass

}
