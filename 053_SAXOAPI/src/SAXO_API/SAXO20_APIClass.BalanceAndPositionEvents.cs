/*
 * Runs the per-account streaming subscriptions for balances, net positions, closed positions and
 * real-time instrument prices, and turns each pushed JSON response into position updates or
 * account events. Each subscribe method calls Rest20 with a callback, and the callback records
 * reference IDs in BalanceRefSubscr, PositionRefSubscr, AccountPositionRefSubscr or
 * ClosedPositionRefSubscr. The unsubscribe methods walk copies of those maps and remove entries as
 * confirmations arrive, signalling unsubscribe_event. A closed-position update reaches its
 * account's position subscription only through these maps, so it is dropped until that account's
 * position snapshot has arrived. NetPositionInfos, keyed by position ID plus reference ID, is
 * shared by position snapshots and closed-position adjustments, and lastSubscribeTime stamps each
 * account and asset type to drive info-price resubscription.
 */
using System.Web;
using System.Threading;
using System.Collections.Generic;
using System;
using System.Linq;
using RestApi20;
using RestApi20.DataTypes;
using RestApi20.Communications;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Security.Authentication;
using System.Windows.Forms;

namespace SAXO_API
{
	// Implementation of the ITS_APIInterface.
	public sealed partial class SAXO20_APIClass : ITS_APIInterface
	{
		/// <summary>
		/// Applies one closed-position update, identified by its closed-position subscription
		/// reference, to the matching net position. It finds or creates the NetPositionInfos entry
		/// and may adjust its amount against the PrevPositions size. It then copies realized PL,
		/// publishes through UpdatePosition, and replays a saved copy once the amount reaches zero.
		/// Any exception is only logged.
		/// </summary>
		private void UpdateClosedPosInfo(string _RefID, IDictionary<string, JToken> fields)
		{
			try
			{
				NetPositionInfo_v1 posInfo = null;
				string sKey = "";
				string sRefID = "";
				// Without POSITION_ID, posInfo stays null and the method returns at the null check
				// below, so nothing from this update is applied.
				if (fields.ContainsKey(POSITION_ID))
				{
					// Returns silently when the closed-position reference has no recorded account,
					// or that account has no position subscription yet.
					if (!GetPosRefIDByClosedPosRefID(_RefID, out sRefID))
						return;
					sKey = GetPositionKey((string)fields[POSITION_ID], sRefID);
					if (NetPositionInfos.ContainsKey(sKey))
						posInfo = NetPositionInfos[sKey];
					else
					{
						// The new entry carries only the position ID; the rest of its values come
						// from this and later updates.
						NetPositionInfos[sKey] = new NetPositionInfo_v1((string)fields[POSITION_ID]);
						posInfo = NetPositionInfos[sKey];
					}
				}
				if (posInfo == null)
					return;
				if (fields.ContainsKey(POSITION_CLOSED_POS))
				{
					// A value that is not a JSON object gives null here, and the ContainsKey call
					// below then throws into the outer catch, which only logs.
					IDictionary<string, JToken> jsonClosedPos = fields[POSITION_CLOSED_POS] as IDictionary<string, JToken>;
					if (jsonClosedPos.ContainsKey(POSITION_AMOUNT) && jsonClosedPos.ContainsKey(POSITION_BUY_OR_SELL))
					{
						bool bBuyOrSell = (POSITION_BUY == (string)jsonClosedPos[POSITION_BUY_OR_SELL]);
						string account = GetAccountName(posInfo.NetPositionBase.PositionsAccount);
						string contraName = posInfo.GetContractName();
						double fClosedAmount = (double)((double)(jsonClosedPos[POSITION_AMOUNT]));
						// PrevPositions is indexed by account name, then contract name; the amount
						// is adjusted only when both keys exist.
						bool AccountFound = (PrevPositions.ContainsKey(account));
						bool bPrevPositionsFound = (AccountFound && PrevPositions[account].ContainsKey(contraName));
						Log(String.Format("CLOSED_AMOUNT!!!! Account= {0} ContractName= {1} ClosedAmount= {2} prevFinded= {3}",
							account, contraName, fClosedAmount, bPrevPositionsFound));
						if (bPrevPositionsFound)
						{
							// Positive closed amount. If Amount 10 and PrevSize 10 with 4 closed,
							// then 10 >= 10 and Amount becomes 6. If Amount 3 and PrevSize 10 with
							// 4 closed, then 10 >= 4, a copy is saved and Amount becomes 10 - 4 =
							// 6. If PrevSize is below the closed amount, nothing changes.
							if (fClosedAmount > 0)
							{
								Log("CLOSED_POS_BUY!!!! PrevSize= " + PrevPositions[account][contraName].m_Size + "  NewSize= " + posInfo.NetPositionBase.Amount);
								if (posInfo.NetPositionBase.Amount >= PrevPositions[account][contraName].m_Size)
								{
									posInfo.NetPositionBase.Amount -= fClosedAmount;
									Log("CPS_ZERO_POS_FIRST_BUY!!! AMOUNT= " + posInfo.NetPositionBase.Amount);
								}
								else
								{
									Log("POS_PREV_CLOSED_TRADE_BUY0!!! POS_AMOUNT= " + posInfo.NetPositionBase.Amount
											+ " PrevSize= " + PrevPositions[account][contraName].m_Size
											+ " ClosedAmount= " + fClosedAmount);
									if (PrevPositions[account][contraName].m_Size >= fClosedAmount)
									{
										Log("POS_PREV_CLOSED_BUY_UPD!!! POS_AMOUNT= " + posInfo.NetPositionBase.Amount
												+ " PrevSize= " + PrevPositions[account][contraName].m_Size
												+ " ClosedAmount= " + fClosedAmount);
										// Saves the values from before the adjustment so they can
										// be published again once this adjusted position reports
										// zero.
										SavedPositionInfos[sKey] = new NetPositionInfo_v1(posInfo, posInfo.NetPositionId);
										posInfo.NetPositionBase.Amount = PrevPositions[account][contraName].m_Size - fClosedAmount;
									}
								}
							}
							else {
								Log("CLOSED_POS_SELL!!!! PrevSize= " + PrevPositions[account][contraName].m_Size + "  NewSize= " + posInfo.NetPositionBase.Amount);
									if (posInfo.NetPositionBase.Amount <= PrevPositions[account][contraName].m_Size)
									{
										posInfo.NetPositionBase.Amount -= fClosedAmount;
										Log("CPS_ZERO_POS_FIRST_SELL!!! AMOUNT= " + posInfo.NetPositionBase.Amount);
									}
									else
									{
										Log("POS_PREV_CLOSED_TRADE_SELL!!! POS_AMOUNT= " + posInfo.NetPositionBase.Amount
												+ " PrevSize= " + PrevPositions[account][contraName].m_Size
												+ " ClosedAmount= " + fClosedAmount);

										// Reached only when the current amount is above PrevSize.
										// The copy is saved and the amount is rebuilt from
										// PrevSize when PrevSize is at or below the closed amount.
										if (PrevPositions[account][contraName].m_Size <= fClosedAmount)
										{
											Log("POS_PREV_CLOSED_SELL_UPD!!! POS_AMOUNT= " + posInfo.NetPositionBase.Amount
													+ " PrevSize= " + PrevPositions[account][contraName].m_Size
													+ " ClosedAmount= " + fClosedAmount);
											SavedPositionInfos[sKey] = new NetPositionInfo_v1(posInfo, posInfo.NetPositionId);
											posInfo.NetPositionBase.Amount = PrevPositions[account][contraName].m_Size - fClosedAmount;
									}
								}
							}
						}
					}

					// The PL fields are copied even when no amount adjustment was made above.
					if (jsonClosedPos.ContainsKey(POSITION_CLOSED_PL))
						posInfo.NetPositionView.ProfitLossOnTrade = (double)((double)(jsonClosedPos[POSITION_CLOSED_PL]));
					if (jsonClosedPos.ContainsKey(POSITION_CLOSED_PL_IN_BASE_CURRENCY))
						posInfo.NetPositionView.ProfitLossOnTradeInBaseCurrency = (double)((double)(jsonClosedPos[POSITION_CLOSED_PL_IN_BASE_CURRENCY]));
					// Passes true as the last argument, whereas snapshot updates in this class
					// pass false.
					UpdatePosition(sRefID, posInfo, true);
					// Exact equality on the double amount. Only a position adjusted to exactly
					// zero brings back the saved copy, which is removed first and then published
					// with false.
					if (posInfo.NetPositionBase.Amount == 0 && SavedPositionInfos.ContainsKey(sKey))
					{
						posInfo = SavedPositionInfos[sKey];
						Log("UPDATE_SAVED_POS_START: RefID= " + sRefID + " PosID = " + sKey + " Amount= " + posInfo.NetPositionBase.Amount + " NetPositionId= " + posInfo.NetPositionId);
						SavedPositionInfos.Remove(sKey);
							Log("UPDATE_SAVED_POS: RefID= " + sRefID + " PosID = " + sKey + " Amount= " + posInfo.NetPositionBase.Amount);
						UpdatePosition(sRefID, posInfo, false);
						Log("UPDATE_SAVED_POS_FIN: PosID= " + sKey + " Amount= " + posInfo.NetPositionBase.Amount);
					}
				}
			}
			catch (Exception exc)
			{
				Log("UpdateClosedPosInfo _RefID= " + _RefID, exc);
			}
		}

