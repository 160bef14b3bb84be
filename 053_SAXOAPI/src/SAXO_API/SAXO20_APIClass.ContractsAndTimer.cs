/*
 * Resolves symbol names into contract descriptions for the host and runs the periodic work of the
 * SAXO connection. GetContractByString parses a name, fetches the instrument through Rest20 with
 * retries and caches it in ReqContrsToInstruments. GetContrData turns an instrument into a
 * TORLAFENContractData, which is reported through OnContractData and OnContractStatus.
 * RequestContractList searches by keyword for each asset type; for CFDs with no exchange it sends
 * their underlying Uics in a second request, filling underlUicToExch and descrKeyToExch so those
 * CFDs and later ones get an exchange. OnTimedEvent drives ProcessDataOnTimer, which uses the tick
 * counter timer_n to run tasks at different intervals and to watch heartbeats, while WBSConnect
 * opens the stream whose binary frames wbs_OnMessage splits and dispatches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using System.Threading;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.Net.Security;
using Microsoft.Win32;
using RestApi20;
using RestApi20.DataTypes;
using WebSocketSharp;
using WebSocketSharp.Net;


namespace SAXO_API
{
	public sealed partial class SAXO20_APIClass : ITS_APIInterface
	{
		/// <summary>
		/// Reads MarketDataMode from the current user's registry under
		/// Software\&lt;company&gt;\&lt;product&gt;\Datafeeds\tsSAXODataFeed, built from the
		/// running executable's version info, and passes the overload whether it equals
		/// PRIMARY_DATA_ACCESS.
		/// </summary>
		private void SetTradeLevel()
		{
			string directory = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
			RegistryKey key = Registry.CurrentUser.OpenSubKey("Software", true);
			string CompanyName = Process.GetCurrentProcess().MainModule.FileVersionInfo.CompanyName;
			string ProductName = Process.GetCurrentProcess().MainModule.FileVersionInfo.ProductName;
			// When the company name is empty the joined path starts with a backslash, which
			// TrimStart removes so the subkey path stays relative to Software.
			RegistryKey key2 = key.OpenSubKey((CompanyName + @"\" + ProductName + @"\Datafeeds\tsSAXODataFeed").TrimStart('\\'));
			bool bPrimaryDataAccess = false;
			try
			{
				// A missing key, a missing value, a value that is not stored as a string or text
				// that is not a number all end with the flag left false.
				if (null != key2)
					bPrimaryDataAccess = (PRIMARY_DATA_ACCESS == Int32.Parse((string)key2.GetValue("MarketDataMode")));
			}
			catch (Exception)
			{

			}
			Log("SetTradeLevel Start bPrimaryDataAccess= " + bPrimaryDataAccess);
			SetTradeLevel(bPrimaryDataAccess);
			Log("SetTradeLevel Finish");
		}

		public int RequestSymbolList(
			Int64 TransID,
			String strSymbol,
			String strExchange,
			TORLAFENContractType ContrType)
		{
			return 1;
		}

		/// <summary>
		/// Returns 0 only when not connected. An exact lookup that yields a contract with a defined
		/// exchange is reported on its own. Otherwise a keyword search runs for each asset type,
		/// and results arrive later through the callback. An empty search, or one with no exact
		/// symbol match when m_ID is not -1, sends a null contract and still returns 1.
		/// </summary>
		public int RequestContractList(TORLAFENContractData ContractData) 
		{
			int Ret = 0;
			string reqStr = ContractData.m_Symbol;
			if (1 == IsConnected())
			{

				InfoRequestStatus status = new InfoRequestStatus();
				Instrument_v1 instr = null;
				Log("RequestContractList Start Symbol= " + ContractData.m_Symbol + " ContractData.m_Type= " + ContractData.m_Type);
				if (1 == GetContractByString(ContractData.m_Symbol, ref instr, ref status))
				{
					TORLAFENContractData d = new TORLAFENContractData();
					if (GetContrData(instr, ref d))
					{
						d.m_Symbol = ContractData.m_Symbol;
						Log("RequestContractList OnContractData Symbol= " + ContractData.m_Symbol + " Descr= " + d.m_Description);
						if ((d.m_Exchange.Length > 0) && (UNDEF_EXCH != d.m_Exchange))
						{
							OnContractData(d);
							OnContractStatus(d.m_Symbol, d.m_Symbol, true);
							return 1;
						}
						// An exact hit whose exchange is undefined is not reported here; the
						// keyword search then uses the instrument's Symbol instead of the
						// requested name.
						reqStr = instr.Symbol;
					}

				}
				
				List<string> asset_list = GetAssetTypes(ContractData.m_Type);
				List<InstrumentListData> sym_list = new List<InstrumentListData>();
				bool bFounded = false;
				foreach (string assetType in asset_list)
				{
					// Only CfdOnFutures has its own pending map; every other asset type,
					// CfdOnStock and CfdOnIndex included, shares undefCfdIndexExchContr. Both maps
					// are keyed first by underlying Uic, then by the CFD's own Uic.
					Dictionary<long, Dictionary<long, Instrument_v1>> undefExchContr = 
						("CfdOnFutures" == assetType)? undefCfdFutExchContr : undefCfdIndexExchContr;
					
					// The callback clears lastSymListReq on finish only if it still holds this
					// search string, so a newer search is not cleared.
					lastSymListReq = reqStr;
					List<InstrumentListData> tmp_sym_list = Rest20.GetInstrumentsByKeywords(reqStr, assetType);
					Log("SymList: Count= " + tmp_sym_list.Count + " assetType= " + assetType + " Symbol= " + reqStr);
					// bFounded turns true once any asset type returns an element whose Symbol
					// equals reqStr exactly; at the end it decides whether the search counts as
					// empty.
					if (false == bFounded)
					{
						foreach (InstrumentListData sym_data in tmp_sym_list)
						{
							foreach (InstrumentListElem_v1 instr_info in sym_data.Data)
							{
								if (instr_info.Symbol == reqStr)
								{
									bFounded = true;
									break;
								}
							}
						}
					}
					InstrumentListRefData instr_info_list = null;
					// The callback is called with each response body, which is parsed as
					// InstrumentListRefData, and finally with Rest20.GetFinishStatus() once all
					// parts are in.
					Rest20.RequestSymbolAttrs(tmp_sym_list, 
                        delegate(string responseString)
                        {
							Log("SYMBOL_ATTRS resp= " + responseString);
							if (responseString == Rest20.GetFinishStatus())
							{
								if (lastSymListReq == reqStr)
									lastSymListReq = "";
								// Builds a comma-separated list of underlying Uics, at most one
								// per description key, and stops once it exceeds 2000 characters;
								// for example, Uics 101 and 202 with different descriptions give
								// "101,202".
								string sUic = "";
								Dictionary<string, string> addedDescr = new Dictionary<string, string>();
								foreach (long uic in undefExchContr.Keys)
								{
									string descrKey = undefExchContr[uic].First().Value.GetDescrKey();
									if (false == addedDescr.ContainsKey(descrKey))
									{
										addedDescr[descrKey] = descrKey;
										if (sUic.Length > 0)
											sUic += ",";
										sUic += uic;
										Log("DESCR= " + descrKey + " _root_uic= " + uic);
										if (sUic.Length > 2000)
											break;
									}
								}
								if (sUic.Length > 0)
								{
									Thread.Sleep(1000);
									Log("CfdOnFuturesUics= " + sUic);
									
									// Each reply to this request lists underlyings. One with a
									// defined exchange records that exchange by underlying Uic and
									// by description key, and the pending CFDs under it are
									// reported with that exchange.
									Rest20.GetUnderlInfo(sUic, assetType,
											delegate(string responseString2)
											{
												Log("!!!!!!!!!!!!!!!responseString2= " + responseString2);
												if (responseString2 == Rest20.GetFinishStatus())
												{
													// At finish, any CFDs still pending are reported
													// anyway, using descrKeyToExch when their
													// description matches and otherwise keeping the
													// undefined exchange from GetContrData; the map is
													// then emptied.
													foreach (long uic in undefExchContr.Keys)
													{
														foreach (Instrument_v1 undef_instr in undefExchContr[uic].Values)
														{
															TORLAFENContractData d = new TORLAFENContractData();
															if (GetContrData(undef_instr, ref d))
															{
																if (descrKeyToExch.ContainsKey(undef_instr.GetDescrKey()))
																	d.m_Exchange = descrKeyToExch[undef_instr.GetDescrKey()];
																OnContractData(d);
																OnContractStatus(d.m_Symbol, d.m_Symbol, true);
															}
														}
													}
													undefExchContr.Clear();
												}
												else
												{
													InstrumentListRefData instr_info_list2 = null;
													JavaScriptSerializer serializer2 = new JavaScriptSerializer();
													try
													{
														instr_info_list2 = serializer2.Deserialize<InstrumentListRefData>(responseString2);
														if ((instr_info_list2 != null) && (instr_info_list2.Data != null))
														{
															foreach (Instrument_v1 instr_info in instr_info_list2.Data)
															{
																TORLAFENContractData d = new TORLAFENContractData();
																if (GetContrData(instr_info, ref d))
																{
																	// Only underlyings that have pending CFDs are used;
																	// the first exchange learned for a Uic or a
																	// description key is kept and later ones are
																	// ignored.
																	if ((d.m_Exchange != UNDEF_EXCH) && undefExchContr.ContainsKey(instr_info.Uic))
																	{
																		if (false == underlUicToExch.ContainsKey(instr_info.Uic))
																			underlUicToExch[instr_info.Uic] = d.m_Exchange;
																		foreach (Instrument_v1 instr2 in undefExchContr[instr_info.Uic].Values)
																		{
																			if (false == descrKeyToExch.ContainsKey(instr2.GetDescrKey()))
																				descrKeyToExch[instr2.GetDescrKey()] = d.m_Exchange;
																			{
																				TORLAFENContractData d2 = new TORLAFENContractData();
																				if (GetContrData(instr2, ref d2))
																				{
																					d2.m_Exchange = d.m_Exchange;
																					OnContractData(d2);
																					OnContractStatus(d2.m_Symbol, d2.m_Symbol, true);
																				}
																			}
																		}
																		// Empties the inner map for this underlying but
																		// keeps its key, so the finish pass finds nothing
																		// left to report for it.
																		undefExchContr[instr_info.Uic].Clear();
																	}
																}
															}
														}
													}
													catch (Exception) { }
												}
											});								
								}
							}
							else
							{
								JavaScriptSerializer serializer = new JavaScriptSerializer();
								try
								{
									instr_info_list = serializer.Deserialize<InstrumentListRefData>(responseString);
									if ((instr_info_list != null) && (instr_info_list.Data != null))
									{
										foreach (Instrument_v1 instr_info in instr_info_list.Data)
										{
											TORLAFENContractData d = new TORLAFENContractData();
											if (GetContrData(instr_info, ref d))
											{
												// A CFD with an undefined exchange and a known
												// underlying takes its exchange from
												// underlUicToExch, then from descrKeyToExch. Failing
												// both, it is parked by underlying and own Uic, with
												// duplicates skipped, and not reported until the
												// underlying request resolves it.
												if ((d.m_Exchange == UNDEF_EXCH) && (instr_info.UnderlyingUic != 0))
												{
													if ((instr_info.AssetType == "CfdOnFutures") || (instr_info.AssetType == "CfdOnIndex"))
													{
														if (underlUicToExch.ContainsKey(instr_info.UnderlyingUic))
														{
															d.m_Exchange = underlUicToExch[instr_info.UnderlyingUic];
														}
														else if (descrKeyToExch.ContainsKey(instr_info.GetDescrKey()))
														{
															d.m_Exchange = descrKeyToExch[instr_info.GetDescrKey()];
														}
														else
														{
															if (false == undefExchContr.ContainsKey(instr_info.UnderlyingUic))
																undefExchContr[instr_info.UnderlyingUic] = new Dictionary<long, Instrument_v1>();
															if (undefExchContr[instr_info.UnderlyingUic].ContainsKey(instr_info.Uic))
																continue;
															undefExchContr[instr_info.UnderlyingUic][instr_info.Uic] = instr_info;
															continue;
														}
													}
												}

												OnContractData(d);
												OnContractStatus(d.m_Symbol, d.m_Symbol, true);
											}
										}
									}
								}
								catch (Exception) { }
							}

						});
					
					sym_list.AddRange(tmp_sym_list);

					Thread.Sleep(100);
				}
				// With m_ID equal to -1 a search without an exact match is still accepted, as long
				// as something was found.
				if ((sym_list.Count == 0) || (false == bFounded && -1 != ContractData.m_ID))
				{
					SendNullContrData(reqStr, ContractData.m_Type);
					return 1;
				}
				Ret = 1;
			}
			return Ret;
		}

		/// <summary>
		/// Returns false only for "*", an empty name, or when disconnected, in which case the name
		/// is queued in ReqInfoContrs. A resolved contract is reported, and a name that
		/// IsNoRTContract flags or that NewInstrument rejects goes to OnIncorrectSymbol. All of
		/// these return true.
		/// </summary>
		private bool RequestContracts(string strSymbol)
		{
			bool Ret = false;
			if (("*" == strSymbol) || (0 == strSymbol.Length))
				return false;
			if (1 != IsConnected())
			{
				ReqInfoContrs[strSymbol] = strSymbol;
				return false;
			}
			InfoRequestStatus status = new InfoRequestStatus();
			Instrument_v1 instr = null;
			if (1 == GetContractByString(strSymbol, ref instr, ref status))
			{
				TORLAFENContractData d = new TORLAFENContractData();
				if (GetContrData(instr, ref d))
				{
					OnContractData(d);
				}
				return true;
			}
			else if (IsNoRTContract(strSymbol))
			{
				OnIncorrectSymbol(strSymbol);
				return true;
			}
			Ret = NewInstrument(strSymbol, false);
			if (false == Ret)
			{
				Log("!!!NewInstrument Symbol= " + strSymbol);
				OnIncorrectSymbol(strSymbol);
				return true;
			}
			return Ret;
		}


		/// <summary>
		/// Reports a contract with m_ID -1, empty exchange and description and the searched text as
		/// base symbol, then a false status, marking the search as having no match.
		/// </summary>
		private void SendNullContrData(string Symbol, TORLAFENContractType contrType)
		{
			TORLAFENContractData contrData = new TORLAFENContractData();
			contrData.m_BaseSymbol = Symbol;
			contrData.m_ID = -1;
			contrData.m_Exchange = "";
			contrData.m_Description = "";
			contrData.m_Type = contrType;
			OnContractData(contrData);
			OnContractStatus(Symbol, Symbol, false);

		}
		/// <summary>
		/// Any contract type not listed falls back to FxSpot. CFDs are searched as three asset
		/// types in the order shown.
		/// </summary>
		public List<string> GetAssetTypes(TORLAFENContractType contrType)
		{
			switch (contrType)
 				{
				case TORLAFENContractType.ForexContract:
					return new string[]{"FxSpot"}.ToList();
				case TORLAFENContractType.CFDContract:
					return new string[]{"CfdOnStock", "CfdOnIndex", "CfdOnFutures"}.ToList();
				case TORLAFENContractType.EquityContract:
					return new string[] { "Stock" }.ToList();
				case TORLAFENContractType.FutureContract:
					return new string[] { "ContractFutures" }.ToList();
				case TORLAFENContractType.BondContract:
					return new string[] { "Bond" }.ToList();
				default:
					return new string[] { "FxSpot" }.ToList();
				}
		}

		/// <summary>
		/// Both spot and forward FX map to ForexContract, and any unlisted asset type also falls
		/// back to it.
		/// </summary>
		public TORLAFENContractType GetContrTypeByAssetType(string AssetType)
		{
			switch (AssetType)
			{
				case "ContractFutures": return TORLAFENContractType.FutureContract;
				case "Stock": return TORLAFENContractType.EquityContract;
				case "Bond": return TORLAFENContractType.BondContract;
				case "FxSpot": 
				case "FxForwards": 
					return TORLAFENContractType.ForexContract; 
				case "CfdOnStock":
				case "CfdOnIndex":
				case "CfdOnFutures":
					return TORLAFENContractType.CFDContract;
				default: return TORLAFENContractType.ForexContract;
			}
		}

		/// <summary>
		/// Null and empty exchange ids both become UNDEF_EXCH, the value the CFD logic tests to
		/// decide that an exchange must come from the underlying.
		/// </summary>
		private static string GetMCExchangeName(string ExchangeId)
		{
			if (null == ExchangeId)
				return UNDEF_EXCH;
			if ("" == ExchangeId)
				return UNDEF_EXCH;
			return ExchangeId;
		}
		/// <summary>
		/// Only FxForwards get a suffix: "~" plus the instrument's date string, so forwards on one
		/// pair with different dates get distinct names.
		/// </summary>
		string GetAssetPostfix(InstrumentListElem_v1 c)
		{
			if ("FxForwards" != c.AssetType)
				return "";
			return "~" + c.GetDateStr();
		}
		string GetAssetPostfix(Instrument_v1 c)
		{
			if ("FxForwards" != c.AssetType)
				return "";
			return "~" + c.GetDateStr();
		}
		/// <summary>
		/// The four CFD asset types get "CFD " before the symbol in m_Symbol but not in
		/// m_BaseSymbol, so symbol X gives "CFD X" with base "X".
		/// </summary>
		string GetAssetPrefix(InstrumentListElem_v1 c)
		{
			if (("CfdIndexOption" != c.AssetType) && ("CfdOnStock" != c.AssetType) && ("CfdOnFutures" != c.AssetType) && ("CfdOnIndex" != c.AssetType))
				return "";
			return "CFD ";
		}
		string GetAssetPrefix(Instrument_v1 c)
		{
			if (("CfdIndexOption" != c.AssetType) && ("CfdOnStock" != c.AssetType) && ("CfdOnFutures" != c.AssetType) && ("CfdOnIndex" != c.AssetType))
				return "";
			return "CFD ";
		}
		/// <summary>
		/// List elements carry no format data, so the price scale is fixed at 5 and the tick size
		/// works out to 1 / 10^5 = 0.00001. Any exception from the element's getters gives false.
		/// </summary>
		bool GetContrData(InstrumentListElem_v1 c, ref TORLAFENContractData ContractData)
		{
			try
			{
				string AssetPostfix = GetAssetPostfix(c);
				string AssetPrefix = GetAssetPrefix(c);
				ContractData.m_Symbol = AssetPrefix + c.Symbol + AssetPostfix;
				ContractData.m_BaseSymbol = c.Symbol + AssetPostfix;
				ContractData.m_Type = GetContrTypeByAssetType(c.AssetType);
				ContractData.m_Description = c.GetContractDescription();
				ContractData.m_ExpDate = c.GetExpiry();
				ContractData.m_ContrSize = c.GetPriceToContractFactor();
				ContractData.m_Exchange = GetMCExchangeName(c.ExchangeId);
				ContractData.m_PriceScale = 5;
				ContractData.m_TickSize = 1.0 / Math.Pow(10, ContractData.m_PriceScale);
				ContractData.m_Strike = 0;
				ContractData.m_bPut = false;
				ContractData.m_ID = 0;
				return true;
			}
			catch(Exception) { }
			return false;
		}

		/// <summary>
		/// A null Symbol is rejected at once, and an exception, such as one from a null Exchange or
		/// Format, also gives false.
		/// </summary>
		bool GetContrData(Instrument_v1 c, ref TORLAFENContractData ContractData)
		{
			if (null == c.Symbol)
			{
				return false;
			}
			try
			{
				string AssetPostfix = GetAssetPostfix(c);
				string AssetPrefix = GetAssetPrefix(c);
				ContractData.m_Symbol = AssetPrefix + c.Symbol + AssetPostfix;
				ContractData.m_BaseSymbol = c.Symbol + AssetPostfix;
				ContractData.m_Type = GetContrTypeByAssetType(c.AssetType);
				ContractData.m_Description = c.GetContractDescription();
				ContractData.m_ExpDate = c.GetExpiry();
				ContractData.m_ContrSize = c.GetPriceToContractFactor();
				ContractData.m_Exchange = GetMCExchangeName(c.Exchange.ExchangeId);
				// The price scale is Decimals, plus one when Format is "AllowDecimalPips"; for
				// example, Decimals 4 with that format gives scale 5.
				if (null == c.Format.Format)
					ContractData.m_PriceScale = c.Format.Decimals;
				else if ("AllowDecimalPips" == c.Format.Format)
					ContractData.m_PriceScale = c.Format.Decimals + 1;
				else
					ContractData.m_PriceScale = c.Format.Decimals;

				// A nonzero instrument TickSize wins. Next comes the scheme default when
				// IsNeedUseDefaultTickSize says so. Otherwise the tick size is 10^Decimals /
				// 10^OrderDecimals / 10^scale, so Decimals 4, OrderDecimals 4 and scale 5 give 1 /
				// 100000 = 0.00001.
				ContractData.m_TickSize = (0 != c.TickSize) ? c.TickSize : (c.IsNeedUseDefaultTickSize() ? c.TickSizeScheme.DefaultTickSize : Math.Pow(10, c.Format.Decimals) / Math.Pow(10, c.Format.OrderDecimals) / Math.Pow(10, ContractData.m_PriceScale));
				ContractData.m_Strike = 0;
				ContractData.m_bPut = false;
				ContractData.m_ID = 0;
				return true;
			}
			catch (Exception) { }
			return false;
		}
		/// <summary>
		/// Builds a JSON fragment from the parsed name; for example, FxForwards, Uic 21 and date D
		/// give "AssetType": "FxForwards","Uic": 21,"ForwardDate": "D". The Uic goes in without
		/// quotes, so it must be numeric text. A name that does not parse gives an empty string and
		/// 0.
		/// </summary>
		private int GetSymbolInternalName(string strContract, ref string strInternalName)
		{

			int Ret = 0;
			string strAssetType = "";
			string strUic = "";
			string strForwardDate = "";
			if (Rest20.ParseSymbolName(strContract, ref strAssetType, ref strUic, ref strForwardDate))
			{
				strInternalName = "\"AssetType\": \"" + strAssetType + "\"," +
				"\"Uic\": " + strUic;
				if ("FxForwards" == strAssetType)
					strInternalName += ",\"ForwardDate\": \"" + strForwardDate + "\"";
				Ret = 1;
			}
			else
				strInternalName = "";
			return Ret;

		}

		private int GetSymbolDisplayName(string strInternalName, ref string strContract)
		{
			int Ret = 0;
			return Ret;
		}


		/// <summary>
		/// Returns 0 before login completes and 1 after it; readiness itself is reported through
		/// OnContractStatus. A hit is reported under the caller's name. A miss starts
		/// RequestContracts unless the name is already queued, and reports false, passing the name
		/// back only when the lookup failed for too many requests.
		/// </summary>
		public int IsContractReady(string strContract)
		{
			if (false == bLoginCompleted)
				return 0;
			InfoRequestStatus status = new InfoRequestStatus();
			Instrument_v1 instr = null;
			if (1 == GetContractByString(strContract, ref instr, ref status))
			{
				TORLAFENContractData d = new TORLAFENContractData();
					if (GetContrData(instr, ref d))
					{
						d.m_Symbol = strContract;
						OnContractData(d);
					}
				OnContractStatus(strContract, strContract, true);
				return 1;
			}
			else
			{
				if (false == ReqInfoContrs.ContainsKey(strContract))
					RequestContracts(strContract);
				Log("OnContractStatusFALSE strContract= " + strContract);
				OnContractStatus(strContract, status.tooManyReqs ? strContract : "", false);
			}
			return 1;
		}

		/// <summary>
		/// Returns the text between the last two dots, so "a.b.c" gives "b"; a name with fewer than
		/// two dots is returned whole.
		/// </summary>
		private string GetRootByName(string contr_name)
		{
			string sRoot = contr_name;
			int iPrefIdx = contr_name.LastIndexOf('.');
			if (-1 != iPrefIdx)
			{
				int iPrefIdx2 = contr_name.LastIndexOf('.', iPrefIdx - 1);
				if (-1 != iPrefIdx2)
					sRoot = contr_name.Substring(iPrefIdx2 + 1, iPrefIdx - iPrefIdx2 - 1);
			}
			return sRoot;
		}
		/// <summary>
		/// Joins the part between the last two dots with the part after the last dot, so "a.b.c"
		/// gives "bc". "a.c" gives "c", and a name with no dot is returned whole.
		/// </summary>
		private string GetMCContrName(string contr_name)
		{
			string sMCName = contr_name;
			int iPrefIdx = contr_name.LastIndexOf('.');
			if (-1 != iPrefIdx)
			{
				sMCName = contr_name.Substring(iPrefIdx + 1);
				int iPrefIdx2 = contr_name.LastIndexOf('.', iPrefIdx - 1);
				if (-1 != iPrefIdx2)
					sMCName = contr_name.Substring(iPrefIdx2 + 1, iPrefIdx - iPrefIdx2 - 1) + sMCName;
			}
			return sMCName;
		}

		/// <summary>
		/// Returns everything up to and including the second-to-last dot, so "a.b.c" gives "a."; a
		/// name with fewer than two dots is returned whole.
		/// </summary>
		private string GetSymbolPrefix(string contr_name)
		{
			string sPrefix = contr_name;
			int iPrefIdx = contr_name.LastIndexOf('.');
			if (-1 != iPrefIdx)
			{
				iPrefIdx = contr_name.LastIndexOf('.', iPrefIdx - 1);
				if (-1 != iPrefIdx)
					sPrefix = contr_name.Substring(0, iPrefIdx + 1);
			}
			return sPrefix;
		}

		/// <summary>
		/// A name neither cached nor marked incorrect is parsed and fetched, up to 6 times with a
		/// 5000 timeout, retrying after a 100 ms pause only when the request timed out. Success is
		/// cached. A not-found result marks the name incorrect so later calls skip the network.
		/// Returns 1 only when a non-null instrument is returned.
		/// </summary>
		public int GetContractByString(string strContract, ref Instrument_v1 c, ref InfoRequestStatus status)
		{
			int Ret = 0;
			if (false == ReqContrsToInstruments.ContainsKey(strContract) &&
				false == IsIncorrectContract(strContract))
			{
				string strAssetType = "";
				string strUic = "";
				string strForwardDate = "";
				if (Rest20.ParseSymbolName(strContract, ref strAssetType, ref strUic, ref strForwardDate))
				{
					strUic = GetUIC(strUic);
					for (int iTrials = 0; iTrials < 6; iTrials++)
					{
						c = Rest20.GetInstrumentInfo(strAssetType, strUic, strForwardDate, ref status, 5000);
						if (null != c)
						{
							ReqContrsToInstruments[strContract] = c;
							return 1;
						}
						if (false == status.reqTimeouted)
							break;
						System.Threading.Thread.Sleep(100);
					}

					if (true == status.notFounded)
					{
						AddIncorrectContr(strContract, strContract);
					}
				}
				return 0;
			}

			// Names already cached or marked incorrect come here; an incorrect name with no cache
			// entry returns 0.
			try
			{
				if (ReqContrsToInstruments.ContainsKey(strContract))
				{
					c = ReqContrsToInstruments[strContract];

					if (null != c)
					{
						Ret = 1;
					}
				}
			}
			catch (Exception) { }
			return Ret;
		}

		/// <summary>
		/// Only the empty string is rejected; null passes the check.
		/// </summary>
		static bool IsValidSymbolName(string sn)
		{
			if ("" == sn)
				return false;
			return true;
		}

		/// <summary>
		/// bInTimer makes a tick that arrives while the previous one is still running return at
		/// once. timer_n grows once per completed tick, so the intervals in ProcessDataOnTimer
		/// count processed ticks.
		/// </summary>
		private void OnTimedEvent(Object source, EventArgs e)
		{
			if (bInTimer)
				return;
			bInTimer = true;
			ProcessDataOnTimer();
			timer_n++;
			bInTimer = false;
		}

		/// <summary>
		/// A shorter pass than the timer's: replay check, optional status-line calculations, RT
		/// update, then either the connected notice or the connection check, with none of the
		/// interval tasks.
		/// </summary>
		private void ProcessAllData()
		{
			try
			{
				CheckNeedReplay();	// all comm to RT table can be done only in this thread
				if (ConnParams.m_bCalcStatusLine)
					UpdateRealTimeCalcs();
				UpdateRT();
				if (bNeedSendConnected)
				{
					bNeedSendConnected = false;
					UpdateAccountList(true);
				}
				else if (bLoginCompleted)
					CheckConnection();
			}
			catch (Exception) { }
		}

		private void ProcessDataOnTimer()
		{
			try
			{
				CheckNeedReplay();	// all comm to RT table can be done only in this thread
				// Intervals in ticks: 10 for timed-out requests and price resubscription, 100 for
				// the token refresh, 305 for calculations and resubscription, and 15 for starting
				// HT requests. When timer_n is 0, all of them run.
				if (0 == (timer_n % 10))
				{
					CheckTimeotedHTRequests();
					CheckNeedReSubscribeInfoPricesRT();
				}

				if (0 == (timer_n % 100))
				{
					if (IsNeedRefreshAccessToken())
						DoRefreshToken();
				}
				if (0 == (timer_n % 305))
				{
					if (ConnParams.m_bCalcStatusLine)
						UpdateRealTimeCalcs();
					CheckNeedReSubscribe();
				}
				if (0 == (timer_n % 15))
				{
					StartHTReqs();
				}

				UpdateRT();
				if (bNeedUpdateBalances)
				{
					bNeedUpdateBalances = false;
					if (bLoginCompleted)
						UpdateBalances();
				}
				// The pending account is read and cleared before OnInvalidAccount is called, so
				// each stored value is sent once.
				if (0 != InvalidAccountNeedSend.Length)
				{
					string strAcc = InvalidAccountNeedSend;
					InvalidAccountNeedSend = "";
					OnInvalidAccount(strAcc);
				}
				// The tick after bNeedSendConnected is set loads the account list instead of
				// checking the connection; checks resume on the following tick.
				if (bNeedSendConnected)
				{
					bNeedSendConnected = false;
					UpdateAccountList(true);
				}
				else if (bLoginCompleted)
					CheckConnection();

			}
			catch (Exception) { }
		}

		/// <summary>
		/// If the clock is behind the price or order heartbeat time, all four heartbeat times are
		/// reset to now and nothing is checked on this call.
		/// </summary>
		private void CheckConnection()
		{
			DateTime tmNow = DateTime.Now;
			if (tmNow < last_hbeat_time || tmNow < last_order_hbeat_time)
			{
				last_order_hbeat_time = last_hbeat_time = last_pos_hbeat_time = last_bal_hbeat_time = tmNow;
				return;
			}

			// A stream counts as lost after more than one minute without a heartbeat, and a
			// timestamp with zero Ticks turns its check off. The price check also needs at least
			// one RT subscription and an existing trade subscription.
			bool bHeartbeatLost = (RTSubscr.Count > 0) && (last_hbeat_time.Ticks > 0) && (tmNow - last_hbeat_time > new TimeSpan(0, 1, 0)) && IsTradeSubscriptionExist();
			bool bOrderHeartbeatLost = (last_order_hbeat_time.Ticks > 0) && (tmNow - last_order_hbeat_time > new TimeSpan(0, 1, 0));
			bool bPosHeartbeatLost = (last_pos_hbeat_time.Ticks > 0) && (tmNow - last_pos_hbeat_time > new TimeSpan(0, 1, 0));
			bool bBalHeartbeatLost = (last_bal_hbeat_time.Ticks > 0) && (tmNow - last_bal_hbeat_time > new TimeSpan(0, 1, 0));
			if (bHeartbeatLost || last_hbeat.need_reconnect || bOrderHeartbeatLost || last_order_hbeat.need_reconnect || bPosHeartbeatLost || bBalHeartbeatLost)
			{
				Log("CONNECTION_LOST No_hbeat= " + bHeartbeatLost + 
					" last_hbeat_time= " + last_hbeat_time + 
					" last_hbeat_time.Ticks= " + last_hbeat_time.Ticks +
					" No_order_hbeat = " + bOrderHeartbeatLost + 
					" No_pos_hbeat= " + bPosHeartbeatLost + " No_bal_hbeat= " + bBalHeartbeatLost);
				ResetHeartbeatTime();
				StartReconnect();
			}
			else 
			{
				// Every 30 ticks, positions are replayed if requested and no replay is marked
				// running. On multiples of 100 that are not multiples of 30, such as 100 but not
				// 300, the running mark is cleared.
				if (((0 == (timer_n % 30))))
				{
					if (bNeedReplayPositions && (false == bInReplayPositions))
					{
						bNeedReplayPositions = false;
						Log("~UpdatePositions on Timer");
						UpdatePositions();
					}
					CheckTimeoutedUpdateSubscr();
				}
				else if (((0 == (timer_n % 100))))
				{
					bInReplayPositions = false;
				}
			}
		}

		/// <summary>
		/// Waits until an account list exists; the flag is cleared before resubscribing, so one
		/// request causes one pass.
		/// </summary>
		private void CheckNeedReSubscribe()
		{
			if (bNeedCheckReSubscribe && null != acc_list)
			{
				bNeedCheckReSubscribe = false;
				ReSubscribeSymbols();
			}

		}
		private void CheckTimeotedHTRequests()
		{
			if (null != rest_api)
				rest_api.CheckTimeotedHTRequests();
		}
		/// <summary>
		/// The demo flag picks the socket URL, and the context id goes in the query next to the
		/// token. TLS 1.2 is set only for secure URLs. WaitTime is set twice, and the later one
		/// minute is the value in effect. Handlers are attached before Connect.
		/// </summary>
		private void WBSConnect(bool bDemoMode)
		{
			wbs = new WebSocket((bDemoMode? _webSocketConnectionUrl : _webSocketConnectionUrl_LIVE) + "?contextId=" + Rest20.GetContextID()
				+ "&authorization=" + Uri.EscapeDataString("BEARER " + saxo_auth.GetAccessToken()));	// websocket-sharp sends no custom headers: SAXO takes the token as a query parameter
			wbs.EmitOnPing = true;
			wbs.WaitTime = TimeSpan.FromSeconds(40);
			if (wbs.IsSecure)
			wbs.SslConfiguration.EnabledSslProtocols = System.Security.Authentication.SslProtocols.Tls12;
			if (wbs.IsSecure)
			Log("EnabledSslProtocols= " + wbs.SslConfiguration.EnabledSslProtocols);
			wbs.WaitTime = new TimeSpan(0, 1, 0);//1 min
			wbs.OnError += wbs_OnError;
			wbs.OnMessage += wbs_OnMessage;
			wbs.OnClose += wbs_OnClose;
			wbs.OnOpen += wbs_OnOpen;
			try
			{
				wbs.Connect();
				ResetHeartbeatTime();
				// Runs only when Connect does not throw; after an exception it is logged and
				// bLoginCompleted keeps its earlier value.
				bLoginCompleted = true;
			}
			catch (Exception e)
			{
				Log("wbs.Connect", e);
			}
		}
		/// <summary>
		/// A frame holds one or more messages back to back, and the loop reads them until the raw
		/// data is used up. Any error while parsing or dispatching is logged and the socket is
		/// closed.
		/// </summary>
		private void wbs_OnMessage(Object sender, MessageEventArgs e)
		{
			try
			{
				int iRndInd = 0;

				while (iRndInd < e.RawData.Length)
				{
					// Layout: an 8-byte message id, 2 skipped bytes, a 1-byte reference id length,
					// the ASCII reference id, a 1-byte payload format, a 4-byte payload length,
					// then the payload. BitConverter reads the numbers in the machine's byte
					// order.
					long iMsgId = BitConverter.ToInt64(e.RawData, iRndInd);
					iRndInd += 8;
					iRndInd += 2;
					byte cRefIdLen = e.RawData[iRndInd];
					iRndInd++;
					string sRefId = Encoding.ASCII.GetString(e.RawData, iRndInd, cRefIdLen);
					iRndInd += cRefIdLen;
					byte cPayloadFormat = e.RawData[iRndInd];
					iRndInd++;
					int iPayloadLen = BitConverter.ToInt32(e.RawData, iRndInd);
					iRndInd += 4;
					byte[] Payload = (new byte[iPayloadLen]);
					System.Array.Copy(e.RawData, iRndInd, Payload, 0, iPayloadLen);
					iRndInd += iPayloadLen;
					WebSocketMessage stParsedMsg =
						new WebSocketMessage
						{
							MessageId = iMsgId,
							ReferenceId = sRefId,
							PayloadFormat = cPayloadFormat,
							Payload = Payload
						};
					DispatchParsedMessage(stParsedMsg);
				}
			}
			catch (Exception Exc)
			{
				Log(string.Format("OnMessage WebSocket. Error: {0}", Exc.Message));
				Close();
			}
		}
		/// <summary>
		/// Passes each message to m_Events.Invoke, so _DispatchParsedMessage runs through it
		/// instead of directly in the socket callback.
		/// </summary>
		public void DispatchParsedMessage(WebSocketMessage parsedMessage)
		{
			m_Events.Invoke(new MethodInvoker(() =>
			{
				_DispatchParsedMessage(parsedMessage);
			}));
		}
	}
}
