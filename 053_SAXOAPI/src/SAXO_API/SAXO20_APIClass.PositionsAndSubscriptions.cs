/*
 * Turns net-position snapshots and streamed position deltas into position-changed events, and
 * starts and stops market-data, account-event and open-order subscriptions. Position data enters
 * through UpdatePositions, a one-off snapshot whose callback ends on a finish marker, or through
 * UpdatePosInfo, which merges streamed fields into cached NetPositionInfo_v1 objects. Both paths
 * call UpdatePosition, which builds the event with GetPosInfo, compares it with the last size
 * stored per account and contract in PrevPositions, and then decides whether to raise
 * OnAvgPositionChanged. Subscribe and Unsubscribe keep the subscription-key, DOM, resubscribe and
 * account maps in step, and the _Unsubscribe helpers queue rate-limited cancellations in
 * NeedCancelSymbols for a later retry. Account and open-order event streams record their reference
 * ids in AccountRefSubscr and OpenOrderRefSubscr, and the matching unsubscribe methods clear those
 * ids as the replies arrive.
 */
using System;
using System.Collections.Generic; 
using RestApi20;
using RestApi20.DataControllers;
using RestApi20.DataTypes;
using RestApi20.Communications;
using WebSocketSharp;
using Newtonsoft.Json.Linq;
using System.Web.Script.Serialization;
using System.Linq;

namespace SAXO_API
{
    public sealed partial class SAXO20_APIClass : ITS_APIInterface
    {
        /// <summary>
        /// Maps the time-in-force enum to its wire string. Any value other than GTC, GTD, IOC or
        /// FOK falls through to "GFD", including values this method does not know about.
        /// </summary>
        private static string GetTIF(TORLAFENOrderTIF TIF)
        {
            if(TIF == TORLAFENOrderTIF.OrderGTC)
                return "GTC";

            if(TIF == TORLAFENOrderTIF.OrderGTD)
                return "GTD";

            if(TIF == TORLAFENOrderTIF.OrderIOC)
                return "IOC";

            if(TIF == TORLAFENOrderTIF.OrderFOK)
                return "FOK";

            return "GFD";
        }

        /// <summary>
        /// Folds a 64-bit broker id into the int range by taking the remainder. For example,
        /// 2147483650 % 2147483647 gives 3, and int.MaxValue itself maps to 0. A negative id keeps
        /// its sign under C#'s % operator.
        /// </summary>
        private static long GetIntID32(long BrokerID)
        {
            return BrokerID % int.MaxValue;
        }

        /// <summary>
        /// Formats the value as yyyy-MM-ddTHH:mm:ssZ, so 2:05:09 PM becomes ...T14:05:09Z. The Z is
        /// appended as plain text and the DateTime's Kind is never checked or converted, so the
        /// input must already be in UTC for the suffix to be true.
        /// </summary>
        private static string GetDateStr(DateTime dt)
        {
            return dt.ToString("yyyy-MM-dd") + "T" + dt.ToString("HH") + ":" + dt.ToString("mm") + ":" + dt.ToString("ss") + "Z";
        }

        /// <summary>
        /// Shifts dt by the gap between the local and UTC clocks as read at call time. The gap is
        /// added for GMT-to-local and subtracted otherwise. With local time two hours ahead, 10:00
        /// becomes 12:00 in one direction or 08:00 in the other.
        /// </summary>
        private DateTime ConvertTZ(DateTime dt, bool bGMTToLocal)
        {
             DateTime gmt = DateTime.UtcNow;
             DateTime loc = DateTime.Now;
             if(bGMTToLocal)
                return dt + (loc - gmt);
             return dt + (gmt - loc);
        }

        /// <summary>
        /// Ignores the contract argument. It only raises bNeedReplayPositions, and only when no
        /// snapshot is running (UpdatePositions sets bInReplayPositions while one is). It reports
        /// success either way.
        /// </summary>
        public int RequestPositionInfo(string strContract)
        {
            if(!bInReplayPositions)
                bNeedReplayPositions = true;
            return (int)OPERATION_RESULT.ORES_Success;
        }

        public int StartReplay(TORLAFENReplayType ReplayType)
        {
            Log("StartReplay: ReplayType= " + ReplayType);

            // The replay timeout is reset to 20 on every call, whatever replay type is requested.
            ReplayTimeout = 20;

            // ReplayType_All raises both the PnL and the order request. Any type outside these two
            // checks raises neither, but the method still returns success.
            if(TORLAFENReplayType.ReplayType_PnL == ReplayType || TORLAFENReplayType.ReplayType_All == ReplayType)
            {
                bNeedReplayPnL = true;
            }

            if(TORLAFENReplayType.ReplayType_Orders == ReplayType || TORLAFENReplayType.ReplayType_All == ReplayType)
            {
                // Clearing LastOrderStates first means the order replay starts with no remembered
                // order states.
                LastOrderStates.Clear();
                bNeedReplayOrders = true;
            }

            Log("StartReplayEND: ReplayType= " + ReplayType);
            return (int)OPERATION_RESULT.ORES_Success;
        }

        /// <summary>
        /// Returns the name as given. GetPosInfo passes the position's account through it before
        /// that value becomes a PrevPositions key.
        /// </summary>
        private string GetAccountName(string AName)
        {
            return AName;
        }