		/// <summary>
		/// Sums (CurrentPrice - AverageOpenPrice) * Amount over positions whose account name
		/// matches. Amount is cast to int first, so 1.25, 1.20 and 1000.7 give 0.05 * 1000 = 50.
		/// Returns 0 when no position matches.
		/// </summary>
		private double CalcAccountOpenPL(string Account)
		{
			double dbAccountOpenPL = 0;
			foreach (NetPositionInfo_v1 posInfo in NetPositionInfos.Values)
			{
				if (GetAccountName(posInfo.NetPositionBase.PositionsAccount) == Account)
					dbAccountOpenPL += ((posInfo.NetPositionView.CurrentPrice - posInfo.NetPositionView.AverageOpenPrice)
										*(int)posInfo.NetPositionBase.Amount);
			}
			return dbAccountOpenPL;
		}

		/// <summary>
		/// Fills an account event from a raw field dictionary. A null dictionary sets only the
		/// account. The realized-PL key depends on the netting mode.
		/// </summary>
		private void InitBalanceAccountInfo(string Account, IDictionary<string, JToken> fields, ref TORLAFENAvgPositionChangedEvent account_event)
		{
			account_event.m_Account = Account;

			if (IsIntradayNettingMode())
			{
				if (fields != null && fields.ContainsKey(BALANCE_PL2))
					account_event.m_RealizedPL = GetDoubleValue(fields, BALANCE_PL2);
			}
			else
			{
				if (fields != null && fields.ContainsKey(BALANCE_PL))
					account_event.m_RealizedPL = GetDoubleValue(fields, BALANCE_PL);
			}

			// Must follow the PL step: cash 1000 with PL 50 gives 950. If no PL key was present,
			// the event's existing m_RealizedPL is subtracted instead.
			if (fields != null && fields.ContainsKey(BALANCE_CASH2))
				account_event.m_AccountCash = GetDoubleValue(fields, BALANCE_CASH2) - account_event.m_RealizedPL;
			if (fields != null && fields.ContainsKey(BALANCE_NET_EQUITY_MARGIN))
				account_event.m_AccountNetLiq = GetDoubleValue(fields, BALANCE_NET_EQUITY_MARGIN);
		}

