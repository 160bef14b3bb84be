/*
 * Part of one partial class that translates between the plug-in's integer order IDs and TORLAFEN
 * order parameters and the WebAPI_1 Order, ModifyOrder and OrderStatus messages, and raises
 * order-state and account events from gateway callbacks. Outgoing orders get a client id from
 * GuidFromID that carries the integer ID, and GetOrderIntID recovers it from incoming statuses
 * through the modify, cancel and chain-id maps. OnNewOrderState keeps the last emitted state per
 * order in LastOrderStates so a repeated status raises no event. Trading callbacks are routed
 * through m_Events.Invoke before they touch the shared dictionaries. RefreshAccountAttrs rebuilds
 * per-account cash and net liquidation from realized and open P/L.
 */
namespace BRILEREX
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Runtime.InteropServices;
  using System.Windows.Forms;
  using SuperSocket.ClientEngine;
  using WebSocket4Net;
  using SampleWebApp;
  using WebAPI_1;
  using OrderStatus = WebAPI_1.OrderStatus;

  public sealed partial class BRILEREXClass : ITS_APIInterface, IConnectionProvider, IMarketDataListenerInterface
                                   , ITradingConsumerInterface, ISessionInfoConsumerInterface, IHistoricalDataConsumerInterface
  {
    /// <summary>
    /// Builds one account event per known account and passes it to ah when that delegate is set.
    /// Does nothing until at least one USD currency rate is present. Any exception ends the pass
    /// silently, so accounts after the failing one get no event in that pass.
    /// </summary>
    private void RefreshAccountAttrs()
    {
      try
      {
        if (0 == m_CurrencyUSDRates.Count)
        {
          return;
        }
        // One event instance is filled again for each account, so every field must be reset inside
        // the loop.
        TORLAFENAvgPositionChangedEvent AntAttr = new TORLAFENAvgPositionChangedEvent();
        foreach (int AntId in m_AccountsIdToNames.Keys)
        {
          AntAttr.m_Account = m_AccountsIdToNames[AntId];
          AntAttr.m_Contract = "";
          AntAttr.m_Currency = USD_CURRENCY;
          AntAttr.m_AccountCurrency = "";
          // These four fields keep this preset value whenever CalcAccountAttrs returns false, and
          // the event is still raised with them.
          AntAttr.m_RealizedPL = 2147483648.0;
          AntAttr.m_AccountCash = 2147483648.0;
          AntAttr.m_AccountOpenPL = 2147483648.0;
          AntAttr.m_AccountNetLiq = 2147483648.0;
          AntAttr.m_AvgOpenFillPrice = 0.0;
          AntAttr.m_Size = 0;
          AntAttr.m_PurchasingPower = 0.0;
          AntAttr.m_TotalMargin = 0.0;
          AntAttr.m_Flags = 0;
          double usdRealizedPL = 0.0;
          double usdOpenPL = 0.0;
          if (CalcAccountAttrs(AntAttr.m_Account, ref usdRealizedPL, ref usdOpenPL))
          {
            AntAttr.m_RealizedPL = usdRealizedPL;
            AntAttr.m_AccountOpenPL = usdOpenPL;
            // Cash is the account's USD balance plus realized P/L, and net liquidation adds open
            // P/L. With a balance of 1000, realized 50 and open -20, cash is 1050 and net
            // liquidation is 1030.
            AntAttr.m_AccountCash = GetAccountUSDBalance(AntId) + AntAttr.m_RealizedPL;
            if (IsNeedLogAccountRTEvents())
            {
              Log("BALANCE AID= " + AntId + " AccountCash= " + AntAttr.m_AccountCash);
            }
            AntAttr.m_AccountNetLiq = AntAttr.m_AccountCash + AntAttr.m_AccountOpenPL;
            // Cached attributes for this account are dropped after a successful recalculation.
            m_AccountAttrs.Remove(AntAttr.m_Account);
            m_AccountExtAttrs.Remove(AntAttr.m_Account);
          }
          // Send event of accounts updates
          if (null != ah)
          {
            ah(AntAttr);
          }
        }
      }
      catch (Exception)
      {
      }
    }

    public void TCTradingSnapshotCompletion(TradeSnapshotCompletion snapshot)
    {
      // Routed through m_Events.Invoke so snapshot handling touches the subscription and trading
      // state only through that dispatcher.
      m_Events.Invoke(new MethodInvoker(delegate { _TCTradingSnapshotCompletion(snapshot); }));
    }

    private void _TCTradingSnapshotCompletion(TradeSnapshotCompletion snapshot)
    {
      bool bRefreshPositions = false;
      // A scope sets its completion flag only when this snapshot's subscription_id matches the id
      // recorded when that scope was requested. A snapshot carrying an older id for ORDERS sets no
      // flag.
      if (0 < m_RequestedTradingSubscriptions.Count)
      {
        foreach (uint subscr_scope in snapshot.subscription_scope)
        {
          if (m_RequestedTradingSubscriptions.ContainsKey((TradeSubscription.SubscriptionScope)subscr_scope)
                  && m_RequestedTradingSubscriptions[(TradeSubscription.SubscriptionScope)subscr_scope]
                  == snapshot.subscription_id)
          {
            switch ((TradeSubscription.SubscriptionScope)subscr_scope)
            {
              case TradeSubscription.SubscriptionScope.ORDERS:
                m_TradingData.TRSubscriptionStatus |= TradingSubscriptionStatus.OrdersCompleted;
                Log("TCTradingSnapshotCompletion ORDERS");
                break;
              case TradeSubscription.SubscriptionScope.POSITIONS:
                m_TradingData.TRSubscriptionStatus |= TradingSubscriptionStatus.PositionsCompleted;
                bRefreshPositions = true;
                Log("TCTradingSnapshotCompletion POSITIONS");
                break;
              case TradeSubscription.SubscriptionScope.COLLATERAL:
                m_TradingData.TRSubscriptionStatus |= TradingSubscriptionStatus.CollateralCoCompleted;
                Log("TCTradingSnapshotCompletion COLLATERAL");
                break;
            }
          }
        }
      }
      // Positions are rebuilt once, after every scope has been checked, even if POSITIONS is
      // listed more than once.
      if (bRefreshPositions)
      {
        UpdatePositionList();
      }
      // Every scope in the snapshot is removed from the pending requests, matched or not, so a
      // later snapshot for that scope sets no flag unless it is requested again.
      foreach (uint scope_id in snapshot.subscription_scope)
      {
        m_RequestedTradingSubscriptions.Remove((TradeSubscription.SubscriptionScope)scope_id);
      }
    }

    public void TCTradingSubscriptionStatus(TradeSubscriptionStatus status)
    {
      // Routed through m_Events.Invoke like the snapshot callback.
      m_Events.Invoke(new MethodInvoker(delegate { _TCTradingSubscriptionStatus(status); }));
    }

    private void _TCTradingSubscriptionStatus(TradeSubscriptionStatus status)
    {
      // IsConnected is sampled before and after TradeUpdatesSubscribed is set, and a status_code
      // of 0 counts as subscribed. OnLoginComplete runs only when this update moves IsConnected
      // from a value other than 1 to 1, not on every successful status.
      bool bConnected = (1 == IsConnected());
      m_TradingData.TradeUpdatesSubscribed = (0 == status.status_code);
      if (!bConnected && 1 == IsConnected())
      {
        m_connected = true;
        OnLoginComplete();
      }
    }

    /// <summary>
    /// Converts a gateway status into an order-state event and raises it through af, unless it
    /// matches the state last sent for that order. Nothing happens when GetManualOrderBaseData
    /// returns false. Any incoming state clears the pending-placement time and takes the order out
    /// of InCancelOrders.
    /// </summary>
    private void OnNewOrderState(OrderStatus o, TORLAFENOrderState NewOrderState, TORLAFENOrderState OldOrderState, string sText)
    {
      ResetOrderPlaceTime();

      TORLAFENOrderStateEvent StateEvent = new TORLAFENOrderStateEvent();
      if (GetManualOrderBaseData(o, ref StateEvent.m_BaseData))
      {
        UpdateLastOrderStateTime(o);
        InCancelOrders.Remove(StateEvent.m_BaseData.m_IntOrderID);

        StateEvent.m_OrderState = NewOrderState;
        StateEvent.m_OldOrderState = OldOrderState;
        StateEvent.m_Text = sText;

        LogOrderEvent(o, "OnNewOrderState", "IntOrderID= " + StateEvent.m_BaseData.m_IntOrderID + " NewState= " + NewOrderState.ToString() + " OldOrderState= " + OldOrderState.ToString() + " Text= " + StateEvent.m_Text + " qty= " + o.order.qty + " fill_qty= " + o.fill_qty);

        // skip event of same state for correct ORDERWORKING and ON_STOP emulation
        if (TORLAFENOrderState.OrderWorking == NewOrderState && TORLAFENOrderState.OrderAccepted == OldOrderState)
        {
          return;
        }

        bool bReturnCanceledNotFilled = false;

        // A terminal status (rejected, expired, cancelled or filled) removes the order from every
        // tracking list. A still-working order that was being cancelled is removed from the
        // cancelling list only.
        if (!IsInWorkingState(o))
        {
          ActiveOrderParams.Remove(StateEvent.m_BaseData.m_IntOrderID);
          PrevSessOrderParams.Remove(StateEvent.m_BaseData.m_IntOrderID);
          CancellingOrderList.Remove(StateEvent.m_BaseData.m_IntOrderID);
        }
        else if (CancellingOrderList.ContainsKey(StateEvent.m_BaseData.m_IntOrderID))
        {
          // A cancel that left the order working forces the event out even when it repeats the
          // last state.
          bReturnCanceledNotFilled = true;
          CancellingOrderList.Remove(StateEvent.m_BaseData.m_IntOrderID);
        }
        // The new state is stored before it is raised, so the next call compares against it.
        if (!IsNoChangesState(StateEvent.m_BaseData.m_IntOrderID, ref StateEvent) || bReturnCanceledNotFilled)
        {
          LastOrderStates[StateEvent.m_BaseData.m_IntOrderID] = StateEvent;
          af(StateEvent);
        }
      }
    }

    /// <summary>
    /// Recovers the plug-in's integer order ID from a gateway status by trying, in order: the
    /// Guid-encoded cl_order_id, the orig_cl_order_id of the last transaction, the modify and
    /// cancel id maps followed by a decimal parse, the chain-id map, a decimal parse of
    /// chain_order_id, and finally the hash of the mapped client id.
    /// </summary>
    private Int64 GetOrderIntID(OrderStatus o)
    {
      Int64 OrderID = IDFromStrGuid(o.order.cl_order_id);
      // A client id that is not 36 characters long, such as a plain decimal one, decodes to 0 here
      // and falls through to the later steps.
      if (0 == OrderID && 0 < o.transaction_status.Count)
      {
        OrderID = IDFromStrGuid(o.transaction_status.Last().orig_cl_order_id);
      }
      if (0 == OrderID) // Modify/Cancel
      {
        string ModifiedOrigId = o.order.cl_order_id;
        if (m_ModifiedIdToOriginId.ContainsKey(ModifiedOrigId))
        {
          ModifiedOrigId = m_ModifiedIdToOriginId[ModifiedOrigId];
        }
        if (m_CancelIdToOriginId.ContainsKey(ModifiedOrigId))
        {
          ModifiedOrigId = m_CancelIdToOriginId[ModifiedOrigId];
        }

        Int64.TryParse(ModifiedOrigId, out OrderID);
        if (0 == OrderID)
        {
          if (m_ChainIdToClientId.ContainsKey(o.chain_order_id))
          {
            OrderID = m_ChainIdToClientId[o.chain_order_id];
          }
          else
          {
            Int64.TryParse(o.chain_order_id, out OrderID); // Cancel not by IntOrderID
            if (0 == OrderID) // OCO
            {
              OrderID = ModifiedOrigId.GetHashCode();
            }
          }
        }
        else if (null != o.chain_order_id && !m_ChainIdToClientId.ContainsKey(o.chain_order_id))
        {
          m_ChainIdToClientId[o.chain_order_id] = OrderID;
        }
      }

      // An ID that is not an active order is replaced by the chain-id mapping when one exists; an
      // active ID instead seeds the mapping for its chain.
      if (!ActiveOrderParams.ContainsKey(OrderID))
      {
        if (null != o.chain_order_id && m_ChainIdToClientId.ContainsKey(o.chain_order_id))
        {
          OrderID = m_ChainIdToClientId[o.chain_order_id];
        }
      }
      else if (null != o.chain_order_id && !m_ChainIdToClientId.ContainsKey(o.chain_order_id))
      {
        m_ChainIdToClientId[o.chain_order_id] = OrderID;
      }
      Log("GetOrderIntID: cl_order_id= " + o.order.cl_order_id + " OrderID= " + OrderID);
      return OrderID;
    }

    /// <summary>
    /// Returns the stored list for the compound id itself, so changes made by the caller change the
    /// map. An unknown id yields a new empty list that is not stored.
    /// </summary>
    private List<long> GetCompoundOrderIDs(string CompID)
    {
      List<long> CompIDs = new List<long>();
      if (m_CompoundOrders.ContainsKey(CompID))
      {
        CompIDs = m_CompoundOrders[CompID];
      }
      return CompIDs;
    }

    /// <summary>
    /// An unknown ID yields a new SOrderInfo built with an empty contract, which no contract lookup
    /// finds.
    /// </summary>
    private SOrderInfo GetOrderInfo(Int64 ID)
    {
      if (ActiveOrderParams.ContainsKey(ID))
      {
        return (SOrderInfo)ActiveOrderParams[ID];
      }
      return new SOrderInfo("");
    }

    /// <summary>
    /// Builds a status for an order the gateway has not acknowledged, using the saved parameters.
    /// The account id stays 0 for an unknown account, order_id is empty and cl_order_id is the
    /// plain decimal ID, which GetOrderIntID parses back to the same ID. Order fields are filled
    /// only when the contract symbol resolves.
    /// </summary>
    private OrderStatus GetSentOrderByIntID(Int64 ID)
    {
      OrderStatus OrderInfo = null;
      SOrderInfo locOrderInfo = GetOrderInfo(ID);
      OrderInfo = new OrderStatus();
      OrderInfo.account_id = 0;
      if (locOrderInfo.m_OrderParams.m_AddParams.m_Account != null && m_AccountsNameToIds.ContainsKey(locOrderInfo.m_OrderParams.m_AddParams.m_Account))
      {
        OrderInfo.account_id = m_AccountsNameToIds[(locOrderInfo.m_OrderParams.m_AddParams.m_Account)];
      }
      OrderInfo.order_id = "";
      OrderInfo.order = new Order();
      OrderInfo.order.cl_order_id = ID.ToString();
      OrderInfo.order.contract_id = m_SymbolToID.ContainsKey(locOrderInfo.m_strContract) ? m_SymbolToID[locOrderInfo.m_strContract] : INVALID_CONTRACT_ID;
      if (INVALID_CONTRACT_ID != OrderInfo.order.contract_id)
      {
        FillOrderParamsOfStatusByContrID(locOrderInfo.m_OrderParams, ref OrderInfo);
      }
      return OrderInfo;

    }

    /// <summary>
    /// Returns null unless the gateway order id is known and both the account name and the contract
    /// symbol resolve. Only ids and the contract are set, which is enough to address the order in a
    /// modify or cancel.
    /// </summary>
    private OrderStatus GetOrderByIntID(Int64 ID)
    {
      OrderStatus OrderInfo = null;
      if (IntOrderIDToGWID.ContainsKey(ID))
      {
        SOrderInfo locOrderInfo = GetOrderInfo(ID);
        if (
            m_AccountsNameToIds.ContainsKey(locOrderInfo.m_OrderParams.m_AddParams.m_Account) &&
            m_SymbolToID.ContainsKey(locOrderInfo.m_strContract)
            )
        {
          OrderInfo = new OrderStatus();
          OrderInfo.account_id = m_AccountsNameToIds[(locOrderInfo.m_OrderParams.m_AddParams.m_Account)];
          OrderInfo.order_id = IntOrderIDToGWID[ID].ToString();
          OrderInfo.order = new Order();
          OrderInfo.order.cl_order_id = ID.ToString();
          OrderInfo.order.contract_id = m_SymbolToID[(locOrderInfo.m_strContract)];
        }
      }
      return OrderInfo;

    }


    /// <summary>
    /// Fills an empty or null account with the smallest known account name and may change a stop
    /// order that has already triggered into a market order, or a stop-limit into a limit order.
    /// The account default is written even when the method then returns false.
    /// </summary>
    private bool ConvertOrderParams(String strContract, ref TORLAFENOrderParams NewOrderParams)
    {
      bool bDoConvert = false;
      if (m_AccountsNameToIds.Count() > 0)
      {
        string DefaultAccount = m_AccountsNameToIds.Keys.Min();
        if (NewOrderParams.m_AddParams.m_Account == null)
        {
          NewOrderParams.m_AddParams.m_Account = DefaultAccount;
        }
        else if (NewOrderParams.m_AddParams.m_Account.Length == 0)
        {
          NewOrderParams.m_AddParams.m_Account = DefaultAccount;
        }
      }

      if (TORLAFENOrderType.StopOrder != NewOrderParams.m_Type && TORLAFENOrderType.StopLimitOrder != NewOrderParams.m_Type)
      {
        return false;
      }

      int iContrID = 0;
      InstrumentData locInstrInfo = null;
      // The contract id stays 0 when the symbol cannot be resolved, and then only a price entry
      // stored under 0 could match.
      if (1 == GetContractByString(strContract, ref locInstrInfo))
      {
        iContrID = (int)locInstrInfo.Metadata.contract_id;
      }

      if (CurPrices.ContainsKey(iContrID))
      {
        OECRTData priceData = (OECRTData)CurPrices[iContrID];
        // Conversion needs all three of ask, bid and last above zero.
        if (priceData.m_Ask <= 0.0 || priceData.m_Bid <= 0.0 || priceData.m_Last <= 0.0)
        {
          return false;
        }
        Log("cur_Ask= " + priceData.m_Ask + " cur_Bid= " + priceData.m_Bid + " cur_Last= " + priceData.m_Last);

        if (TORLAFENOrderType.StopOrder == NewOrderParams.m_Type)
        {
          if (!ConnParams.m_bNativeStopPrice)
          {
            // A buy stop counts as triggered when its price is at or below both ask and last, or
            // at or below bid. Buy stop 100 with ask 101, last 100.5 and bid 100.75 becomes a
            // market order with price 0.
            if (NewOrderParams.m_bBuy)
            {
              if ((NewOrderParams.m_Price1 <= priceData.m_Ask && NewOrderParams.m_Price1 <= priceData.m_Last) || NewOrderParams.m_Price1 <= priceData.m_Bid)
              {
                NewOrderParams.m_Type = TORLAFENOrderType.MarketOrder;
                NewOrderParams.m_Price1 = 0;
                bDoConvert = true;
              }
            }
            else
            {
              // A sell stop mirrors the buy test: at or above both bid and last, or at or above
              // ask.
              if ((NewOrderParams.m_Price1 >= priceData.m_Bid && NewOrderParams.m_Price1 >= priceData.m_Last) || NewOrderParams.m_Price1 >= priceData.m_Ask)
              {
                NewOrderParams.m_Type = TORLAFENOrderType.MarketOrder;
                NewOrderParams.m_Price1 = 0;
                bDoConvert = true;
              }
            }
          }
        }
        else if (TORLAFENOrderType.StopLimitOrder == NewOrderParams.m_Type && ConnParams.m_bConvertSTLToLMT)
        {
          if (NewOrderParams.m_bBuy)
          {
            if ((NewOrderParams.m_Price1 <= priceData.m_Ask && NewOrderParams.m_Price1 <= priceData.m_Last) || NewOrderParams.m_Price1 <= priceData.m_Bid)
            {
              NewOrderParams.m_Type = TORLAFENOrderType.LimitOrder;
              NewOrderParams.m_Price1 = NewOrderParams.m_Price2;
              NewOrderParams.m_Price2 = 0;
              bDoConvert = true;
            }
          }
          else
          {
            if ((NewOrderParams.m_Price1 >= priceData.m_Bid && NewOrderParams.m_Price1 >= priceData.m_Last) || NewOrderParams.m_Price1 >= priceData.m_Ask)
            {
              NewOrderParams.m_Type = TORLAFENOrderType.LimitOrder;
              NewOrderParams.m_Price1 = NewOrderParams.m_Price2;
              NewOrderParams.m_Price2 = 0;
              bDoConvert = true;
            }
          }
        }
        if (bDoConvert)
        {
          Log("Conv: Ask= " + priceData.m_Ask + " Bid= " + priceData.m_Bid + " Price1= " + NewOrderParams.m_Price1 + " Price2= " + NewOrderParams.m_Price2);
        }
      }
      return bDoConvert;
    }

    private Order.Side GetOrderSide(Boolean bBuy)
    {
      return (bBuy ? Order.Side.BUY : Order.Side.SELL);
    }

    /// <summary>
    /// Price1 is the stop price for both stop types; any other order type gives 0.
    /// </summary>
    private double GetStopPrice(TORLAFENOrderParams OrderParams)
    {
      double resVal = 0;
      switch (OrderParams.m_Type)
      {
        case TORLAFENOrderType.StopOrder: resVal = OrderParams.m_Price1; break;
        case TORLAFENOrderType.StopLimitOrder: resVal = OrderParams.m_Price1; break;

      }
      return resVal;

    }

    /// <summary>
    /// A stop-limit keeps its limit in Price2, and a plain limit keeps it in Price1. Market and
    /// stop orders give 0.
    /// </summary>
    private double GetLimitPrice(TORLAFENOrderParams OrderParams)
    {
      double resVal = 0;

      switch (OrderParams.m_Type)
      {
        case TORLAFENOrderType.LimitOrder: resVal = OrderParams.m_Price1; break;
        case TORLAFENOrderType.StopLimitOrder: resVal = OrderParams.m_Price2; break;
      }
      return resVal;
    }

    /// <summary>
    /// Returns 1 when the contract resolves and 0 otherwise. On failure contract_id stays
    /// INVALID_CONTRACT_ID and qty stays 0, but the client id has already been recorded.
    /// </summary>
    private int CreateOrder(string strContract, TORLAFENOrderParams OrderParams, ref Order order)
    {

      int ret = 0;

      //Common part
      order.cl_order_id = GuidFromID(OrderParams.m_IntOrderID).ToString();
      // ModifyOrder later sends this recorded client id as orig_cl_order_id.
      m_OrderClientID[OrderParams.m_IntOrderID] = order.cl_order_id;
      order.account_id = 0;
      if (OrderParams.m_AddParams.m_Account != null && m_AccountsNameToIds.ContainsKey(OrderParams.m_AddParams.m_Account))
      {
        order.account_id = m_AccountsNameToIds[(OrderParams.m_AddParams.m_Account)];
      }
      order.contract_id = INVALID_CONTRACT_ID;
      order.qty = 0;
      if (!m_SymbolToID.ContainsKey(strContract))
      {
        return ret;
      }

      order.contract_id = m_SymbolToID[strContract];

      // Parameters, dependant on contract_id
      FillOrderParamsByContrID(OrderParams, ref order);
      ret = 1;
      return ret;
    }

    /// <summary>
    /// An expiry with any time of day rounds up to the midnight that starts the next day, so 15:30
    /// becomes the following 00:00, while an expiry exactly at midnight is kept. The result is
    /// milliseconds after m_BaseTime.
    /// </summary>
    private Int64 Get_good_thru_date(System.DateTime Expiry)
    {
      DateTime MGDExpiry = (0 != Expiry.TimeOfDay.TotalMilliseconds) ? Expiry.AddDays(1).Date : Expiry;
      return (Int64)MGDExpiry.Subtract(m_BaseTime).TotalMilliseconds;
    }

    /// <summary>
    /// order.contract_id must already be set, because prices are converted through
    /// getIntPriceFromString with that contract. This method always returns true.
    /// </summary>
    private bool FillOrderParamsByContrID(TORLAFENOrderParams OrderParams, ref Order order)
    {
      order.side = (uint)GetOrderSide(OrderParams.m_bBuy);

      order.order_type = GetOrderType(OrderParams.m_Type);
      order.qty = (uint)OrderParams.m_Quantity;

      switch (OrderParams.m_Type)
      {
        case TORLAFENOrderType.StopOrder: order.stop_price = getIntPriceFromString(order.contract_id, OrderParams.m_Price1.ToString()); break;
        case TORLAFENOrderType.LimitOrder: order.limit_price = getIntPriceFromString(order.contract_id, OrderParams.m_Price1.ToString()); break;
        case TORLAFENOrderType.StopLimitOrder:
          {
            order.stop_price = getIntPriceFromString(order.contract_id, OrderParams.m_Price1.ToString());
            order.limit_price = getIntPriceFromString(order.contract_id, OrderParams.m_Price2.ToString());
            break;
          }
      }
      order.duration = GetOrderTIF(OrderParams.m_AddParams.m_Flags);
      // 3 is what GetOrderTIF returns for OrderGTD, and only that time in force gets a good-thru
      // date.
      if (3 == order.duration)
      {
        order.good_thru_date = Get_good_thru_date(OrderParams.m_AddParams.m_Expiry);
      }
      order.when_utc_time = (Int64)((System.DateTime.UtcNow).Subtract(m_BaseTime).TotalMilliseconds);
      order.is_manual = OrderParams.m_bManualTrading;
      return true;
    }
    /// <summary>
    /// Returns false when the status carries no order; otherwise fills that order's fields and
    /// writes it back.
    /// </summary>
    private bool FillOrderParamsOfStatusByContrID(TORLAFENOrderParams OrderParams, ref OrderStatus order_status)
    {
      if (order_status.order == null)
      {
        return false; // wrong data transmitted
      }
      Order order = order_status.order;
      if (FillOrderParamsByContrID(OrderParams, ref order))
      {
        order_status.order = order;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Fills a modify request for a live order and always returns 1. modify_order.order must be set
    /// because its contract id drives the price conversion.
    /// </summary>
    private int ModifyOrder(OrderStatus modify_order, TORLAFENOrderParams OrderParams, ref ModifyOrder mdfOrder)
    {
      int ret = 0;

      //Common part
      mdfOrder.order_id = modify_order.order_id;
      mdfOrder.account_id = modify_order.account_id;
      // The client id recorded by CreateOrder is preferred as orig_cl_order_id, and the gateway
      // order id is used when none was recorded.
      if (m_OrderClientID.ContainsKey(OrderParams.m_IntOrderID))
      {
        mdfOrder.orig_cl_order_id = m_OrderClientID[OrderParams.m_IntOrderID];
      }
      else
      {
        mdfOrder.orig_cl_order_id = modify_order.order_id;
      }
      string NewClOrdId = GuidFromID(OrderParams.m_IntOrderID).ToString();
      // Each modify gets a new Guid-based client id, and the map back to the decimal ID lets
      // GetOrderIntID resolve statuses that echo it.
      m_ModifiedIdToOriginId[NewClOrdId] = OrderParams.m_IntOrderID.ToString();
      mdfOrder.cl_order_id = NewClOrdId;
      mdfOrder.when_utc_time = (Int64)(System.DateTime.UtcNow).Subtract(m_BaseTime).TotalMilliseconds;
      Log("MODIFY order_id= " + mdfOrder.order_id + " orig_cl_order_id= " + mdfOrder.orig_cl_order_id + " IntOrderID= " + OrderParams.m_IntOrderID + " cl_order_id= " + mdfOrder.cl_order_id);

      switch (OrderParams.m_Type)
      {
        case TORLAFENOrderType.StopOrder: mdfOrder.stop_price = getIntPriceFromString(modify_order.order.contract_id, OrderParams.m_Price1.ToString()); break;
        case TORLAFENOrderType.LimitOrder: mdfOrder.limit_price = getIntPriceFromString(modify_order.order.contract_id, OrderParams.m_Price1.ToString()); break;
        case TORLAFENOrderType.StopLimitOrder:
          {
            mdfOrder.stop_price = getIntPriceFromString(modify_order.order.contract_id, OrderParams.m_Price1.ToString());
            mdfOrder.limit_price = getIntPriceFromString(modify_order.order.contract_id, OrderParams.m_Price2.ToString());
            break;
          }
      }
      mdfOrder.qty = (uint)OrderParams.m_Quantity;
      mdfOrder.duration = GetOrderTIF(OrderParams.m_AddParams.m_Flags);
      if (3 == mdfOrder.duration)
      {
        mdfOrder.good_thru_date = Get_good_thru_date(OrderParams.m_AddParams.m_Expiry);
      }

      ret = 1;
      return ret;
    }

    private void OnOrderPlace()
    {
      m_LastOrderPlaceTime = DateTime.Now;
    }

    /// <summary>
    /// Resets to the default DateTime, and OnNewOrderState calls this on every state it receives.
    /// </summary>
    private void ResetOrderPlaceTime()
    {
      m_LastOrderPlaceTime = new DateTime();
    }


    /// <summary>
    /// Puts the low 32 bits of the ID into the Guid's first field and takes the rest from random
    /// bytes of a new Guid, so each call gives a different id that still carries the ID.
    /// </summary>
    private Guid GuidFromID(Int64 ID)
    {
      Guid gid = Guid.NewGuid();
      // 'First 4 bytes of new Guid corresponds to ID'
      Guid OrderClientID = new Guid((int)ID, (Int16)gid.ToByteArray()[4], (Int16)gid.ToByteArray()[5],
         gid.ToByteArray()[6], gid.ToByteArray()[7], gid.ToByteArray()[8], gid.ToByteArray()[9],
         gid.ToByteArray()[10], gid.ToByteArray()[11], gid.ToByteArray()[12], gid.ToByteArray()[13]);

      return OrderClientID;
    }

    /// <summary>
    /// Reads bytes 0 to 3 as a little-endian unsigned value, the layout ToByteArray uses for the
    /// first field. For ID 258 the bytes are 02 01 00 00, giving 2 + 1 * 256 = 258. IDs from 0 to
    /// 2147483647 come back unchanged.
    /// </summary>
    private Int64 IDFromGuid(Guid ID)
    {
      return (Int64)(ID.ToByteArray()[0] + ID.ToByteArray()[1] * 0x100 + ID.ToByteArray()[2] * 0x10000 + ID.ToByteArray()[3] * 0x1000000);
    }

    private Int64 IDFromStrGuid(string ID)
    {
      // Any string not 36 characters long, the length of a Guid in its default format, gives 0
      // without parsing.
      if (Guid.NewGuid().ToString().Length != ID.Length)
      {
        return (Int64)0;
      }
      Guid guid = new Guid(ID);
      return IDFromGuid(guid);
    }

    /// <summary>
    /// Unrecognised flags get the same code as OrderDAY.
    /// </summary>
    private uint GetOrderTIF(TORLAFENOrderTIF tif)
    {
      switch (tif)
      {
        case TORLAFENOrderTIF.OrderFOK: return 6;
        case TORLAFENOrderTIF.OrderDAY: return 1;
        case TORLAFENOrderTIF.OrderGTC: return 2;
        case TORLAFENOrderTIF.OrderGTD: return 3;
        default: return 1;
      }
    }

    /// <summary>
    /// Unrecognised order types map to 0.
    /// </summary>
    private uint GetOrderType(TORLAFENOrderType otype)
    {
      switch (otype)
      {
        case TORLAFENOrderType.MarketOrder: return 1;
        case TORLAFENOrderType.StopOrder: return 3;
        case TORLAFENOrderType.LimitOrder: return 2;
        case TORLAFENOrderType.StopLimitOrder: return 4;
        default: return 0;
      }
    }

    /// <summary>
    /// Valid only when an account name is given and matches a known account.
    /// </summary>
    private Boolean IsValidOrderParams(TORLAFENOrderParams OrderParams)
    {
      Boolean bRes = false;
      if (OrderParams.m_AddParams.m_Account != null)
      {
        bRes = m_AccountsNameToIds.ContainsKey(OrderParams.m_AddParams.m_Account);
      }
      return bRes;
    }

    private void SendRejectStatusAndRemoveOrder(Int64 IntOrderID)
    {
      // The status is built before the order leaves ActiveOrderParams, because GetSentOrderByIntID
      // reads the saved parameters from it.
      OrderStatus order = GetSentOrderByIntID(IntOrderID);
      OnNewOrderState(order, TORLAFENOrderState.OrderRejected, TORLAFENOrderState.OrderUnknown, "The Account field contains an unsupported value in Strategy Properties - Auto Trading - Select Broker Plug-in - Settings ...");
      ActiveOrderParams.Remove(IntOrderID);
    }

    private void SendSentStatus(Int64 IntOrderID)
    {
      OrderStatus order = GetSentOrderByIntID(IntOrderID);
      OnNewOrderState(order, TORLAFENOrderState.OrderSent, TORLAFENOrderState.OrderUnknown, "");
    }

    private void SendWorkingStatus(Int64 IntOrderID)
    {
      OrderStatus order = GetSentOrderByIntID(IntOrderID);
      OnNewOrderState(order, TORLAFENOrderState.OrderWorking, TORLAFENOrderState.OrderUnknown, "");
    }

    /// <summary>
    /// Uses only the last metadata entry. An already known contract keeps its stored instrument,
    /// but the symbol is resolved again from the new metadata.
    /// </summary>
    private void RefreshContractData(OrderStatus o)
    {
      if(0 < o.contract_metadata.Count)
      {
        ContractMetadata metadata = o.contract_metadata[o.contract_metadata.Count - 1];
        InstrumentData instrument = new InstrumentData();
        instrument.Metadata = metadata;
        Log("ADD CONTR ON ORDER ID= " + metadata.contract_id + " SYMBOL= " + metadata.contract_symbol);
        if(!m_Instruments.ContainsKey(metadata.contract_id))
        {
          m_Instruments[metadata.contract_id] = instrument;
        }
        string MCSymbolName = GetMCContrName(metadata.contract_symbol);
        OnResolveSymbolName(MCSymbolName, instrument.Metadata.contract_id, instrument.Metadata.is_most_active);
      }
    }

    /// <summary>
    /// After login, forgets the last state of orders still marked in process, so the next status
    /// for each is raised even if it matches what was sent earlier, then clears the set and
    /// refreshes the account list.
    /// </summary>
    private void CheckNotProcOrders()
    {
      if (bLoginCompleted && 0 < InProcOrderIDs.Count)
      {
        foreach (Int64 OrdID in InProcOrderIDs.Keys)
        {
          LastOrderStates.Remove(OrdID);
          Log("!!!WAIT ORDER ID= " + OrdID);
        }
        InProcOrderIDs.Clear();
        UpdateAccountList(false);
      }
    }

    /// <summary>
    /// Adds the ID to its compound group without duplicates, then points every member's m_OCOOrders
    /// entry at that one shared list, so each member sees the whole group.
    /// </summary>
    private void CheckNewCompondOrder(Int64 IntID, string compound_id)
    {
      List<long> CompendList = new List<long>();
      if (!m_CompoundOrders.ContainsKey(compound_id))
      {
        CompendList.Add(IntID);
        m_CompoundOrders[compound_id] = CompendList;
      }
      else if (!m_CompoundOrders[compound_id].Contains(IntID))
      {
        m_CompoundOrders[compound_id].Add(IntID);
      }
      if (m_CompoundOrders.ContainsKey(compound_id))
      {
        CompendList = m_CompoundOrders[compound_id];

        foreach (int OrdID in CompendList)
        {
          m_OCOOrders[OrdID] = CompendList;
        }
      }
    }

    /// <summary>
    /// True only when a state is stored and the state, filled, average price, total quantity and
    /// both prices all match. An order with no stored state always counts as changed.
    /// </summary>
    private Boolean IsNoChangesState(Int64 ID, ref TORLAFENOrderStateEvent StateEvent)
    {
      Boolean bRes = false;
      if (LastOrderStates.ContainsKey(ID))
      {
        TORLAFENOrderStateEvent LastState = (TORLAFENOrderStateEvent)LastOrderStates[StateEvent.m_BaseData.m_IntOrderID];
        bRes = LastState.m_OrderState == StateEvent.m_OrderState
                && LastState.m_BaseData.m_FilledQuantity == StateEvent.m_BaseData.m_FilledQuantity
                      && LastState.m_BaseData.m_AvgPrice == StateEvent.m_BaseData.m_AvgPrice
                         && LastState.m_BaseData.m_TotalQuantity == StateEvent.m_BaseData.m_TotalQuantity
                            && LastState.m_BaseData.m_Price == StateEvent.m_BaseData.m_Price
                                && LastState.m_BaseData.m_Price2 == StateEvent.m_BaseData.m_Price2;
      }
      return bRes;
    }

    /// <summary>
    /// Returns false when no state is stored for the ID.
    /// </summary>
    private Boolean IsNewOrderState(int ID, ref TORLAFENOrderState State)
    {
      Boolean bRes = false;
      if (LastOrderStates.ContainsKey(ID))
      {
        bRes = (((TORLAFENOrderStateEvent)LastOrderStates[ID]).m_OrderState != State);
      }
      return bRes;
    }

    /// <summary>
    /// Replaces the stored state's base data with the fill's data and marks it Completed once
    /// filled reaches total, keeping the previous state as old. A fill of 5 on a total of 5
    /// completes it. Returns false when nothing is stored.
    /// </summary>
    private Boolean UpdateOrderState(Int64 ID, ref TORLAFENOrderFilledEvent FilledEvent)
    {
      Boolean bRes = false;
      if (LastOrderStates.ContainsKey(ID))
      {
        TORLAFENOrderStateEvent LastState = (TORLAFENOrderStateEvent)LastOrderStates[ID];
        LastState.m_BaseData = FilledEvent.m_BaseData;
        if (LastState.m_BaseData.m_FilledQuantity >= LastState.m_BaseData.m_TotalQuantity)
        {
          LastState.m_OldOrderState = LastState.m_OrderState;
          LastState.m_OrderState = TORLAFENOrderState.OrderCompleted;
        }
        LastOrderStates[ID] = LastState;
        bRes = true;

      }
      return bRes;
    }

    /// <summary>
    /// Rejected, expired, cancelled and filled are terminal; every other status, including values
    /// not listed, counts as working.
    /// </summary>
    private bool IsInWorkingState(OrderStatus o)
    {
      switch ((shared_1.OrderStatus.Status)o.status)
      {
        case shared_1.OrderStatus.Status.REJECTED:
        case shared_1.OrderStatus.Status.EXPIRED:
        case shared_1.OrderStatus.Status.CANCELLED:
        case shared_1.OrderStatus.Status.FILLED:
          return false;
      }

      return true;
    }

    /// <summary>
    /// Only WORKING statuses move the time forward, and it only grows, so an older status arriving
    /// late leaves it unchanged.
    /// </summary>
    private void UpdateLastOrderStateTime(OrderStatus o)
    {
      if (shared_1.OrderStatus.Status.WORKING == (shared_1.OrderStatus.Status)o.status)
      {
        DateTime StatusTime = m_BaseTime.AddMilliseconds(o.status_utc_time);
        if (StatusTime > m_LastOrderStateTime)
        {
          m_LastOrderStateTime = StatusTime;
        }
      }
    }

    /// <summary>
    /// Pending cancel and modify still map to Working, and in-transit and suspended map to Sent.
    /// Any status not listed maps to OrderUnknown.
    /// </summary>
    private TORLAFENOrderState GetOrderState(OrderStatus ordStatus, bool InWorking)
    {
      switch ((shared_1.OrderStatus.Status)ordStatus.status)
      {
        case shared_1.OrderStatus.Status.CANCELLED: return TORLAFENOrderState.OrderCancelled;
        case shared_1.OrderStatus.Status.ACTIVEAT: return TORLAFENOrderState.OrderWorking;
        case shared_1.OrderStatus.Status.REJECTED: return TORLAFENOrderState.OrderRejected;
        case shared_1.OrderStatus.Status.EXPIRED: return TORLAFENOrderState.OrderRejected;
        case shared_1.OrderStatus.Status.FILLED: return TORLAFENOrderState.OrderCompleted;

        case shared_1.OrderStatus.Status.WORKING: return TORLAFENOrderState.OrderWorking;
        case shared_1.OrderStatus.Status.IN_CANCEL: return TORLAFENOrderState.OrderWorking; // unfinished
        case shared_1.OrderStatus.Status.IN_MODIFY: return TORLAFENOrderState.OrderWorking; // unfinished

        case shared_1.OrderStatus.Status.IN_TRANSIT: return TORLAFENOrderState.OrderSent; // unfinished
        case shared_1.OrderStatus.Status.SUSPENDED: return TORLAFENOrderState.OrderSent; // unfinished (should be some kind of ON_HOLD state, but in ITS API it wasn't exist)
      }

      return TORLAFENOrderState.OrderUnknown;
    }

    /// <summary>
    /// Null or empty gives 0. Text that does not parse as a 32-bit integer, including out-of-range
    /// numbers, gives its string hash.
    /// </summary>
    private Int32 GetIDByString(string sID)
    {
      Int32 iRetVal = 0;
      try
      {
        if (null == sID || 0 == sID.Length)
        {
          return 0;
        }
        iRetVal = Int32.Parse(sID);
      }
      catch(Exception) // ID is chain_order_id (OCO?)
      {
        iRetVal = sID.GetHashCode();
      }
      return iRetVal;
    }

    private Int32 GetBrokerOrderID(OrderStatus o)
    {
      return GetIDByString(o.order_id);
    }

    // return 0 if order isn't compound 
    private Int32 GetOCOID(OrderStatus o)
    {
      // Returns a group ID only when a compound structure exists and its id differs from both the
      // order id and the chain id.
      if (null != o.compound_order_structure && o.order_id != o.compound_order_structure.cl_compound_id && o.chain_order_id != o.compound_order_structure.cl_compound_id)
      {
        return GetIDByString(o.compound_order_structure.cl_compound_id);
      }
      return 0;
    }

    private String GetOrderContract(OrderStatus o)
    {
      String Contract = getFullSymbolNameByContractId(o.order.contract_id);
      return GetMCContrName(Contract);
    }

    /// <summary>
    /// Gives an empty name for an account id that is not known.
    /// </summary>
    private String GetOrderAccount(OrderStatus o)
    {
      string Acc = "";
      if (m_AccountsIdToNames.ContainsKey(o.account_id))
      {
        Acc = m_AccountsIdToNames[o.account_id];
      }
      return Acc;
    }

    /// <summary>
    /// Any type other than MKT, STP, LMT and STL falls back to MarketOrder.
    /// </summary>
    private TORLAFENOrderType GetOrderIntType(WebAPI_1.Order.OrderType Type)
    {
      switch (Type)
      {
        case WebAPI_1.Order.OrderType.MKT: return TORLAFENOrderType.MarketOrder;
        case WebAPI_1.Order.OrderType.STP: return TORLAFENOrderType.StopOrder;
        case WebAPI_1.Order.OrderType.LMT: return TORLAFENOrderType.LimitOrder;
        case WebAPI_1.Order.OrderType.STL: return TORLAFENOrderType.StopLimitOrder;
      }
      return TORLAFENOrderType.MarketOrder;
    }
  }
}