        /// <summary>
        /// Builds a position event from a net position. If the contract name does not resolve to an
        /// instrument, the newly constructed event is returned with none of these fields assigned.
        /// Otherwise the size is the amount cast to int, so fractional amounts truncate toward
        /// zero. Open P/L is (current price − average open price) × size × the instrument's
        /// price-to-contract factor, for example (105 − 100) × 10 × 1 = 50; a current price of 0
        /// gives 0. Realized P/L starts at 0 for UpdatePosition to fill in.
        /// </summary>
        private TORLAFENAvgPositionChangedEvent GetPosInfo(NetPositionInfo_v1 position)
        {
            TORLAFENAvgPositionChangedEvent Info = new TORLAFENAvgPositionChangedEvent();

            InfoRequestStatus request_status = new InfoRequestStatus();
            Instrument_v1 instr = new Instrument_v1();
            if ((int)OPERATION_RESULT.ORES_Success != GetContractByString(position.GetContractName(), ref instr, ref request_status))
            {
                return Info;
            }

            Info.m_Contract = position.GetContractName();
            Info.m_Account = GetAccountName(position.NetPositionBase.PositionsAccount);
            Info.m_Size = (int)position.NetPositionBase.Amount;
            Info.m_AvgOpenFillPrice = position.NetPositionView.AverageOpenPrice;
            Info.m_Currency = instr.CurrencyCode;
            Info.m_AccountCurrency = GetAccountCurrency(Info.m_Account);
            Info.m_OpenPL = (position.NetPositionView.CurrentPrice != 0) ? (position.NetPositionView.CurrentPrice - Info.m_AvgOpenFillPrice)*Info.m_Size*instr.GetPriceToContractFactor() : 0.0;
            Info.m_TotalMargin = 0.0;
            Info.m_RealizedPL = 0.0;
            Info.m_Flags = 0;

            // Exactly one netting bit is set here: intraday when client_info reports "Intraday",
            // and cash netting otherwise, including before client_info has arrived.
            Info.m_Flags |= (int)(IsIntradayNettingMode() ? TORLAFENMarketVarBitMask.MarketVarBitMask_PositionIntradayNetting : TORLAFENMarketVarBitMask.MarketVarBitMask_PositionCashNetting);

            return Info;
        }

        private void UpdatePositions(string account)
        {
        }