		/// <summary>
		/// Overload for a typed balance snapshot. m_RealizedPL is taken from
		/// UnrealizedMarginProfitLoss in intraday netting mode, otherwise from
		/// UnrealizedMarginOpenProfitLoss, and cash is net of it. It also fills both currency
		/// fields and ORs 4 into m_Flags, which the dictionary overload does not.
		/// </summary>
		private void InitBalanceAccountInfo(string Account,
												BalanceActivityRec_v1 balanceActivity,
												ref TORLAFENAvgPositionChangedEvent account_event)
		{
			account_event.m_Account = Account;
			if (IsIntradayNettingMode())
				account_event.m_RealizedPL = balanceActivity.UnrealizedMarginProfitLoss;
			else
				account_event.m_RealizedPL = balanceActivity.UnrealizedMarginOpenProfitLoss;
			account_event.m_AccountCash = balanceActivity.CashAvailableForWithdrawal - account_event.m_RealizedPL;
			account_event.m_Currency = balanceActivity.Currency;
			account_event.m_AccountCurrency = balanceActivity.Currency;
			account_event.m_AccountNetLiq = balanceActivity.NetEquityForMargin;
			account_event.m_Flags |= 4;
		}
		/// <summary>
		/// Returns 0 when client info has not arrived, the account list is null or empty, or an
		/// exception escapes. An exception also skips the remaining accounts. The list is copied so
		/// changes to acc_list during callbacks do not break the loop.
		/// </summary>
		public int SubscribeBalancesEvents()
		{
			if (!IsClientInfoRecved())
				return 0;
			int ret = 0;
			if (acc_list == null) {
				return 0;
			}
			if (acc_list.Count == 0)
				return 0;
			try
			{
				Log("SubscribeBalancesEvents Start");
				foreach (AccountDetailsInfo_v1 accDetail in new List<AccountDetailsInfo_v1>(acc_list))
				{
					SubscribeBalanceEvents(client_info.ClientKey, accDetail.AccountKey, accDetail.AccountId);
				}
				Log("SubscribeBalancesEvents Finish");
				ret = 1;
			}
			catch (Exception exc)
			{
				Log("SubscribeBalancesEvents", exc);
			}
			return ret;
		}
		public void SubscribeBalanceEvents(string ClientKey, string AccountKey, string AccountID)
		{
			Log("SubscribeBalanceEvents Start AccountKey= " + AccountKey + " AccountID= " + AccountID);
			string sRefID = "";
			// sRefID is filled by Rest20 through ref and captured by the callback, which uses it
			// when resetting the subscription on error.
			Rest20.SubscribeBalancesEvents(ClientKey, AccountKey, ref sRefID, (responseString) =>
			{
				BalanceActivityUpdate_v1 balanceActivityUpdate = null;
				try
				{
					// Deserialization errors are swallowed; a null result goes to the error branch
					// below.
					balanceActivityUpdate = JsonConvert.DeserializeObject<BalanceActivityUpdate_v1>(responseString);
				}
				catch (Exception exc)
				{
				}
				if (balanceActivityUpdate != null && balanceActivityUpdate.Snapshot != null)
				{
					TORLAFENAvgPositionChangedEvent account_event = new TORLAFENAvgPositionChangedEvent();
					account_event.m_Contract = "";
					InitBalanceAccountInfo(AccountID, balanceActivityUpdate.Snapshot, ref account_event);
					string sBalanceRefID = balanceActivityUpdate.ReferenceId;
					Log("SubscribeBalancesEvents sRefID= " + sBalanceRefID + " responseString= " + responseString);
					// Keyed by the response's ReferenceId; UnsubscribeBalancesEvents later
					// iterates these keys. The account ID is swapped for its alias only after
					// storing and before the event is raised.
					BalanceRefSubscr[sBalanceRefID] = account_event;

					account_event.m_Account = GetAccountAliasByID(account_event.m_Account);
					if (OnAvgPositionChanged != null)
						OnAvgPositionChanged.Invoke(account_event);
				}
				else
				{
					OnTradeSubscriptionError(responseString, "Balances", AccountID);
					On_BS_Resetsubscription(sRefID, AccountID);
				}
				
			});

			Log("SubscribeBalanceEvents Finish AccountKey= " + AccountKey + " AccountID= " + AccountID);
		}
		/// <summary>
		/// Iterates a copy because each unsubscribe callback removes its key from BalanceRefSubscr.
		/// Returns 1 at once without waiting for confirmations.
		/// </summary>
		public int UnsubscribeBalancesEvents()
		{
			Log("UnsubscribeBalancesEvents Start");
			Dictionary<string, TORLAFENAvgPositionChangedEvent> balanceRefSubscrCopy = new Dictionary<string, TORLAFENAvgPositionChangedEvent>(BalanceRefSubscr);
			foreach (string rid in balanceRefSubscrCopy.Keys)
				UnsubscribeBalancesEvents(rid);
			Log("UnsubscribeBalancesEvents Finish");
			return 1;
		}

