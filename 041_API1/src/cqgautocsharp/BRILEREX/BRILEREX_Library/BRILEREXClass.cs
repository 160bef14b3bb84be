/*
 * Connects a trading host's order and depth-of-market interface to a web trading API session. It
 * builds depth rows from an instrument's ask and bid quote lists, scales string prices by each
 * contract's price scale, and places, modifies, cancels and groups orders through the session
 * manager singleton. Server callbacks arrive through public TC methods, which route through
 * m_Events.Invoke to underscore-prefixed handlers. Those handlers update dictionaries keyed by
 * internal order ID, such as ActiveOrderParams, InCancelOrders, FilledOrders, m_OrderRequests,
 * m_OCOOrders and m_CompoundOrders. Placement records each request ID so that a later rejection
 * can be traced back to the internal IDs it covers.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

using WebSocket4Net;
using WebAPI_1;
using BRILEREX;
using SampleWebApp;

namespace BRILEREX
{
    public sealed partial class BRILEREXClass : ITS_APIInterface, IConnectionProvider, IMarketDataListenerInterface, ITradingConsumerInterface, ISessionInfoConsumerInterface, IHistoricalDataConsumerInterface
    {
        #region //MAIN
        /// <summary>
        /// Builds up to 10 depth rows from instr's ask and bid lists, passes them to ai with the
        /// contract ID, and stores the real-time data in CurDOMPrices for the next call's volume
        /// comparison. Any exception is caught with an empty handler, so a failed call sends
        /// nothing and stores nothing.
        /// </summary>
        void UpdateDOM(InstrumentData instr, bool bNewRequest)
        {
            try
            {
                List<Quote> DomAsks = instr.DomAsks;
                List<Quote> DomBids = instr.DomBids;

                OECRTData rtData = new OECRTData();
                // GetRTData fills rtData from instr. Its contract ID, last price, last volume and
                // last time feed every row below.
                GetRTData(ref instr, ref rtData);

                bool bChangeTotalVol = false;
                
                // The volume-change flag can only become true when an earlier snapshot exists for
                // this contract. A new request on a contract never seen before still leaves it
                // false.
                if (CurDOMPrices.ContainsKey(rtData.m_ContractID))
                {
                    bChangeTotalVol = (bNewRequest || ((OECRTData)CurDOMPrices[rtData.m_ContractID]).m_TotalVol != rtData.m_TotalVol);
                }
                
                double metadata_tick_size = instr.Metadata.tick_size;
                int NumDigs = GetNumDigs(instr.Metadata.display_price_scale);
                double correct_price_scale = instr.Metadata.correct_price_scale;

                // Converts each side's price span, from first to last quote, into a tick count.
                // For asks at 100.00..100.75 with scale 1 and tick_size 0.25, the span is 0.75 /
                // 0.25 = 3 ticks. The 0 fallback covers an empty side.
                double TickAsk = DomAsks.Count > 0 ? Math.Abs(DomAsks[DomAsks.Count - 1].price - DomAsks[0].price) * correct_price_scale / metadata_tick_size : 0;
                double TickBid = DomBids.Count > 0 ? Math.Abs(DomBids[DomBids.Count - 1].price - DomBids[0].price) * correct_price_scale / metadata_tick_size : 0;

                // Rounding absorbs floating-point error, so a division that gives 2.9999999 still
                // counts as 3 ticks.
                TickAsk = Math.Round(TickAsk);
                TickBid = Math.Round(TickBid);

                // Row count is the wider side's tick span plus one, capped at 10. The 3-tick
                // example gives 4 rows, and two empty sides give 1 row.
                int total_rows = (int)Math.Min((int)Math.Max(TickAsk, TickBid) + 1, 10);
                if (total_rows < 1) { return; }

                // Both best-quote objects must exist. Returning here also skips the CurDOMPrices
                // update and the call to ai.
                if (instr.BAsk == null || instr.BBid == null)
                {
                    return;
                }

                // All arrays run parallel and are indexed by row. Flags starts at zero, and the
                // row loop relies on that to spot a row it hasn't visited yet.
                OECDOMRowArr DOMRowArr = new OECDOMRowArr();
                DOMRowArr.Id = new int[total_rows];
                DOMRowArr.MarketMaker = new string[total_rows];
                DOMRowArr.Ask = new double[total_rows];
                DOMRowArr.AskSize = new float[total_rows];
                DOMRowArr.BestAsk = new double[total_rows];
                DOMRowArr.AskTime = new DateTime[total_rows];
                DOMRowArr.Bid = new double[total_rows];
                DOMRowArr.BidSize = new float[total_rows];
                DOMRowArr.BestBid = new double[total_rows];
                DOMRowArr.BidTime = new DateTime[total_rows];
                DOMRowArr.Last = new double[total_rows];
                DOMRowArr.LastSize = new float[total_rows];
                DOMRowArr.Operation = new E_DOMOperation[total_rows];
                DOMRowArr.Flags = new int[total_rows];
                DOMRowArr.bDepthL2 = new short[total_rows];
                // This single-row path is taken when both sides span zero ticks, meaning at most
                // one price level each. The row is filled from the best ask and best bid objects
                // instead of the quote lists.
                if (TickAsk==0 && TickBid==0 && total_rows == 1)
                {
                    // Best prices are rounded to NumDigs and then multiplied by
                    // correct_price_scale. The last price on the line that sets Last[0] is rounded
                    // but not scaled.
                    DOMRowArr.BestAsk[0] = GetPrice(instr.BAsk.price, NumDigs) * correct_price_scale;

                    if (INVALID_PRICE != DOMRowArr.BestAsk[0])
                    {
                        DOMRowArr.Ask[0] = DOMRowArr.BestAsk[0];
                        // Each flag bit is set together with the field it accompanies: 1 for ask
                        // price, 2|4 for ask size and time, 8 for bid price, 16|32 for bid size
                        // and time, 128 and 256 for best ask and best bid, 512 for last, 1024 for
                        // last size.
                        DOMRowArr.Flags[0] |= 1 | 128;

                        // Volume is truncated to an int before it is stored in the float size
                        // array.
                        DOMRowArr.AskSize[0] = (int)instr.BAsk.volume;
                        DOMRowArr.AskTime[0] = rtData.m_LastTime;
                        DOMRowArr.Flags[0] |= 2 | 4;  
                    }

                    DOMRowArr.BestBid[0] = GetPrice(instr.BBid.price, NumDigs) * correct_price_scale;
                    if (INVALID_PRICE != DOMRowArr.BestBid[0])
                    {
                        DOMRowArr.Bid[0] = DOMRowArr.BestBid[0];
                        DOMRowArr.Flags[0] |= 8 | 256;

                        DOMRowArr.BidSize[0] = (int)instr.BBid.volume;
                        DOMRowArr.BidTime[0] = rtData.m_LastTime;
                        DOMRowArr.Flags[0] |= 16 | 32;                          
                    }

                    DOMRowArr.Last[0] = GetPrice(rtData.m_Last, NumDigs);
                    if (INVALID_PRICE != DOMRowArr.Last[0])
                    {
                        DOMRowArr.Flags[0] |= 512;
                    }

                    // Last size is reported only when the total volume differs from the stored
                    // snapshot, or when bNewRequest is set and a snapshot exists.
                    if (bChangeTotalVol)
                    {
                        DOMRowArr.LastSize[0] = rtData.m_LastVol;
                        DOMRowArr.Flags[0] |= 1024;
                    }

                    DOMRowArr.Operation[0] = E_DOMOperation.DOMUpdate;
                }
                else
                {
                    // The ask ladder starts at the last element of DomAsks and the bid ladder at
                    // the first element of DomBids. A value of -1 marks an empty side. The
                    // starting prices, once scaled, overwrite rtData.m_Ask and m_Bid, which then
                    // become BestAsk and BestBid on every updated row.
                    double CurrentAskQuote = -1;
                    if (DomAsks.Count > 0)
                    {
                        CurrentAskQuote = GetPrice(DomAsks[DomAsks.Count - 1].price, NumDigs);
                        rtData.m_Ask = CurrentAskQuote * correct_price_scale;
                    }
                    
                    double CurrentBidQuote = -1;
                    if (DomBids.Count > 0)
                    {
                        CurrentBidQuote = GetPrice(DomBids[0].price, NumDigs);
                        rtData.m_Bid = CurrentBidQuote * correct_price_scale;
                    }

                    int ask_quote_index = 0;
                    int bid_quote_index = 0;
                    
                    // Each row is one price level. After a row is filled, the ask price moves up
                    // one tick and the bid price moves down one tick, unless the row is revisited
                    // to add a duplicate quote.
                    for (int nRow = 0; nRow < total_rows; nRow++)
                    {
                        // Flags is zero only on a row's first visit. When nRow-- sends the loop
                        // back to a row, its nonzero flags keep the sizes already summed from
                        // being reset.
                        if (0 == DOMRowArr.Flags[nRow])
                        {
                            // Flag 64 marks the row as initialized, and its Id is simply the row
                            // index.
                            ResetDOMRow(ref DOMRowArr, nRow);
                            DOMRowArr.Id[nRow] = nRow;
                            DOMRowArr.Flags[nRow] = 64;
                        }

                        bool ask_added = false;
                        bool bid_added = false;

                        // A side with quotes left always shows its ladder price on this row, even
                        // at a tick where no quote exists. In that case the size stays 0.
                        if (ask_quote_index < DomAsks.Count)
                        {
                            DOMRowArr.Ask[nRow] = CurrentAskQuote * correct_price_scale;
                            DOMRowArr.Flags[nRow] |= 1; 

                            // A quote is consumed only when its rounded price equals the current
                            // ladder price. Ask quotes are read from the end of DomAsks backward,
                            // so the ask index counts from the last element.
                            if (GetPrice(DomAsks[DomAsks.Count - 1 - ask_quote_index].price, NumDigs) == CurrentAskQuote)
                            {
                                // Size is added to the row's existing size, so several quotes at
                                // one price are summed on a single row.
                                DOMRowArr.AskSize[nRow] = DOMRowArr.AskSize[nRow] + (int)DomAsks[DomAsks.Count - 1 - ask_quote_index].volume;
                                DOMRowArr.AskTime[nRow] = rtData.m_LastTime;
                                DOMRowArr.Flags[nRow] |= 2 | 4;  
                                ask_quote_index++;
                                ask_added = true;
                            }
                        }

                        if (bid_quote_index < DomBids.Count)
                        {
                            DOMRowArr.Bid[nRow] = CurrentBidQuote * correct_price_scale;
                            DOMRowArr.Flags[nRow] |= 8;  

                            // Bid quotes are read forward from index 0 and matched the same way
                            // against the descending bid ladder.
                            if (CurrentBidQuote == GetPrice(DomBids[bid_quote_index].price, NumDigs))
                            {
                                DOMRowArr.BidSize[nRow] = DOMRowArr.BidSize[nRow] + (int)DomBids[bid_quote_index].volume;
                                DOMRowArr.BidTime[nRow] = rtData.m_LastTime;
                                DOMRowArr.Flags[nRow] |= 16 | 32;
                                bid_quote_index++;
                                bid_added = true;
                            }
                        }

                        // A row with no size on either side is marked DOMRemove and gets none of
                        // the best, last or last-size fields.
                        DOMRowArr.Operation[nRow] = (0 != DOMRowArr.AskSize[nRow] || 0 != DOMRowArr.BidSize[nRow]) ? E_DOMOperation.DOMUpdate : E_DOMOperation.DOMRemove;
                        if (E_DOMOperation.DOMUpdate == DOMRowArr.Operation[nRow])
                        {
                            DOMRowArr.BestAsk[nRow] = GetPrice(rtData.m_Ask, NumDigs);
                            if (INVALID_PRICE != DOMRowArr.BestAsk[nRow])
                            {
                                DOMRowArr.Flags[nRow] |= 128;
                            }

                            DOMRowArr.BestBid[nRow] = GetPrice(rtData.m_Bid, NumDigs);
                            if (INVALID_PRICE != DOMRowArr.BestBid[nRow])
                            {
                                DOMRowArr.Flags[nRow] |= 256;
                            }

                            DOMRowArr.Last[nRow] = GetPrice(rtData.m_Last, NumDigs);
                            // In this path Last is flagged only when it is positive. The
                            // single-row path instead compares Last with INVALID_PRICE.
                            if (DOMRowArr.Last[nRow] > 0)
                            {
                                DOMRowArr.Flags[nRow] |= 512;
                            }

                            if (bChangeTotalVol)
                            {
                                DOMRowArr.LastSize[nRow] = rtData.m_LastVol;
                                DOMRowArr.Flags[nRow] |= 1024;
                            }
                        }

                        // If the next quote on a side has the same rounded price, nRow-- makes the
                        // loop revisit this row so that quote's volume is added. For asks 100.25
                        // (vol 3) and 100.25 (vol 2), row 0 ends with an ask size of 5. Ask
                        // duplicates are checked first.
                        if (ask_added && ask_quote_index < DomAsks.Count && GetPrice(DomAsks[DomAsks.Count - 1 - ask_quote_index].price, NumDigs) == CurrentAskQuote)
                        {
                            nRow--;
                        }
                        else if (bid_added && bid_quote_index < DomBids.Count && GetPrice(DomBids[bid_quote_index].price, NumDigs) == CurrentBidQuote)
                        {
                            nRow--;
                        }
                        else
                        {
                            // Advances the ladder by one tick, converted back to raw units with
                            // tick_size / correct_price_scale. For example, 100.00 becomes 100.25
                            // when the tick is 0.25 and the scale is 1. The result is re-rounded
                            // so the equality tests against quote prices stay exact.
                            CurrentAskQuote = CurrentAskQuote + metadata_tick_size / correct_price_scale;
                            CurrentAskQuote = GetPrice(CurrentAskQuote, NumDigs);

                            CurrentBidQuote = CurrentBidQuote - metadata_tick_size / correct_price_scale;
                            CurrentBidQuote = GetPrice(CurrentBidQuote, NumDigs);
                        }
                    }
                }
                // Stored after the rows are built, so the next call compares its total volume
                // against this snapshot.
                CurDOMPrices[rtData.m_ContractID] = rtData;
                ai(rtData.m_ContractID, DOMRowArr);
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Parses the string with the current culture, divides by the contract's price scale,
        /// rounds to one decimal and then takes the ceiling. With scale 1, "10.02" gives 10.0 and
        /// then 10, while "10.06" gives 10.1 and then 11. A null or empty string gives 0.
        /// </summary>
        long getIntPriceFromString(uint contractId, string str)
        {

            double pr = 0;
            if (!string.IsNullOrEmpty(str))
            {
                pr = double.Parse(str);
                pr /= m_Instruments[contractId].Metadata.correct_price_scale;
                pr = Math.Round(pr, 1);
            }


            return (long)Math.Ceiling(pr);
        }

        /// <summary>
        /// Converts a raw price string into scaled units with the given metadata, without rounding.
        /// A null or empty string gives 0.
        /// </summary>
        double getDoublePriceFromString(ContractMetadata contr_data, string str)
        {
            double pr = 0;
            if (!string.IsNullOrEmpty(str))
            {
                pr = double.Parse(str);
                pr *= contr_data.correct_price_scale;
            }
            return pr;
        }
        /// <summary>
        /// Same conversion, but the contract is looked up in m_Instruments and the product is
        /// rounded to 10 decimals. That trims binary noise: "0.1" at scale 3 gives
        /// 0.30000000000000004 and becomes 0.3.
        /// </summary>
        double getDoublePriceFromString(uint contractId, string str)
        {
            double pr = 0;
            if (!string.IsNullOrEmpty(str))
            {
                pr = double.Parse(str);
                pr *= m_Instruments[contractId].Metadata.correct_price_scale;
                pr = Math.Round(pr, 10);
            }
            return pr;
        }
        #endregion //MAIN   

        /// <summary>
        /// Produces an unpadded day-of-month and time text. For example, the 5th at 09:03:07.042
        /// gives "5 9:3:7.42".
        /// </summary>
        static string ToStr(DateTime time)
        {
            return time.Day + " " + time.Hour + ":" + time.Minute + ":" + time.Second + "." + time.Millisecond;
        }
        /// <summary>
        /// Stores the latest resolved ID for each symbol, overwriting any earlier one. The
        /// most-active map is only added to here and never cleared, so a symbol that loses
        /// most-active status keeps its old entry.
        /// </summary>
        void OnResolveSymbolName(string mc_name, uint contract_id, bool is_most_active)
        {
            m_SymbolToID[mc_name] = contract_id;
            if (is_most_active)
            {
                m_MostActiveFutSymbolToID[mc_name] = contract_id;
            }
        }

        #region //ITS_APIInterface_Members
        /// <summary>
        /// Returns 1 once a modify or place request has been handed to the session manager, and 0
        /// otherwise. An existing order for the internal ID takes the modify path. Any other ID
        /// takes the new-order path, unless m_bModify is set.
        /// </summary>
        public int PlaceOrder(string strContract, TORLAFENOrderParams OrderParams)
        {
            Log("PlaceOrder: Symbol= " + strContract + " Price1= " + OrderParams.m_Price1 + " Price2= " + OrderParams.m_Price2 + " Qty= " + OrderParams.m_Quantity + " IntID= " + OrderParams.m_IntOrderID + " bModify= " + OrderParams.m_bModify);
            if (OrderParams.m_AddParams.m_Account == null)
            {
                Log("Empty Account");
            }
            else
            {
                Log("Account= " + OrderParams.m_AddParams.m_Account);
            }
            
            InstrumentData contr_data = null;
            // The order is refused only when the contract lookup succeeds (returns 1) and its
            // position_tracking type isn't 1. A failed lookup lets placement continue.
            if (1 == GetContractByString(strContract, ref contr_data) && 1u != contr_data.Metadata.position_tracking)
            { 
                Log("!!!position_tracking not supported Type= " + contr_data.Metadata.position_tracking);
                return 0;
            }

            int iRes = 0;
            long LocalIntID = OrderParams.m_IntOrderID;
            // Algo parameters are built from the unconverted additional parameters. The converted
            // copy below is what the order objects are built from.
            WebAppClient.OrderAlgoParams algoParams = new WebAppClient.OrderAlgoParams(OrderParams.m_AddParams);
            Log("Algo: " + algoParams.ToString());
            TORLAFENOrderParams ConvertedOrderParams = OrderParams;
            ConvertOrderParams(strContract, ref ConvertedOrderParams);

            OrderStatus ActiveOrder;
            ActiveOrder = null;
                        
            ActiveOrder = GetOrderByIntID(LocalIntID);

            Log("PlaceOrderConv: Price1= " + ConvertedOrderParams.m_Price1 + " Price2= " + ConvertedOrderParams.m_Price2 + " Qty= " + ConvertedOrderParams.m_Quantity + " IntID= " + ConvertedOrderParams.m_IntOrderID);

            if(ActiveOrder != null)
            {
                Log("ModifyStart");

                try
                {
                    // A modify is refused while a cancel for the same internal ID is still
                    // pending.
                    if (InCancelOrders.ContainsKey(LocalIntID))
                    {
                        Log("MODIFY_CANCELING_ORDER!!! ID= " + LocalIntID);
                        return 0;
                    }

                    //clear last order state
                    LastOrderStates.Remove(LocalIntID);

                    var ModOrder = new ModifyOrder();

                    ModifyOrder(ActiveOrder, ConvertedOrderParams, ref ModOrder);

                    // Marks the ID as in process. _TCOrderStatusChange removes the mark when the
                    // next status for it arrives.
                    InProcOrderIDs[LocalIntID] = LocalIntID;

                    WebAppClient.SessionManager.GetManager().RequestModifyOrder(ModOrder, algoParams);

                    Log("ModifyOrder OK " + ActiveOrder);

                    OnOrderPlace();
                    iRes = 1;
                }
                catch (Exception exRequestModify)
                {
                    Log("ModifyOrder exception " + exRequestModify);
                }
                return iRes;
            }

            // A modify request for an ID with no known order returns 0 without sending any reject
            // status.
            if(OrderParams.m_bModify)
            {
                Log("!!!Modify on Place ID= " + LocalIntID);
                return 0;
            }

            try
            {
                // ActiveOrderParams gets the entry before the order is built or validated, and
                // both failure branches then call SendRejectStatusAndRemoveOrder for the same ID.
                ActiveOrderParams[LocalIntID] = new SOrderInfo(strContract, ConvertedOrderParams);

                var NewOrder = new Order();

                if (1 != CreateOrder(strContract, ConvertedOrderParams, ref NewOrder))
                {
                    SendRejectStatusAndRemoveOrder(LocalIntID);
                    return 0;
                }

                if (!IsValidOrderParams(ConvertedOrderParams))
                {
                    SendRejectStatusAndRemoveOrder(LocalIntID);
                    return 0;
                }

                // The sent status goes to the host before the request itself is submitted.
                SendSentStatus(LocalIntID);

                Log("is_manual= " + NewOrder.is_manual);
                uint ReqID = WebAppClient.SessionManager.GetManager().RequestPlaceOrder(NewOrder, algoParams);
                
                // Maps the request ID to the internal ID, so _TCOrderRequestRejection can find the
                // order to reject.
                m_OrderRequests.Add(ReqID, LocalIntID);

                Log("SendOrder IntOrderID= " + LocalIntID + " req_id= " + ReqID);

                OnOrderPlace();

                iRes = 1;
            }
            catch (Exception exRequest)
            {
                Log("PlaceOrder exception " + exRequest);
                // The ad callback is optional and is skipped when null.
                if (ad != null)
                {
                    ad("SendOrder failed: " + exRequest.Message);
                }

                // The message is upper-cased first, so "sending error" in any letter case is
                // escalated through CPSessionError.
                if (exRequest.Message.ToUpper().Contains("SENDING ERROR"))
                {
                    CPSessionError(exRequest.Message);
                }
            }

            return iRes;
        }

        /// <summary>
        /// Builds every order in the collection, then sends them as one compound request under a
        /// new GUID client ID. Invalid parameters mark the batch for rejection but let the loop go
        /// on. A CreateOrder failure stops the loop, so only the IDs collected so far are rejected.
        /// </summary>
        public int PlaceOrderColl(string strContract, TORLAFENOrderCollParams OrderCollParams)
        {
            int iRes = 0;
            Log("PlaceOrderColl: Symbol= " + strContract + " size= " + OrderCollParams.m_Params.Count());
            try
            {
                Dictionary<string, Order> AllOrders = new Dictionary<string,Order>();
                List<long> OrderIDs = new List<long>();
                bool bReject = false;
                WebAppClient.OrderAlgoParams algoParams = null;
                foreach (TORLAFENOrderParams OrderParams in OrderCollParams.m_Params)
                {
                    // algoParams is overwritten on each pass, so the compound request carries the
                    // last order's algo settings. It stays null only when the collection is empty.
                    algoParams = new WebAppClient.OrderAlgoParams(OrderParams.m_AddParams);
                    Log("PlaceOrder: Symbol= " + strContract + " Price1= " + OrderParams.m_Price1 + " Price2= " + OrderParams.m_Price2 + " Qty= " + OrderParams.m_Quantity + " IntID= " + OrderParams.m_IntOrderID + " bModify= " + OrderParams.m_bModify +  " ManualTrading= " + OrderParams.m_bManualTrading + " Account= " +
                        (OrderParams.m_AddParams.m_Account == null ? "EMPTY" : OrderParams.m_AddParams.m_Account) + " TIF= " + OrderParams.m_AddParams.m_Flags + " Expiry= " + OrderParams.m_AddParams.m_Expiry + " Algo: " + algoParams.ToString());
                    TORLAFENOrderParams ConvertedOrderParams = OrderParams;
                    ConvertOrderParams(strContract, ref ConvertedOrderParams);
                    if (!IsValidOrderParams(ConvertedOrderParams))
                    {
                        bReject = true;
                    }
                    long LocalIntID = OrderParams.m_IntOrderID;

                    OrderIDs.Add(LocalIntID);

                    ActiveOrderParams[LocalIntID] = new SOrderInfo(strContract, ConvertedOrderParams);
                    Order NewOrder = new Order();
                    if (1 != CreateOrder(strContract, ConvertedOrderParams, ref NewOrder))
                    {
                        bReject = true;
                        break;
                    }

                    // Orders are keyed by the decimal text of their internal ID.
                    AllOrders.Add(LocalIntID.ToString(), NewOrder);
                }
                if (bReject || null == algoParams)
                {
                    foreach (long IntOrderID in OrderIDs)
                    {
                        int LocalIntID = (int)IntOrderID;
                        SendRejectStatusAndRemoveOrder(LocalIntID);
                    }
                    iRes = 0;
                    return iRes;
                }

                foreach (long IntOrderID in OrderIDs)
                {
                    int LocalIntID = (int)IntOrderID;
                    // Every member maps to the same shared list, so CancelOrder on any one member
                    // cancels them all.
                    m_OCOOrders.Add(LocalIntID, OrderIDs);
                }

                Guid compoundID = Guid.NewGuid();
                string CID = compoundID.ToString();

                uint ReqID = WebAppClient.SessionManager.GetManager().RequestNewCompoundOrder(AllOrders, CID, algoParams);

                // Compound ID to member IDs, and request ID to compound ID, together let a
                // rejection of the compound request reach each member.
                m_CompoundOrders.Add(CID, OrderIDs);

                m_CompoundOrderRequests.Add(ReqID, CID);

                Log("SendOCOOrder CompoundID= " + CID + " req_id= " + ReqID);

                OnOrderPlace();

                iRes = 1;
            }
            catch (Exception exRequest)
            {
                Log("PlaceOrderColl exception " + exRequest);
                if (ad != null)
                {
                    ad("SendOrder failed: " + exRequest.Message);
                }

                if (exRequest.Message.ToUpper().Contains("SENDING ERROR"))
                {
                    CPSessionError(exRequest.Message);
                }
            }

            return iRes;
        }

        /// <summary>
        ///	     IntOrderID - unique Integer id for your order
        /// </summary>
        public int CancelOrder(long IntOrderID)
        {
            // For an OCO group, the value returned comes from the last member's CancelOrderImpl
            // call.
            int iRes = 0;

            if(m_OCOOrders.ContainsKey(IntOrderID))
            {
                List<long> ocoOrderIDList = m_OCOOrders[IntOrderID];
                foreach(long OcoOrderId in ocoOrderIDList)
                {
                    iRes = CancelOrderImpl(OcoOrderId);
                }
            }
            else
            {
                iRes = CancelOrderImpl(IntOrderID);
            }
            return iRes;
        }

        /// <summary>
        /// Returns 1 without sending anything for IDs that are unknown, already filled or already
        /// cancelling. It also returns 1 after a cancel attempt for any order with a gateway ID. It
        /// returns 0 only when no gateway ID has been recorded yet.
        /// </summary>
        private int CancelOrderImpl(long IntOrderID)
        {
            int iRes = 0;

            if (!ActiveOrderParams.ContainsKey(IntOrderID))
            {
                Log("!!CANCEL_COMPLETED_ORDER ID= " + IntOrderID);
                return 1;
            }

            if (FilledOrders.ContainsKey(IntOrderID))
            {
                Log("!!CANCEL_FILLED_ORDER ID= " + IntOrderID);
                return 1;
            }

            if (InCancelOrders.ContainsKey(IntOrderID))
            {
                Log("!!CANCEL_ALREADY_STARTED_ORDER ID= " + IntOrderID);
                return 1;
            }

            if (IntOrderIDToGWID.ContainsKey(IntOrderID))
            {
                OrderStatus activeOrder = GetOrderByIntID(IntOrderID);
                if (activeOrder != null)
                {
                    try
                    {

                        // CancellingOrderList lets _TCOrderStatusChange collect transaction text
                        // for this order even when its state isn't a rejection.
                        CancellingOrderList[IntOrderID] = IntOrderID;

                        CancelOrder cancelOrder = new CancelOrder();
                        cancelOrder.account_id = activeOrder.account_id;
                        cancelOrder.order_id = activeOrder.order_id;

                        // Uses the latest client order ID seen in status updates, which
                        // _TCOrderStatusChange and ReadOrderStatusData refresh. Otherwise it falls
                        // back to the ID on the order itself.
                        if (m_OrderClientID.ContainsKey(IntOrderID))
                        {
                            cancelOrder.orig_cl_order_id = m_OrderClientID[IntOrderID];
                        }
                        else
                        {
                            cancelOrder.orig_cl_order_id = activeOrder.order.cl_order_id;
                        }


                        // The cancel request gets its own client ID, derived from the internal ID
                        // through GuidFromID.
                        string cl_order_id = GuidFromID(IntOrderID).ToString();
                        cancelOrder.cl_order_id = cl_order_id;

                        //cancelOrder.orig_cl_order_id  used to identify order
                        //cancelOrder.cl_order_id used to identify cancel request only

                        cancelOrder.when_utc_time = (long)(DateTime.UtcNow.Subtract(m_BaseTime).TotalMilliseconds);

                        // Maps the cancel request's client ID back to the internal ID in text
                        // form.
                        m_CancelIdToOriginId[cl_order_id] = IntOrderID.ToString();

                        // Set just before sending. The catch block removes it, so a failed attempt
                        // doesn't block a later cancel.
                        InCancelOrders[IntOrderID] = IntOrderID;

                        uint id = WebAppClient.SessionManager.GetManager().RequestCancelOrder(cancelOrder);

                        Log("CancelOrder IntOrderID= " + IntOrderID + " BrID= " + activeOrder.order_id + " req_id= " + id + " cancelOrder.cl_order_id= " + cancelOrder.cl_order_id + " cancelOrder.orig_cl_order_id= " + cancelOrder.orig_cl_order_id);
                    }
                    catch (Exception)
                    {
                        InCancelOrders.Remove(IntOrderID);

                        Log("CancelOrder exception IntOrderID= " + IntOrderID + " BrID= " + activeOrder.order_id);
                    }
                }

                iRes = 1;
            }

            return iRes;
        }

        /// <summary>
        /// Converts the window's start and finish into milliseconds since m_BaseTime. It also
        /// requests currency rates, which arrive through TCCurrencyRatesRequestResolved, and
        /// returns 1 whatever happens next.
        /// </summary>
        public int RequestOrderListHistory(TORLAFENHistoryRequestParams HistoryRequestParams)
        {
            int iRes = 0;

            Log("RequestOrderListHistory: Start= " + HistoryRequestParams.m_StartTime + " Finish= " + HistoryRequestParams.m_FinishTime);

            long StartTimestamp, FinishTimestamp;
            StartTimestamp = (long)(HistoryRequestParams.m_StartTime.Subtract(m_BaseTime).TotalMilliseconds);
            FinishTimestamp = (long)(HistoryRequestParams.m_FinishTime.Subtract(m_BaseTime).TotalMilliseconds);

            WebAppClient.SessionManager.GetManager().RequestCurrencyRates();
            WebAppClient.SessionManager.GetManager().RequestHistoricalOrders(0, StartTimestamp, FinishTimestamp);

            iRes = 1;
            
            return iRes;
        }

        /// <summary>
        /// Ignores its argument and always reports success.
        /// </summary>
        public int SetCalcStatusLine(bool CalcStatusLine)
        {
            return (1);
        }

        /// <summary>
        /// Stores both conversion options in ConnParams for later order conversion.
        /// </summary>
        public int SetConvertOptions(bool bNativeStopPrice, bool bConvertSTLToLMT)
        {
            ConnParams.m_bNativeStopPrice = bNativeStopPrice;
            ConnParams.m_bConvertSTLToLMT = bConvertSTLToLMT;
            return (1);
        }

        #endregion //Iface
             
        #region //ITCEvents
        /// <summary>
        /// A fill is final once the order is no longer in a working state. Fill events go out until
        /// the final fill, which records the ID in FilledOrders and suppresses any later fill
        /// events for it.
        /// </summary>
        void On_OrderFilled(OrderStatus o, double FillPrice, int FillSize)
        {
            bool IsFinal = !IsInWorkingState(o);

            LogOrderEvent(o, "OnOrderFilled", "FillPrice= " + FillPrice + " FillQty= " + FillSize + " IsFinal= " + IsFinal + " qty= " + o.order.qty + " fill_qty= " + o.fill_qty);
            TORLAFENOrderFilledEvent oc_event;
            oc_event = new TORLAFENOrderFilledEvent();
            // Nothing is emitted when GetManualOrderBaseData can't fill the base data.
            if (GetManualOrderBaseData(o, ref oc_event.m_BaseData))
            {
                oc_event.m_OrderFill.m_Active = true;
                oc_event.m_OrderFill.m_Comments = "";
                oc_event.m_OrderFill.m_Commission = 0;
                oc_event.m_OrderFill.m_Price = FillPrice;
                oc_event.m_OrderFill.m_Quantity = FillSize;
                // Commission is always 0, and the timestamp is the local UTC clock at handling
                // time.
                oc_event.m_OrderFill.m_Timestamp = DateTime.UtcNow;
                if (!FilledOrders.ContainsKey(oc_event.m_BaseData.m_IntOrderID))
                {
                    UpdateOrderState(oc_event.m_BaseData.m_IntOrderID, ref oc_event);
                    ag(oc_event);
                }

                if (IsFinal)
                {
                    FilledOrders[oc_event.m_BaseData.m_IntOrderID] = oc_event;
                }
            }
        }
        #endregion //ITCEvents

        #region //ITCTradingEvents  

        public void TCOrderRequestRejection(OrderRequestReject rejection)
        {
            // Routes the rejection through m_Events.Invoke, so the handler runs there rather than
            // in the caller's context.
            m_Events.Invoke(new MethodInvoker(() => { _TCOrderRequestRejection(rejection); }));
        }

        /// <summary>
        /// A single-order rejection marks that order rejected and drops its request mapping. A
        /// compound rejection rejects every member and drops both compound mappings. Request IDs
        /// found in neither map are only logged.
        /// </summary>
        private void _TCOrderRequestRejection(OrderRequestReject rejection)
        {
            Log(string.Format("TCOrderRequestRejection id= {0} code= {1} msg= {2}", rejection.request_id, rejection.reject_code, rejection.text_message));
            if (m_OrderRequests.ContainsKey(rejection.request_id))
            {
                long IntOrderID = m_OrderRequests[rejection.request_id];
                var ord = GetSentOrderByIntID(IntOrderID);
                OnNewOrderState(ord, TORLAFENOrderState.OrderRejected, TORLAFENOrderState.OrderUnknown, rejection.text_message);
                m_OrderRequests.Remove(rejection.request_id);
            }
            else
            if (m_CompoundOrderRequests.ContainsKey(rejection.request_id))
            {
                string CID = m_CompoundOrderRequests[rejection.request_id];

                List<long> orderIDList = GetCompoundOrderIDs(CID);
                foreach (long orderID in orderIDList)
                {
                    var ord1 = GetSentOrderByIntID(orderID);
                    OnNewOrderState(ord1, TORLAFENOrderState.OrderRejected, TORLAFENOrderState.OrderUnknown, rejection.text_message);
                }

                m_CompoundOrders.Remove(CID);
                m_CompoundOrderRequests.Remove(rejection.request_id);
            }
        }

        public void TCOrderStatusChange(OrderStatus o)
        {
            m_Events.Invoke(new MethodInvoker(() => { _TCOrderStatusChange(o); }));
        }

        /// <summary>
        /// Refreshes contract data first, then drops pending-stop statuses. It then records the
        /// latest client ID and clears the in-process mark. Live updates drive fills and state
        /// events, while snapshots are reported either as final state or through OnNewOrderState.
        /// </summary>
        private void _TCOrderStatusChange(OrderStatus o)
        {
            RefreshContractData(o);

            // Both pending-stop statuses are ignored before the internal ID is even resolved.
            if (o.status == (uint)TradeCommunicator.WebAPI.OrderStatus.STATUS_NEW_P_STOP ||
                o.status == (uint)TradeCommunicator.WebAPI.OrderStatus.STATUS_TRIGGER_P_STOP)
            {
                return;
            }

            long IntOrderID = GetOrderIntID(o);

            if (o.compound_order_structure != null && o.compound_order_structure.cl_compound_id != null)
            {
                CheckNewCompondOrder(IntOrderID, o.compound_order_structure.cl_compound_id);
            }
            


            TORLAFENOrderState nOrderState;
            nOrderState = GetOrderState(o, IsInWorkingState(o));

            Log("OnOrderStatusChange IntID= " + IntOrderID + " OState= " + nOrderState + " is_snapshot= " + o.is_snapshot);
            // A live, non-snapshot update is dropped when the order isn't tracked in
            // ActiveOrderParams and is no longer working.
            if (!ActiveOrderParams.ContainsKey(IntOrderID) && !IsInWorkingState(o) && !o.is_snapshot)
            {
                return;
            }

            m_OrderClientID[IntOrderID] = o.order.cl_order_id;

            InProcOrderIDs.Remove(IntOrderID);

            TORLAFENOrderState oldOState = TORLAFENOrderState.OrderUnknown;
            if (!o.is_snapshot)
            {
                // Fill price and quantity come from the last transaction entry. The price text is
                // re-parsed through getDoublePriceFromString, which applies the contract scale and
                // the 10-decimal rounding.
                if ((uint)TradeCommunicator.WebAPI.OrderStatus.STATUS_FILLED == o.status)
                {
                    //if fill
                    TransactionStatus trs = o.transaction_status[o.transaction_status.Count - 1];

                    On_OrderFilled(o, getDoublePriceFromString(o.order.contract_id, trs.fill_price.ToString()), (int)trs.fill_qty);
                }
                

                // State events go out only while some quantity is unfilled. A fully filled order
                // is reported through the fill path alone.
                if (o.order.qty > o.fill_qty)
                {
                    string reject_msg = "";
                    if (o.transaction_status != null && o.transaction_status.Count > 0)
                    {
                        // Transaction text is collected only for rejections or orders with a
                        // cancel in progress. When several entries carry text, the last non-empty
                        // one becomes the message.
                        if (TORLAFENOrderState.OrderRejected == nOrderState || CancellingOrderList.ContainsKey(IntOrderID))
                        {
                            foreach (TransactionStatus trs in o.transaction_status)
                            {
                                if (trs.text_message != null && trs.text_message.Length > 0)
                                {
                                    Log("Reject: " + trs.text_message + " TRANS_ID= " + trs.trans_id + " code= " + trs.reject_code + " status= " + trs.status + " cl_order_id= " + trs.cl_order_id);
                                    reject_msg = trs.text_message;
                                }
                            }
                        }
                    }
                    OnNewOrderState(o, nOrderState, oldOState, reject_msg);
                }
            }
            else
            {
                // A final snapshot goes to ak as a one-element array with 0 as its first argument.
                // A working snapshot goes through OnNewOrderState instead.
                List<TORLAFENOrderStateEvent> snapshotData = new List<TORLAFENOrderStateEvent>();
                
                bool IsFinal = !IsInWorkingState(o);
                if (IsFinal)
                {
                    TORLAFENOrderStateEvent oc_event = ReadOrderStatusData(IntOrderID, IsFinal, o);
                    snapshotData.Add(oc_event);
                    ak(0, snapshotData.ToArray());
                    return;
                }
               
                if (o.order.qty > o.fill_qty)
                {
                    OnNewOrderState(o, nOrderState, oldOState, "");
                }
            }
        }

        public void TCCurrencyRatesRequestResolved(CurrencyRatesReport currencyRatesReport)
        {
            m_Events.Invoke(new MethodInvoker(() => { _TCCurrencyRatesRequestResolved(currencyRatesReport); }));
        }

        /// <summary>
        /// Only rate sets whose master currency is USD are kept, and each rate overwrites any
        /// earlier value for its currency.
        /// </summary>
        public void _TCCurrencyRatesRequestResolved(CurrencyRatesReport currencyRatesReport)
        {
            foreach (BrokerageCurrencyRates brokerRates in currencyRatesReport.brokerage_currency_rates)
            {
                if ("USD" == brokerRates.master_currency)
                {
                    Log("MASTER_CURR= " + brokerRates.master_currency);
                    foreach (CurrencyRate rate in brokerRates.currency_rate)
                    {
                        Log("CURR= " + rate.currency + " rate= " + rate.rate);
                        m_CurrencyUSDRates[rate.currency] = rate.rate;
                    }
                }
            }
        }

        /// <summary>
        /// An unknown currency returns 1.0, so amounts in it pass through unchanged.
        /// </summary>
        double GetCurrencyRate(string currency)
        {
            if (m_CurrencyUSDRates.ContainsKey(currency))
            {
                return m_CurrencyUSDRates[currency];
            }
            return 1.0;
        }

        public void TCHistoricalOrdersRequestResolved(HistoricalOrdersReport ordersReport)
        {
            m_Events.Invoke(new MethodInvoker(() => { _TCHistoricalOrdersRequestResolved(ordersReport); }));
        }

        /// <summary>
        /// Only final orders from the history report are collected and sent together. Each event's
        /// old state is the state of an earlier final entry for the same ID in this report, or
        /// OrderFilledPartially for the first. With two final entries for ID 7, the second gets the
        /// first one's state as its old state.
        /// </summary>
        public void _TCHistoricalOrdersRequestResolved(HistoricalOrdersReport ordersReport)
        {
            TORLAFENOrderState OState = TORLAFENOrderState.OrderUnknown;
            List<TORLAFENOrderStateEvent> snapshotData = new List<TORLAFENOrderStateEvent>();
            Dictionary<long, TORLAFENOrderState> IntID_snapshot_state = new Dictionary<long, TORLAFENOrderState>();

            foreach (OrderStatus order in ordersReport.order_status)
            {
                long IntOrderID = GetOrderIntID(order);
                bool IsFinal = !IsInWorkingState(order);
                
                Log("Recv HISTORY Status IntOrderID= " + IntOrderID + " IsFinal= " + IsFinal);
                if(IsFinal)
                {
                    Log("!!!!Recv HISTORY FINAL Status IntOrderID= " + IntOrderID);
                    if (order.compound_order_structure != null && order.compound_order_structure.cl_compound_id != null)
                    {
                        CheckNewCompondOrder(IntOrderID, order.compound_order_structure.cl_compound_id);
                    }
                    // IsFinal is true on this branch, so GetOrderState always receives false for
                    // the working flag here.
                    OState = GetOrderState(order, !IsFinal);
                    Log("On_HISTORY_OrderStatusChange IntID= " + IntOrderID + " HT_State= " + OState + " is_snapshot= " + order.is_snapshot);

                    InProcOrderIDs.Remove(IntOrderID);

                    TORLAFENOrderStateEvent oc_event = ReadOrderStatusData(IntOrderID, IsFinal, order);
                    oc_event.m_OldOrderState = IntID_snapshot_state.ContainsKey(IntOrderID) ? IntID_snapshot_state[IntOrderID] : TORLAFENOrderState.OrderFilledPartially;
                    snapshotData.Add(oc_event);
                    IntID_snapshot_state[IntOrderID] = OState;
                }
            }
                        
            // Nothing is sent when the report holds no final orders.
            if (snapshotData.Count() > 0)
            {
                ak(0, snapshotData.ToArray());
            }
        }

        /// <summary>
        /// Also refreshes the stored client order ID. When GetManualOrderBaseData fails, the event
        /// comes back with default fields and no state set.
        /// </summary>
        private TORLAFENOrderStateEvent ReadOrderStatusData(long IntOrderID, bool IsFinal, OrderStatus ordStatus)
        {
            if (ordStatus.compound_order_structure != null && ordStatus.compound_order_structure.cl_compound_id != null)
            {
                CheckNewCompondOrder(IntOrderID, ordStatus.compound_order_structure.cl_compound_id);
            }

            TORLAFENOrderState OrderState = GetOrderState(ordStatus, !IsFinal);
            
            m_OrderClientID[IntOrderID] = ordStatus.order.cl_order_id;

            TORLAFENOrderStateEvent oc_event;
            oc_event = new TORLAFENOrderStateEvent();
            if (GetManualOrderBaseData(ordStatus, ref oc_event.m_BaseData))
            {
                oc_event.m_OrderState = OrderState;
                oc_event.m_OldOrderState = TORLAFENOrderState.OrderUnknown;
                oc_event.m_Text = "";
            }
            return oc_event;
        }

        #endregion

        public void TCLastStatementBalancesResolved(LastStatementBalancesReport report)
        {
            m_Events.Invoke(new MethodInvoker(() => { _TCLastStatementBalancesResolved(report); }));
        }

        /// <summary>
        /// For each known account present in the report, compares the new USD balance with the
        /// previous one. A change clears every position's purchase-and-sales group and zeroes
        /// realized P/L for each group of that account. Exceptions are caught with an empty
        /// handler.
        /// </summary>
        private void _TCLastStatementBalancesResolved(LastStatementBalancesReport report)
        {
            try
            {
                foreach (int accId in m_AccountsIdToNames.Keys)
                {
                    if (IsAccountInBalanceReport(report, accId))
                    {
                        double balanceNew = GetAccountUSDBalance(report, accId);
                        double balancePrev = GetAccountUSDBalance(accId);

                        if (balanceNew != balancePrev)
                        {
                            Log("BALANCE CHANGED!!! AID= " + accId + " balanceNew= " + balanceNew + " balancePrev= " + balancePrev);

                            if (m_TradingData.PositionsByAccounts.ContainsKey(accId))
                            {
                                foreach (string sym in m_TradingData.PositionsByAccounts[accId].Keys)
                                {
                                    m_TradingData.PositionsByAccounts[accId][sym].purchase_and_sales_group.Clear();
                                }
                            }

                            if (m_AccountsIdToNames.ContainsKey(accId))
                            {
                                string accName = m_AccountsIdToNames[accId];
                                if (m_AccountRealizedPLs.ContainsKey(accName))
                                {
                                    // Group keys are copied into a list first, because each value
                                    // is written back into the same map inside the loop.
                                    List<string> groups = new List<string>(m_AccountRealizedPLs[accName].Keys);
                                    foreach (string group in groups)
                                    {
                                        TORLAFENAvgPositionChangedEvent aga = m_AccountRealizedPLs[accName][group];
                                        aga.m_RealizedPL = 0;
                                        // Writing aga back keeps the zeroed P/L in the map even
                                        // when the event type is a value type.
                                        m_AccountRealizedPLs[accName][group] = aga;
                                    }
                                }
                            }
                        }
                        else
                        {
                            Log("BALANCE NOT CHANGED!!! AID= " + accId + " balance= " + balanceNew);
                        }
                    }
                }
                // Reached only when the loop finishes without an exception. An exception skips
                // both storing the report and RefreshAccountAttrs.
                m_TradingData.LastStatementBalanceInfo = report;
                
                RefreshAccountAttrs();
            }
            catch (Exception)
            {
            }
        }
    }
}