        /// <summary>
        /// Compares a position with the last stored event for the same raw account and contract,
        /// fills in realized P/L, stores the result and raises OnAvgPositionChanged. RefID is empty
        /// for snapshot data and holds the stream reference for streamed deltas. When bOnClosedPos
        /// is true, the full-update flag is neither set nor cleared, and a shrinking position
        /// always gets its realized P/L. Exceptions are logged and swallowed, so a failing record
        /// raises no event.
        /// </summary>
        private void UpdatePosition(string RefID, NetPositionInfo_v1 position, bool bOnClosedPos)
        {
            try
            {
                 bool bNeedSend = true;
                 TORLAFENAvgPositionChangedEvent Info = GetPosInfo(position);

                 // Nothing is stored or raised unless both the contract and the account are set on
                 // the built event.
                 if(Info.m_Contract != null && Info.m_Account != null)
                 {
                    if(PrevPositions.ContainsKey(Info.m_Account))
                    {
                        if(PrevPositions[Info.m_Account].ContainsKey(Info.m_Contract))
                        {
                            int PrevSize = PrevPositions[Info.m_Account][Info.m_Contract].m_Size;

                            Log("Flags= " + PrevPositions[Info.m_Account][Info.m_Contract].m_Flags + " PrevSize= " + PrevSize);
                            // A full-update flag already on the stored event is copied onto the
                            // new one. It therefore survives a run of shrinking updates until a
                            // non-shrinking update drops it in the else branch below.
                            if((PrevPositions[Info.m_Account][Info.m_Contract].m_Flags & (int)TORLAFENMarketVarBitMask.MarketVarBitMask_PositionChangedOnFullUpdate)!=0)
                            {
                                Info.m_Flags |= (int)TORLAFENMarketVarBitMask.MarketVarBitMask_PositionChangedOnFullUpdate;
                                Log("!!!!!!!!PositionChangedOnFullUpdate111");
                            }
                            // True when the position moved toward zero or through it. That covers
                            // a long that shrank (100 → 60, or 100 → −20 on a flip) and a short
                            // that shrank (−50 → −10). Growth, no change, or opening from a
                            // previous size of 0 all take the else branch.
                            if((Info.m_Size < PrevSize && PrevSize > 0) || (Info.m_Size > PrevSize && PrevSize < 0))
                            {
                                if(!bOnClosedPos)
                                {
                                    Log("!!!!!!!!PositionChangedOnFullUpdate222");
                                    Info.m_Flags |= (int)TORLAFENMarketVarBitMask.MarketVarBitMask_PositionChangedOnFullUpdate;
                                }

                                // In intraday netting the whole update is held back: bNeedSend
                                // becomes false, no event is raised, and only the stored event
                                // gets flagged below. Otherwise realized P/L comes from
                                // ProfitLossOnTrade. In cash netting the open part is then
                                // subtracted, so 50 on the trade minus 20 open leaves 30 realized.
                                if(IsIntradayNettingMode() && !bOnClosedPos)
                                {
                                    Log("!!!!!!!!Realized_UPDATE1111111");
                                    bNeedSend = false; // ProfitLossOnTrade not updated yet - skip to avoid duplicated realized PL
                                }
                                else
                                {
                                    Log("!!!!!!!!Realized_UPDATE2222222");
                                    Info.m_RealizedPL = position.NetPositionView.ProfitLossOnTrade;
                                    if(!IsIntradayNettingMode())
                                        Info.m_RealizedPL -= Info.m_OpenPL;
                                }

                                Log("!!!!!!!!Realized_UPDATE Contract= " + Info.m_Contract + " ProfitLossOnTrade= " + position.NetPositionView.ProfitLossOnTrade + 
                                    " TradeCostsTotal= " + position.NetPositionView.TradeCostsTotal + " Size= " + Info.m_Size + " PrevSize= " + PrevPositions[Info.m_Account][Info.m_Contract].m_Size + " REALIZED= " + Info.m_RealizedPL);
                            }
                            else if(!bOnClosedPos)
                            {
                                // Any flag carried over from the stored event is removed when the
                                // size did not move toward zero.
                                Log("!!!!!!!!PositionChangedOnFullUpdate333");
                                Info.m_Flags &= ~(int)TORLAFENMarketVarBitMask.MarketVarBitMask_PositionChangedOnFullUpdate; /// Drop flag!
                            }
                        }
                    }
                    else
                    {
                         Log("PrevPositions new Account= " + Info.m_Account);
                         // For the first position seen on an account, its inner map is created
                         // here, so the contract check below is always true for that position.
                         PrevPositions[Info.m_Account] = new Dictionary<string, TORLAFENAvgPositionChangedEvent>();
                    }

                    if(!PrevPositions[Info.m_Account].ContainsKey(Info.m_Contract))
                    {
                        // For a contract seen for the first time, realized P/L is seeded as the
                        // trade P/L minus open P/L, for example 80 − 30 = 50. This is skipped when
                        // PlacedOrderContracts lists this account and contract, in which case
                        // realized P/L stays 0.
                        if(!PlacedOrderContracts.ContainsKey(Info.m_Account) || !PlacedOrderContracts[Info.m_Account].ContainsKey(Info.m_Contract))
                        {
                            Info.m_RealizedPL = position.NetPositionView.ProfitLossOnTrade - Info.m_OpenPL;
                            Log("!!!!!!!!Realized_INIT Contract= " + Info.m_Contract + " ProfitLossOnTrade= " + position.NetPositionView.ProfitLossOnTrade + 
                                " TradeCostsTotal= " + position.NetPositionView.TradeCostsTotal + " Size= " + Info.m_Size + " REALIZED= " + Info.m_RealizedPL + " OpenPL= " + Info.m_OpenPL);
                        }
                        else
                        {
                            Log("PrevPositions PlacedOrderContracts Account= " + Info.m_Account + " Contract= " + Info.m_Contract);
                        }
                    }

                    // A sent event replaces the stored one. A held-back event instead leaves the
                    // old stored size in place, flagged, so the next update is still compared
                    // against the size from before the held-back change.
                    if(bNeedSend)
                         PrevPositions[Info.m_Account][Info.m_Contract] = Info;
                    else if(PrevPositions[Info.m_Account].ContainsKey(Info.m_Contract))
                    {
                          Log("!!!!!!!!PositionChangedOnFullUpdate444");
                          TORLAFENAvgPositionChangedEvent Info1 = PrevPositions[Info.m_Account][Info.m_Contract];
                          Info1.m_Flags |= (int)TORLAFENMarketVarBitMask.MarketVarBitMask_PositionChangedOnFullUpdate;
                          PrevPositions[Info.m_Account][Info.m_Contract] = Info1;
                    }

                    // The account is swapped for its alias only after storing. PrevPositions
                    // therefore stays keyed by the raw account id, while listeners see the alias.
                    Info.m_Account = GetAccountAliasByID(Info.m_Account);

                    // Snapshot calls pass an empty RefID and are not recorded here. Streamed
                    // positions are kept under the key built from the position id and RefID.
                    if(RefID.Length > 0)
                        NetPositionInfos[GetPositionKey(position.NetPositionId, RefID)] = position; // save active
                    if(bNeedSend && OnAvgPositionChanged != null)
                        OnAvgPositionChanged(Info);
                 }
            }
            catch(Exception e)
            {
                Log("UpdatePosition RefID= " + RefID, e);
            }
        }

        /// <summary>
        /// Raises a position event with empty account and contract and zero size and P/L.
        /// UpdatePositions sends it after a snapshot finishes, as the end-of-list marker.
        /// </summary>
        private void SendMPsEnd()
        {
            TORLAFENAvgPositionChangedEvent Info = new TORLAFENAvgPositionChangedEvent();
            Info.m_Account = "";
            Info.m_Contract = "";
            Info.m_Size = 0;
            Info.m_OpenPL = 0.0;
            Info.m_RealizedPL = 0.0;

            if(OnAvgPositionChanged != null)
               OnAvgPositionChanged(Info);   
        }

