/*
 * Tracks market-data, time-bar and account subscriptions against the session manager and keeps a
 * set of Hashtables that map requested contract names to resolved instruments. Requests go out
 * through NewInstrument, NewMinuteRTInstrument or RequestContracts, and a symbol waiting for
 * resolution stays in ReqInfoContrs. Each public MD callback hands its work to a private handler
 * through m_Events.Invoke. Those handlers fill m_Instruments and ReqContrsToInstruments.
 * GetContractByString succeeds only after that has happened, so Subscribe, Unsubscribe and
 * GetCurPrices depend on the callbacks arriving first. Subscription keys are counted per full
 * symbol in ReqFullNamesToRTContrs, and Unsubscribe sends an instrument unsubscription only when
 * the last key for that symbol is gone.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.Reflection;
using SampleWebApp;
using WebAppClient;

namespace BRILEREX
{
    public sealed partial class BRILEREXClass : ITS_APIInterface, SampleWebApp.IConnectionProvider, SampleWebApp.IMarketDataListenerInterface, SampleWebApp.ITradingConsumerInterface, SampleWebApp.ISessionInfoConsumerInterface, SampleWebApp.IHistoricalDataConsumerInterface
    {
        /// <summary>
        /// One trading subscription request covers orders, positions and collateral. If any of the
        /// three scopes is already recorded, the method returns without sending a second request.
        /// </summary>
        private void SubscribeAccounts()
        {
            if (m_RequestedTradingSubscriptions.ContainsKey(WebAPI_1.TradeSubscription.SubscriptionScope.ORDERS)
               || m_RequestedTradingSubscriptions.ContainsKey(WebAPI_1.TradeSubscription.SubscriptionScope.POSITIONS)
               || m_RequestedTradingSubscriptions.ContainsKey(WebAPI_1.TradeSubscription.SubscriptionScope.COLLATERAL))
                return;

            uint requestId = WebAppClient.SessionManager.GetManager().RequestTradingSubscription();

            // All three scopes store the same request id, so the guard above matches on whichever
            // scope it checks first.
            m_RequestedTradingSubscriptions[WebAPI_1.TradeSubscription.SubscriptionScope.ORDERS] = requestId;
            m_RequestedTradingSubscriptions[WebAPI_1.TradeSubscription.SubscriptionScope.POSITIONS] = requestId;
            m_RequestedTradingSubscriptions[WebAPI_1.TradeSubscription.SubscriptionScope.COLLATERAL] = requestId;
        }

        private void UnsubscribeAccounts()
        {
        }
        public void UpdateCurrencyRates()
        {
            // Before login completes, this method does nothing.
            if (bLoginCompleted == true)
            {
                WebAppClient.SessionManager.GetManager().RequestCurrencyRates();
            }
        }

        /// <summary>
        /// Scans the balance rows in a straight line. A null report or a null balance list gives
        /// false, as does an account with no row.
        /// </summary>
        private bool IsAccountInBalanceReport( WebAPI_1.LastStatementBalancesReport report, int  AID )
        {
            bool bFinded = false;
            if (report != null)
            {
                if (report.balance != null)
                {
                    foreach (WebAPI_1.Balance balance in report.balance)
                    {
                        if (balance.account_id == AID)
                        {
                            bFinded = true;
                            break;
                        }
                    }
                }
                return bFinded;
            }
            return false;
        }
        

        /// <summary>
        /// Converts and sums every row for the account. For example, rows of 100 at rate 1.0 and 50
        /// at rate 2.0 give 200. A null report or a null balance list is logged and gives 0, and an
        /// account with no rows also gives 0.
        /// </summary>
        private double GetAccountUSDBalance(  WebAPI_1.LastStatementBalancesReport report, int AID )
        {
			double amount = 0.0;
            if (report == null)
			{
                Log("!!!GetAccountUSDBalance !report");
                return 0.0;
            }
            if (report.balance == null)
            { 
                Log("!!!GetAccountUSDBalance !report.balance");
                return 0.0;
            }
				
			foreach (WebAPI_1.Balance balance in report.balance)
			{
				if (balance.account_id == AID)
				{
                    if (true == IsNeedLogAccountRTEvents())
                    { 
                        Log("SUMGetAccountUSDBalance currency= " + balance.currency + " balance= " + balance.balance + " AID= " + AID);
                    }
					// An account can have one row per currency, so the amounts are added together
					// rather than overwritten.
					amount += GetCurrencyRate(balance.currency)*balance.balance;
                    if (true == IsNeedLogAccountRTEvents())
                    { 
                        Log("SUMGetAccountUSDBalance AccountCash= " + amount );
                    }
                }
            }
            return amount;
        }


        /// <summary>
        /// Uses the last statement balances stored in m_TradingData, so the result is only as
        /// current as the last report received.
        /// </summary>
        private double GetAccountUSDBalance( int AID )
        {
            double amount = GetAccountUSDBalance( m_TradingData.LastStatementBalanceInfo, AID );
            return amount;
        }

        public void UpdateAccountBalances()
        {
            // Before login, no request is sent.
            if (!bLoginCompleted)
                return;
            WebAppClient.SessionManager.GetManager().RequestStatementBalances();
        }

        /// <summary>
        /// Returns 1 only when NewInstrument or NewMinuteRTInstrument reports that it issued a
        /// request. Contracts marked incorrect or expired return 0 without any request.
        /// </summary>
        public int Subscribe(TORLAFENDataInfo SubscrInfo)
        {
            int nRes = 0;
            Log("----> Subscribe " + SubscrInfo.m_Contract + " SubscrType= "  + SubscrInfo.m_SubscrType );

            if (IsNoRTContract(SubscrInfo.m_Contract) == true)
            {
                return 0;
            }
            bool bDepth = (TORLAFENSubscrType.SubscrType_DOM == SubscrInfo.m_SubscrType );
            // The contract is recorded in DOMContr before NewInstrument runs, because
            // NewInstrument reads DOMContr to choose the depth level.
            if (bDepth == true)
            {
                Log("New DOM " + SubscrInfo.m_Contract);
                DOMContr[SubscrInfo.m_Contract] = SubscrInfo.m_Contract;
            }
            bool bNeedSubscribe = NeedSubscribeContrs.ContainsKey( SubscrInfo.m_Contract );
            InstrumentData Instrument = null;

            // This branch runs only when the contract is already resolved and is not flagged in
            // NeedSubscribeContrs. In that case the subscription key is registered and the
            // contract data is sent straight away.
            if ((bNeedSubscribe == false) && (1 == GetContractByString(SubscrInfo.m_Contract, ref Instrument)))
            {
                AddSubscrKey(GetSubscrKey(SubscrInfo), SubscrInfo.m_Contract, Instrument.Metadata.contract_symbol);

                TORLAFENContractData ContrData = new TORLAFENContractData();
                if (GetContrData(ref Instrument, SubscrInfo.m_Contract, ref ContrData))
                {
                    ae(ContrData);
                }
                // For a request without depth, bDepth still becomes true when any other contract
                // name mapped to the same full symbol has a depth subscription.
                if ((false == bDepth) && ReqFullNamesToContrs.ContainsKey(Instrument.Metadata.contract_symbol))
                {
                    WebAPI_1.ContractMetadata contr_meta_data = Instrument.Metadata;
                    Hashtable contrs = GetContractName(ref contr_meta_data);
                    foreach (string kos in contrs.Values)
                    {
                        if (DOMContr.ContainsKey(kos))
                        {
                            bDepth = true;
                            break;
                        }
                    }
                }
                if (true == bDepth)
                {
                    Log("SubscribeDOM " + SubscrInfo.m_Contract);
                }
                Log("DataSubscriptionLevel bDepth= " + bDepth);
            }
            // The NeedSubscribeContrs flag is used up once per call, whichever branch ran.
            NeedSubscribeContrs.Remove(SubscrInfo.m_Contract);
            Log("NewInstrument " + SubscrInfo.m_Contract + " bNeedSubscribe= " + bNeedSubscribe);

			if (TORLAFENSubscrType.SubscrType_Minute == SubscrInfo.m_SubscrType)
			{
                // A placeholder of 0 keeps the minute request on record even when the instrument
                // is not resolved yet. _MDInstrumentSubscribed checks MinRTContr and starts the
                // time bars later. The value must be a uint because Unsubscribe unboxes it with a
                // (uint) cast, and a boxed int would throw there.
                MinRTContr[SubscrInfo.m_Contract] = (uint)0;
                if (Instrument != null)
                {
                    MinRTContr[SubscrInfo.m_Contract] = Instrument.Metadata.contract_id;
                    if (true == NewMinuteRTInstrument(Instrument.Metadata.contract_id, SubscrInfo.m_Contract))
                    {
                        nRes = 1;
                    }
                }
			}
            else if (true == NewInstrument(SubscrInfo.m_Contract))
            {
               nRes = 1;
            }
            return nRes;
        }

        /// <summary>
        /// Returns 1 once the removal stage is reached, even if no unsubscription was sent. It
        /// returns 0 when the contract is not resolved. Minute subscriptions are dropped before
        /// that resolution check, so they are cleaned up either way.
        /// </summary>
        public int Unsubscribe(TORLAFENDataInfo SubscrInfo)
        {
        int nRes = 0;
 	        Log("---->> UnSubscribe " + SubscrInfo.m_Contract + " Type= " + SubscrInfo.m_SubscrType);
            if (TORLAFENSubscrType.SubscrType_DOM == SubscrInfo.m_SubscrType)
            {
            Log("Unsubscribe DOM " + SubscrInfo.m_Contract);
            }

            // The key has the same format that Subscribe passed to AddSubscrKey, which lets the
            // removal below find the entry.
            string ContrKey = GetSubscrKey(SubscrInfo);
            if (TORLAFENSubscrType.SubscrType_Minute == SubscrInfo.m_SubscrType)
			{
                try
				{
					if (MinRTContr.ContainsKey(SubscrInfo.m_Contract))
					{
						uint ContrID = (uint)MinRTContr[SubscrInfo.m_Contract];
                        // The DROP request reuses the request id saved by NewMinuteRTInstrument
                        // and the same bar parameters, with units_number set to 0.
                        if (m_ContrIDToReqIDRTMinSymbols.ContainsKey(ContrID) == true)
                        { 
                            uint ReqID = m_ContrIDToReqIDRTMinSymbols[ContrID];
                            WebAPI_1.TimeBarParameters tbParams = new WebAPI_1.TimeBarParameters();
                            tbParams.bar_unit = 8;
                            tbParams.units_number = 0;
                            tbParams.contract_id = ContrID;
                            tbParams.use_settlements = false;
                            WebAppClient.SessionManager.GetManager().RequestTimeBars(tbParams, WebAPI_1.TimeBarRequest.RequestType.DROP, ReqID);
                        }
						MinRTContr.Remove(SubscrInfo.m_Contract);
					}
				}
				catch (Exception Ex)
				{
					Log("Unsubscribe RequestTimeBars DROP exception " + Ex);
				}
			}

            InstrumentData Instrument = null;
			if (1 != GetContractByString(SubscrInfo.m_Contract, ref Instrument))
			{
                return 0;
			}

			if (TORLAFENSubscrType.SubscrType_DOM == SubscrInfo.m_SubscrType)
			{
                // Only the cached depth prices are dropped for a DOM request. The instrument
                // subscription itself is kept.
                CurDOMPrices.Remove((int)Instrument.Metadata.contract_id);
			}

            // bNeedRemReq becomes true when the last subscription key for the full symbol is
            // removed, or when no key set existed for it.
            bool bNeedRemReq = false;
			try
			{
                if (ReqFullNamesToRTContrs.ContainsKey(Instrument.Metadata.contract_symbol))
				{
                    ((Hashtable)ReqFullNamesToRTContrs[Instrument.Metadata.contract_symbol]).Remove(ContrKey);
                if (((Hashtable)ReqFullNamesToRTContrs[Instrument.Metadata.contract_symbol]).Count == 0)
                {
                        ReqFullNamesToRTContrs.Remove(Instrument.Metadata.contract_symbol);
                        bNeedRemReq = true;
					}
				}
				else 
				{
                bNeedRemReq = true;
				}
			}
			catch (Exception Ex)
			{
                Log("Unsubscribe del info exception " + Ex);
			}
			try
			{
                string ContrName = GetMCContrName(Instrument.Metadata.contract_symbol);

                if (TORLAFENSubscrType.SubscrType_DOM != SubscrInfo.m_SubscrType)
				{
                    // The instrument stays subscribed while PosContr holds its full symbol, even
                    // after every subscription key is gone.
                    if (true == bNeedRemReq && false == PosContr.ContainsKey(Instrument.Metadata.contract_symbol))
                    { 
                        m_SubscribedSymbols.Remove(Instrument.Metadata.contract_id);
                        Log("Unsubscribe> " + Instrument.Metadata.contract_symbol);
                        WebAppClient.SessionManager.GetManager().RequestInstrumentUnSubscription(Instrument.Metadata.contract_symbol);
                        Log("Unsubscribe< " + Instrument.Metadata.contract_symbol);
                        // Removing the name from ReqContrsToInstruments makes GetContractByString
                        // fail for this contract until it is resolved again.
                        ReqContrsToInstruments.Remove(ContrName);
                        CurPrices.Remove((int)Instrument.Metadata.contract_id);
                    }
				}
				nRes = 1;
			}
			catch (Exception Ex)
			{
                Log("Unsubscribe UnSubscription exception " + Ex);
			}

            Log("----> UnSubscribeEND " + SubscrInfo.m_Contract + " Type= " + SubscrInfo.m_SubscrType);
            return nRes;
        }

        /// <summary>
        /// Returns 1 and a two-entry array when a cached quote exists. Entry 0 is a status
        /// snapshot, with m_RTTick false and type Status. Entry 1 is the same quote as a tick, with
        /// m_RTTick true and type Tick. Both carry the current UTC time.
        /// </summary>
        public int GetCurPrices(string strContract, ref OECRTDataArr RTData)
        {
            int nRes = 0;
            InstrumentData Instrument = null;
            if (1 != GetContractByString(strContract, ref Instrument))
            {
                return 0;
            }
            if (true == CurPrices.ContainsKey((int)Instrument.Metadata.contract_id) &&
                CreateRTArr(2, ref RTData))
            {
                // OECRTData is a struct, so the cast unboxes a copy. The field changes below do
                // not alter the entry in CurPrices.
                OECRTData oPrice = (OECRTData)CurPrices[(int)Instrument.Metadata.contract_id];
                oPrice.m_LastTimeLocal = oPrice.m_LastTime = DateTime.UtcNow;
                oPrice.m_RTTick = false;
                oPrice.m_Interval = 0;
                oPrice.m_SubscrType = (int)TORLAFENSubscrType.SubscrType_Status;
                InitRTTick(ref RTData, ref oPrice, 0);
                oPrice.m_RTTick = true;
                oPrice.m_Interval = 0;
                oPrice.m_SubscrType = (int)TORLAFENSubscrType.SubscrType_Tick;
                InitRTTick(ref RTData, ref oPrice, 1);
                nRes = 1;
            }
            return nRes;
        }

        public int SendCurrentPrices()
        {
            return 1;
        }

        private bool NewInstrument(string strSymbol)
		{
			// An empty symbol is rejected without a request.
			if("" == strSymbol)
				return false;
			Log("NewInstrument strSymbol= " + strSymbol);

            bool bResult = false;

			try
			{
				// The symbol stays in ReqInfoContrs until a resolution callback removes it. This
				// lets TryResolve issue it again.
				ReqInfoContrs[strSymbol] = strSymbol;

                // The depth level is requested only for symbols that Subscribe has put in
                // DOMContr. All other symbols get trades, best bid/ask and volumes.
                WebAPI_1.MarketDataSubscription.Level level = DOMContr.ContainsKey(strSymbol) ? WebAPI_1.MarketDataSubscription.Level.TRADES_BBA_DOM : WebAPI_1.MarketDataSubscription.Level.TRADES_BBA_VOLUMES;
                WebAppClient.SessionManager.GetManager().RequestInstrumentSubscription(strSymbol, level);

				System.Threading.Thread.Sleep(10);
                InstrumentData Instrument = null;
				// If the symbol is already resolved, the depth handler is started here. This does
				// not wait for a callback.
				if(DOMContr.ContainsKey(strSymbol) && 1 == GetContractByString(GetMCContrName(strSymbol), ref Instrument))
                {
                    Log("OnInstrDOM");
				    OnInstrDOM(Instrument, true);
				}
                bResult = true;
			}
			catch( Exception Ex )
			{
                Log("NewInstrument ex= " + Ex.Message);
				// Any exception during the request is treated as a lost connection, and the method
				// returns false.
				SendNeedReconnect();
			}
            return bResult;
        }

        private bool NewMinuteRTInstrument(uint contrId, string strSymbol)
		{
			if("" == strSymbol)
				return false;

            bool bResult = false;

            try
			{
                Log("SubscribeTimeBars Start");
                // These bar parameters are used again by Unsubscribe's DROP request.
                WebAPI_1.TimeBarParameters tbParams = new WebAPI_1.TimeBarParameters();
                tbParams.bar_unit = 8;
                tbParams.units_number = 1;
                tbParams.contract_id = contrId;
                tbParams.use_settlements = false;

                DateTime yesterday = DateTime.UtcNow;
                // The current UTC time is cut down to the whole minute. For example, 10:42:37.5
                // becomes 10:42:00. It is then sent as milliseconds since m_BaseTime.
                yesterday = new DateTime(yesterday.Year, yesterday.Month, yesterday.Day, yesterday.Hour, yesterday.Minute, 0);
                tbParams.from_utc_time = (long)((yesterday - m_BaseTime).TotalMilliseconds);
               
                // Key is the request id returned by RequestTimeBars, and Value is the contract id.
                KeyValuePair<uint,uint> keyValue = new KeyValuePair<uint, uint>(WebAppClient.SessionManager.GetManager().RequestTimeBars(tbParams, WebAPI_1.TimeBarRequest.RequestType.SUBSCRIBE, 0), tbParams.contract_id);

                Log("SubscribeTimeBars ContrID= " + tbParams.contract_id + " ReqID= " + keyValue.Key + " from= " + tbParams.from_utc_time);
                
                // The mapping is kept in both directions. Replies that carry a request id can be
                // matched to a contract, and Unsubscribe can find the request id from a contract
                // id.
                m_ContrIDToReqIDRTMinSymbols[keyValue.Value] = keyValue.Key;
                m_ReqIDToContrIDRTMinSymbols[keyValue.Key] = keyValue.Value;

                System.Threading.Thread.Sleep(10);
                bResult = true;
			}
			catch (Exception Ex)
			{
                Log("NewMinuteRTInstrument ex= " + Ex.Message);
				SendNeedReconnect();
			}
            return bResult;
        }

        /// <summary>
        /// PosContr is cleared first so that Unsubscribe's position guard does not keep any
        /// instrument subscribed.
        /// </summary>
        private void CancelRTSubscriptions()
        {
            PosContr.Clear();
		    // The loop works on a copy because Unsubscribe removes entries from
		    // ReqContrsToInstruments.
		    Hashtable contrsReq = (Hashtable)ReqContrsToInstruments.Clone();
		    foreach(string Contract in contrsReq.Keys)
		    {
                InstrumentData Instrument = null;
                if (1 == GetContractByString(Contract, ref Instrument))
				{
                    TORLAFENDataInfo unscrInfo = new TORLAFENDataInfo();
                    unscrInfo.m_Contract = GetMCContrName(Instrument.Metadata.contract_symbol);
				    // Each contract is unsubscribed twice. The DOM pass drops the depth cache and
				    // key, and the Status pass removes the status key and can send the instrument
				    // unsubscription.
				    unscrInfo.m_SubscrType = TORLAFENSubscrType.SubscrType_DOM;
				    Unsubscribe( unscrInfo );

				    unscrInfo.m_SubscrType = TORLAFENSubscrType.SubscrType_Status;
				    Unsubscribe( unscrInfo );
				}
		    }
            Log("ReqContrsToInstruments Size= " + ReqContrsToInstruments.Count);
	        ReqContrsToInstruments.Clear();
            Log("ReqContrsToInstruments Size22= " + ReqContrsToInstruments.Count);
        }

	    private void TryResolve()
	    {
			// Before login, pending symbols are left alone.
			if (!bLoginCompleted)
			   return;
			
			// The loop works on a copy because NewInstrument writes to ReqInfoContrs. The live
			// table is checked again so that a symbol removed during the loop is skipped.
			Hashtable contrsInfo = (Hashtable)ReqInfoContrs.Clone();
			foreach (string Contract in contrsInfo.Keys)
			{
			   if (ReqInfoContrs.ContainsKey(Contract))
			   {
				  NewInstrument(Contract);
			   }
			}
	    }

        public void MDInstrumentSubscribed(WebAPI_1.MarketDataSubscriptionStatus status)
        {
            // Each public MD callback in this class forwards to its private handler through
            // m_Events.Invoke.
            m_Events.Invoke(new MethodInvoker(() => { _MDInstrumentSubscribed( status ); }));
        }
        private void _MDInstrumentSubscribed(WebAPI_1.MarketDataSubscriptionStatus status)
        {
			try
			{
                Log("MDInstrumentSubscribed level= " + status.level + " status_code= " + status.status_code + " msg= " + status.text_message + " contr_id= " + status.contract_id);
                
                // Only contracts already stored by _MDInstrumentStaticInfo are handled. Others are
                // ignored.
                if (false == m_Instruments.ContainsKey(status.contract_id))
                { 
                    return;
                }
			
				// A cached quote from an earlier subscription is dropped so that stale prices are
				// not served.
				CurPrices.Remove((int)status.contract_id);
				m_SubscribedSymbols[status.contract_id] = status.contract_id;

                InstrumentData Instrument = m_Instruments[status.contract_id];
				string ContrName = GetMCSymbolName(ref Instrument);

				ReqContrsToFullNames[ContrName] = Instrument.Metadata.contract_symbol;
				// This mapping is what makes GetContractByString succeed for the resolved contract
				// name.
				ReqContrsToInstruments[ContrName] = Instrument;
                Log("MDInstrumentSubscribed Symbl= " + ContrName + " contract_id= " + status.contract_id + " tick_size= " + Instrument.Metadata.tick_size + " tick_value= " + Instrument.Metadata.tick_value + " contract_symbol= " + Instrument.Metadata.contract_symbol + " correct_price_scale= " +  Instrument.Metadata.correct_price_scale + " display_price_scale= " + Instrument.Metadata.display_price_scale + " position_tracking= " + Instrument.Metadata.position_tracking + " speculation_type_required= " + Instrument.Metadata.speculation_type_required);
				OnInstrumentResolved(Instrument.Metadata.contract_symbol);

				AddSubscrKey(GetStatusSubscrKey(ContrName, TORLAFENSubscrType.SubscrType_Status), ContrName, Instrument.Metadata.contract_symbol);
                // A DOM key is added only when the reported level equals 4.
                if (4 == status.level)
				{
                    AddSubscrKey(GetStatusSubscrKey(ContrName, TORLAFENSubscrType.SubscrType_DOM), ContrName, Instrument.Metadata.contract_symbol);
				}
				TORLAFENContractData ContrData = new TORLAFENContractData();
				if (GetContrData(ref Instrument, ContrName, ref ContrData))
				{
					IncorrectContrs.Remove(ContrName);

					string FullName = Instrument.Metadata.contract_symbol;
					if (FullName != Instrument.Metadata.contract_symbol)
					{
						AddExpiredContr(ContrName, FullName);
					}
					ae(ContrData);
					aj(ContrName, FullName, true);

					// A minute request made before resolution has its placeholder 0 in MinRTContr.
					// Here the time bars are started and the real contract id replaces the
					// placeholder.
					if (MinRTContr.ContainsKey(ContrName))
					{
                        AddSubscrKey(GetMinRTSubscrKey(ContrName), ContrName, FullName);
                        NewMinuteRTInstrument(Instrument.Metadata.contract_id, ContrName);
						MinRTContr[ContrName] = Instrument.Metadata.contract_id;
                    }
				}
			}
			catch (Exception)
			{
			}
        }     
     
        public void MDResolvedSymbol(string requestedSymbol)
        {
            m_Events.Invoke(new MethodInvoker(() => { _MDResolvedSymbol(requestedSymbol); }));
        }  

        private void _MDResolvedSymbol(string requestedSymbol)
        {        
            OnInstrumentResolved(requestedSymbol);
        }
        
        public void MDInstrumentStaticInfo(string requestedSymbol, WebAPI_1.SymbolResolutionReport report)
        {
            m_Events.Invoke(new MethodInvoker(() => { _MDInstrumentStaticInfo(requestedSymbol,report); }));
        }

        private void _MDInstrumentStaticInfo(string requestedSymbol, WebAPI_1.SymbolResolutionReport report)
        {
            try
            {
                Log("StaticInfo " + requestedSymbol);
                if (report.contract_metadata != null)
                {
					Log("StaticInfo CONTR_ID= " + report.contract_metadata.contract_id);
				}
				WebAPI_1.ContractMetadata ContractMetadata = report.contract_metadata;
				InstrumentData Instrument = new InstrumentData();
				Instrument.Metadata = report.contract_metadata;

				// When several reports arrive for the same contract id, only the first is stored.
				if (false == m_Instruments.ContainsKey(Instrument.Metadata.contract_id))
				{
					m_Instruments[Instrument.Metadata.contract_id] = Instrument;
				}

                // A mismatch counts as an incorrect symbol only when the requested name is longer
                // than one character and ends with a digit. For example, a request for "ABC1" that
                // resolves to a different contract name is marked incorrect, while a mismatch for
                // "ABC" is ignored.
                if (GetMCContrName(ContractMetadata.contract_symbol) != GetMCContrName(requestedSymbol))
                {
					if (requestedSymbol.Length > 1 && char.IsDigit(requestedSymbol[requestedSymbol.Length - 1]))
					{
						Log("!!!!!!StaticInfo meta_symbol" + ContractMetadata.contract_symbol + " req_symbol= " + requestedSymbol);
						IncorrectContrs[requestedSymbol] = requestedSymbol;
						// Removing the symbol from ReqInfoContrs stops TryResolve from requesting
						// it again.
						ReqInfoContrs.Remove(requestedSymbol);
						OnIncorrectSymbol(requestedSymbol, ContractMetadata.contract_symbol);
					}
                }
                else
                {
					string ContractName = GetMCContrName(requestedSymbol);
					string FullContractName = Instrument.Metadata.contract_symbol;

					OnResolveSymbolName(ContractName, Instrument.Metadata.contract_id, Instrument.Metadata.is_most_active);                    
					// The fallback below runs when the contract name is not yet mapped. It adds
					// the mapping without overwriting an existing one and then sends the contract
					// data itself.
					if (false == SendContractData(requestedSymbol))
					{
                        TORLAFENContractData ContrData = new TORLAFENContractData();
						if (GetContrData(ref Instrument, ContractName, ref ContrData))
						{
							if (false == ReqContrsToInstruments.ContainsKey(ContractName))
							{
								ReqContrsToFullNames[ContractName] = FullContractName;
								ReqContrsToInstruments[ContractName] = Instrument;
							}

                            Log("!!!OnContractDataSTATIC_INFO Symbol= " + ContractName);
							Log("STATIC_INFO Symbl= " + ContractName + " contract_id= " + Instrument.Metadata.contract_id + " tick_size= " + Instrument.Metadata.tick_size + " tick_value= " + Instrument.Metadata.tick_value + " contract_symbol= " + FullContractName + " correct_price_scale= " + Instrument.Metadata.correct_price_scale + " display_price_scale= " + Instrument.Metadata.display_price_scale + " position_tracking= " + Instrument.Metadata.position_tracking + " speculation_type_required= " + Instrument.Metadata.speculation_type_required);
                            ae(ContrData);
							aj(ContractName, FullContractName, true);
                            Log("!!!OnContractDataSTATIC_INFO Symbol= " + ContractName + " SymbolFullName= " + FullContractName);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void MDNotFoundSymbol(string requestedSymbol)
        {
            m_Events.Invoke(new MethodInvoker(() => { _MDNotFoundSymbol(requestedSymbol); }));
        }

        private void _MDNotFoundSymbol(string requestedSymbol)
        {
            Log("MDNotFoundSymbol " + requestedSymbol);
            ReqInfoContrs.Remove(requestedSymbol);
            // The requested name is used as both the contract name and the full name.
            OnIncorrectSymbol(requestedSymbol, requestedSymbol);
        }

        public void MDUnresolvedSymbol(string requestedSymbol, WebAPI_1.InformationReport report)
        {
            m_Events.Invoke(new MethodInvoker(() => { _MDUnresolvedSymbol(requestedSymbol, report); }));
        }
        private void _MDUnresolvedSymbol(string requestedSymbol, WebAPI_1.InformationReport report)
        {
            try
            {
                // Symbols are marked incorrect only when the report is null. A report that is
                // present is just logged.
                if (report != null)
                {
                    Log("report: msg= " + report.text_message + ", status_code= " + report.status_code);
                }
                else
                {
                    Log("report: null");
					uint contractId = 0;
					// If the symbol does not parse as a number, contractId stays 0, and the prefix
					// search below runs unless an instrument with id 0 is stored.
					uint.TryParse(requestedSymbol, out contractId);
					if (m_Instruments.ContainsKey(contractId))
					{
                        InstrumentData Instrument = m_Instruments[contractId];
                        string ContractName = Instrument.Metadata.contract_symbol;
                        IncorrectContrs[ContractName] = ContractName;
                        ReqInfoContrs.Remove(ContractName);
                        OnIncorrectSymbol(ContractName, ContractName);

                        string MCContrName = GetMCContrName(ContractName);
                        IncorrectContrs[MCContrName] = MCContrName;
                        ReqInfoContrs.Remove(MCContrName);
                        OnIncorrectSymbol(MCContrName, ContractName);
                    }
                    else
                    {
						// Every stored instrument whose full symbol starts with the requested text
						// is marked incorrect. For example, "AB" matches both "ABC" and "ABD".
						// Both the full name and the MC name of each match are marked.
						foreach (uint ContractId in m_Instruments.Keys)
						{
							InstrumentData Instrument = m_Instruments[ContractId];
                            string ContractName = Instrument.Metadata.contract_symbol;
							if (ContractName.StartsWith(requestedSymbol))
							{
								IncorrectContrs[ContractName] = ContractName;
								ReqInfoContrs.Remove(ContractName);
								OnIncorrectSymbol(ContractName, ContractName);

								string MCContrName = GetMCContrName(ContractName);
								IncorrectContrs[MCContrName] = MCContrName;
								ReqInfoContrs.Remove(MCContrName);
								OnIncorrectSymbol(MCContrName, ContractName);
							}
						}
					}
				}
			}
            catch (Exception)
			{
			}
        }     

        private void OnInstrumentResolved(string Symbl)
        {
			// When the root is non-empty, every pending request whose name starts with that root,
			// or with the root behind either stock prefix, is dropped as answered. The loop runs
			// over a copy because entries are removed from ReqInfoContrs.
			string Root = GetRootByName(Symbl);
			if (Root.Length > 0)
			{
				Hashtable InfoContrs = (Hashtable)ReqInfoContrs.Clone();
				foreach (string Contract in InfoContrs.Keys)
				{
					if (true == Contract.StartsWith(Root) || true == Contract.StartsWith(NAME_PREFIX_STOCK + Root) || true == Contract.StartsWith(NAME_PREFIX_STOCK_RU + Root))
					{
						ReqInfoContrs.Remove(Contract);
					}
				}
			}

            SendContractData(Symbl);
        }
	    
        /// <summary>
        /// Returns true only when the MC name is already mapped in ReqContrsToInstruments and
        /// GetContrData succeeds.
        /// </summary>
        private bool SendContractData(string Symbl)
	    {
            bool bResult = false;
            string MCContractName = GetMCContrName(Symbl);
            InstrumentData Instrument = null;
			if (1 == GetContractByString(MCContractName, ref Instrument))
            {
                TORLAFENContractData ContrData = new TORLAFENContractData();
                if (GetContrData(ref Instrument, MCContractName, ref ContrData))
				{
					Log("!!!OnContractData Symbol= " + MCContractName);
					ae(ContrData);
					bResult = true;
				}
			}
            return bResult;
        }

        private void SendSymbolIncorrectStatus( string Symbl, string FullContrName )
		{
			// Builds placeholder contract data with exchange "UNDEF". The type is chosen in this
			// order: stock if the full name is a stock, then index, and future otherwise.
			TORLAFENContractData ContrData = new TORLAFENContractData();
			ContrData.m_BaseSymbol = ContrData.m_Symbol = Symbl;
			ContrData.m_Exchange = "UNDEF";
			ContrData.m_Description = Symbl;
            ContrData.m_Type = IsStock(FullContrName) ? TORLAFENContractType.ContractType_Stock : IsIndex(FullContrName) ? TORLAFENContractType.ContractType_Index : TORLAFENContractType.ContractType_Future;
			ae(ContrData);
			aj(ContrData.m_Symbol, ContrData.m_Symbol, false);
		}

        /// <summary>
        /// Tries the name as given first. If that fails and the name does not start with
        /// NAME_PREFIX_STOCK_LIST, it tries again with NAME_PREFIX_STOCK in front. It returns 1 and
        /// sets c only for a non-null entry. Otherwise it returns 0 and leaves c as it was.
        /// </summary>
        public int GetContractByString(string strContract, ref InstrumentData c)
        {
            int nRes = 0;
		    if(false == ReqContrsToInstruments.ContainsKey(strContract))
		    {
			    if(strContract.IndexOf(NAME_PREFIX_STOCK_LIST) != 0)
			    {
				    strContract = NAME_PREFIX_STOCK + strContract;
			    }
			    if(false == ReqContrsToInstruments.ContainsKey(strContract))
			    {
				    return 0;
			    }
		    }

		    try
		    {
				c = (InstrumentData)ReqContrsToInstruments[strContract];
				if (null != c)
				{
					nRes = 1;
				}
            }
		    catch( Exception )
		    {

		    }
		    return nRes;
        }

        /// <summary>
        /// Always returns 1. For a resolved contract it sends the contract data. For an unresolved
        /// one it starts resolution, unless that symbol is already pending in ReqInfoContrs.
        /// </summary>
        public int IsContractReady(string strContract)
        {
            InstrumentData Instrument = null;
		    if(1 == GetContractByString(strContract, ref Instrument))
		    {
		        string ContractFullName = Instrument.Metadata.contract_symbol;
			    TORLAFENContractData ContrData = new TORLAFENContractData();
			    if(GetContrData(ref Instrument, strContract, ref ContrData))
			    {
				    ae(ContrData);
			    }
			    aj(strContract, ContractFullName, true );
		    }
		    else
		    {
			    if(true != ReqInfoContrs.ContainsKey(strContract))
			    {
				    RequestContracts(strContract);
			    }
			    aj(strContract, "", false );
		    }

		    return 1;
        }

        private bool RequestContracts(string strSymbol)
        {
        bool bRes = false;
		    // "*" and the empty string are rejected without a request.
		    if("*" == strSymbol || strSymbol.Length == 0)
		    {
			    Log("RequestContracts !! strSymbol= " + strSymbol);
			    return false;
		    }

		    if(1 != IsConnected())
		    {
			    Log("RequestContracts NOT CONN strSymbol= " + strSymbol);
			
			    // While disconnected, the symbol is only queued, so that TryResolve can request it
			    // after login.
			    ReqInfoContrs[strSymbol] = strSymbol;
                return false;
		    }

		    Log("RequestContracts strSymbol= " + strSymbol);
            InstrumentData Instrument = null;
		    if(1 == GetContractByString(strSymbol, ref Instrument))
		    {
			    TORLAFENContractData ContrData = new TORLAFENContractData();
			    if(GetContrData(ref Instrument, strSymbol, ref ContrData))
			    {
				    Log("OnContractData strSymbol= " + strSymbol + " Symbol= " + ContrData.m_Symbol + " ID= " + ContrData.m_ID + " PriceScale= " + ContrData.m_PriceScale + " TickSize= " +  ContrData.m_TickSize );
				    ae(ContrData);
				    Log("OnContractData Finish strSymbol= " + strSymbol);
			    }
			    return true;
		    }
		    // Contracts already known to be incorrect or expired are reported as incorrect again.
		    // No request is sent, and the method returns true.
		    if(IsNoRTContract(strSymbol))
		    {
			    OnIncorrectSymbol(strSymbol, strSymbol );
			    return true;
		    }

		    bRes = NewInstrument(strSymbol);
		    return bRes;
        }

        private void OnIncorrectSymbol( string Symbl, string FullContrName )
	    {
            Log("OnIncorrectSymbol " + Symbl);
		    // The entry is stored under the name that GetMCInvalidContrName produces, so
		    // IsIncorrectContract matches that name.
		    string MCInvalidContrName = GetMCInvalidContrName( Symbl );
            IncorrectContrs[MCInvalidContrName] = MCInvalidContrName;
		    SendSymbolIncorrectStatus(MCInvalidContrName, FullContrName );
        }

        /// <summary>
        /// Keeps two indexes for each full symbol, using Hashtables as sets where key equals value.
        /// One holds subscription keys, which Unsubscribe counts to decide when to unsubscribe. The
        /// other holds MC contract names, which Subscribe checks for depth.
        /// </summary>
        private void AddSubscrKey( string strKey, string strContract, string strFullName )
        {
			try
			{
					if (false == ReqFullNamesToRTContrs.ContainsKey(strFullName))
					{
						ReqFullNamesToRTContrs[strFullName] = new Hashtable();
						Log("AddFullNamesToRTContrs: Instrument.FullName= " + strFullName + " strKey= " + strKey);
					}
					((Hashtable)ReqFullNamesToRTContrs[strFullName])[strKey] = strKey;
					if (false == ReqFullNamesToContrs.ContainsKey(strFullName))
					{
						ReqFullNamesToContrs[strFullName] = new Hashtable();
					}
					string ContrName = GetMCContrName(strContract);
					((Hashtable)ReqFullNamesToContrs[strFullName])[ContrName] = ContrName;
			}
			catch (Exception)
			{
			}
        }

        private string GetSubscrKey(TORLAFENDataInfo SubscrInfo)
        {
            // Builds a tab-separated key from the contract, the enum name and the interval, for
            // example "ABC\tSubscrType_Minute\t1". Both overloads must keep the same format,
            // because a key added through one overload is removed through the other.
            return SubscrInfo.m_Contract + "\t" + SubscrInfo.m_SubscrType + "\t" + SubscrInfo.m_Interv;
        }
	    
		private string GetSubscrKey(string strContract, TORLAFENSubscrType SubscrType, int Interv)
		{
			return strContract + "\t" + SubscrType + "\t" + Interv;
		}
		private string GetStatusSubscrKey(string ContrName, TORLAFENSubscrType SubscrType)
		{
			return GetSubscrKey(ContrName, SubscrType, 0);
		}
		private string GetMinRTSubscrKey(string ContrName)
		{
			// Minute keys always use interval 1, while status and DOM keys use 0.
			return GetSubscrKey(ContrName, TORLAFENSubscrType.SubscrType_Minute, 1);
		}

        private void AddExpiredContr(string strContract, string strFullName)
        {
            ExpiredContrs[strContract] = strFullName;
            Log("Expired Symbol " + strFullName + " " + strContract);
        }

        private bool IsIncorrectContract(string strContract)
        {
            return IncorrectContrs.ContainsKey(strContract);
        }

        private bool IsExpiredContract(string strContract)
        {
            return ExpiredContrs.ContainsKey(strContract);
        }

        private bool IsNoRTContract(string strContract)
        {
            // Subscribe and RequestContracts use this check to skip contracts marked incorrect or
            // expired.
            return (IsIncorrectContract(strContract) || IsExpiredContract(strContract));
        }

        private void UpdateRT()
        {
			// The RT buffer is read and reset under rt_lock.
			lock (rt_lock) // acquire lock
			{
				if (m_CurRTIndex > 0)
                {
                    // A contract id of 0 is written right after the last filled entry to mark the
                    // end of the data.
                    m_RTData.m_ContractID[m_CurRTIndex] = 0;
                    aa(m_RTData);
                    m_CurRTIndex = 0;
                    // A buffer larger than 5000 entries is replaced with a new one of
                    // UPDATE_TICK_COUNT entries.
                    if (GetRTArrLength() > 5000)
                    {
                        CreateRTArr(UPDATE_TICK_COUNT, ref m_RTData);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces RTData with a new struct and gives each parallel array Count entries. If any
        /// allocation throws, for example because Count is negative, it returns false and leaves
        /// RTData with some arrays null.
        /// </summary>
        private static bool CreateRTArr(long Count, ref OECRTDataArr RTData)
        {
            try
            {
                RTData = new OECRTDataArr();

                RTData.m_ContractID = new int[Count];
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

                return true;
            }
            catch (Exception)
            { 
            }
            return false;
        }
        private int GetRTArrLength()
        {
            // All parallel arrays are created with the same length, so m_ContractID gives the
            // buffer size.
            return m_RTData.m_ContractID.Length;
        }
    }


}