		/// <summary>
		/// The key is removed and unsubscribe_event is set only when Rest20 invokes the callback.
		/// </summary>
		private void UnsubscribeBalancesEvents(string rid)
		{
			Rest20.UnsubscribeBalancesEvents(rid,
				(r) =>
				{
					BalanceRefSubscr.Remove(rid);
					unsubscribe_event.Set();
				}
				);
		}

		/// <summary>
		/// Joins position ID and reference ID with a semicolon, e.g. "P1" and "R7" give "P1;R7".
		/// </summary>
		private string GetPositionKey(string sPosID, string sRefID)
		{
			return sPosID + ";" + sRefID;
		}

		/// <summary>
		/// Each snapshot item overwrites its NetPositionInfos entry and is published. An exception
		/// on one item is swallowed so the remaining items are still processed.
		/// </summary>
		public void UpdateOnPositionActivity(string sRefID, ref NetPositionActivity_v1 net_position_activity)
		{
			if (net_position_activity.Snapshot != null)
			{
				foreach (NetPositionInfo_v1 posInfo in net_position_activity.Snapshot.Data)
				{
					try
					{
						Log("POSITION_ACTIVITY!!!! Contr= " + posInfo.NetPositionBase.AssetType + "," + posInfo.NetPositionBase.Uic.ToString() + " " + posInfo.NetPositionBase.Amount);
						NetPositionInfos[GetPositionKey(posInfo.NetPositionId, sRefID)] = posInfo;
						UpdatePosition(sRefID, posInfo, false);
					}
					catch (Exception exc)
					{
					}
				}
			}
		}