        /// <summary>
        /// Requests the open-position snapshot for the client key. bInReplayPositions stays set
        /// while the request runs, so RequestPositionInfo does not queue another one. The callback
        /// clears the flag on the finish marker or when a response has no position data. Each
        /// record goes through UpdatePosition with an empty RefID, so it is compared and raised but
        /// not kept in NetPositionInfos.
        /// </summary>
        private void UpdatePositions()
        {
             bInReplayPositions = true;
             Rest20.UpdateOpenPositions(client_info.ClientKey, delegate(string responseString)
             {
                  Log("!!!!UpdatePositions: " + responseString);
                  JavaScriptSerializer ser = new JavaScriptSerializer();
                  if(responseString == Rest20.GetFinishStatus())
                  {
                      // The end marker is skipped when bNeedReplayPositions is set at the moment
                      // the finish marker arrives.
                      if(!bNeedReplayPositions)
                      {
                         SendMPsEnd();
                      }

                      bInReplayPositions = false;
                      return;
                  }

                  NetPositionList_v1 position_list = null;

                  try
                  {
                      // If deserialization fails, the catch below logs it and drops the whole
                      // batch.
                      position_list = ser.Deserialize<NetPositionList_v1>(responseString);

                      if(position_list != null && position_list.Data != null)
                      {
                          foreach (NetPositionInfo_v1 position in position_list.Data)
                          {
                             Log("!!!!UpdatePositions: AssetType= " + position.NetPositionBase.AssetType + " Uic= " + position.NetPositionBase.Uic + " Size= " + position.NetPositionBase.Amount);
                             UpdatePosition("", position, false);
                          }
                      }
                      else
                      {
                         // A response with no Data list also ends the replay state, but without
                         // sending the end marker.
                         bInReplayPositions = false;
                      }
                 }
                 catch(Exception e)
                 {
                    Log("UpdatePositions", e);
                 }
            });
        }

        private static string GetPosKey(TORLAFENAvgPositionChangedEvent PositionChangedEvent)
        {
            return GetPosKey(PositionChangedEvent.m_Contract, PositionChangedEvent.m_Account);
        }

        /// <summary>
        /// Builds "Account;Contract", so ACC and EURUSD give "ACC;EURUSD". An empty contract gives
        /// the account alone, which serves as an account-level key. A null contract throws on
        /// Length.
        /// </summary>
        private static string GetPosKey(string Contr, string Account)
        {
            if(Contr.Length == 0)
                return Account;

            return Account + ";" + Contr;
        }

        /// <summary>
        /// Uses a case-sensitive exact match on the netting-mode string. It returns false until
        /// client_info has been received.
        /// </summary>
        private bool IsIntradayNettingMode()
        {
            if(null==client_info)
                  return false;

            return "Intraday"  == client_info.PositionNettingMode;
        }

        private bool IsClientInfoRecved()
        {
            return null!=client_info;
        }

        /// <summary>
        /// Account real-time requests only register the account and always succeed. Any other type
        /// is rejected for contracts marked as no-RT. Otherwise the result depends only on
        /// NewInstrument: the instrument lookup, the subscription-key bookkeeping and the
        /// contract-data callback do not affect it, so a failed lookup can still return success.
        /// </summary>
        public int Subscribe(TORLAFENDataInfo SubscrInfo)
        {
            int result = (int)OPERATION_RESULT.ORES_Failed;

            if(TORLAFENSubscrType.SubscrType_AccountRT != SubscrInfo.m_SubscrType)
            {
                   Log("----> Subscribe " + SubscrInfo.m_Contract + " Type= " + SubscrInfo.m_SubscrType + " Field= " + SubscrInfo.m_Field);

                   if(IsNoRTContract(SubscrInfo.m_Contract)) return (int)OPERATION_RESULT.ORES_Failed;
 
                   // SetTradeLevel runs whenever ReqFullNamesToRTContrs is empty at subscribe
                   // time, which the log treats as the first subscription.
                   if(ReqFullNamesToRTContrs.Count == 0)
                   {
                         Log("SetTradeLevel on first subscribe");
                         SetTradeLevel();
                   }

                   realTimeCalcManager.OnSubscribe(SubscrInfo.m_Contract);  // calculates PL by position

                   if(TORLAFENSubscrType.SubscrType_DOM == SubscrInfo.m_SubscrType)
                   {
                      Log("New DOM " + SubscrInfo.m_Contract);
                      // DOMContr maps each contract string to itself, so it works as a set of
                      // contracts with depth subscriptions. Unsubscribe removes entries from it
                      // one contract at a time.
                      DOMContr[SubscrInfo.m_Contract] = SubscrInfo.m_Contract;
                   }

                   {
                       InfoRequestStatus status = new InfoRequestStatus();
                       Instrument_v1 instr = null;

                       if((int)OPERATION_RESULT.ORES_Success == GetContractByString(SubscrInfo.m_Contract, ref instr, ref status))
                       {
                          AddSubscrKey(GetSubscrKey(SubscrInfo), SubscrInfo.m_Contract, instr.GetContractName());

                          TORLAFENContractData Info_ = new TORLAFENContractData();
                          if(GetContrData(instr, ref Info_))
                          {
                              // The symbol is replaced with the caller's contract string, so the
                              // contract-data event carries the name the subscriber used rather
                              // than the instrument's own name.
                              Info_.m_Symbol = SubscrInfo.m_Contract;
                              OnContractData(Info_);
                          }
                       }
                   }

                   Log("NewInstrument " + SubscrInfo.m_Contract);
                   if(NewInstrument(SubscrInfo.m_Contract, false))
                   {
                         result = (int)OPERATION_RESULT.ORES_Success;
                   }
            }
            else
            {
                 SubscribeAccount(SubscrInfo.m_Account);
                 result = (int)OPERATION_RESULT.ORES_Success;
            }

            return result;
        }

