/*
 * Turns broker order records (trading activity records and open order records) into
 * TORLAFENOrderStateEvent values, drops repeats and stale updates, and raises OnOrderState for the
 * rest. The shared tables stay in step through this flow: LastOrderStates holds the last forwarded
 * state per internal order ID, ActiveOrderParams holds the order parameters, and
 * IntOrderIDToOriginalID with OriginalIDToIntOrderID map internal IDs to broker IDs and back. A
 * periodic CheckNeedReplay drives Replay, which fetches positions and open orders over REST and
 * subscribes to account streams once login and client info are ready. Outgoing order prices are
 * snapped to the contract's tick grid, and broker strings are mapped to and from the TORLAFEN
 * enums.
 */
using RestApi20.Communications;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Linq;

namespace SAXO_API
{
    public sealed partial class SAXO20_APIClass : ITS_APIInterface
    {
        #region Internal Methods Of Event Handling

        /// <summary>
        /// Handles one trading activity record: builds the state, decides whether it is new,
        /// updates the order tables and raises OnOrderState. Returns true only when an event was
        /// actually forwarded.
        /// </summary>
        private bool OnNewOrderState(RestApi20.DataTypes.TradingActivityRec_v1 tr)
        {
            bool bResult = false;
            // Any incoming order state clears the local placement timestamp set by OnOrderPlace.
            ResetOrderPlaceTime();
            TORLAFENOrderStateEvent NewOrderState = new TORLAFENOrderStateEvent();
            NewOrderState = GetOrderState(tr);
            // Tracks the newest event time, which GetReloadOrdersTime later uses as the start of a
            // reload window.
            UpdateLastOrderStateTime(tr);

            // A partial fill, for example 30 of 100, is always reported as Working, whatever
            // status string the broker sent.
            if (NewOrderState.m_BaseData.m_FilledQuantity > 0 && NewOrderState.m_BaseData.m_FilledQuantity < NewOrderState.m_BaseData.m_TotalQuantity)
            {
                NewOrderState.m_OrderState = TORLAFENOrderState.OrderWorking;
                if (LastOrderStates.ContainsKey(NewOrderState.m_BaseData.m_IntOrderID))
                {
                    TORLAFENOrderStateEvent PrevOrderState = LastOrderStates[NewOrderState.m_BaseData.m_IntOrderID];
                    // Once an earlier state showed the order fully filled, later partial-fill
                    // records for it are dropped and nothing is forwarded.
                    if (PrevOrderState.m_BaseData.m_FilledQuantity >= PrevOrderState.m_BaseData.m_TotalQuantity)
                    {
                        return false;
                    }
                    else
                    {
                        if (NewOrderState.m_BaseData.m_FilledQuantity >= NewOrderState.m_BaseData.m_TotalQuantity)
                        {
                            NewOrderState.m_OrderState = TORLAFENOrderState.OrderCompleted;
                        }
                    }
                    Log("NEW_FILL: ID= " + NewOrderState.m_BaseData.m_IntOrderID + " AVG_PRICE= " + NewOrderState.m_BaseData.m_AvgPrice + " FILLED_QTY= " + NewOrderState.m_BaseData.m_FilledQuantity + " TOTAL_QTY= " + NewOrderState.m_BaseData.m_TotalQuantity + " STATE= " + NewOrderState.m_OrderState);
                }
            }

            // GetOrderState falls back to the broker ID as the internal ID, so 0 here means the
            // record carried no usable ID; unknown broker IDs are queued in NeedUpdateOrders.
            if (NewOrderState.m_BaseData.m_IntOrderID == 0)
            {
                if (!IsBrokerOrderID(tr.GetID()))
                {
                    NeedUpdateOrder(tr.AccountID(), tr.GetID());
                }
            }
            else
            {
                // IsNoChangesState returns true for repeats and for orders already in a final
                // state, and those produce no event.
                if (!IsNoChangesState(NewOrderState.m_BaseData.m_IntOrderID, ref NewOrderState))
                {
                    // States with no broker ID or an empty contract name are not stored or
                    // forwarded.
                    if (NewOrderState.m_BaseData.m_BrokerOrderID != 0 && NewOrderState.m_BaseData.m_Contract.Length > 0)
                    {
                        // The contract is recorded under the raw account ID, read before the
                        // account is swapped for its alias below.
                        string acc = NewOrderState.m_BaseData.m_Account;
                        if (!PlacedOrderContracts.ContainsKey(acc)) PlacedOrderContracts[acc] = new Dictionary<string, string>();
                        PlacedOrderContracts[acc][NewOrderState.m_BaseData.m_Contract] = NewOrderState.m_BaseData.m_Contract;

                        LogOrderEvent(tr, "OnNewOrderStateTA", "IntOrderID= " + NewOrderState.m_BaseData.m_IntOrderID);
                        // The state is stored before the account alias is applied, so later
                        // comparisons in IsNoChangesState use this record.
                        LastOrderStates[NewOrderState.m_BaseData.m_IntOrderID] = NewOrderState;
                        NewOrderState.m_BaseData.m_Account = GetAccountAliasByID(NewOrderState.m_BaseData.m_Account);
                        AddOrderOnEvent(NewOrderState);
                        OnOrderState(NewOrderState);
                        
                        bResult = true;
                    }
                }
            }

            // Clears the in-process mark, so that from now on IsNoChangesState compares further
            // updates for this order with the stored state.
            InProcOrderIDs.Remove(NewOrderState.m_BaseData.m_IntOrderID);

            return bResult;
        }