		/// <summary>
		/// Same contract as SubscribeBalancesEvents: 1 after every account was processed, 0
		/// otherwise.
		/// </summary>
		public int SubscribePositionEvents()
		{
			if (!IsClientInfoRecved())
				return 0;
			int ret = 0;
			try
			{
				Log("SubscribePositionEvents Start");
				foreach (AccountDetailsInfo_v1 accDetail in new List<AccountDetailsInfo_v1>(acc_list))
				{
					SubscribePositionEvents(client_info.ClientKey, accDetail.AccountKey, accDetail.AccountId);
				}
				Log("SubscribePositionEvents Finish");
				ret = 1;
			}
			catch (Exception exc)
			{
				Log("SubscribePositionEvents", exc);
			}
			return ret;
		}
		/// <summary>
		/// Returns 1 even outside intraday netting mode, where each per-account call returns
		/// without subscribing.
		/// </summary>
		public int SubscribeClosedPositionEvents()
		{
			if (!IsClientInfoRecved())
				return 0;
			int ret = 0;
			try
			{
				Log("SubscribeClosedPositionEvents Start");
				foreach (AccountDetailsInfo_v1 accDetail in new List<AccountDetailsInfo_v1>(acc_list))
				{
					SubscribeClosedPositionEvents(client_info.ClientKey, accDetail.AccountKey, accDetail.AccountId);
				}
				Log("SubscribeClosedPositionEvents Finish");
				ret = 1;
			}
			catch (Exception exc)
			{
				Log("SubscribeClosedPositionEvents", exc);
			}
			return ret;
		}

		/// <summary>
		/// Position snapshots are stored under the response's ReferenceId. PositionRefSubscr and
		/// AccountPositionRefSubscr instead record the sRefID filled in by Rest20, linking account
		/// and subscription both ways.
		/// </summary>
		public void SubscribePositionEvents(string ClientKey, string AccountKey, string AccountID)
		{
			Log("SubscribePositionEvents Start AccountKey= " + AccountKey + " AccountID= " + AccountID);
			string sRefID = "";
			Rest20.SubscribePositionEvents(ClientKey, AccountKey, ref sRefID,
				(responseString) =>
				{
					try
					{
						NetPositionActivity_v1 net_position_activity = JsonConvert.DeserializeObject<NetPositionActivity_v1>(responseString);
						if (net_position_activity != null && net_position_activity.Snapshot != null)
						{
							string sActivityRefID = net_position_activity.ReferenceId;
							Log("SubscribePositionEvents responseString= " + responseString + " account= " + AccountID + " sRefID= " + sActivityRefID);
							foreach (NetPositionInfo_v1 posInfo in net_position_activity.Snapshot.Data)
							{
								Log("POSITION_ACTIVITY!!!! Contr= " + posInfo.NetPositionBase.AssetType + "," + posInfo.NetPositionBase.Uic.ToString() + " " + posInfo.NetPositionBase.Amount);
							}
							UpdateOnPositionActivity(sActivityRefID, ref net_position_activity);
							int cntOld = PositionRefSubscr.Count;
							PositionRefSubscr[sRefID] = AccountID;
							AccountPositionRefSubscr[AccountID] = sRefID;
							// The login marker is logged only on an update that added a new
							// subscription, when their count equals accIdsToNames.Count.
							if (PositionRefSubscr.Count > cntOld)
							{
								if (PositionRefSubscr.Count == accIdsToNames.Count)
								{
									Log("!!!!!!!!!!!!!!!!!!!!!!!!!!!LOGGEDIN");
								}
							}
						}
						else
						{
							OnTradeSubscriptionError(responseString, "Positions", AccountID);
							// Case-insensitive check: responses containing "LIMIT EXCEEDED" or
							// "MAX IS" are reported but not reset.
							if (!responseString.ToUpper().Contains("LIMIT EXCEEDED") && !responseString.ToUpper().Contains("MAX IS"))
								On_PS_Resetsubscription(sRefID, AccountID);
						}
					}
					catch (Exception exc)
					{
						Log("SubscribePositionEvents", exc);
					}
				});
			Log("SubscribePositionEvents Finish AccountKey= " + AccountKey + " AccountID= " + AccountID);
		}