        /// <summary>
        /// Reverses Subscribe. Success requires that the contract resolves, that RemoveSubscrKey
        /// returns true and that RTSubscr has an entry for the contract. The DOM, resubscribe and
        /// heartbeat bookkeeping run regardless of the result. Account requests go to
        /// UnsubscribeAccount with the default-account check on, and report success even when the
        /// default account stays subscribed.
        /// </summary>
        public int Unsubscribe(TORLAFENDataInfo SubscrInfo)
        {
            int result = (int)OPERATION_RESULT.ORES_Failed;

            if(TORLAFENSubscrType.SubscrType_AccountRT != SubscrInfo.m_SubscrType)
            {
                Log("----> UnSubscribe " + SubscrInfo.m_Contract + " Type= " + SubscrInfo.m_SubscrType + " Field= " + SubscrInfo.m_Field);

                if(TORLAFENSubscrType.SubscrType_DOM == SubscrInfo.m_SubscrType)
                {
                      Log("Unsubscribe DOM " + SubscrInfo.m_Contract);
                      DOMContr.Remove(SubscrInfo.m_Contract);
                }

                // The contract is removed from pending resubscriptions, and every other pending
                // entry whose counter has reached 0 is set back to 5. Copying the keys with ToList
                // is what allows values to be assigned during the loop.
                NeedResubscrSymbols.Remove(SubscrInfo.m_Contract);

                foreach(string Key in NeedResubscrSymbols.Keys.ToList())
                {
                   if(NeedResubscrSymbols[Key] == 0)
                      NeedResubscrSymbols[Key] = 5;
                }
                bNeedCheckReSubscribe = true;
                {
                 string Key = GetSubscrKey(SubscrInfo);
                 InfoRequestStatus status = new InfoRequestStatus();
                 Instrument_v1 instr = null;

                 if((int)OPERATION_RESULT.ORES_Success == GetContractByString(SubscrInfo.m_Contract, ref instr, ref status)
                     && RemoveSubscrKey(Key, SubscrInfo.m_Contract, instr.GetContractName()))
                 {
                    // UpdateSubscribeTimeByAssetType runs only when the subscription key was
                    // actually removed, and it runs before the real-time cancel is sent.
                    UpdateSubscribeTimeByAssetType(instr.AssetType);

                    if(_Unsubscribe_RT(SubscrInfo.m_Contract))
                         result = (int)OPERATION_RESULT.ORES_Success;
                 }
                }

                if(!IsTradeSubscriptionExist())
                {
                     Log("LAST_TRADE_SUBSCRIPTION!!!");
                     ResetHeartbeatTime();
                }
            }
            else
            {
                 UnsubscribeAccount(SubscrInfo.m_Account, true);
                 result = (int)OPERATION_RESULT.ORES_Success;
            }

            return result;
        }

        /// <summary>
        /// Repeat calls for an account already in RTAccounts change nothing, so each subscribed
        /// account gets its RealTimeCalcManager20 only once.
        /// </summary>
        private void SubscribeAccount(string Account)
        {
            if(!RTAccounts.ContainsKey(Account))
            {
                 Log("----> SubscribeAccountRT " + Account);
                 infoPricesCalcManagers[Account] = new RealTimeCalcManager20();

                 RTAccounts[Account] = "";
                 UpdateSubscribeTimeByAccount(Account);
            }
        }

        /// <summary>
        /// When bCheckDefault is true, the default account is never removed. Otherwise the
        /// account's calc manager is removed first, and UpdateSubscribeTimeByAccount is called
        /// while the account is still listed in RTAccounts. Accounts that are not in RTAccounts are
        /// ignored.
        /// </summary>
        private void UnsubscribeAccount(string Account, bool bCheckDefault)
        {
            if(Account == GetDefaultAccount() && bCheckDefault)
            {
                 return;
            }

            if(RTAccounts.ContainsKey(Account))
            {
                 Log("----> UnSubscribeAccountRT " + Account);
                 infoPricesCalcManagers.Remove(Account);

                 UpdateSubscribeTimeByAccount(Account);
                 RTAccounts.Remove(Account);
            }
        }

        /// <summary>
        /// Cancels a contract's trade-price stream. The ref id is cleared from RTSubscr and
        /// RTRefSubscr before the request goes out, so later lookups already see the contract as
        /// unsubscribed. A rate-limit reply queues the id in NeedCancelSymbols with a counter of 5
        /// (an existing counter is kept) and requests a resubscribe check; any other reply removes
        /// the id from that queue. Returns true whenever RTSubscr has the contract, even if no
        /// stream was active.
        /// </summary>
        private bool _Unsubscribe_RT(string Contract)
        {
            if(RTSubscr.ContainsKey(Contract))
            {
               string RefId = RTSubscr[Contract].tradePricesSubscrRefID;

               if(RefId.Length > 0)
               {
                    RTSubscr[Contract].tradePricesSubscrRefID = "";
                    RTRefSubscr.Remove(RefId);

                    Rest20.Unsubscribe_RT(RefId, delegate(string responseString) 
                    {
                         if(!IsRateLimitError(responseString))
                         {
                              NeedCancelSymbols.Remove(RefId);
                         }
                         else
                         {
                             bNeedCheckReSubscribe = true;
                             if(!NeedCancelSymbols.ContainsKey(RefId))
                                NeedCancelSymbols[RefId] = 5;
                         }
                    });
               }

               return true;
            }

            return false;
        }

