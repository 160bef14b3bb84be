/*
 * Merges streamed position updates into per-account, per-symbol position records and turns them
 * into average-position events with size, average fill price, realized and open P/L.
 * TCPositionStatusChange hands each update to the thread that owns m_Events. There,
 * _TCPositionStatusChange merges open positions and purchase-and-sales groups into m_TradingData
 * and calls UpdateAccountPositions, which rebuilds the events through UpdatePositionData. The
 * latest event per key is kept in LastPosValues, and an older value whose size changed is queued
 * in PosUpdates. UpdatePositionsData later raises both through OnAvgPositionChanged and ends the
 * batch with an all-empty event. Initialize stores the connect parameters, sets process-wide TLS
 * settings and registers this instance with the session manager in five roles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using SampleWebApp;
using WebAppClient;
using WebAPI_1;

namespace BRILEREX
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(ITS_APIEvents))]
    [Guid("75f486a4-a7e4-4c2b-a2d4-daf0345a4ec6"),ComVisible(true)]
    public sealed partial class BRILEREXClass : ITS_APIInterface, IConnectionProvider, IMarketDataListenerInterface, ITradingConsumerInterface, ISessionInfoConsumerInterface, IHistoricalDataConsumerInterface
    {
        public int RequestPositionInfo(string strContract)
        {
            int nRes = (int)ITS_API_enResults.RES_FAIL;

            return nRes;
        }

        #region replay
        /// <summary>
        /// Only records the request in fields and returns RES_OK for every replay type; nothing is
        /// sent from here. ReplayTimeout is reset to REPLAY_TIMEOUT (20) on every call. The two
        /// flags are only ever raised here, never lowered.
        /// </summary>
        public int  StartReplay (TORLAFENReplayType ReplayType)
        {
            Log("StartReplay: ReplayType= " + ReplayType);
            ReplayTimeout = REPLAY_TIMEOUT;

            // ReplayType_All passes both tests, so it raises the P/L flag and the orders flag in
            // one call.
            if ((TORLAFENReplayType.ReplayType_PnL == ReplayType) || (TORLAFENReplayType.ReplayType_All == ReplayType))
            {
                bNeedReplayPnL = true;
            }
            if ((TORLAFENReplayType.ReplayType_Orders == ReplayType) || (TORLAFENReplayType.ReplayType_All == ReplayType))
            {
                // The cached last order states are emptied before the orders flag is raised, so a
                // replay starts with no states left from earlier traffic.
                LastOrderStates.Clear();
                bNeedReplayOrders = true;
            }

            return (int)ITS_API_enResults.RES_OK;
        }
        #endregion

        public void TCPositionStatusChange(PositionStatus positionStatus)
        {
            // Control.Invoke blocks the calling thread until the handler has run on the thread
            // that owns m_Events. All position dictionaries are therefore changed from that one
            // thread.
            m_Events.Invoke(new MethodInvoker(() => { _TCPositionStatusChange(positionStatus); }));
        }

        private void _TCPositionStatusChange(PositionStatus positionStatus)
        {
            try
            {
                // Runs first so that metadata carried by this message is already in m_Instruments
                // when the lookup below and UpdatePositionData need it.
                RefreshContractData(positionStatus);

                Dictionary<string, PositionStatus> tradingPositionsOnAccount = null;

                // Positions are grouped by numeric account id, then by contract symbol.
                if (!m_TradingData.PositionsByAccounts.ContainsKey(positionStatus.account_id))
                {
                    // Stamps the moment a new account appeared; IsPosListRecved waits one second
                    // past this before it reports the list as received.
                    dtNewPosAccTime = DateTime.UtcNow;

                    tradingPositionsOnAccount = new Dictionary<string, PositionStatus>();

                    m_TradingData.PositionsByAccounts.Add(positionStatus.account_id, tradingPositionsOnAccount);
                }
                // Either the dictionary created just above is used, or the existing one for this
                // account is fetched.
                if (tradingPositionsOnAccount == null)
                {
                    tradingPositionsOnAccount = m_TradingData.PositionsByAccounts[positionStatus.account_id];
                }

                // Contract info is cached once per contract id. Metadata on the message wins, and
                // m_Instruments is the fallback. If neither has it, the update is dropped at the
                // else branch below with only a log line.
                if (!m_TradingData.PositionsContractInfo.ContainsKey(positionStatus.contract_id))
                {
                    if (positionStatus.contract_metadata != null)
                    {
                        m_TradingData.PositionsContractInfo.Add(positionStatus.contract_id, positionStatus.contract_metadata);
                    }
                    else
                    {
                        if (m_Instruments.ContainsKey(positionStatus.contract_id))
                        {
                            InstrumentData instData = m_Instruments[positionStatus.contract_id];
                            m_TradingData.PositionsContractInfo.Add(positionStatus.contract_id, instData.Metadata);
                        }
                    }
                }

                if (m_TradingData.PositionsContractInfo.ContainsKey(positionStatus.contract_id))
                {
                    Log("!!POS CONTR_ID= " + positionStatus.contract_id);

                    ContractMetadata contractMetadata = m_TradingData.PositionsContractInfo[positionStatus.contract_id];

                    // The first update for a symbol is stored as the record itself; later updates
                    // are merged into that stored record.
                    if (!tradingPositionsOnAccount.ContainsKey(contractMetadata.contract_symbol))
                    {
                        tradingPositionsOnAccount.Add(contractMetadata.contract_symbol, positionStatus);                    
                    }
                    else
                    {
                        // A snapshot empties the stored open positions and groups first. The merge
                        // below then rebuilds them only from the snapshot's contents, because no
                        // stored id can match any more.
                        if (positionStatus.is_snapshot)
                        {
                            Log("CLEAR ON SNAPSHOT");
                            if (m_TradingData.PositionsByAccounts[positionStatus.account_id].ContainsKey(contractMetadata.contract_symbol))
                            {
                                Log("CLEAR ON SNAPSHOT: account_id= " + positionStatus.account_id + " symbol= " + contractMetadata.contract_symbol);
                                m_TradingData.PositionsByAccounts[positionStatus.account_id][contractMetadata.contract_symbol].open_position.Clear();
                                m_TradingData.PositionsByAccounts[positionStatus.account_id][contractMetadata.contract_symbol].purchase_and_sales_group.Clear();
                                Log("CLEAR ON SNAPSHOT END");
                            } 
                        }

                        Dictionary<string, PositionStatus> ps = m_TradingData.PositionsByAccounts[positionStatus.account_id];

                        // Ids matched by the first pass are kept here so that the second pass does
                        // not append them a second time.
                        Hashtable updatePosIDs = new Hashtable();
                        Hashtable removePosIDs = new Hashtable();

                        // First pass: each incoming position is matched by id against the stored
                        // list. A match with qty 0 is removed and any other match is replaced, for
                        // example stored {1,2} with incoming {2 qty 0, 3 qty 5} leaves {1} after
                        // this pass.
                        foreach (OpenPosition newPos in positionStatus.open_position)
                        {
                            List<OpenPosition> posInfos = ps[contractMetadata.contract_symbol].open_position;
                            for (int i = 0; i < posInfos.Count; i++)
                            {
                                if (posInfos[i].id == newPos.id)
                                {
                                    if (newPos.qty == 0)
                                    {
                                        removePosIDs[newPos.id] = newPos.id;
                                        // Removing inside the index loop is safe only because the
                                        // break right after it stops the loop.
                                        posInfos.RemoveAt(i);
                                    }
                                    else
                                    {
                                        posInfos[i] = newPos;
                                        updatePosIDs[newPos.id] = newPos.id;
                                    }
                                    break;
                                }
                            }
                        }
                        // Second pass: incoming positions with a non-zero qty that matched nothing
                        // are appended. In the example above, id 3 is added and the list becomes
                        // {1,3}.
                        foreach (OpenPosition newPos in positionStatus.open_position)
                        {
                            if ((newPos.qty != 0) && (!removePosIDs.ContainsKey(newPos.id))&&
                                (!updatePosIDs.ContainsKey(newPos.id)))
                            {
                                PositionStatus ps1 = ps[contractMetadata.contract_symbol];
                                ps1.open_position.Add(newPos);
                                // The short flag is copied from the update only when a position is
                                // appended by this pass.
                                ps1.is_short_open_position = positionStatus.is_short_open_position;
                            }
                        }

                        // The value -1 stands for no stored group or trade yet, so any incoming
                        // group id above -1 is accepted below.
                        long lastGroupID = -1;
                        long lastAggrTime = -1;

                        if (ps[contractMetadata.contract_symbol].purchase_and_sales_group.Count > 0)
                        {
                            // The id of the last stored group, and the time of that group's last
                            // matched trade, mark where the stored history ends.
                            lastGroupID = ps[contractMetadata.contract_symbol].purchase_and_sales_group.Last<PurchaseAndSalesGroup>().id;
                            if (ps[contractMetadata.contract_symbol].purchase_and_sales_group.Last<PurchaseAndSalesGroup>().matched_trade.Count > 0)
                            {
                                lastAggrTime = 
                                    ps[contractMetadata.contract_symbol].purchase_and_sales_group.Last<PurchaseAndSalesGroup>().matched_trade.Last<MatchedTrade>().trade_utc_time;
                            }
                        }

                        if (positionStatus.purchase_and_sales_group.Count > 0)
                        {
                            // Only the last incoming id is compared; the incoming groups are read
                            // as ordered by id.
                            long new_last = positionStatus.purchase_and_sales_group.Last<PurchaseAndSalesGroup>().id; ;

                            // A smaller last id means the server's group numbering has restarted.
                            // For example, stored last 40 and incoming last 5 discards the stored
                            // groups, and every non-empty incoming group is appended below.
                            if (new_last < lastGroupID)
                            {
                                Log("NEW!! PSG last_new_group_id= " + new_last + " last_group_id= " + lastGroupID + " SYMBOL= " + contractMetadata.contract_symbol + " AID= " + positionStatus.account_id);

                                lastGroupID = -1;
                                lastAggrTime = -1;
                                ps[contractMetadata.contract_symbol].purchase_and_sales_group.Clear();
                            }
                            else
                            {
                                // Otherwise, the first incoming group that has trades decides
                                // whether the incoming history overlaps the stored one or begins
                                // before it.
                                PurchaseAndSalesGroup firstFullGroup = null;
                                foreach (PurchaseAndSalesGroup group in positionStatus.purchase_and_sales_group)
                                {
                                    if ((group.matched_trade != null) && (group.matched_trade.Count() > 0))
                                    {
                                        Log("first_full_psg ID= " + group.id + " count= " + group.matched_trade.Count());
                                        firstFullGroup = group;
                                        break;
                                    }
                                }
                                if(firstFullGroup != null)
                                {
                                    // Trade times are millisecond offsets from m_BaseTime, so both
                                    // values are turned into DateTime against the same base before
                                    // they are compared.
                                    long newFirstGroupTime = firstFullGroup.matched_trade.Last<MatchedTrade>().trade_utc_time;
                                    DateTime dt1 = m_BaseTime.AddMilliseconds(newFirstGroupTime);
                                    // When nothing is stored, lastAggrTime is -1, so dt2 is one
                                    // millisecond before m_BaseTime and any non-negative incoming
                                    // time continues the stored history.
                                    DateTime dt2 = m_BaseTime.AddMilliseconds(lastAggrTime);

                                    // An incoming first group older than the stored last trade
                                    // means the history was resent from earlier. For example, 3000
                                    // ms against 5000 ms clears the stored groups so that they are
                                    // rebuilt rather than doubled.
                                    if (dt1 < dt2)
                                    {
                                        Log("NEW!! PSG dt_first_group_time= " + dt1 + " dt_last_group_time= " + dt2 + " last_group_id= " + lastGroupID + " SYMBOL= " + contractMetadata.contract_symbol + " AID= " + positionStatus.account_id);

                                        lastGroupID = -1;
                                        lastAggrTime = -1;
                                        ps[contractMetadata.contract_symbol].purchase_and_sales_group.Clear();
                                    }
                                    else
                                    {
                                        Log("CONTINUE PSG dt_first_group_time= " + dt1 + " dt_last_group_time= " + dt2 + " last_group_id= " + lastGroupID + " SYMBOL= " + contractMetadata.contract_symbol + " AID= " + positionStatus.account_id);
                                    }
                                }
                            }
                        }

                        // Appends only groups newer than lastGroupID that have trades. For
                        // example, with lastGroupID 7 and incoming ids 6, 7, 8, 9, only 8 and 9
                        // are appended. Empty groups are logged and skipped.
                        foreach (PurchaseAndSalesGroup group in positionStatus.purchase_and_sales_group)
                        {
                            if (group.id > lastGroupID)
                            {
                                if ((group.matched_trade != null) && (group.matched_trade.Count() > 0))
                                {
                                    Log("ADD PSG ID= " + group.id + " SYMBOL= " + contractMetadata.contract_symbol + " REALIZED= " + group.realized_profit_loss);

                                    ps[contractMetadata.contract_symbol].purchase_and_sales_group.Add(group);

                                    foreach (MatchedTrade trade in group.matched_trade)
                                    {
                                        // This loop only logs the trades; each trade with a
                                        // timestamp is converted for the log line.
                                        if (trade.trade_utc_timestamp != null)
                                        {
                                            DateTime dt = ToDateTime(trade.trade_utc_timestamp);
                                            Log("TRADE price= " + trade.price + " qty= " + trade.qty + " statement_date= "
                                                + trade.statement_date + " utc_timestamp= " + dt + " is_short= " + trade.is_short +
                                                " is_aggregated= " + trade.is_aggregated + " is_yesterday= " + trade.is_yesterday);
                                        }
                                    }
                                }
                                else
                                {
                                    Log("EMPTY psg ID= " + group.id);
                                }
                            }
                        }
                    }

                    // Rebuilds the average-position event for this account and contract from the
                    // merged record.
                    UpdateAccountPositions(positionStatus.account_id, contractMetadata);
                }
                else
                {
                    Log("!!UNK POS CONTR_ID= " + positionStatus.contract_id);
                }
            }
            catch (Exception e)
            {
            }
        }

        #region attributes
        /// <summary>
        /// Raised after every batch in UpdatePositionsData: an event whose strings are empty and
        /// whose numbers are zero. It is called only after that method has checked that
        /// OnAvgPositionChanged has handlers.
        /// </summary>
        private void SendMPsEnd()
        {
            TORLAFENAvgPositionChangedEvent PositionChangedEvent = new TORLAFENAvgPositionChangedEvent();
            PositionChangedEvent.m_Account = "";
            PositionChangedEvent.m_Contract = "";
            PositionChangedEvent.m_Currency = "";
            PositionChangedEvent.m_AccountCurrency = "";
            PositionChangedEvent.m_Size = 0;
            PositionChangedEvent.m_OpenPL = 0;
            PositionChangedEvent.m_RealizedPL = 0;
            PositionChangedEvent.m_PurchasingPower = 0;
            PositionChangedEvent.m_TotalMargin = 0;
            PositionChangedEvent.m_AccountOpenPL = 0;
            PositionChangedEvent.m_AccountCash = 0;
            PositionChangedEvent.m_AccountNetLiq = 0;
            PositionChangedEvent.m_Flags = 0;

            OnAvgPositionChanged(PositionChangedEvent);
        }

        private void UpdateAccountRealizedPL(TORLAFENAvgPositionChangedEvent pos)
        {
            // The inner dictionary is created on the first event for an account.
            if (!m_AccountRealizedPLs.ContainsKey(pos.m_Account))
            {
                m_AccountRealizedPLs[pos.m_Account] = new Dictionary<string, TORLAFENAvgPositionChangedEvent>();                
            }

            TORLAFENAvgPositionChangedEvent evt = new TORLAFENAvgPositionChangedEvent();
            evt = pos;

            // Keeps one latest event per account and contract key. A repeated contract overwrites
            // the earlier entry, so CalcAccountAttrs sums each contract once.
            m_AccountRealizedPLs[pos.m_Account][pos.m_Contract] = evt;
        }

        /// <summary>
        /// Sums realized and open P/L over every stored contract event of the account, each scaled
        /// by GetCurrencyRate for that event's currency. For example, realized 100 at rate 1.0 plus
        /// 200 at rate 1.1 gives 320. Both outputs are zeroed first. The method returns true when
        /// the account is known, even when it has no contracts, and otherwise returns false with
        /// both outputs at 0.
        /// </summary>
        private bool CalcAccountAttrs(string ANAME, ref double realizedPL, ref double openPL)
        {
            bool HIT = false;
            realizedPL = 0;
            openPL = 0;

            if (m_AccountRealizedPLs.ContainsKey(ANAME))
            {
                foreach (TORLAFENAvgPositionChangedEvent evt in m_AccountRealizedPLs[ANAME].Values)
                {
                    realizedPL += GetCurrencyRate(evt.m_Currency) * evt.m_RealizedPL;
                    openPL += GetCurrencyRate(evt.m_Currency) * evt.m_OpenPL;
                }

                if (IsNeedLogAccountRTEvents())
                {
                    Log("CalcAccountAttrs  ANAME= " + ANAME + " realizedPL= " + realizedPL + " openPL= " + openPL);
                }

                HIT = true;
            }

            return HIT;
        }

        private void UpdateNoRealizedAccountsData()
        {
            // Does nothing until the account data has arrived.
            if (m_TradingData.AccountData == null)
            {
                return;
            }

            if (OnAvgPositionChanged != null)
            {
                // The extended attributes are raised only when m_AccountAttrs holds at least one
                // entry.
                if (m_AccountAttrs.Count > 0)
                {
                    // The loops go over copies. If handlers change m_AccountAttrs or
                    // m_AccountExtAttrs while the events are raised, the enumeration here is not
                    // broken.
                    Dictionary<string, TORLAFENAvgPositionChangedEvent> dict = new Dictionary<string, TORLAFENAvgPositionChangedEvent>(m_AccountAttrs);
                    Dictionary<string, TORLAFENAvgPositionChangedEvent> dictExt = new Dictionary<string, TORLAFENAvgPositionChangedEvent>(m_AccountExtAttrs);

                    foreach (TORLAFENAvgPositionChangedEvent evt in dict.Values)
                    {
                        OnAvgPositionChanged(evt);
                    }
                    foreach (TORLAFENAvgPositionChangedEvent evt in dictExt.Values)
                    {
                        OnAvgPositionChanged(evt);
                    }
                }
            }
        }

        private void UpdatePositionsData()
        {
            // When nothing is subscribed, PosUpdates is left untouched, so the queued values are
            // kept for a later call.
            if (OnAvgPositionChanged != null)
            {
                // Queued older values go first and then every latest value, so a listener sees the
                // previous size before the current one. For example, a size change from 2 to 0
                // delivers the size-2 event, then the size-0 event, then the end event.
                List<TORLAFENAvgPositionChangedEvent> lst = new List<TORLAFENAvgPositionChangedEvent>(PosUpdates);
                PosUpdates.Clear();

                foreach (TORLAFENAvgPositionChangedEvent evt in LastPosValues.Values)
                {
                    lst.Add(evt);
                }

                foreach (TORLAFENAvgPositionChangedEvent evt in lst)
                {
                    OnAvgPositionChanged(evt);
                }

                SendMPsEnd();
            }
        }

        /// <summary>
        /// Keeps the latest event per key. When the size differs from the stored one, the stored
        /// event is queued in PosUpdates before it is overwritten. A new key or an unchanged size
        /// queues nothing.
        /// </summary>
        private void UpdatePosition(string PosKey, TORLAFENAvgPositionChangedEvent PositionChangedEvent)
        {
            if (LastPosValues.ContainsKey(PosKey))
            {
                // The cast is needed because Hashtable returns object.
                if (((TORLAFENAvgPositionChangedEvent)LastPosValues[PosKey]).m_Size != PositionChangedEvent.m_Size)
                {
                    PosUpdates.Add((TORLAFENAvgPositionChangedEvent)LastPosValues[PosKey]);
                }
            }
            LastPosValues[PosKey] = PositionChangedEvent;
        }

        /// <summary>
        /// Builds the average-position event for one stored position record. It returns false
        /// without raising anything when the record is null, its contract is not in m_Instruments,
        /// or its account id has no name in m_AccountsIdToNames.
        /// </summary>
        private bool UpdatePositionData(PositionStatus pos)
        {
            if (pos == null)
            {
                return false;
            }

            if (!m_Instruments.ContainsKey(pos.contract_id))
            {
                return false;
            }

            if (!m_AccountsIdToNames.ContainsKey(pos.account_id))
            {
                return false;
            }

            TORLAFENAvgPositionChangedEvent PositionChangedEvent = new TORLAFENAvgPositionChangedEvent();
            PositionChangedEvent.m_Account = m_AccountsIdToNames[pos.account_id];

            InstrumentData instrData = m_Instruments[pos.contract_id];
            // The name GetMCContrName returns is kept only up to UpdateAccountRealizedPL. The loop
            // over names below replaces it before the event is stored for publishing.
            PositionChangedEvent.m_Contract = GetMCContrName(instrData.Metadata.contract_symbol);

            PositionChangedEvent.m_Currency = instrData.Metadata.currency;
            PositionChangedEvent.m_AccountCurrency = "";
            PositionChangedEvent.m_AvgOpenFillPrice = 0;
            PositionChangedEvent.m_AccountCash = 0;
            PositionChangedEvent.m_AccountNetLiq = 0;
            PositionChangedEvent.m_AccountOpenPL = 0;
            PositionChangedEvent.m_Flags = 0;
            PositionChangedEvent.m_Size = 0;

            if (pos.open_position != null)
            {
                // Open positions are folded into a signed size (long positive, short negative) and
                // a quantity-weighted average of price_correct.
                foreach (OpenPosition posInfo in pos.open_position)
                {
                    // An entry with qty 0 resets the running size and average before it is folded
                    // in.
                    if (posInfo.qty == 0)
                    {
                        PositionChangedEvent.m_AvgOpenFillPrice = 0;
                        PositionChangedEvent.m_Size = 0;
                    }
                    if (posInfo.is_short)
                    {
                        // The average is updated only while the position is flat or already short.
                        // For example, size -2 at 100 plus a short of 3 at 110 gives (100*2 +
                        // 110*3) / |-2-3| = 106 and size -5. A short entry against a long position
                        // only lowers the size.
                        if (PositionChangedEvent.m_Size <= 0)
                        {
                            PositionChangedEvent.m_AvgOpenFillPrice = (PositionChangedEvent.m_AvgOpenFillPrice * Math.Abs(PositionChangedEvent.m_Size) + posInfo.price_correct * (int)posInfo.qty) / Math.Abs(PositionChangedEvent.m_Size - (int)posInfo.qty);
                        }
                        PositionChangedEvent.m_Size = PositionChangedEvent.m_Size - (int)posInfo.qty;
                    }
                    else
                    {
                        // Mirror of the short case. For example, size 0 plus a long of 1 at 50
                        // gives 50. Adding a long of 3 at 54 gives (50*1 + 54*3) / 4 = 53 and size
                        // 4.
                        if (PositionChangedEvent.m_Size >= 0)
                        {
                            PositionChangedEvent.m_AvgOpenFillPrice = (PositionChangedEvent.m_AvgOpenFillPrice * Math.Abs(PositionChangedEvent.m_Size) + posInfo.price_correct * (int)posInfo.qty) / Math.Abs(PositionChangedEvent.m_Size + (int)posInfo.qty);
                        }
                        PositionChangedEvent.m_Size = PositionChangedEvent.m_Size + (int)posInfo.qty;
                    }
                }
            }

            PositionChangedEvent.m_RealizedPL = 0;
            if (pos.purchase_and_sales_group != null)
            {
                // Realized P/L is the plain sum over all stored purchase-and-sales groups for the
                // contract.
                foreach (PurchaseAndSalesGroup posInfo in pos.purchase_and_sales_group)
                {
                    PositionChangedEvent.m_RealizedPL += posInfo.realized_profit_loss;
                }
            }

            if(IsNeedLogAccountRTEvents()) 
            {
                Log("SUM real_pl= " + PositionChangedEvent.m_RealizedPL + " acc= " + PositionChangedEvent.m_Account +
                    " SYMBOL= " + PositionChangedEvent.m_Contract + " avg= " + PositionChangedEvent.m_AvgOpenFillPrice +
                    " Size= " + PositionChangedEvent.m_Size);
            }

            // Bit 2 is set whenever the summed realized P/L is exactly zero.
            if (PositionChangedEvent.m_RealizedPL == 0)
            {
                PositionChangedEvent.m_Flags |= 2;
            }

            PositionChangedEvent.m_OpenPL = 0;
            // CurPrices is a Hashtable keyed by boxed int, and a boxed uint never equals a boxed
            // int, so the id is cast before the lookup.
            if (CurPrices.ContainsKey((int)pos.contract_id))
            {
                // Converts a price difference into money per contract, tick_value divided by
                // tick_size. For example, tick size 0.25 and tick value 12.5 give 50 per point.
                double TickValueMultersEnd = 1.0 / instrData.Metadata.tick_size * instrData.Metadata.tick_value;

                OECRTData rtData = (OECRTData)CurPrices[(int)pos.contract_id];
                // Open P/L stays 0 unless both sides of the quote are positive.
                if((rtData.m_Ask > 0) && (rtData.m_Bid > 0))
                {
                    // A short position is valued at the ask and a long one at the bid. Long 2 at
                    // 100 with bid 101 gives (101-100)*2*50 = 100. Short -2 at 100 with ask 99
                    // gives (99-100)*(-2)*50 = 100.
                    PositionChangedEvent.m_OpenPL = PositionChangedEvent.m_Size < 0 ?
                        (rtData.m_Ask - PositionChangedEvent.m_AvgOpenFillPrice) * PositionChangedEvent.m_Size * TickValueMultersEnd :
                        (rtData.m_Bid - PositionChangedEvent.m_AvgOpenFillPrice) * PositionChangedEvent.m_Size * TickValueMultersEnd;
                }
            }
            // The account P/L cache is updated under the contract name set above, before the names
            // loop changes m_Contract.
            UpdateAccountRealizedPL(PositionChangedEvent);

            WebAPI_1.ContractMetadata params1 = instrData.Metadata;

            // Every name returned for the contract gets its own position key, so one contract can
            // publish under several names.
            Hashtable names = GetContractName(ref params1);

            foreach (string CN in names.Values)
            {
                // PosContr keeps the last name seen for the raw symbol when several names are
                // returned.
                PosContr[params1.contract_symbol] = CN;
                PositionChangedEvent.m_Contract = CN;

                // A name equal to the raw symbol is published only when it starts with the stock
                // prefix "S."; other names are published always.
                if ((CN != params1.contract_symbol) || (CN.IndexOf(NAME_PREFIX_STOCK_LIST) == 0))
                {
                    UpdatePosition(GetPosKey(PositionChangedEvent), PositionChangedEvent);
                }
            }

            // Returns true once the event has been built, even when no name passed the test and
            // nothing was stored for publishing.
            return true;
        }

        /// <summary>
        /// Recomputes this account's event for every contract in the contract-info cache; contracts
        /// the account holds no position in are skipped by the overload below.
        /// </summary>
        public void UpdateAccountPositions(int AID)
        {
            foreach (var ps in m_TradingData.PositionsContractInfo)
            {
                UpdateAccountPositions(AID, ps.Value);
            }
        }

        public void UpdateAccountPositions(int AID, ContractMetadata ContrMetaData)
        {
            try
            {
                // Unknown accounts are ignored, because no position update has created an entry
                // for them yet.
                if (!m_TradingData.PositionsByAccounts.ContainsKey(AID))
                {
                    return;
                }

                Dictionary<string, PositionStatus> ps = m_TradingData.PositionsByAccounts[AID];

                // Positions are keyed by symbol, so the metadata's symbol is the lookup key.
                if (ps.ContainsKey(ContrMetaData.contract_symbol))
                {
                    // The success result is discarded; a record that cannot be built simply
                    // produces no event. Any exception in this method is swallowed.
                    _ = UpdatePositionData(ps[ContrMetaData.contract_symbol]);
                }
            }
            catch (Exception e)
            {}
        }

        /// <summary>
        /// Walks brokerage, then sales series, then account to collect account ids, and recomputes
        /// positions for each one. It returns RES_OK only when at least one account was found, and
        /// RES_FAIL when account data is absent or lists no accounts.
        /// </summary>
        private int UpdatePositionList()
        {
            int nRes = (int)ITS_API_enResults.RES_FAIL;

            if (m_TradingData.AccountData == null)
            {
                return (int)ITS_API_enResults.RES_FAIL;
            }

            Hashtable AIDs = new Hashtable();

            foreach (Brokerage br in m_TradingData.AccountData.brokerage)
            {
                foreach (SalesSeries ss in br.sales_series)
                {
                    foreach (Account acc in ss.account)
                    {
                        // Keying by id removes duplicates when the same account appears under
                        // several sales series.
                        AIDs[acc.account_id] = acc.name;
                    }
                }
            }

            if (AIDs.Count > 0)
            {
                foreach (int aID in AIDs.Keys)
                {
                    UpdateAccountPositions(aID);
                }

                nRes = (int)ITS_API_enResults.RES_OK;
            }
            return nRes;
        }

        private bool IsPosListRecved()
        {
            // Reports false until the positions dictionary exists.
            if (m_TradingData.PositionsByAccounts == null)
            {
                return false;
            }

            DateTime dtCur = DateTime.UtcNow;

            // If the clock has moved back past the stamp, the stamp is pulled back to now, so the
            // one-second wait is not stretched by the clock change.
            if(dtNewPosAccTime > dtCur)
            {
                dtNewPosAccTime = dtCur;
            }

            // Waits for one quiet second after the last new account. For example, a stamp at
            // t=10.0 s gives false at t=10.8 s and true at t=11.2 s.
            bool CanRecv = dtCur > dtNewPosAccTime.AddSeconds(1);

            // True only when at least one account has a position entry and the quiet second has
            // passed.
            return (m_TradingData.PositionsByAccounts.Count > 0) && CanRecv;
        }

        private void RefreshContractData(PositionStatus pos)
        {
            // Updates without metadata leave the instrument cache unchanged and resolve no name.
            if (pos.contract_metadata != null)
            {
                InstrumentData newIData = new InstrumentData();
                newIData.Metadata = pos.contract_metadata;

                Log("ADD CONTR ON POS ID= " + pos.contract_metadata.contract_id + " SYMBOL= " + pos.contract_metadata.contract_symbol + " SNAPSHOT= " + pos.is_snapshot);

                // An instrument already cached is not overwritten by metadata from a later
                // position message.
                if (!m_Instruments.ContainsKey(pos.contract_metadata.contract_id))
                {
                    m_Instruments[pos.contract_metadata.contract_id] = newIData;
                }

                // Name resolution runs for every message that carries metadata, even when the
                // instrument was already cached.
                string orgName = GetMCContrName(pos.contract_metadata.contract_symbol);
                OnResolveSymbolName(orgName, pos.contract_metadata.contract_id, pos.contract_metadata.is_most_active);
            }
        }

        /// <summary>
        /// Position keys are "account;contract", for example "A1;C1". An empty contract gives the
        /// account alone, so an account-level entry cannot collide with a contract entry.
        /// </summary>
        private string GetPosKey(string Contr, string Account)
        {
            if (Contr.Length == 0)
            {
                return Account;
            }

            return Account + ";" + Contr;
        }

        private string GetPosKey(TORLAFENAvgPositionChangedEvent PositionChangedEvent)
        {
            return GetPosKey(PositionChangedEvent.m_Contract, PositionChangedEvent.m_Account);
        }
        #endregion

        #region private

        private void ResetReplayAfterTime()
        {
            // Sets the time to the smallest DateTime value, so any real time compares as later.
            dtNeedReplayAfterTime = new DateTime(1, 1, 1);
        }

        /// <summary>
        /// Converts a protobuf Timestamp, which is seconds and nanoseconds since the Unix epoch.
        /// One tick is 100 ns, so nanos/100 gives ticks and digits below 100 ns are dropped. For
        /// example, 60 s and 1,500,000 ns give 60 s plus 15,000 ticks (1.5 ms). The result has
        /// DateTimeKind.Unspecified, although the value is UTC.
        /// </summary>
        private DateTime ToDateTime(google.protobuf.Timestamp time)
        {
            DateTime epoch = new DateTime(1970, 1, 1);
            return epoch.AddSeconds(time.seconds).AddTicks(time.nanos / 100);
        }

        private bool bNeedReplayPnL = false;
        private DateTime dtNeedReplayAfterTime;
        /// <summary>
        /// Time the last new account entry was created in PositionsByAccounts; read and clamped by
        /// IsPosListRecved.
        /// </summary>
        private DateTime dtNewPosAccTime;

        private Hashtable MPReqs;

        private long ReplayTimeout = 0;
        private const int REPLAY_TIMEOUT = 20; 

        private const string CONN_ERROR = "CONNECTION ERROR";
        private const string API_NOT_STARTED = "API CANNOT BE STARTED";
        private const string API_DATA_UNAVAIL = "NOT ENABLED FOR RETRIEVING DATA";
        private const string API_ALREADY_STARTED = "ALREADY LOGGED IN";

        private const int RES_OK = 1;
        private const int RES_FAIL = 0;

        private const string NAME_INVALID_QUOTE_VALUE = "INVALID_QUOTE_VALUE";
        private const string NAME_NODATA_QUOTE_VALUE = "NODATA_QUOTE_VALUE";
        private const string NAME_CLIENTID = "CLIENTID";
        private const double NO_PRICE = -1;
        /// <summary>
        /// The 1L makes the addition long arithmetic, so the value is 2147483648, one above any
        /// int, with no int overflow.
        /// </summary>
        private const long NO_VAL = int.MaxValue + 1L;
        private const long NO_VAL1 = int.MinValue;
        private const long UPDATE_TICK_COUNT = 1000L;

        private const int INVALID_ORDER_ID = -1;
        private const int INVALID_INDEX_ID = -1;
        private const int INVALID_QUERY_ID = -1;
        private const int INVALID_REQUEST_ID = -1;

        private const string ORDER_TAG_INT_ID = "INT_ID";
        private const string ORDER_TAG_CONTR_NAME = "CONTR_NAME";

        /// <summary>
        /// Contract ids are unsigned and cannot be -1, so the largest uint is used as the invalid
        /// id.
        /// </summary>
        private const uint INVALID_CONTRACT_ID = uint.MaxValue;

        private const string NAME_PREFIX_STOCK = "S.US.";
        private const string NAME_PREFIX_STOCK_RU = "S.RU.";
        /// <summary>
        /// Names with this prefix are published by UpdatePositionData even when they equal the raw
        /// contract symbol.
        /// </summary>
        private const string NAME_PREFIX_STOCK_LIST = "S.";
        private const string NAME_PREFIX_INDEX_LIST = "X.";
        private const string SYMLIST_ALL = "*";



        private bool m_ErrorStatus = false;
        bool m_bRemotingClosed = false;
        private TORLAFENConnectParams ConnParams;
        private string SessionToken;
        private bool bLoginCompleted = false;
        private bool bConnecting = false;

        /// <summary>
        /// Origin for trade_utc_time; those values are millisecond offsets from this time.
        /// </summary>
        private DateTime m_BaseTime;
        bool m_connected = false;

        static bool m_InvalidConnParams = false;
        static LogLevel m_LogLevel = LogLevel.LogLevel_Error;

        private Dictionary<string, int> m_AccountsNameToIds;
        private Dictionary<int, string> m_AccountsIdToNames;
        private bool bAccountListRequested;

        private Dictionary<string, uint> m_SymbolToID;

        private Dictionary<string, uint> m_MostActiveFutSymbolToID;

        private Dictionary<string, string> exch_map;

        private Dictionary<uint, InstrumentData> m_Instruments;

        private Dictionary<uint, WebAPI_1.ContractMetadata> m_InstrumentsMetaData;

        private Dictionary<uint, uint> m_SubscribedSymbols;

        /// <summary>
        /// Control whose thread runs the position handlers through Invoke.
        /// </summary>
        private Control m_Events;

        StreamWriter m_LogFile;
        string m_LogFileName;

        Dictionary<uint, uint> m_ContrIDToReqIDRTMinSymbols;
        Dictionary<uint, uint> m_ReqIDToContrIDRTMinSymbols;

        private static Hashtable HistReqIDs = new Hashtable(); // [int ID]string symbol or array

        static private Hashtable TimeBarHTData = new Hashtable(); // [Symbol]Array
        static private Hashtable QuoteHTData = new Hashtable(); // [Symbol]Array

        OECRTDataArr m_RTData;
        int m_CurRTIndex = 0;
        System.Windows.Forms.Timer m_RTTimer;

        public event OnConnectedDelegate OnConnected;
        public event OnDisconnectedDelegate OnDisconnected;

        public event OnAccountListDelegate OnAccountList;
        public event OnPriceChangedDelegate OnPriceChanged;
        public event OnTicksReceivedDelegate OnTicksReceived;
        public event OnBarsReceivedDelegate OnBarsReceived;
        public event OnErrorDelegate OnError;

        public event OnContractDataDelegate OnContractData;

        public event OnOrderStateDelegate OnOrderState;
        public event OnOrderFilledDelegate OnOrderFilled;
        public event OnAvgPositionChangedDelegate OnAvgPositionChanged;
        public event OnDOMChangedDelegate OnDOMChanged;

        public event OnContractStatusDelegate OnContractStatus;

        public event OnOrderHistoryStateDelegate OnOrderHistoryState;

        /// <summary>
        /// Static, like the other Hashtables declared static here, so one copy is shared by every
        /// instance in the process. Keys are int contract ids.
        /// </summary>
        private static Hashtable CurPrices = new Hashtable(); // [InstrId]RTData
        private static Hashtable CurDOMPrices = new Hashtable(); // [InstrId][bQ]OECDOMData[]

        private static Hashtable DOMContr = new Hashtable();
        private static Hashtable MinRTContr = new Hashtable();

        /// <summary>
        /// Raw contract symbol to the last published name, filled by UpdatePositionData.
        /// </summary>
        private static Hashtable PosContr = new Hashtable();

        private static Hashtable ReqContrsToFullNames = new Hashtable(); // Hashtable [InstrId]FullName
        private static Hashtable ReqContrsToInstruments = new Hashtable(); // Hashtable [InstrId]Hashtable(FullName...) for original name only (with AliasIndex = 0)

        private static Hashtable NeedSubscribeContrs = new Hashtable();

        private static Hashtable ReqFullNamesToContrs = new Hashtable(); // Hashtable [FullName]InstrId
        private static Hashtable ReqFullNamesToRTContrs = new Hashtable(); // Hashtable [FullName]InstrId

        private static Hashtable ReqInfoContrs = new Hashtable();

        private static Hashtable IncorrectContrs = new Hashtable(); // Hashtable [FullName]bool
        private static Hashtable ExpiredContrs = new Hashtable(); // Hashtable [FullName]bool

        private static Hashtable DOMInstrs = new Hashtable();

        private bool ContrInfoRequested = false;

        //*** ORDERS

        private static Hashtable ActiveOrderParams = new Hashtable(); // Hashtable[Concat(ExtOrderID + "&" + Server_GUID)]OrderStateEvent + // Hashtable[CancellingOrderID]OrderStateEvent
        private static Hashtable PrevSessOrderParams = new Hashtable(); // [ID]OrderStateEvent

        private static Dictionary<long, long> IntOrderIDToGWID = new Dictionary<long, long>(); // [IntOrderID]GW_ORDER_ID

        private static Hashtable CancellingOrderList = new Hashtable(); // [ID]OrderStateEvent
        private static Hashtable ModifyingOrderList = new Hashtable(); // [ID]OrderStateEvent
        private static Hashtable OrderOriginalIDs = new Hashtable(); // [ID]OriginalID
        private static Hashtable IntOrderIDToOriginalID = new Hashtable(); // [IntOrderID]OriginalID
        private static Hashtable ExternalOrderIDs = new Hashtable(); // [ID]true

        private static Hashtable QueryOpenOrdersIDs = new Hashtable(); // [ID]true
        private static Hashtable QueryClosedOrdersIDs = new Hashtable(); // [ID](ExtOrder)true
        private static Hashtable InModifStateOrdersIDs = new Hashtable(); // [ID]true
        private static Hashtable InProcOrderIDs = new Hashtable(); // [InProcOrdersIDs]PRILEDEXOrderState

        private static DateTime m_LastOrderStateTime = DateTime.Now;
        private static DateTime m_LastUpdateOrderStates = DateTime.Now;
        private static DateTime m_LastOrderPlaceTime = DateTime.Now;

        private Dictionary<uint, string> m_CompoundOrderRequests;
        private Dictionary<string, List<long>> m_CompoundOrders;
        private Dictionary<long, List<long>> m_OCOOrders;

        /// <summary>
        /// Holds the account data, the positions per account id and symbol, and the contract
        /// metadata cache per contract id.
        /// </summary>
        private TradingData m_TradingData = new TradingData();

        private Dictionary<TradeSubscription.SubscriptionScope, uint> m_RequestedTradingSubscriptions;

        private Dictionary<string, string> m_CancelIdToOriginId;

        private Dictionary<string, string> m_ModifiedIdToOriginId;

        private Dictionary<long, string> m_OrderClientID;

        private Dictionary<uint, long> m_OrderRequests;

        private bool bNeedReplayOrders;
        private bool bNeedReplayClosedOrders;

        // Symbol resolving

        private Dictionary<string, double> m_CurrencyUSDRates;
        /// <summary>
        /// Account name, then contract name, to the latest position event; summed by
        /// CalcAccountAttrs.
        /// </summary>
        private Dictionary<string, Dictionary<string, TORLAFENAvgPositionChangedEvent>> m_AccountRealizedPLs;

        // Attrs

        private Dictionary<string, TORLAFENAvgPositionChangedEvent> m_AccountAttrs;
        private Dictionary<string, TORLAFENAvgPositionChangedEvent> m_AccountExtAttrs;

        // Positions
        private static Hashtable PosChangedEvents = new Hashtable(); // [OrderID]TORLAFENAvgPositionChangedEvent

        private static Hashtable FilledOrders = new Hashtable(); // [ID]OrderFilledEvent
        private static Hashtable InCancelOrders = new Hashtable(); // [ID]OrderStateChangedEvent
        private static Hashtable LastOrderStates = new Hashtable(); // [ID]OrderStateChangedEvent

        /// <summary>
        /// Latest event per "account;contract" key. Each UpdatePositionsData call raises every
        /// stored value again.
        /// </summary>
        private static Hashtable LastPosValues = new Hashtable(); // [Account;Contract][PositionChangedEvent] - OnAvgPositionChanged

        /// <summary>
        /// Earlier values whose size changed, waiting for the next UpdatePositionsData call, which
        /// empties the list.
        /// </summary>
        private static List<TORLAFENAvgPositionChangedEvent> PosUpdates = new List<TORLAFENAvgPositionChangedEvent>(); // [PositionChangedEvent] - OnAvgPositionChanged

        private Dictionary<string, long> m_ChainIdToClientId;

        #endregion

        bool bOptListRequested = false;

        #region Implementation of ITS_APIInterface

        /// <summary>
        /// Returns RES_OK whether or not the setup below succeeds, because the result is set before
        /// the try block and exceptions are swallowed.
        /// </summary>
        public int Initialize(TORLAFENConnectParams ConnectParams)
        {
            int nRes = (int)ITS_API_enResults.RES_FAIL;

            ConnParams = ConnectParams;

            nRes = (int)ITS_API_enResults.RES_OK;

            try
            {
                // ServicePointManager settings are process-wide. TLS 1.2 becomes the only protocol
                // for later connections, and the callback replaces any callback set earlier in the
                // process.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // The certificate is accepted only when the platform reported no SSL policy error.
                ServicePointManager.ServerCertificateValidationCallback =
                    (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

                // The same instance is registered in five roles, so session callbacks for
                // connection, market data, trading, session info and history all arrive at this
                // object.
                SessionManager.GetManager().RegisterConnectionProvider(this);
                SessionManager.GetManager().RegisterMarketDataListener(this);
                SessionManager.GetManager().RegisterTradingConsumer(this);
                SessionManager.GetManager().RegisterSessionInfoConsumer(this);
                SessionManager.GetManager().RegisterHistoricalDataConsumer(this);
            }
            catch (Exception)
            {
            }

            return nRes;
        }

        public int UnInitialize()
        {
            // Forces a full collection and then blocks until the finalizers it queued have run. It
            // then always reports RES_OK.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();

            return (int)ITS_API_enResults.RES_OK;
        }

        #endregion
    }
}