		public void SubscribeClosedPositionEvents(string ClientKey, string AccountKey, string AccountID)
		{
			// Closed-position streams are used only in intraday netting mode; otherwise nothing is
			// subscribed.
			if (!IsIntradayNettingMode())
			{
				Log("!!!!!!!!!SubscribeClosedPositionEvents !IsIntradayNettingMode");
				return;
			}
			string sClosedPosRefID = "";
			Rest20.SubscribeClosedPositionEvents(ClientKey, AccountKey, ref sClosedPosRefID,
				(responseString) =>
				{
					try
					{
						Log("!!!!!!!!!SubscribeClosedPositionEvents responseString= " + responseString + " IsIntradayNettingMode= " + IsIntradayNettingMode());
						ClosedPositionUpdate_v1 closedPosUpd = JsonConvert.DeserializeObject<ClosedPositionUpdate_v1>(responseString);
						if (closedPosUpd != null && closedPosUpd.Snapshot != null)
						{
							Log("SubscribeClosedPositionEvents responseString= " + responseString + " account= " + AccountID + " Count= " + closedPosUpd.Snapshot.Data.Length);
							// Only the reference-to-account link is recorded here;
							// GetPosRefIDByClosedPosRefID relies on it. The snapshot's data rows
							// are logged by count but not applied.
							ClosedPositionRefSubscr[sClosedPosRefID] = AccountID;
						}
						else
						{
							// Responses containing any of these three texts are neither reported
							// nor reset.
							if (!responseString.ToUpper().Contains("LIMIT EXCEEDED") && !responseString.ToUpper().Contains("MAX IS")
								&& !responseString.ToUpper().Contains("IS NOT ACCESS"))
							{
								OnTradeSubscriptionError(responseString, "ClosedPositions", AccountID);
								On_CPS_Resetsubscription(sClosedPosRefID, AccountID);
							}
						}
					}
					catch (Exception exc)
					{
					}
				});
			Log("SubscribeClosedPositionEvents Finish AccountKey= " + AccountKey + " AccountID= " + AccountID);
		}

		/// <summary>
		/// Two-hop lookup: closed-position reference to account, then account to position
		/// reference. It returns false with an empty RefID if either step is missing.
		/// </summary>
		private bool GetPosRefIDByClosedPosRefID(string ClosedPosRefID, out string RefID)
		{
			if (ClosedPositionRefSubscr.ContainsKey(ClosedPosRefID))
			{
				string Account = ClosedPositionRefSubscr[ClosedPosRefID];
				if (AccountPositionRefSubscr.ContainsKey(Account))
				{
					RefID = AccountPositionRefSubscr[Account];
					return true;
				}
			}
			RefID = "";
			return false;
		}

		/// <summary>
		/// Walks a copy, since each confirmation callback removes its key from PositionRefSubscr.
		/// </summary>
		public int UnsubscribePositionEvents()
		{
			Dictionary<string, string> positionRefSubscrCopy = new Dictionary<string, string>(PositionRefSubscr);
			foreach (string rid in positionRefSubscrCopy.Keys)
				UnsubscribePositionEvents(rid);
			return 1;
		}

		private void UnsubscribePositionEvents(string rid)
		{
			Rest20.UnsubscribePositionEvents(rid,
				(r) =>
				{
					PositionRefSubscr.Remove(rid);
					unsubscribe_event.Set();
				}
				);
		}

		/// <summary>
		/// Same pattern for ClosedPositionRefSubscr.
		/// </summary>
		public int UnsubscribeClosedPositionEvents()
		{
			Dictionary<string, string> closedPositionRefSubscrCopy = new Dictionary<string, string>(ClosedPositionRefSubscr);
			foreach (string rid in closedPositionRefSubscrCopy.Keys)
				UnsubscribeClosedPositionEvents(rid);
			return 1;
		}

		private void UnsubscribeClosedPositionEvents(string rid)
		{
			Rest20.UnsubscribeClosedPositionEvents(rid,
				(r) =>
				{
					ClosedPositionRefSubscr.Remove(rid);
					unsubscribe_event.Set();
				}
				);
		}