        /// <summary>
        /// Open-order variant used by UpdateOpenOrders during replay. Unlike the trading activity
        /// variant, it does not update the last event time, does not run the no-change check, does
        /// not record the contract and does not clear InProcOrderIDs, so each valid open order is
        /// forwarded again on every replay.
        /// </summary>
        private bool OnNewOrderState(RestApi20.DataTypes.OpenOrderRec_v1 tr)
        {
            bool bResult = false;
            ResetOrderPlaceTime();
            TORLAFENOrderStateEvent NewOrderState = new TORLAFENOrderStateEvent();
            NewOrderState = GetOrderState(tr);

            // Same partial-fill rule as the trading activity handler: a previously fully filled
            // order ignores later partial updates.
            if (NewOrderState.m_BaseData.m_FilledQuantity > 0 && NewOrderState.m_BaseData.m_FilledQuantity < NewOrderState.m_BaseData.m_TotalQuantity)
            {
                NewOrderState.m_OrderState = TORLAFENOrderState.OrderWorking;
                if (LastOrderStates.ContainsKey(NewOrderState.m_BaseData.m_IntOrderID))
                {
                    TORLAFENOrderStateEvent PrevOrderState = LastOrderStates[NewOrderState.m_BaseData.m_IntOrderID];
                    if (PrevOrderState.m_BaseData.m_FilledQuantity >= PrevOrderState.m_BaseData.m_TotalQuantity)
                    {
                        return false;
                    }
                    else
                    {
                        if (NewOrderState.m_BaseData.m_FilledQuantity >= NewOrderState.m_BaseData.m_TotalQuantity)
                        {
                            NewOrderState.m_OrderState = TORLAFENOrderState.OrderCompleted;
                        }
                    }
                    Log("NEW_FILL: ID= " + NewOrderState.m_BaseData.m_IntOrderID + " AVG_PRICE= " + NewOrderState.m_BaseData.m_AvgPrice + " FILLED_QTY= " + NewOrderState.m_BaseData.m_FilledQuantity + " TOTAL_QTY= " + NewOrderState.m_BaseData.m_TotalQuantity + " STATE= " + NewOrderState.m_OrderState);
                }
            }

            if (NewOrderState.m_BaseData.m_IntOrderID == 0)
            {
                if (!IsBrokerOrderID(tr.GetID()))
                {
                    NeedUpdateOrder(tr.AccountID(), tr.GetID());
                }
            }
            else
            {
                // Valid open orders overwrite LastOrderStates and ActiveOrderParams and
                // re-register the ID mapping through AddOrderOnEvent.
                if (NewOrderState.m_BaseData.m_BrokerOrderID != 0 && NewOrderState.m_BaseData.m_Contract.Length > 0)
                {
                    LogOrderEvent(tr, "OnNewOrderState", "IntOrderID= " + NewOrderState.m_BaseData.m_IntOrderID);
                    LastOrderStates[NewOrderState.m_BaseData.m_IntOrderID] = NewOrderState;
                    NewOrderState.m_BaseData.m_Account = GetAccountAliasByID(NewOrderState.m_BaseData.m_Account);
                    AddOrderOnEvent(NewOrderState);
                    OnOrderState(NewOrderState);

                    bResult = true;
                }
            }

            return bResult;
        }

        #endregion

        #region internal methods

        /// <summary>
        /// Returns the stored parameters for an internal ID, or an empty SOrderInfo built from an
        /// empty contract when the ID is not tracked.
        /// </summary>
        private SOrderInfo GetOrderInfo(long ID)
        {
            if (ActiveOrderParams.ContainsKey(ID))
            {
                return ActiveOrderParams[ID];
            }

            return new SOrderInfo("");
        }

        /// <summary>
        /// Rebuilds booking parameters from an order's base data; AddOrderOnEvent stores the result
        /// in ActiveOrderParams.
        /// </summary>
        private TORLAFENOrderParams GetOrderParams(TORLAFENOrderBaseData OrdBaseData)
        {
            TORLAFENOrderParams BookParams = new TORLAFENOrderParams();

            BookParams.m_AddParams.m_Account = OrdBaseData.m_Account;
            BookParams.m_AddParams.m_Flags = OrdBaseData.m_Flags;
            BookParams.m_AddParams.m_Expiry = OrdBaseData.m_Expiry;
            BookParams.m_bBuy = OrdBaseData.m_IsBuy;
            BookParams.m_bEntry = OrdBaseData.m_IsEntry;
            // Parameters rebuilt from an event always describe a fresh order, never a
            // modification.
            BookParams.m_bModify = false;
            BookParams.m_IntOrderID = OrdBaseData.m_IntOrderID;
            BookParams.m_Price1 = OrdBaseData.m_Price;
            BookParams.m_Price2 = OrdBaseData.m_Price2;
            BookParams.m_Quantity = OrdBaseData.m_TotalQuantity;
            BookParams.m_Type = OrdBaseData.m_Type;
            BookParams.m_bManualTrading = OrdBaseData.m_IsManual;

            return BookParams;
        }