        /// <summary>
        /// Cancels by reference id alone, with the same rate-limit queueing as _Unsubscribe_RT. On
        /// a non-rate-limit reply, the contract's trade ref id is cleared only if RTRefSubscr maps
        /// RefId to a contract whose current ref id is still RefId, so a newer stream on that
        /// contract is left alone. An empty id sends nothing, and the result is always true.
        /// </summary>
        private bool _UnsubscribeREFID_RT(string RefId)
        {
            if(RefId.Length > 0)
            {
               RTRefSubscr.Remove(RefId);
             
               Rest20.Unsubscribe_RT(RefId, delegate(string responseString) 
               {
                    if(!IsRateLimitError(responseString))
                    {
                         NeedCancelSymbols.Remove(RefId);

                         if(RTRefSubscr.ContainsKey(RefId))
                         {
                              string RTContr = RTRefSubscr[RefId];
                              if(RTSubscr.ContainsKey(RTContr))
                              {
                                   if(RTSubscr[RTContr].tradePricesSubscrRefID == RefId)
                                      RTSubscr[RTContr].tradePricesSubscrRefID = "";
                              }
                         }
                    }
                    else
                    {
                         bNeedCheckReSubscribe = true;
                         if(!NeedCancelSymbols.ContainsKey(RefId))
                              NeedCancelSymbols[RefId] = 5;
                    }
               });
            }

            return true;
        }

        /// <summary>
        /// Starts the account-event stream and fails at once until client_info has been received.
        /// The reference id comes back through the ref argument, and the callback reads the
        /// captured sRefID, so it sees the assigned id. An error reply resets the subscription for
        /// that id, and a good reply after a reset requests an order replay. A success result here
        /// only means the request was issued without throwing.
        /// </summary>
        public int SubscribeAccountEvents(bool onAfterReset)
        {
            if(!IsClientInfoRecved())
                return (int)OPERATION_RESULT.ORES_Failed;

            int result = (int)OPERATION_RESULT.ORES_Failed;
            try
            {
                 Log("SubscribeAccountEvents Start");

                 string sRefID = "";

                 Rest20.SubscribeAccountEvents(client_info.ClientKey, 
                                               ref sRefID, GetReloadOrdersTime(), 
                                    delegate(string responseString)
                                    {
                                        Log("SubscribeAccountEvents responseString= " + responseString + " sRefID= " + sRefID);

                                        JavaScriptSerializer ser = new JavaScriptSerializer();
                                        OrderErrorResponse_v2 err = null;

                                        try
                                        {
                                            // Replies that fail to deserialize fall into the empty
                                            // catch, so they neither reset the stream nor request
                                            // a replay.
                                            err = ser.Deserialize<OrderErrorResponse_v2>(responseString);

                                            if(err != null && err.ErrorInfo != null)
                                            {
                                                  Log("SubscribeAccountEvents ERR");           

                                                  On_AS_Resetsubscription(sRefID);

                                                  Log("SubscribeAccountEvents ERR FIN");           
                                            }
                                            else
                                            {
                                                  if(onAfterReset)
                                                       bNeedReplayOrders = true;

                                                  Log("SubscribeAccountEvents OK");           
                                            }
                                        }
                                        catch(Exception)
                                        {
                                            // no fault - make resubscribe chex!!!
                                        }
                                    }
                                   );

                 // The id is recorded only after the request call returns, and it is recorded
                 // whether or not the reply later reports an error.
                 AccountRefSubscr[sRefID] = "";
                 OnUpdateSubscr(sRefID);

                 Log("SubscribeAccountEvents Finish");
                 result = (int)OPERATION_RESULT.ORES_Success;
            }
            catch(Exception e)
            {
                 Log("SubscribeAccountEvents", e);
            }

            return result;
        }

        /// <summary>
        /// Iterates over a copy of AccountRefSubscr because each reply callback removes its id from
        /// the live dictionary. This method returns success without waiting for any reply.
        /// </summary>
        public int UnsubscribeAccountEvents()
        {
            Dictionary<string, string> AccountRefSubscrFixed = new Dictionary<string, string>(AccountRefSubscr);

            foreach(string RefID in AccountRefSubscrFixed.Keys)
            {
                 UnsubscribeAccountEvents(RefID);
            }

            return (int)OPERATION_RESULT.ORES_Success;
        }

        /// <summary>
        /// Every reply, whatever its content, removes the id and signals unsubscribe_event once for
        /// that id.
        /// </summary>
        private void UnsubscribeAccountEvents(string RefID)
        {
             Rest20.UnsubscribeAccountEvents(RefID,
                                delegate(string responseString)
                                {
                                     AccountRefSubscr.Remove(RefID);
                                     unsubscribe_event.Set();
                                }
                               );     
        }