		/// <summary>
		/// Returns false for an invalid symbol, and true when already subscribed without
		/// bResubscribe. Otherwise it returns true only if Rest20 hands back a non-empty reference
		/// ID. The callback handles both the snapshot and error responses for this symbol.
		/// </summary>
		private bool NewInstrument(string strSymbol, bool bResubscribe)
		{
			if (!IsValidSymbolName(strSymbol))
				return false;
			bool ret = false;
			try
			{
				bool bAlreadySubscribed = false;
				if (RTSubscr.ContainsKey(strSymbol))
				{
					bAlreadySubscribed = RTSubscr[strSymbol].IsSubscribed();
				}
				string AssetType = "";
				string Symbol = "";
				string Uic = "";
				Rest20.ParseSymbolName(strSymbol, ref AssetType, ref Symbol, ref Uic);
				if (!bAlreadySubscribed || bResubscribe)
				{
					string tradePricesSubscrRefID = Rest20.Subscribe_RT(AssetType, Symbol, Uic, (responseString) =>
					{
						Log("RT_RESPONSE strSymbol= " + strSymbol + " responseString= " + responseString);
						ChartRT_v1 rtChart = JsonConvert.DeserializeObject<ChartRT_v1>(responseString);
						if (rtChart != null && rtChart.Snapshot != null)
						{
							if (rtChart.ReferenceId != null)
							{
								Log("RT_RESPONSE strSymbol= " + strSymbol + " ReferenceId= " + rtChart.ReferenceId);
								OnUpdateSubscr(rtChart.ReferenceId);
							}
							OnContractStatus.Invoke(strSymbol, strSymbol, true);
							ChartUpdate_v1 chartUpdate = new ChartUpdate_v1();
							chartUpdate.Data = rtChart.Snapshot.Data;
							// The snapshot rows are wrapped in a ChartUpdate_v1 so they pass
							// through the same real-time calculation as updates.
							List<OECRTData> torlafenRD = realTimeCalcManager.UpdateOnRealTime(strSymbol, "", AssetType, new OECRTData(), chartUpdate, null);
							if (torlafenRD.Count > 0)
							{
								List<OECRTData> torlafenRDLast = new List<OECRTData>();
								// Only the last computed record is forwarded to UpdateRT.
								torlafenRDLast.Add(torlafenRD.Last());
								UpdateRT(strSymbol, "", torlafenRDLast);
							}
						}
						else
						{
							if (OnContractStatus != null)
								OnContractStatus.Invoke(strSymbol, strSymbol, false);
							Log("!!!!!ERR_RT_RESPONSE strSymbol= " + strSymbol + " responseString= " + responseString);
							bNeedCheckReSubscribe = true;
							if (!NeedResubscrSymbols.ContainsKey(strSymbol))
								NeedResubscrSymbols[strSymbol] = 5;
							DataErrorInfo_v2 dataError = JsonConvert.DeserializeObject<DataErrorInfo_v2>(responseString.ToString());
							if (dataError != null && dataError.ErrorCode != null && dataError.Message != null)
							{
								// An "INSTRUMENT IS NOT FOUND" message removes the symbol from the
								// resubscribe set, though the error callback still fires.
								if (-1 != dataError.Message.ToUpper().IndexOf("INSTRUMENT IS NOT FOUND"))
								{
									if (NeedResubscrSymbols.ContainsKey(strSymbol))
										NeedResubscrSymbols.Remove(strSymbol);
								}

								ErrorCallback(0, "Real-Time Chart request - Symbol: " + strSymbol + "; Message: " + dataError.Message);
							}
						}
					});
					Log("Start NewInstrument Contr= " + strSymbol + " refID= " + tradePricesSubscrRefID);
					// An empty reference ID leaves RTRefSubscr and RTSubscr untouched and the
					// method returns false.
					if (tradePricesSubscrRefID.Length > 0)
					{
						RTRefSubscr[tradePricesSubscrRefID] = strSymbol;
						if (!RTSubscr.ContainsKey(strSymbol))
							RTSubscr[strSymbol] = new CRTSubscrInfo();
						RTSubscr[strSymbol].tradePricesSubscrRefID = tradePricesSubscrRefID;
						UpdateSubscribeTimeByAssetType(AssetType);
						ret = true;
					}
				}
				else
				{
					Log("!!!NewInstrument AlreadySubscribed Contr= " + strSymbol);
					ret = true;
				}
			}
			catch (Exception exc)
			{
				Log("NewInstrument", exc);
			}
			return ret;
		}