        /// <summary>
        /// Cancelled, Completed and Rejected are terminal; after one of them IsNoChangesState
        /// suppresses every later update for that order.
        /// </summary>
        private static bool IsFinalState(TORLAFENOrderState state)
        {
            if(state == TORLAFENOrderState.OrderCancelled || state == TORLAFENOrderState.OrderCompleted || state == TORLAFENOrderState.OrderRejected)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Raises a terminal state for a tracked order using its last stored data. It returns false
        /// and raises nothing when the ID is not in LastOrderStates, so a second call for the same
        /// ID sends no second event.
        /// </summary>
        private bool SendFinalStatus(long ID, TORLAFENOrderState _state)
        {
            bool bSendFinalStatPending = false;
            if (LastOrderStates.ContainsKey(ID))
            {
                Log("SendFinalStatus Start ID= " + ID);
                TORLAFENOrderStateEvent FinalState = LastOrderStates[ID];
                // The state that was current before this call becomes the old state of the event.
                FinalState.m_OldOrderState = FinalState.m_OrderState;
                FinalState.m_OrderState = _state;
                // Both tables are cleared before the event is raised, so any handler that looks
                // the order up sees it as no longer active.
                ActiveOrderParams.Remove(ID);
                LastOrderStates.Remove(ID);
                FinalState.m_BaseData.m_Account = GetAccountAliasByID(FinalState.m_BaseData.m_Account);
                OnOrderState(FinalState);
                bSendFinalStatPending = true;
                Log("SendFinalStatus Finish ID= " + ID);
            }

            return bSendFinalStatPending;
        }

        /// <summary>
        /// Returns true when the incoming state should be suppressed. It returns false for unknown
        /// orders and for orders marked in InProcOrderIDs, so those always pass through.
        /// </summary>
        private bool IsNoChangesState(long ID, ref TORLAFENOrderStateEvent StateEvent)
        {
            bool bResult = false;
            if (LastOrderStates.ContainsKey(ID))
            {
                if(!InProcOrderIDs.ContainsKey(ID))
                {
                    TORLAFENOrderStateEvent PrevState = LastOrderStates[StateEvent.m_BaseData.m_IntOrderID];
                    Log("IsNoChangesState " + PrevState.m_OrderState + " IsFinal= " + IsFinalState(PrevState.m_OrderState) + " PrevState.m_BaseData.m_Price= " + PrevState.m_BaseData.m_Price + " StateEvent.m_BaseData.m_Price= " + StateEvent.m_BaseData.m_Price +
                        " PrevState BrokerID= " + PrevState.m_BaseData.m_BrokerOrderID + " StateEvent BrokerID= " + StateEvent.m_BaseData.m_BrokerOrderID);

                    // Suppresses the update when the previous state was final, or when state,
                    // fill, average price, quantity, both prices, broker ID and TIF all match. A
                    // change in any one of these lets the update through.
                    bResult = IsFinalState(PrevState.m_OrderState) || (
                                PrevState.m_OrderState == StateEvent.m_OrderState
                                && PrevState.m_BaseData.m_FilledQuantity == StateEvent.m_BaseData.m_FilledQuantity
                                && PrevState.m_BaseData.m_AvgPrice == StateEvent.m_BaseData.m_AvgPrice
                                && PrevState.m_BaseData.m_TotalQuantity == StateEvent.m_BaseData.m_TotalQuantity
                                && PrevState.m_BaseData.m_Price == StateEvent.m_BaseData.m_Price
                                && PrevState.m_BaseData.m_Price2 == StateEvent.m_BaseData.m_Price2
                                && PrevState.m_BaseData.m_BrokerOrderID == StateEvent.m_BaseData.m_BrokerOrderID
                                && PrevState.m_BaseData.m_Flags == StateEvent.m_BaseData.m_Flags);
                }
            }

            return bResult;
        }

        /// <summary>
        /// True only when a previous state exists and differs from the given one; an unknown ID
        /// yields false.
        /// </summary>
        private bool IsNewOrderState(long ID, ref TORLAFENOrderState State)
        {
            bool bResult = false;
            if (LastOrderStates.ContainsKey(ID))
            {
                bResult = LastOrderStates[ID].m_OrderState != State;
            }

            return bResult;
        }

        /// <summary>
        /// Stores the event's parameters and links its IDs, so that later broker records resolve to
        /// the same internal ID in GetOrderState.
        /// </summary>
        private void AddOrderOnEvent(TORLAFENOrderStateEvent StateEvent)
        {
            TORLAFENOrderParams BookParams = GetOrderParams(StateEvent.m_BaseData);
            ActiveOrderParams[StateEvent.m_BaseData.m_IntOrderID] = new SOrderInfo(StateEvent.m_BaseData.m_Contract, BookParams);
            // When the internal ID is not positive, the broker ID is used as the internal key as
            // well, so the mapping points from the broker ID to itself.
            AddOrder((StateEvent.m_BaseData.m_IntOrderID > 0) ? StateEvent.m_BaseData.m_IntOrderID : StateEvent.m_BaseData.m_BrokerOrderID, StateEvent.m_BaseData.m_BrokerOrderID);
        }

        #endregion Common Helper functions

        private void UpdateOrderList(bool bContinue)
        {
        }

        #region Need Loading Data Event Handling

        /// <summary>
        /// Queues a broker order ID with its account ID; a repeated ID simply overwrites the
        /// account.
        /// </summary>
        private void NeedUpdateOrder(string AID, long OID)
        {
            NeedUpdateOrders[OID] = AID;
        }

        /// <summary>
        /// Drops all queued order IDs; CheckNeedReplay calls this on every pass after login.
        /// </summary>
        private void OnOrdersUpdateRequested()
        {
            NeedUpdateOrders.Clear();
        }
        #endregion

        #region Check Data Event Handling
        /// <summary>
        /// Called periodically and does nothing before login. It runs deferred replays for PnL,
        /// open orders and closed orders, each flag being cleared before its replay runs.
        /// </summary>
        private void CheckNeedReplay()
        {
            if (bLoginCompleted)
            {
                // While the account list has not been requested, each call uses up one unit of
                // ReplayTimeout and returns early. For example, a timeout of 3 delays any replay
                // by three calls.
                if (!bAccountListRequested && ReplayTimeout > 0)
                {
                    ReplayTimeout--;
                    return;
                }
                if (bNeedReplayPnL)
                {
                    bNeedReplayPnL = false;
                    Replay(TORLAFENReplayType.ReplayType_PnL);
                }

                // A year of 1 marks the time as unset, as written by ResetReplayAfterTime; any
                // later time triggers an orders replay once the current local time passes it.
                bool bAfterTime = dtNeedReplayAfterTime.Year > 1 ? DateTime.Now > dtNeedReplayAfterTime : false;
                if (bNeedReplayOrders || bAfterTime)
                {
                    bNeedReplayOrders = false;
                    bAfterTime = false;
                    ResetReplayAfterTime();
                    // If Replay finds the session not ready, it sets bNeedReplayOrders again, so
                    // the request is retried on a later call.
                    Replay(TORLAFENReplayType.ReplayType_Orders);
                }

                OnOrdersUpdateRequested();

                if (bNeedReplayClosedOrders)
                {
                    bNeedReplayClosedOrders = false;
                    Replay(TORLAFENReplayType.ReplayType_ClosedOrders);
                }
            }
        }
        #endregion

        #region Before Command Handling

        /// <summary>
        /// Refreshes accounts, then fetches positions and/or open orders according to the replay
        /// type, and subscribes to account streams if none are active. When login or client info is
        /// missing, it only sets flags for CheckNeedReplay to retry. Returns false only when a
        /// subscription fails.
        /// </summary>
        private bool Replay(TORLAFENReplayType ReplayType)
        {
            UpdateAccountList(false);

            if (bLoginCompleted && IsClientInfoRecved())
            {
                if (TORLAFENReplayType.ReplayType_All == ReplayType || TORLAFENReplayType.ReplayType_PnL == ReplayType)
                {
                    Log("~UpdatePositions on Replay");
                    UpdatePositions();
                }

                if (TORLAFENReplayType.ReplayType_All == ReplayType || TORLAFENReplayType.ReplayType_Orders == ReplayType)
                {
                    Log("~UpdateOpenOrders on Replay");
                    UpdateOpenOrders();
                }

                // Subscriptions are made only while AccountRefSubscr is empty, so repeated replays
                // do not subscribe twice.
                if (AccountRefSubscr.Count == 0)
                {
                    // Each subscribe call counts as a success only when it returns 1. All five are
                    // attempted before any result is checked.
                    bool bBalance = 1 == SubscribeAccountEvents(false);
                    bool bOrders = 1 == SubscribeOpenOrdersEvents();
                    bool bPnL = 1 == SubscribePositionEvents();
                    bool bClosedPnL = 1 == SubscribeClosedPositionEvents();
                    bool bBalEvents = 1 == SubscribeBalancesEvents();

                    if (!bBalance || !bOrders || !bPnL || !bClosedPnL || !bBalEvents)
                    {
                        // One failed subscription is enough to trigger the reconnect path.
                        ReconnectOnSubscrFailed();

                        return false;
                    }
                }
            }
            else
            {
                // Only PnL and order replays are remembered for later; ReplayType_ClosedOrders
                // sets no flag here.
                if (TORLAFENReplayType.ReplayType_All == ReplayType || TORLAFENReplayType.ReplayType_PnL == ReplayType)
                {
                    bNeedReplayPnL = true;
                    Log("WAIT UpdatePositions on Replay");
                }

                if (TORLAFENReplayType.ReplayType_All == ReplayType || TORLAFENReplayType.ReplayType_Orders == ReplayType)
                {
                    bNeedReplayOrders = true;
                    Log("WAIT UpdateOpenOrders on Replay");
                }
            }

            return true;
        }
        /// <summary>
        /// Requests the open orders asynchronously. The callback deserializes each JSON response
        /// into OpenOrderList_v1 and feeds every order to the open-order OnNewOrderState.
        /// </summary>
        private void UpdateOpenOrders()
        {
            RestApi20.Rest20.UpdateOpenOrders(client_info.ClientKey, (responseString) =>
            {
                // The finish-status marker string carries no order data and is skipped.
                if (responseString != RestApi20.Rest20.GetFinishStatus())
                {
                    RestApi20.DataTypes.OpenOrderList_v1 res = null;
                    var jss = new JavaScriptSerializer();
                    // A malformed response is logged and dropped without affecting later
                    // responses.
                    try
                    {
                        res = jss.Deserialize<RestApi20.DataTypes.OpenOrderList_v1>(responseString);
                        if (null != res && null != res.Data)
                        {
                            foreach (var it in res.Data)
                            {
                                OnNewOrderState(it);
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        Log("UpdateOpenOrders", exc);
                    }
                }
            });

            return;
        }

        /// <summary>
        /// Validates and snaps the prices of an outgoing order to the contract's tick sizes.
        /// Returns true only when at least one price passed the precision check and was rounded;
        /// IOC orders, unknown contracts, market orders and unknown types return false.
        /// </summary>
        private bool ConvertOrderParams(string strContract, ref TORLAFENOrderParams NewOrderParams)
        {
            bool bResult = false;

            // Immediate-or-cancel is refused before any contract lookup.
            if (TORLAFENOrderTIF.OrderIOC == NewOrderParams.m_AddParams.m_Flags) return false;

            RestApi20.DataTypes.InfoRequestStatus Status = new RestApi20.DataTypes.InfoRequestStatus();
            RestApi20.DataTypes.Instrument_v1 contract = null;

            if (1 == GetContractByString(strContract, ref contract, ref Status))
            {
                // For an unknown order type, only a default TIF is chosen (DAY for bonds, GTC
                // otherwise); the result stays false.
                if (TORLAFENOrderType.Unknown == NewOrderParams.m_Type)
                {
                    NewOrderParams.m_AddParams.m_Flags = "Bond" == contract.AssetType ? TORLAFENOrderTIF.OrderDAY : TORLAFENOrderTIF.OrderGTC;
                }

                // Stop prices round up for buys and down for sells. For example, with a stop tick
                // of 0.05, a buy stop at 1.23 becomes 1.25 and a sell stop becomes 1.2.
                if (TORLAFENOrderType.StopOrder == NewOrderParams.m_Type)
                {
                    // Rounding runs when the general tick is finer than the stop tick, or when the
                    // price already has at least as many decimals as the stop tick.
                    if (contract.TickSize < contract.TickSizeStopOrder || IsPriceWithTickSizePrec(NewOrderParams.m_Price1, contract.TickSizeStopOrder))
                    {
                        if (NewOrderParams.m_bBuy)
                        {
                            NewOrderParams.m_Price1 = GrRoundPrice(NewOrderParams.m_Price1, contract.TickSizeStopOrder);
                        }
                        else
                        {
                            NewOrderParams.m_Price1 = LeRoundPrice(NewOrderParams.m_Price1, contract.TickSizeStopOrder);
                        }

                        bResult = true;
                    }
                }
                else if (TORLAFENOrderType.LimitOrder == NewOrderParams.m_Type)
                {
                    // Limit prices round the other way: down for buys and up for sells. With a
                    // tick of 0.05, a buy limit at 1.27 becomes 1.25.
                    if (contract.TickSize < contract.TickSizeLimitOrder || IsPriceWithTickSizePrec(NewOrderParams.m_Price1, contract.TickSizeLimitOrder))
                    {
                        if (NewOrderParams.m_bBuy)
                        {
                            NewOrderParams.m_Price1 = LeRoundPrice(NewOrderParams.m_Price1, contract.TickSizeLimitOrder);
                        }
                        else
                        {
                            NewOrderParams.m_Price1 = GrRoundPrice(NewOrderParams.m_Price1, contract.TickSizeLimitOrder);
                        }

                        bResult = true;
                    }
                }
                else if (TORLAFENOrderType.StopLimitOrder == NewOrderParams.m_Type)
                {
                    // A stop-limit order checks and rounds both prices on their own: Price1 on the
                    // stop tick and Price2 on the limit tick. Either one passing sets the result
                    // to true.
                    if (contract.TickSize < contract.TickSizeStopOrder || IsPriceWithTickSizePrec(NewOrderParams.m_Price1, contract.TickSizeStopOrder))
                    {
                        if (NewOrderParams.m_bBuy)
                        {
                            NewOrderParams.m_Price1 = GrRoundPrice(NewOrderParams.m_Price1, contract.TickSizeStopOrder);
                        }
                        else
                        {
                            NewOrderParams.m_Price1 = LeRoundPrice(NewOrderParams.m_Price1, contract.TickSizeStopOrder);
                        }

                        bResult = true;
                    }

                    if (contract.TickSize < contract.TickSizeLimitOrder || IsPriceWithTickSizePrec(NewOrderParams.m_Price2, contract.TickSizeLimitOrder))
                    {
                        if (NewOrderParams.m_bBuy)
                        {
                            NewOrderParams.m_Price2 = LeRoundPrice(NewOrderParams.m_Price2, contract.TickSizeLimitOrder);
                        }
                        else
                        {
                            NewOrderParams.m_Price2 = GrRoundPrice(NewOrderParams.m_Price2, contract.TickSizeLimitOrder);
                        }

                        bResult = true;
                    }
                }
            }

            return bResult;
        }

        /// <summary>
        /// Builds a state from a trading activity record. It resolves the internal ID through the
        /// broker-ID map and normalizes the contract name, the fill data, the TIF and the status.
        /// </summary>
        private TORLAFENOrderStateEvent GetOrderState(RestApi20.DataTypes.TradingActivityRec_v1 trans)
        {
            TORLAFENOrderStateEvent _state = new TORLAFENOrderStateEvent();
            _state.m_BaseData.m_BrokerOrderID = trans.GetID();
            var order_info = GetOrderInfoByBrokerID(_state.m_BaseData.m_BrokerOrderID);
            _state.m_BaseData.m_Type = GetOrderType(trans.OrderType);
            // A broker ID with no stored parameters becomes its own internal ID.
            _state.m_BaseData.m_IntOrderID = order_info.IsInitailized() ? order_info.m_OrderParams.m_IntOrderID : _state.m_BaseData.m_BrokerOrderID;
            _state.m_BaseData.m_Account = trans.AccountID();
            _state.m_BaseData.m_Contract = trans.GetContractName();
            RestApi20.DataTypes.InfoRequestStatus Status = new RestApi20.DataTypes.InfoRequestStatus();
            RestApi20.DataTypes.Instrument_v1 contract = new RestApi20.DataTypes.Instrument_v1();
            // The contract name is replaced by its full name only when the lookup returns 1;
            // otherwise the raw name from the record is kept.
            if (1 == GetContractByString(_state.m_BaseData.m_Contract, ref contract, ref Status))
            {
                _state.m_BaseData.m_Contract = contract.GetContractFullName();
            }
            _state.m_BaseData.m_IsBuy = trans.IsBuy();

            _state.m_BaseData.m_FilledQuantity = trans.FilledQty();

            _state.m_BaseData.m_AvgPrice = trans.AveragePrice;
            // Some fill records carry no average price; the execution price stands in when
            // something has filled.
            if (_state.m_BaseData.m_FilledQuantity > 0 && 0 == _state.m_BaseData.m_AvgPrice)
            {
                _state.m_BaseData.m_AvgPrice = trans.ExecutionPrice;
            }
            _state.m_BaseData.m_Flags = GetOrderTIF(trans.TIF());
            _state.m_BaseData.m_IsEntry = false;
            _state.m_BaseData.m_Price = trans.OrderPrice();
            _state.m_BaseData.m_Price2 = trans.StopLimitOrderPrice();
            _state.m_BaseData.m_TotalQuantity = trans.Qty();
            _state.m_BaseData.m_Expiry = trans.GTDTime();
            _state.m_Text = "";
            _state.m_OrderState = GetOrderStateByStatus(trans.Status, trans.SubStatus);
            _state.m_OldOrderState = TORLAFENOrderState.OrderUnknown;
            return _state;
        }

        /// <summary>
        /// Open-order counterpart of the builder above. It reads AvgPrice directly with no
        /// execution-price fallback and passes an empty sub-status.
        /// </summary>
        private TORLAFENOrderStateEvent GetOrderState(RestApi20.DataTypes.OpenOrderRec_v1 trans)
        {
            TORLAFENOrderStateEvent _state = new TORLAFENOrderStateEvent();

            _state.m_BaseData.m_BrokerOrderID = trans.GetID();
            var order_info = GetOrderInfoByBrokerID(_state.m_BaseData.m_BrokerOrderID);
            _state.m_BaseData.m_Type = GetOrderType(trans.OpenOrderType);
            _state.m_BaseData.m_IntOrderID = order_info.IsInitailized() ? order_info.m_OrderParams.m_IntOrderID : _state.m_BaseData.m_BrokerOrderID;
            _state.m_BaseData.m_Account = trans.AccountID();
            _state.m_BaseData.m_Contract = trans.GetContractName();
            RestApi20.DataTypes.InfoRequestStatus Status = new RestApi20.DataTypes.InfoRequestStatus();
            RestApi20.DataTypes.Instrument_v1 contract = new RestApi20.DataTypes.Instrument_v1();
            if (1 == GetContractByString(_state.m_BaseData.m_Contract, ref contract, ref Status))
            {
                _state.m_BaseData.m_Contract = contract.GetContractFullName();
            }
            _state.m_BaseData.m_IsBuy = trans.IsBuy();

            _state.m_BaseData.m_FilledQuantity = trans.FilledQty();

            _state.m_BaseData.m_AvgPrice = trans.AvgPrice();
            _state.m_BaseData.m_Flags = GetOrderTIF(trans.TIF());
            _state.m_BaseData.m_IsEntry = false;
            _state.m_BaseData.m_Price = trans.OrderPrice();
            _state.m_BaseData.m_Price2 = trans.StopLimitOrderPrice();
            _state.m_BaseData.m_TotalQuantity = trans.Qty();
            _state.m_BaseData.m_Expiry = trans.GTDTime();
            _state.m_Text = "";
            _state.m_OrderState = GetOrderStateByStatus(trans.Status, "");
            _state.m_OldOrderState = TORLAFENOrderState.OrderUnknown;
            return _state;
        }

        /// <summary>
        /// Builds a state for an order known only locally: broker ID 0, nothing filled, and the
        /// caller's chosen state.
        /// </summary>
        private TORLAFENOrderStateEvent GetOrderState(string ContractName, TORLAFENOrderParams OrderParams, TORLAFENOrderState NewState)
        {
            TORLAFENOrderStateEvent _state = new TORLAFENOrderStateEvent();
            _state.m_BaseData.m_IntOrderID = OrderParams.m_IntOrderID;
            _state.m_BaseData.m_BrokerOrderID = 0;
            _state.m_BaseData.m_Account = OrderParams.m_AddParams.m_Account;
            _state.m_BaseData.m_Contract = ContractName;
            _state.m_BaseData.m_IsBuy = OrderParams.m_bBuy;
            _state.m_BaseData.m_Type = OrderParams.m_Type;
            _state.m_BaseData.m_IsEntry = OrderParams.m_bEntry;
            _state.m_BaseData.m_Price = OrderParams.m_Price1;
            _state.m_BaseData.m_Price2 = OrderParams.m_Price2;

            _state.m_BaseData.m_AvgPrice = 0;
            _state.m_BaseData.m_FilledQuantity = 0;
            _state.m_BaseData.m_TotalQuantity = OrderParams.m_Quantity;

            _state.m_BaseData.m_Flags = OrderParams.m_AddParams.m_Flags;
            _state.m_BaseData.m_Expiry = OrderParams.m_AddParams.m_Expiry;

            _state.m_Text = "";
            _state.m_OrderState = NewState;
            _state.m_OldOrderState = TORLAFENOrderState.OrderUnknown;
            return _state;
        }

        /// <summary>
        /// Builds the state for a placement response. If the response has no order ID (0), the
        /// internal ID is used as the broker ID. The internal ID itself is left at its default
        /// here.
        /// </summary>
        private TORLAFENOrderStateEvent GetOrderState(string ContractName, TORLAFENOrderParams OrderParams, RestApi20.Communications.OrderInfoExResponse_v2 order_resp)
        {
            TORLAFENOrderStateEvent _state = new TORLAFENOrderStateEvent();
            _state.m_BaseData.m_BrokerOrderID = order_resp.GetFirstOrderID();
            if (_state.m_BaseData.m_BrokerOrderID == 0)
                _state.m_BaseData.m_BrokerOrderID = OrderParams.m_IntOrderID;
            _state.m_BaseData.m_Account = OrderParams.m_AddParams.m_Account;
            _state.m_BaseData.m_Contract = ContractName;
            _state.m_BaseData.m_IsBuy = OrderParams.m_bBuy;

            _state.m_BaseData.m_FilledQuantity = 0;
            _state.m_BaseData.m_AvgPrice = 0;

            _state.m_BaseData.m_Flags = OrderParams.m_AddParams.m_Flags;
            _state.m_BaseData.m_Type = OrderParams.m_Type;
            _state.m_BaseData.m_IsEntry = OrderParams.m_bEntry;
            _state.m_BaseData.m_Price = OrderParams.m_Price1;
            _state.m_BaseData.m_Price2 = OrderParams.m_Price2;
            _state.m_BaseData.m_TotalQuantity = OrderParams.m_Quantity;
            _state.m_BaseData.m_Expiry = OrderParams.m_AddParams.m_Expiry;
            _state.m_Text = "";
            // Fills are always 0 here, so any positive quantity gives Accepted; a quantity of 0 or
            // less gives Completed.
            _state.m_OrderState = (_state.m_BaseData.m_FilledQuantity >= _state.m_BaseData.m_TotalQuantity ? TORLAFENOrderState.OrderCompleted : (_state.m_BaseData.m_FilledQuantity > 0 ? TORLAFENOrderState.OrderWorking : TORLAFENOrderState.OrderAccepted));
            _state.m_OldOrderState = TORLAFENOrderState.OrderUnknown;
            return _state;
        }

        /// <summary>
        /// Keeps the latest event time seen, never moving it backwards.
        /// </summary>
        private void UpdateLastOrderStateTime(RestApi20.DataTypes.OpenOrderRec_v1 order)
        {
            var dt = order.Time();
            if (dt > m_LastOrderStateTime) m_LastOrderStateTime = dt;
        }
        private void UpdateLastOrderStateTime(RestApi20.DataTypes.TradingActivityRec_v1 tr)
        {
            var dt = tr.Time();
            if (dt > m_LastOrderStateTime) m_LastOrderStateTime = dt;
        }
        /// <summary>
        /// A stored time later than 2000 counts as valid. The reload then starts one second before
        /// it, so the window overlaps the last seen event; otherwise it starts at the current UTC
        /// time.
        /// </summary>
        private DateTime GetReloadOrdersTime()
        {
            if (m_LastOrderStateTime.Year > 2000)
            {
                Log("GetTimeFromLastStatusInMinutes: dtNow= " + DateTime.UtcNow + " m_LastOrderStateTime= " + m_LastOrderStateTime);
                return m_LastOrderStateTime.AddSeconds(-1);
            }
            return DateTime.UtcNow;
        }

        /// <summary>
        /// A broker ID counts as known once AddOrder or AddBrokerOrderID has mapped it.
        /// </summary>
        private bool IsBrokerOrderID(long BrokerID)
        {
            return OriginalIDToIntOrderID.ContainsKey(BrokerID);
        }

        /// <summary>
        /// Writes both directions of the ID mapping; an existing entry for either ID is
        /// overwritten.
        /// </summary>
        private void AddOrder(long IntOrderID, long BrokerID)
        {
            Log("AddOrder: IntOrderID= " + IntOrderID + " BrokerID= " + BrokerID);
            IntOrderIDToOriginalID[IntOrderID] = BrokerID;
            OriginalIDToIntOrderID[BrokerID] = IntOrderID;
        }

        /// <summary>
        /// Writes only the broker-to-internal direction, so several broker IDs can resolve to one
        /// internal ID, while GetBrokerIDByIntID keeps returning the one set by AddOrder.
        /// </summary>
        private void AddBrokerOrderID(long IntOrderID, long BrokerID)
        {
            OriginalIDToIntOrderID[BrokerID] = IntOrderID;
        }

        /// <summary>
        /// Returns the broker account ID for the order's alias, or an empty string when the order
        /// info is uninitialized.
        /// </summary>
        private string GetAccountID(ref SOrderInfo order_info)
        {
            string AID = "";
            if (order_info.IsInitailized())
            {
                AID = GetAccountIDByAlias(order_info.m_OrderParams.m_AddParams.m_Account);
            }

            return AID;
        }

        /// <summary>
        /// Returns -1 when the internal ID has no broker ID mapped.
        /// </summary>
        private long GetBrokerIDByIntID(long IntOrderID)
        {
            if (IntOrderIDToOriginalID.ContainsKey(IntOrderID))
            {
                return IntOrderIDToOriginalID[IntOrderID];
            }

            return -1;
        }

        /// <summary>
        /// Year 1 is the unset marker that CheckNeedReplay tests with Year &gt; 1.
        /// </summary>
        private void ResetReplayAfterTime()
        {
            dtNeedReplayAfterTime = new DateTime(1, 1, 1);
        }
        #endregion Internal Methods Of Before Command Handling

        #region Internal Methods Of Command Handling
        /// <summary>
        /// Rounds a price up to the tick grid, judged from the tick's text form. For a tick ending
        /// in 5, the price is first cut to one decimal fewer and then moved up by half that step if
        /// needed. With 0.05: 1.23 becomes 1.2, which is below the price, so the result is 1.25,
        /// while 1.27 goes straight to 1.3.
        /// </summary>
        private double GrRoundPrice(double _Price, double TickSize)
        {
            double dPrice = _Price;
            string strTickSize = PriceToString(TickSize);
            // Ticks with no fractional part, such as "1." from PriceToString, leave the price
            // unchanged.
            if (strTickSize.Contains(".") && strTickSize.Length > 2)
            {
                // Subtracting PRICE_EPS before rounding makes a price already on the half step,
                // such as 1.25, round down first and then come back to 1.25 instead of jumping to
                // 1.3.
                if (strTickSize.Last() == '5')
                {
                    double dNewPrice = Math.Round(dPrice - PRICE_EPS, strTickSize.Length - 3);
                    if (dNewPrice < dPrice)
                    {
                        dPrice = Math.Round(dNewPrice + 5.0 / Math.Pow(10, strTickSize.Length - 2), strTickSize.Length - 2);
                    }
                    else
                    {
                        dPrice = dNewPrice;
                    }
                }
                else if (strTickSize.Last() == '1')
                {
                    // A tick ending in 1 rounds to the nearest value at the tick's decimal count,
                    // in either direction; ticks ending in other digits are not changed.
                    dPrice = Math.Round(dPrice, strTickSize.Length - 2);
                }
            }

            return dPrice;
        }
        /// <summary>
        /// Mirror of GrRoundPrice that rounds down. With a 0.05 tick, 1.27 first becomes 1.3, which
        /// is not below the price, so the result is 1.25; 1.23 becomes 1.2.
        /// </summary>
        private double LeRoundPrice(double _Price, double TickSize)
        {
            double dPrice = _Price;
            string strTickSize = PriceToString(TickSize);
            if (strTickSize.Contains(".") && strTickSize.Length > 2)
            {
                if (strTickSize.Last() == '5')
                {
                    double dNewPrice = Math.Round(dPrice + PRICE_EPS, strTickSize.Length - 3);
                    if (dNewPrice < dPrice)
                    {
                        dPrice = dNewPrice;
                    }
                    else
                    {
                        dPrice = Math.Round(dNewPrice - 5.0 / Math.Pow(10, strTickSize.Length - 2), strTickSize.Length - 2);
                    }
                }
                else if (strTickSize.Last() == '1')
                {
                    dPrice = Math.Round(dPrice, strTickSize.Length - 2);
                }
            }

            return dPrice;
        }

        /// <summary>
        /// Formats with six fixed decimals in the invariant culture and trims trailing zeros. For
        /// example, 0.05 gives "0.05" and 2 gives "2." with the dot kept.
        /// </summary>
        private string PriceToString(double Price)
        {
            string Prc = Price.ToString("F6", CultureInfo.InvariantCulture);
            Prc = Prc.TrimEnd('0');
            return Prc;
        }

        /// <summary>
        /// True when the price has at least as many decimals as the tick. For example, 1.234
        /// against 0.01 compares 4 with 3 and returns true, while 1.2 against 0.01 returns false. A
        /// zero tick always returns false.
        /// </summary>
        private bool IsPriceWithTickSizePrec(double Price, double TickSize)
        {
            if (0 == TickSize) return false;
            string sPrice = PriceToString(Price);
            string sTick = PriceToString(TickSize);
            if ((sPrice.Contains('.')) && (sTick.Contains('.')))
            {
                return !((sPrice.Length - sPrice.IndexOf('.')) < (sTick.Length - sTick.IndexOf('.')));
            }

            return false;
        }
        /// <summary>
        /// Only stop and stop-limit orders have a stop price, held in Price1; other types give 0.
        /// </summary>
        private double GetStopPrice(TORLAFENOrderParams OrderParams)
        {
            double dRes = 0.0;
            TORLAFENOrderType OrderTypeStop = OrderParams.m_Type;
            if (TORLAFENOrderType.StopOrder == OrderTypeStop || TORLAFENOrderType.StopLimitOrder == OrderTypeStop)
            {
                dRes = OrderParams.m_Price1;
            }
            return dRes;
        }

        /// <summary>
        /// Limit orders keep the limit in Price1 and stop-limit orders in Price2; other types give
        /// 0.
        /// </summary>
        private double GetLimitPrice(TORLAFENOrderParams OrderParams)
        {
            double dRes = 0.0;
            switch (OrderParams.m_Type)
            {
                case TORLAFENOrderType.LimitOrder:
                    dRes = OrderParams.m_Price1;
                    break;
                case TORLAFENOrderType.StopLimitOrder:
                    dRes = OrderParams.m_Price2;
                    break;
                default:
                    break;
            }
            return dRes;
        }

        #endregion
        #region Internal Methods Of Command Handling Part 2

        /// <summary>
        /// Stamps the local time of a placement; the next incoming order state clears it through
        /// ResetOrderPlaceTime.
        /// </summary>
        private void OnOrderPlace()
        {
            m_LastOrderPlaceTime = DateTime.Now;
        }

        /// <summary>
        /// Sets the time back to the default DateTime value.
        /// </summary>
        private void ResetOrderPlaceTime()
        {
            m_LastOrderPlaceTime = new DateTime();
        }
        #endregion

        #region Static Method
        /// <summary>
        /// Same lookup as GetOrderInfo: stored parameters by internal ID, or an empty SOrderInfo.
        /// </summary>
        private SOrderInfo GetOrderInfoByIntID(long ID)
        {
            if (ActiveOrderParams.ContainsKey(ID))
            {
                return ActiveOrderParams[ID];
            }

            return new SOrderInfo("");
        }

        /// <summary>
        /// Resolves in two steps, broker ID to internal ID and then to parameters. A miss at either
        /// step gives an empty SOrderInfo, which GetOrderState detects through IsInitailized.
        /// </summary>
        private SOrderInfo GetOrderInfoByBrokerID(long ID)
        {
            if (OriginalIDToIntOrderID.ContainsKey(ID))
            {
                return GetOrderInfoByIntID(OriginalIDToIntOrderID[ID]);
            }

            return new SOrderInfo("");
        }

        /// <summary>
        /// Maps the broker's order type string to the local enum by exact, case-sensitive match.
        /// </summary>
        private static TORLAFENOrderType GetOrderType(string otype)
        {
            if (otype == "Limit") return TORLAFENOrderType.LimitOrder;
            if (otype == "Stop") return TORLAFENOrderType.StopOrder;
            if (otype == "Market") return TORLAFENOrderType.MarketOrder;
            if (otype == "StopLimit") return TORLAFENOrderType.StopLimitOrder;

            // Any unrecognized type string is treated as a stop order.
            return TORLAFENOrderType.StopOrder;
        }
        /// <summary>
        /// Maps broker status strings to local states: Cancelled and Expired become Cancelled,
        /// Changed, DoneForDay and Placed become Accepted, Fill and Working become Working, and
        /// FinalFill becomes Completed. Anything else becomes OrderUnknown.
        /// </summary>
        private TORLAFENOrderState GetOrderStateByStatus(string status, string subStatus)
        {
            if ("Cancelled" == status || "Expired" == status)
            {
                return TORLAFENOrderState.OrderCancelled;
            }
            else if ("Changed" == status || "DoneForDay" == status || "Placed" == status)
            {
                return TORLAFENOrderState.OrderAccepted;
            }
            else if ("Fill" == status || "Working" == status)
            {
                return TORLAFENOrderState.OrderWorking;
            }
            else if ("FinalFill" == status)
            {
                return TORLAFENOrderState.OrderCompleted;
            }

            return TORLAFENOrderState.OrderUnknown;
        }
        /// <summary>
        /// Maps the broker's duration string to a TIF; unknown or null strings fall back to GTC.
        /// </summary>
        private static TORLAFENOrderTIF GetOrderTIF(string TIF)
        {
            switch (TIF)
            {
                case "GoodTillCancel":
                    return TORLAFENOrderTIF.OrderGTC;
                case "GoodTillDate":
                    return TORLAFENOrderTIF.OrderGTD;
                case "DayOrder":
                    return TORLAFENOrderTIF.OrderDAY;
                case "FillOrKill":
                    return TORLAFENOrderTIF.OrderFOK;
                case "ImmediateOrCancel":
                    return TORLAFENOrderTIF.OrderIOC;
                default:
                    break;
            }

            return TORLAFENOrderTIF.OrderGTC;
        }
        /// <summary>
        /// Reverse of GetOrderTIF, producing the same duration strings. Only GTD carries the
        /// expiry, and any other flag value falls back to GoodTillCancel.
        /// </summary>
        private static RestApi20.DataTypes.OrderDuration GetOrderDuration(TORLAFENOrderAddParams AddParams)
        {
            switch (AddParams.m_Flags)
            {
                case TORLAFENOrderTIF.OrderGTC: return new RestApi20.DataTypes.OrderDuration("GoodTillCancel");
                case TORLAFENOrderTIF.OrderGTD: return new RestApi20.DataTypes.ExpiredOrderDuration("GoodTillDate", AddParams.m_Expiry);
                case TORLAFENOrderTIF.OrderDAY: return new RestApi20.DataTypes.OrderDuration("DayOrder");
                case TORLAFENOrderTIF.OrderFOK: return new RestApi20.DataTypes.OrderDuration("FillOrKill");
                case TORLAFENOrderTIF.OrderIOC: return new RestApi20.DataTypes.OrderDuration("ImmediateOrCancel");
                default:
                    break;
            }
            return new RestApi20.DataTypes.OrderDuration("GoodTillCancel");
        }

        #endregion
    }
}