        /// <summary>
        /// Needs both client_info and acc_list. A reply with a snapshot sends each order record to
        /// OnNewOrderState. Any other reply, including one that fails to deserialize, is reported
        /// as a trade subscription error and resets the subscription for that id.
        /// </summary>
        public int SubscribeOpenOrdersEvents()
        {
            if(!IsClientInfoRecved())
                return (int)OPERATION_RESULT.ORES_Failed;

            if(acc_list == null)
                return (int)OPERATION_RESULT.ORES_Failed;

            int result = (int)OPERATION_RESULT.ORES_Failed;
            try
            {
                 Log("SubscribeOpenOrdersEvents Start");

                 string sRefID = "";

                 Rest20.SubscribeOpenOrdersEvents(client_info.ClientKey, 
                                               ref sRefID,
                                    delegate(string responseString)
                                    {
                                        OpenOrderUpdate_v1 update = null;

                                        Log("SubscribeOpenOrdersEvents responseString= " + responseString + " sRefID= " + sRefID);

                                        try
                                        {
                                            JavaScriptSerializer ser = new JavaScriptSerializer();
                                            update = ser.Deserialize<OpenOrderUpdate_v1>(responseString);
                                        }
                                        catch(Exception)
                                        {
                                            // no fault - make resubscribe chex!!!
                                        }

                                        if(update != null && update.Snapshot != null)
                                        {
                                            foreach(OpenOrderRec_v1 rec in update.Snapshot.Data)
                                            {
                                                OnNewOrderState(rec);
                                            }
                                        }
                                        else
                                        {
                                             OnTradeSubscriptionError(responseString, "OpenOrders", "");
                                             On_OS_Resetsubscription(sRefID);
                                        }
                                    }
                                   );

                 OpenOrderRefSubscr[sRefID] = "";

                 Log("SubscribeOpenOrdersEvents Finish");
                 result = (int)OPERATION_RESULT.ORES_Success;
            }
            catch(Exception e)
            {
                 Log("SubscribeOpenOrdersEvents", e);
            }

            return result;
        }

        /// <summary>
        /// Uses the same copy-then-iterate pattern as UnsubscribeAccountEvents, over
        /// OpenOrderRefSubscr.
        /// </summary>
        public int UnsubscribeOpenOrdersEvents()
        {
            Dictionary<string, string> OpenOrderRefSubscrFixed = new Dictionary<string, string>(OpenOrderRefSubscr);

            foreach(string RefID in OpenOrderRefSubscrFixed.Keys)
            {
                 UnsubscribeOpenOrdersEvents(RefID);
            }

            return (int)OPERATION_RESULT.ORES_Success;
        }

        /// <summary>
        /// Every reply removes the id and signals unsubscribe_event.
        /// </summary>
        private void UnsubscribeOpenOrdersEvents(string RefID)
        {
             Rest20.UnsubscribeOpenOrdersEvents(RefID,
                                delegate(string responseString)
                                {
                                     OpenOrderRefSubscr.Remove(RefID);
                                     unsubscribe_event.Set();
                                }
                               );     
        }