		/// <summary>
		/// Works on a copy of lastSubscribeTime. For the first account and asset type stamped more
		/// than 2 seconds ago (10:00:00 against 10:00:03, say), it drops the stamp, unsubscribes,
		/// waits 100 ms, resubscribes and returns. At most one pair is handled per call.
		/// </summary>
		private void CheckNeedReSubscribeInfoPricesRT()
		{
			if (bLoginCompleted)
			{
				DateTime now = DateTime.UtcNow;
				Dictionary<string, Dictionary<string, DateTime>> lastSubscribeTimeCopy = CopySubscrTimeDict();
				foreach (string account in lastSubscribeTimeCopy.Keys)
				{
					foreach (string assetType in (new List<string>(lastSubscribeTimeCopy[account].Keys)))
					{
						if (lastSubscribeTimeCopy[account][assetType].AddSeconds(2) < now)
						{
							if (lastSubscribeTime.ContainsKey(account))
								lastSubscribeTime[account].Remove(assetType);
							Unsubscribe_InfoPricesRT(account, assetType);
							Thread.Sleep(100);
							Subscribe_InfoPricesRT(account, assetType);
							return;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Same cycle as the check above, but for every tracked pair with no age test. Each pair
		/// blocks the thread for 100 ms.
		/// </summary>
		private void ReSubscribeInfoPricesRT()
		{
			if (bLoginCompleted)
			{
				Dictionary<string, Dictionary<string, DateTime>> lastSubscribeTimeCopy = CopySubscrTimeDict();
				foreach (string account in lastSubscribeTimeCopy.Keys)
				{
					foreach (string assetType in (new List<string>(lastSubscribeTimeCopy[account].Keys)))
					{
						if (lastSubscribeTime.ContainsKey(account))
							lastSubscribeTime[account].Remove(assetType);
						Unsubscribe_InfoPricesRT(account, assetType);
						Thread.Sleep(100);
						Subscribe_InfoPricesRT(account, assetType);
					}
				}
			}
		}

		/// <summary>
		/// Accounts in RTAccounts get each tracked asset type restamped, or every asset type if
		/// none is tracked yet. Other accounts lose their entry.
		/// </summary>
		private void UpdateSubscribeTimeByAccount(string Account)
		{
			if (RTAccounts.ContainsKey(Account))
			{
				if (!lastSubscribeTime.ContainsKey(Account))
					lastSubscribeTime[Account] = new Dictionary<string, DateTime>();
				if (lastSubscribeTime.ContainsKey(Account))
				{
					if (lastSubscribeTime[Account].Count > 0)
					{
						// Enumerates a copy because the loop body writes into the same inner
						// dictionary.
						foreach (string assetType in CopySubscrTimeDict()[Account].Keys)
							lastSubscribeTime[Account][assetType] = DateTime.UtcNow;
					}
					else
					{
						foreach (string assetType in GetAllAssetTypes())
							lastSubscribeTime[Account][assetType] = DateTime.UtcNow;
					}
				}
			}
			else
				lastSubscribeTime.Remove(Account);
		}

		/// <summary>
		/// Copies both levels, new outer and inner dictionaries, so callers can change
		/// lastSubscribeTime while iterating the result.
		/// </summary>
		private Dictionary<string, Dictionary<string, DateTime>> CopySubscrTimeDict()
		{
			Dictionary<string, Dictionary<string, DateTime>> ret = new Dictionary<string, Dictionary<string, DateTime>>();
			foreach (string Account in lastSubscribeTime.Keys)
			{
				ret[Account] = new Dictionary<string, DateTime>(lastSubscribeTime[Account]);
			}
			return ret;
		}

		/// <summary>
		/// Stamps this asset type for every account in RTAccounts, creating inner dictionaries as
		/// needed.
		/// </summary>
		private void UpdateSubscribeTimeByAssetType(string AssetType)
		{
			foreach (string Account in RTAccounts.Keys)
			{
				if (!lastSubscribeTime.ContainsKey(Account))
					lastSubscribeTime[Account] = new Dictionary<string, DateTime>();
				if (lastSubscribeTime.ContainsKey(Account))
					lastSubscribeTime[Account][AssetType] = DateTime.UtcNow;
			}
		}

		/// <summary>
		/// Concatenates in forex, CFD, equity, future, bond order; a type appearing in several
		/// lists appears more than once.
		/// </summary>
		private List<string> GetAllAssetTypes()
		{
			List<string> forexAssetTypes = GetAssetTypes(TORLAFENContractType.ForexContract);
			List<string> cfdAssetTypes = GetAssetTypes(TORLAFENContractType.CFDContract);
			List<string> equityAssetTypes = GetAssetTypes(TORLAFENContractType.EquityContract);
			List<string> futureAssetTypes = GetAssetTypes(TORLAFENContractType.FutureContract);
			List<string> bondAssetTypes = GetAssetTypes(TORLAFENContractType.BondContract);
			return new List<string>(forexAssetTypes.Concat(cfdAssetTypes).Concat(equityAssetTypes).Concat(futureAssetTypes).Concat(bondAssetTypes));
		}

		/// <summary>
		/// An unknown account is reported through OnInvalidAccount only once, tracked by
		/// invalidAccNames, and nothing is subscribed for it.
		/// </summary>
		private void Subscribe_InfoPricesRT(string Account)
		{
			List<string> assetTypes = GetAllAssetTypes();
			if (!IsAccountNameExist(Account))
			{
				if (!invalidAccNames.ContainsKey(Account))
				{
					invalidAccNames[Account] = Account;
					OnInvalidAccount(Account);
				}
				return;
			}
			foreach (string assetType in assetTypes)
			{
				Subscribe_InfoPricesRT(Account, assetType);
			}
		}
	}
}