        /// <summary>
        /// Merges one streamed position delta into the cached NetPositionInfo_v1 for its position
        /// id and stream RefID, creating an empty entry the first time the id is seen. Deltas
        /// without a position id are dropped. Only fields present in the message overwrite cached
        /// values, so a partial update keeps earlier amounts and prices. Any SavedPositionInfos
        /// entry for the key is removed.
        /// </summary>
        void UpdatePosInfo(string RefID, System.Collections.Generic.IDictionary<string, JToken> fields)
        {
              NetPositionInfo_v1 position = null;
              string Key = "";

              if(fields.ContainsKey(POSITION_ID))
              {
                   Key = GetPositionKey((string)fields[POSITION_ID], RefID);
                   if(NetPositionInfos.ContainsKey(Key))
                      position = NetPositionInfos[Key];
                   else
                   {
                       NetPositionInfos[Key] = new NetPositionInfo_v1((string)fields[POSITION_ID]);
                       position = NetPositionInfos[Key];
                   }
              }

              if(position == null)
                 return;

              if(SavedPositionInfos.ContainsKey(Key))
              {
                   SavedPositionInfos.Remove(Key);
              }

              // The base block carries identity and amount, and the view block carries prices and
              // P/L. UpdatePosition runs only for a view block or for a deletion in cash netting,
              // so a base-only message updates the cache without raising an event.
              bool bFullSnapshot = fields.ContainsKey(POSITION_BASE);
              bool bPartSnapshot = fields.ContainsKey(POSITION_VIEW);

              if(bFullSnapshot) 
              {
                  System.Collections.Generic.IDictionary<string, JToken> POSITION_BASE_fields = fields[POSITION_BASE] as System.Collections.Generic.IDictionary<string, JToken>;
                  if(POSITION_BASE_fields != null)
                  {
                        if(POSITION_BASE_fields.ContainsKey(POSITION_AMOUNT))             
                            position.NetPositionBase.Amount = GetDoubleValue(POSITION_BASE_fields, POSITION_AMOUNT);

                        if(POSITION_BASE_fields.ContainsKey(POSITION_ASSET_TYPE))      
                            position.NetPositionBase.AssetType = GetStringValue(POSITION_BASE_fields, POSITION_ASSET_TYPE);

                        if(POSITION_BASE_fields.ContainsKey(POSITION_CAN_BE_CLOSED))   
                            position.NetPositionBase.CanBeClosed = GetBoolValue(POSITION_BASE_fields, POSITION_CAN_BE_CLOSED);

                        if(POSITION_BASE_fields.ContainsKey(POSITION_CLIENT_ID))       
                            position.NetPositionBase.ClientId = GetStringValue(POSITION_BASE_fields, POSITION_CLIENT_ID);

                        if(POSITION_BASE_fields.ContainsKey(POSITION_IS_MARKET_OPEN))  
                            position.NetPositionBase.IsMarketOpen = GetBoolValue(POSITION_BASE_fields, POSITION_IS_MARKET_OPEN);

                        if(POSITION_BASE_fields.ContainsKey(POSITION_POSITIONS_ACCOUNT))                    
                           position.NetPositionBase.PositionsAccount = GetStringValue(POSITION_BASE_fields, POSITION_POSITIONS_ACCOUNT);

                        if(POSITION_BASE_fields.ContainsKey(POSITION_UIC))
                           position.NetPositionBase.Uic = GetLongValue(POSITION_BASE_fields, POSITION_UIC);

                        if(POSITION_BASE_fields.ContainsKey(POSITION_VALUE_DATE))      
                            position.NetPositionBase.ValueDate = GetDateTimeValue(POSITION_BASE_fields, POSITION_VALUE_DATE);
                  }
              }
              else if(fields.ContainsKey(ATTR_META_DELETED) && GetBoolValue(fields, ATTR_META_DELETED)) // position closed
              {
                  // A deletion without a base block closes the position by setting the amount to
                  // zero. In cash netting the close is pushed at once with an empty RefID. In
                  // intraday netting it waits for a view block, in the same message or a later
                  // one.
                  position.NetPositionBase.Amount = 0; // closed
                  if(!IsIntradayNettingMode())
                     UpdatePosition("", position, false);
              }

              if(bPartSnapshot) // for updates
              {
                  System.Collections.Generic.IDictionary<string, JToken> POSITION_VIEW_fields = fields[POSITION_VIEW] as System.Collections.Generic.IDictionary<string, JToken>;
                  if(POSITION_VIEW_fields != null)
                  {
                        if(POSITION_VIEW_fields.ContainsKey(POSITION_CUR_PRICE))               
                            position.NetPositionView.CurrentPrice = GetDoubleValue(POSITION_VIEW_fields, POSITION_CUR_PRICE);

                        if(POSITION_VIEW_fields.ContainsKey(POSITION_EXPOSURE_IN_BASE_CURRENCY))                
                            position.NetPositionView.ExposureInBaseCurrency = GetDoubleValue(POSITION_VIEW_fields, POSITION_EXPOSURE_IN_BASE_CURRENCY);

                        if(POSITION_VIEW_fields.ContainsKey(POSITION_PL))                      
                            position.NetPositionView.ProfitLossOnTrade = GetDoubleValue(POSITION_VIEW_fields, POSITION_PL);

                        if(POSITION_VIEW_fields.ContainsKey(POSITION_PL_BASE_CURR))            
                            position.NetPositionView.ProfitLossOnTradeInBaseCurrency = GetDoubleValue(POSITION_VIEW_fields, POSITION_PL_BASE_CURR);

                        if(POSITION_VIEW_fields.ContainsKey(POSITION_AVERAGE_PRICE))           
                            position.NetPositionView.AverageOpenPrice = GetDoubleValue(POSITION_VIEW_fields, POSITION_AVERAGE_PRICE);

                        if(POSITION_VIEW_fields.ContainsKey("TradeCostsTotal"))           
                            position.NetPositionView.TradeCostsTotal = GetDoubleValue(POSITION_VIEW_fields, "TradeCostsTotal");

                        if(POSITION_VIEW_fields.ContainsKey("TradeCostsTotalInBaseCurrency"))           
                            position.NetPositionView.TradeCostsTotalInBaseCurrency = GetDoubleValue(POSITION_VIEW_fields, "TradeCostsTotalInBaseCurrency");

                        if(POSITION_VIEW_fields.ContainsKey(POSITION_CALCULATION_RELIABILITY)) 
                            position.NetPositionView.CalculationReliability = GetStringValue(POSITION_VIEW_fields, POSITION_CALCULATION_RELIABILITY);

                        if(POSITION_VIEW_fields.ContainsKey(POSITION_CURRENT_PRICE_TYPE))      
                            position.NetPositionView.CurrentPriceType = GetStringValue(POSITION_VIEW_fields, POSITION_CURRENT_PRICE_TYPE);

                        if(POSITION_VIEW_fields.ContainsKey(POSITION_EXPOSURE))                
                            position.NetPositionView.Exposure = GetDoubleValue(POSITION_VIEW_fields, POSITION_EXPOSURE);

                        if(POSITION_VIEW_fields.ContainsKey(POSITION_EXPOSURE_CURRENCY))       
                            position.NetPositionView.ExposureCurrency = GetStringValue(POSITION_VIEW_fields, POSITION_EXPOSURE_CURRENCY);

                        if(POSITION_VIEW_fields.ContainsKey(POSITION_INSTRUMENT_PRICE_DAY_PERCENT_CHANGE))
                            position.NetPositionView.InstrumentPriceDayPercentChange = GetDoubleValue(POSITION_VIEW_fields, POSITION_INSTRUMENT_PRICE_DAY_PERCENT_CHANGE);

                        if(POSITION_VIEW_fields.ContainsKey(POSITION_POSITION_COUNT))          
                            position.NetPositionView.PositionCount = GetLongValue(POSITION_VIEW_fields, POSITION_POSITION_COUNT);

                        if(POSITION_VIEW_fields.ContainsKey(POSITION_POSITIONS_NOT_CLOSED_COUNT))
                            position.NetPositionView.PositionsNotClosedCount = GetLongValue(POSITION_VIEW_fields, POSITION_POSITIONS_NOT_CLOSED_COUNT);

                        if(POSITION_VIEW_fields.ContainsKey(POSITION_STATUS))                 
                            position.NetPositionView.Status = GetStringValue(POSITION_VIEW_fields, POSITION_STATUS);

                        // Runs after all view fields are merged, so the event sees the combined
                        // base and view state. RefID is passed on so the position stays stored
                        // under its stream key.
                        UpdatePosition(RefID, position, false);
                  }
              }
        }
    }
}
