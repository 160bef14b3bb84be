using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

using RestApi20.DataTypes;
using RestApi20.Communications;
using System.Web;
using System.Security.Cryptography;
using System.Web.Script.Serialization;

namespace RestApi20
{
	/// <summary>
	/// Defines the access to interfaces to trading solution for OANDA FXTrade and FXTrade Practice platforms.
	/// </summary>
	public class Rest20 : RestBase
	{
		/// <summary>
		/// Status codes returned by the public methods.
		/// </summary>
		const int RES_OK = 1;
		const int RES_FAIL = 0;

		/// <summary>
		/// Seconds a completed request stays tracked before cleanup.
		/// </summary>
		const int REQ_CLEAR_INFO_TIMEOUT = 30;

		static string s_apiServer = ServerUrl.Get("https://api-fxpractice.oanda.com/");
		static string s_apiStreamServer = ServerUrl.Get("https://stream-fxpractice.oanda.com/");

		static string s_apiRealServer = ServerUrl.Get("https://api-fxtrade.oanda.com/");
		static string s_apiRealStreamServer = ServerUrl.Get("https://stream-fxtrade.oanda.com/");

		/// <summary>
		/// Transaction id for heartbeats from the price stream, which carry none.
		/// </summary>
		const int INVALID_TRANS_ID = -1;

		static string MARKET_ORDER_TYPE = "MARKET";
		static string LIMIT_ORDER_TYPE = "LIMIT";
		static string STOP_ORDER_TYPE = "STOP";
		static string MARKET_IF_TOUCHED_ORDER_TYPE = "MARKET_IF_TOUCHED";
		static string STOP_LOSS_ORDER_TYPE = "STOP_LOSS";
		static string TAKE_PROFIT_ORDER_TYPE = "TAKE_PROFIT";
		static string TRAILING_STOP_LOSS_ORDER_TYPE = "TRAILING_STOP_LOSS";

		static HistoryRequestState INVALID_HT_REQUEST = new HistoryRequestState();

		/// <summary>
		/// These tables are static and shared by every instance. Rates are keyed by Symbols string,
		/// history by int id, and accounts and orders by account id. Each is created lazily by its
		/// subscribe method.
		/// </summary>
		static Hashtable ratesRequests = null;
		static Hashtable htRequests = null;
		static Hashtable accsRequests = null;
		static Hashtable ordersRequests = null;

		static Dictionary<string, DateTime> accsCompletedRequests = null;
		static Dictionary<int, DateTime> htCompletedRequests = null;

		static ErrorCallback errCallback = null;
		static LogCallback logCallback = null;

		public static string GetTradingServerURL()
		{
			if (bDemoMode)
				return s_apiServer;
			else
				return s_apiRealServer;
		}

		public static string GetStreamServerURL()
		{
			if (bDemoMode)
				return s_apiStreamServer;
			else
				return s_apiRealStreamServer;
		}

		public static TradeData_v2 GetTradeData(string account, long trade_id)
		{
			string requestString = GetTradingServerURL() + "v3/accounts/" + account + "/trades/" + trade_id;
			string responseString = MakeRequest(requestString, "GET", null);

			JavaScriptSerializer serializer = new JavaScriptSerializer();
			TradeData_v2 tradeData = null;
			try
			{
				tradeData = serializer.Deserialize<TradeData_v2>(responseString);

			}
			catch (Exception ex)
			{

			}

			return tradeData;
		}

		public static List<Order_v2> GetOrderList(string account)
		{
			string requestString = GetTradingServerURL() + "v3/accounts/" + account + "/pendingOrders";
			string responseString = MakeRequest(requestString, "GET", null);
			JavaScriptSerializer serializer = new JavaScriptSerializer();
			OrdersResponse_v2 ordersResponse = null;
			try
			{
				Log(responseString);
				ordersResponse = serializer.Deserialize<OrdersResponse_v2>(responseString);
			}
			catch (Exception ex)
			{

			}
			List<Order_v2> orders = new List<Order_v2>();
			if (ordersResponse!=null)
			{
				if (ordersResponse.orders.Count > 0)
					orders.AddRange(ordersResponse.orders);
				ExtendOrderForType<MarketOrder_v2>(ordersResponse, MARKET_ORDER_TYPE, responseString);
				ExtendOrderForType<LimitOrder_v2>(ordersResponse, LIMIT_ORDER_TYPE, responseString);
				// Market-if-touched orders are parsed with the limit-order shape and stored in
				// limit_order.
				ExtendOrderForType<LimitOrder_v2>(ordersResponse, MARKET_IF_TOUCHED_ORDER_TYPE, responseString);
				ExtendOrderForType<StopOrder_v2>(ordersResponse, STOP_ORDER_TYPE, responseString);
				ExtendOrderForType<StopLossOrder_v2>(ordersResponse, STOP_LOSS_ORDER_TYPE, responseString);
				ExtendOrderForType<TakeProfitOrder_v2>(ordersResponse, TAKE_PROFIT_ORDER_TYPE, responseString);
				ExtendOrderForType<TrailingStopLossOrder_v2>(ordersResponse, TRAILING_STOP_LOSS_ORDER_TYPE, responseString);
			
			}

			return orders;
		}

		/// <summary>
		/// Same scheme for orders: the body is reparsed as a list of T and matched by id. T must
		/// derive from OrderBase_v2. Exceptions here propagate to the caller of GetOrderList,
		/// because these calls are outside its try.
		/// </summary>
		protected static void ExtendOrderForType<T>(OrdersResponse_v2 orders_resp, String type, string sData)
		{
			JavaScriptSerializer serializer = new JavaScriptSerializer();
			var typeOrderList = serializer.Deserialize<TypeOrdersResponse_v2<T>>(sData);
			foreach (T o in typeOrderList.orders)
			{
				if ((o as OrderBase_v2).type == type)
				{
					foreach (Order_v2 o1 in orders_resp.orders)
					{
						var oo = (o as OrderBase_v2);
						if (oo.id == o1.id)
						{
							SetOrderInfo<T>(o1, o);
							break;
						}
					}
				}
			}

		}
		/// <summary>
		/// Stop-loss, take-profit and trailing-stop orders reuse the stop_order, limit_order and
		/// market_order slots respectively.
		/// </summary>
		protected static void SetOrderInfo<T>(Order_v2 o, T _o)
		{
			if (_o is MarketOrder_v2)
				o.market_order = _o as MarketOrder_v2;
			else if (_o is LimitOrder_v2)
				o.limit_order = _o as LimitOrder_v2;
			else if (_o is StopOrder_v2)
				o.stop_order = _o as StopOrder_v2;
			else if (_o is StopLossOrder_v2)
				o.stop_order = _o as StopOrder_v2;
			else if (_o is TakeProfitOrder_v2)
				o.limit_order = _o as LimitOrder_v2;
			else if (_o is TrailingStopLossOrder_v2)
				o.market_order = _o as MarketOrder_v2;
		}

		/// <summary>
		/// This returns null when nothing came back, but an empty list when the body failed to
		/// parse.
		/// </summary>
		public static List<Position_v2> GetPositions(string account)
		{
			string requestString = GetTradingServerURL() + "v3/accounts/" + account + "/openPositions";
			string responseString = MakeRequest(requestString, "GET", null);
			// MakeRequest returns an empty string on any failure, never null.
			if (responseString.Length <= 0)
				return null;

			JavaScriptSerializer serializer = new JavaScriptSerializer();
			PositionsResponse_v2 positionsResponse = null;
			try
			{
				responseString=ConvertPosAttrs(responseString);
				positionsResponse = serializer.Deserialize<PositionsResponse_v2>(responseString);
			}
			catch (Exception ex)
			{
				
			}

			List<Position_v2> positions = new List<Position_v2>();
			if (positionsResponse != null)
			{
				if (positionsResponse.positions.Count > 0)
					positions.AddRange(positionsResponse.positions);
			}
		
			return positions;
		}

		static string GetDateStr(DateTime dt)
		{
			// Builds an ISO-8601 query value with the colons percent-encoded. For example,
			// 14:07:09 on the 5th of March becomes "...-03-05T14%3A07%3A09Z". "Z" is appended
			// without any conversion, so dt is sent as if it were already UTC.
			return dt.ToString("yyyy-MM-dd") + "T" + dt.ToString("HH") + "%3A" + dt.ToString("mm") + "%3A" + dt.ToString("ss") + "Z";
		}

		public static IOrderProperties PostMarketOrder<T>
			(string account, string requestParams)
		{
			string requestString = GetTradingServerURL() + "v3/accounts/" + account + "/orders";
			string responseString = MakeRequest(requestString, "POST", requestParams);
			JavaScriptSerializer serializer = new JavaScriptSerializer();
			T resp = default(T);
			try{
				resp = serializer.Deserialize<T>(responseString);
			}
			catch (Exception ex){}
			return resp as IOrderProperties;
		}

		public static IOrderProperties ModifyOrder<T>
			(string account, long orderID, string requestParams)
		{
			string requestString = GetTradingServerURL() + "v3/accounts/" + account + "/orders/" + orderID;

			string responseString = MakeRequest(requestString, "PUT", requestParams);
			if (responseString.Length <= 0)
				return null;

			JavaScriptSerializer serializer = new JavaScriptSerializer();
			T resp = default(T);
			try
			{
				resp = serializer.Deserialize<T>(responseString);
			}
			catch (Exception ex) { }
			return resp as IOrderProperties;
		}


		/// <summary>
		/// The first pass reads the common fields and the type. The second pass reparses the same
		/// text as the matching concrete type. An unknown type returns false and leaves only the
		/// common fields. Malformed JSON throws to the caller.
		/// </summary>
		private static bool ParseOrderInfo(string responseString, ref Order_v2 order)
		{
			bool bParsed = false;
			JavaScriptSerializer serializer = new JavaScriptSerializer();
			TypeOrderResponse_v2<Order_v2> orderResp = null;

			orderResp = serializer.Deserialize<TypeOrderResponse_v2<Order_v2>>(responseString);
			order = orderResp.order;
			if (order.type == MARKET_ORDER_TYPE)
			{
				TypeOrderResponse_v2<MarketOrder_v2> marketOrderResp = null;

				marketOrderResp = serializer.Deserialize<TypeOrderResponse_v2<MarketOrder_v2>>(responseString);
				order.market_order = marketOrderResp.order;
				bParsed = true;
			}
			else if (order.type == LIMIT_ORDER_TYPE || order.type == MARKET_IF_TOUCHED_ORDER_TYPE)
			{
				TypeOrderResponse_v2<LimitOrder_v2> limitOrderResp = null;

				limitOrderResp = serializer.Deserialize<TypeOrderResponse_v2<LimitOrder_v2>>(responseString);
				order.limit_order = limitOrderResp.order;
				bParsed = true;
			}
			else if (order.type == STOP_ORDER_TYPE)
			{
				TypeOrderResponse_v2<StopOrder_v2> stopOrderResp = null;

				stopOrderResp = serializer.Deserialize<TypeOrderResponse_v2<StopOrder_v2>>(responseString);
				order.stop_order = stopOrderResp.order;
				bParsed = true;
			}
			else if (order.type == STOP_LOSS_ORDER_TYPE)
			{
				TypeOrderResponse_v2<StopLossOrder_v2> stopOrderResp = null;

				stopOrderResp = serializer.Deserialize<TypeOrderResponse_v2<StopLossOrder_v2>>(responseString);
				order.stop_order = stopOrderResp.order;
				bParsed = true;
			}
			else if (order.type == TAKE_PROFIT_ORDER_TYPE)
			{
				TypeOrderResponse_v2<TakeProfitOrder_v2> limitOrderResp = null;

				limitOrderResp = serializer.Deserialize<TypeOrderResponse_v2<TakeProfitOrder_v2>>(responseString);
				order.limit_order = limitOrderResp.order;
				bParsed = true;
			}
			else if (order.type == TRAILING_STOP_LOSS_ORDER_TYPE)
			{
				TypeOrderResponse_v2<TrailingStopLossOrder_v2> marketOrderResp = null;

				marketOrderResp = serializer.Deserialize<TypeOrderResponse_v2<TrailingStopLossOrder_v2>>(responseString);
				order.market_order = marketOrderResp.order;
				bParsed = true;
			}

			return bParsed;
		}

		public static OrderResponse_v2 GetOrderInfo(string account, long orderID)
		{
			string requestString = GetTradingServerURL() + "v3/accounts/" + account + "/orders/" + orderID;
			string responseString = MakeRequest(requestString, "GET", null);

			JavaScriptSerializer serializer = new JavaScriptSerializer();
			OrderResponse_v2 orderResponse = null;
			try
			{
				orderResponse = serializer.Deserialize<OrderResponse_v2>(responseString);
				if (orderResponse != null)
				{
					var order = new Order_v2();
					// The parse result is not checked. The order built here replaces whatever
					// OrderResponse_v2 held.
					ParseOrderInfo(responseString, ref order);
					orderResponse.order = order;
				}
			}
			catch (Exception ex)
			{
				
			}

			return orderResponse;
		}

		/// <summary>
		/// Success requires an orderCancelTransaction in the reply. An empty or unparsable reply
		/// counts as failure.
		/// </summary>
		public static int CancelOrder(string account, long orderID)
		{
			string requestString = GetTradingServerURL() + "v3/accounts/" + account + "/orders/" + orderID.ToString() + "/cancel";
			string responseString = MakeRequest(requestString, "PUT", null);
			if (responseString.Length <= 0)
				return RES_FAIL;

			JavaScriptSerializer serializer = new JavaScriptSerializer();
			OrderCancelResponse_v2 cancelResp = null;
			try
			{
				cancelResp = serializer.Deserialize<OrderCancelResponse_v2>(responseString);
			}
			catch (Exception ex)
			{
				
			}
			if (cancelResp == null)
				return RES_FAIL;
			if (cancelResp.orderCancelTransaction == null)
				return RES_FAIL;
			return RES_OK;
		}

		public static List<Instrument_v2> GetInstruments(string account)
		{
			string requestString = GetTradingServerURL() + "v3/accounts/" + account + "/instruments";
			string responseString = MakeRequest(requestString, "GET", null);
			JavaScriptSerializer serializer = new JavaScriptSerializer();
			InstrumentsResponse_v2 instrumentsResponse = null;
			try
			{
				instrumentsResponse = serializer.Deserialize<InstrumentsResponse_v2>(responseString);
			}
			catch (Exception ex)
			{
				
			}
			List<Instrument_v2> instruments = new List<Instrument_v2>();
			if (instrumentsResponse != null)
			{
				if (instrumentsResponse.instruments.Count > 0)
					instruments.AddRange(instrumentsResponse.instruments);
			}
			return instruments;
		}

		/// <summary>
		/// A synthetic heartbeat stamped with local time, with need_reconnect set so the consumer
		/// reopens the stream.
		/// </summary>
		private void SendConnectionLost(ref RatesRequestState myRequestState)
		{
			Heartbeat hbeat = new Heartbeat();
			hbeat.heartbeat = new HeartbeatData();
			hbeat.heartbeat.time = DateTime.Now;
			hbeat.need_reconnect = true;
			myRequestState.hbit_callback.Invoke(hbeat);
		}
		protected void RatesRespCallback(IAsyncResult asynchronousResult)
		{
			RatesRequestState myRequestState = null;
			try
			{
				myRequestState = (RatesRequestState)asynchronousResult.AsyncState;

				HttpWebRequest request = myRequestState.request;

				myRequestState.response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);

				Stream responseStream = myRequestState.response.GetResponseStream();

				myRequestState.responseStream = responseStream;

				responseStream.BeginRead(myRequestState.bufferRead, 0, XmlConstants.BUFFER_SIZE,
				   new AsyncCallback(RatesReadCallBack), myRequestState);

			}
			catch (WebException ex)
			{
				SendError("RatesRespCallback exc Status= " + ex.Status);
				switch (ex.Status)
				{
					// Only connect and send failures produce a reconnect heartbeat. Other statuses
					// are reported and logged only.
					case WebExceptionStatus.ConnectFailure:
					case WebExceptionStatus.SendFailure:
						if (myRequestState != null) SendConnectionLost(ref myRequestState);
						break;
				}
				Log("RatesRespCallback", ex);
			}
			catch (Exception ex)
			{
				Log("RatesRespCallback", ex);
			}
		}

		protected void RatesReadCallBack(IAsyncResult asyncResult)
		{
			
			RatesRequestState rates_state_ = null;
			String sData = "";
			Stream responseStream = null;
			bool bHBReaded = false;
			bool bDataReaded = false;
			try
			{
				///Access the RequestState we passed in
				//and get the stream data out of it.
				rates_state_ = (RatesRequestState)asyncResult.AsyncState;
				responseStream = rates_state_.responseStream;
				if (responseStream == null)
					return;
				int read = responseStream.EndRead(asyncResult);
				bDataReaded = true;
				if (read > 0)
				{
					rates_state_.nodata_read = false;
					// Once stopped, sData stays empty. Any held fragment is still processed, but
					// no further read is issued.
					if (rates_state_.IsStarted())
					{
						// Each chunk is decoded as ASCII on its own, so any non-ASCII byte turns
						// into '?'.
						sData = System.Text.Encoding.ASCII.GetString(rates_state_.bufferRead, 0, read);
					}
					if (rates_state_.prev_str.Length > 0)
					{
						sData = rates_state_.prev_str + sData;
						rates_state_.prev_str = "";
					}

					string[] separator = { "\n" };
					string[] tokens = sData.Split(separator, StringSplitOptions.RemoveEmptyEntries);
					var serializer = new JavaScriptSerializer();
					List<Price_v2> prices = new List<Price_v2>();
					foreach (var token in tokens)
					{
						Price_v2 price_v2 = null;
						// A line that does not end in '}' was cut off at the read boundary. It is
						// kept in prev_str and prepended to the next chunk. Only the last such
						// fragment survives, because each one overwrites prev_str.
						if (token.Length > 0 && token.Last() != '}')
							rates_state_.prev_str = token;
						else
						{
							try
							{
								price_v2 = serializer.Deserialize<Price_v2>(token);
								rates_state_.prev_str = "";
							}
							catch (Exception ex)
							{
								// A line that fails to parse is kept for the next read, on the
								// assumption that more bytes will complete it.
								rates_state_.prev_str = token;
							}

							bool bPrice = false;
							if (price_v2 != null && price_v2.instrument != null)
							{
								// A token counts as a price only when it names an instrument and
								// has at least one non-zero closeout price. Anything else is
								// retried as a heartbeat.
								bPrice = ((price_v2.instrument.Length > 0) && (0 != price_v2.closeoutAsk || 0 != price_v2.closeoutBid));
							}

							if (!bPrice)
							{
								Heartbeat hbeat = null;
								PricingHeartbeat_v2 hb_hs = null;
								try
								{
									hb_hs = serializer.Deserialize<PricingHeartbeat_v2>(token);
									if (hb_hs != null && hb_hs.type != null && "HEARTBEAT" == hb_hs.type)
									{
										// A heartbeat whose time is missing deserializes to
										// DateTime.MinValue (year 1) and fails this test, so no
										// callback fires. prev_str is still cleared either way.
										if (hb_hs.time.Year >= 2018)
										{
											hbeat = new Heartbeat();
											hbeat.heartbeat.account = 0;
											hbeat.heartbeat.last_trans_id = INVALID_TRANS_ID;
											hbeat.heartbeat.time = hb_hs.time;
											hbeat.need_reconnect = false;
										}

										rates_state_.prev_str = "";
									}
								}
								catch(Exception ex)
								{
								}
								if (hbeat!=null)
									rates_state_.hbit_callback.Invoke(hbeat);
								hbeat = null;
							}
							else
								prices.Add(price_v2);
						}
					}
					if (prices.Count > 0)
						rates_state_.callback.Invoke(prices);

					if (rates_state_.IsStarted())
					{
						responseStream.BeginRead(rates_state_.bufferRead, 0, XmlConstants.BUFFER_SIZE,
						 new AsyncCallback(RatesReadCallBack), (object)rates_state_);
					}

					bHBReaded = true;
				}
				else
				{
					Log("RatesReadCallBack 0; nodata_read= " + rates_state_.nodata_read + " prev_str= " + rates_state_.prev_str);
					// The first zero-byte read is tolerated and another read is issued. A second
					// zero-byte read in a row, with no data in between, reports a lost connection.
					// Any non-empty read resets nodata_read.
					if (!rates_state_.nodata_read)
					{
						rates_state_.nodata_read = true;
						if (rates_state_.bufferRead != null)
							responseStream.BeginRead(rates_state_.bufferRead, 0, XmlConstants.BUFFER_SIZE,
							 new AsyncCallback(RatesReadCallBack), (object)rates_state_);
						bHBReaded = true;
					}
					else
					{
						SendConnectionLost(ref rates_state_);
					}
				}
			}
			catch (WebException ex)
			{
				SendError("RatesReadCallBack_ exc Status= " + ex.Status);
				Log("RatesReadCallBack", ex);
			}
			catch (Exception ex)
			{
				Log("RatesReadCallBack_", ex);
				if (sData != null)
					Log("sData= " + sData);
				String stackTrace = ex.StackTrace;
				if (stackTrace != null)
					Log("stack= " + stackTrace);
				if (ex.InnerException != null && ex.InnerException.StackTrace != null)
					Log("stackIE= " + ex.InnerException.StackTrace);
				Log("RatesReadCallBack error");
				// Recovery after an unexpected error. If EndRead had not completed, it is finished
				// here. If the next read was not yet issued, it is issued so the stream keeps
				// flowing. If either step throws, a reconnect heartbeat is sent.
				if ((responseStream != null)&&(rates_state_ != null))
				{
					try
					{
						Log("RatesReadCallBack beg_read");
						if (!bDataReaded)
							responseStream.EndRead(asyncResult);
						
						if (!bHBReaded)
							responseStream.BeginRead(rates_state_.bufferRead, 0, XmlConstants.BUFFER_SIZE,
						  new AsyncCallback(RatesReadCallBack), (object)rates_state_);
						Log("RatesReadCallBack end_read");
					}
					catch(Exception ex1)
					{
						Log("RatesReadCallBack bad");
						if (rates_state_ != null) SendConnectionLost(ref rates_state_);
					}
				}
			}
		}

		int AdviseRealtime(string account, string Symbols, PriceCallback callback,HeartbeatCallback hbeat_callback)
		{
			int ret_code = RES_FAIL;
			try
			{
				RatesRequestState myRequestState = new RatesRequestState();
				myRequestState.callback = callback;
				myRequestState.hbit_callback = hbeat_callback;

				string requestString = GetStreamServerURL() + "v3/accounts/" + account + "/pricing/stream?instruments=" + Symbols;
				HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(requestString);
				request.Proxy = GlobalProxySelection.GetEmptyWebProxy();

				request.Method = "GET";
				request.Accept = "*/*";
				Set_HTTP_Header(ref request);
				// Streams use a connection of their own rather than a pooled keep-alive one.
				request.KeepAlive = false;

				myRequestState.symbol = Symbols;
				myRequestState.GetKey();
				myRequestState.request_str = requestString;

				myRequestState.request = request;
				// A second subscription with the same Symbols string overwrites the entry without
				// stopping the earlier state.
				ratesRequests[Symbols] = myRequestState;

				ret_code = RES_OK;
			}
			catch (WebException ex)
			{
				Log("AdviseRealtime", ex);
			}
			catch (Exception ex)
			{
				Log("AdviseRealtime", ex);
			}

			return ret_code;
		}

		public int SubscribeSymbolRT(string account, string Symbols, PriceCallback callback, HeartbeatCallback hbeat_callback)
		{
			if (ratesRequests == null)
				ratesRequests = new Hashtable();

			// The return code is ignored and only the table entry is checked. If building fails
			// while an older entry for Symbols exists, that older state is started again.
			AdviseRealtime(account, Symbols, callback, hbeat_callback);
			if (!ratesRequests.ContainsKey(Symbols))
				return RES_FAIL;

			RatesRequestState myRequestState = (RatesRequestState)ratesRequests[Symbols];
			string err_msg = "";
			if (!myRequestState.Start(new AsyncCallback(RatesRespCallback), ref err_msg))
			{
				myRequestState.completed = true;
				SendError(err_msg);
			}
			// This returns RES_OK even when Start fails. The failure reaches the error callback
			// only.
			return RES_OK;
		}

		public int UnsubscribeSymbolRT(string account, string Symbols)
		{
			if (ratesRequests != null)
			{
				// Every price stream is stopped, whatever account or Symbols are passed. Entries
				// stay in the table.
				foreach (RatesRequestState child in ratesRequests.Values)
				{
					try
					{
						child.Stop();
					}
					catch (Exception)
					{ }
				}
			}
			return RES_OK;
		}



		protected void OrdersRespCallback(IAsyncResult asynchronousResult)
		{
			try
			{
				OrdersListenerState myRequestState = (OrdersListenerState)asynchronousResult.AsyncState;

				HttpWebRequest request = myRequestState.request;

				myRequestState.response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);

				Stream responseStream = myRequestState.response.GetResponseStream();

				myRequestState.responseStream = responseStream;

				responseStream.BeginRead(myRequestState.bufferRead, 0, XmlConstants.BUFFER_SIZE,
				   new AsyncCallback(OrdersReadCallBack), myRequestState);
			}
			catch (WebException ex)
			{
				SendError(ex);
			}
			catch (Exception ex)
			{
				SendError(ex);
			}
		}

		protected static void SetTransInfo<T>(Transaction_v2 tr, T _tr)
		{
			if (_tr is MarketOrderTransaction_v2)
				tr.market_order_trans = _tr as MarketOrderTransaction_v2;
			else if (_tr is MarketOrderRejectTransaction_v2)
				tr.market_order_reject_trans = _tr as MarketOrderRejectTransaction_v2;
			else if (_tr is LimitOrderTransaction_v2)
				tr.limit_order_trans = _tr as LimitOrderTransaction_v2;
			else if (_tr is LimitOrderRejectTransaction_v2)
				tr.limit_order_reject_trans = _tr as LimitOrderRejectTransaction_v2;
			else if (_tr is StopOrderTransaction_v2)
				tr.stop_order_trans = _tr as StopOrderTransaction_v2;
			else if (_tr is StopOrderRejectTransaction_v2)
				tr.stop_order_reject_trans = _tr as StopOrderRejectTransaction_v2;
			else if (_tr is OrderFillTransaction_v2)
				tr.order_fill_trans = _tr as OrderFillTransaction_v2;
			else if (_tr is OrderCancelTransaction_v2)
				tr.order_cancel_trans = _tr as OrderCancelTransaction_v2;
			else if (_tr is OrderCancelRejectTransaction_v2)
				tr.order_cancel_reject_trans = _tr as OrderCancelRejectTransaction_v2;
			else if (_tr is OrderClientExtensionsModifyTransaction_v2)
				tr.order_client_extensions_modify_trans = _tr as OrderClientExtensionsModifyTransaction_v2;
		}

		/// <summary>
		/// An unknown transaction type returns false, so OrdersReadCallBack does not forward it.
		/// </summary>
		private bool ParseTransInfo(string responseString, ref Transaction_v2 transaction)
		{
			JavaScriptSerializer serializer = new JavaScriptSerializer();
			if ("MARKET_ORDER" == transaction.type)
				transaction.market_order_trans = serializer.Deserialize<MarketOrderTransaction_v2>(responseString);
			else if ("MARKET_ORDER_REJECT" == transaction.type)
				transaction.market_order_reject_trans = serializer.Deserialize<MarketOrderRejectTransaction_v2>(responseString);
			else if ("LIMIT_ORDER" == transaction.type || "MARKET_IF_TOUCHED_ORDER" == transaction.type)
				transaction.limit_order_trans = serializer.Deserialize<LimitOrderTransaction_v2>(responseString);
			else if ("LIMIT_ORDER_REJECT" == transaction.type)
				transaction.limit_order_reject_trans = serializer.Deserialize<LimitOrderRejectTransaction_v2>(responseString);
			else if ("STOP_ORDER" == transaction.type)
				transaction.stop_order_trans = serializer.Deserialize<StopOrderTransaction_v2>(responseString);
			else if ("STOP_ORDER_REJECT" == transaction.type)
				transaction.stop_order_reject_trans = serializer.Deserialize<StopOrderRejectTransaction_v2>(responseString);
			else if ("ORDER_FILL" == transaction.type)
				transaction.order_fill_trans = serializer.Deserialize<OrderFillTransaction_v2>(responseString);
			else if ("ORDER_CANCEL" == transaction.type)
				transaction.order_cancel_trans = serializer.Deserialize<OrderCancelTransaction_v2>(responseString);
			else if ("ORDER_CANCEL_REJECT" == transaction.type)
				transaction.order_cancel_reject_trans = serializer.Deserialize<OrderCancelRejectTransaction_v2>(responseString);
			else if ("ORDER_CLIENT_EXTENSIONS_MODIFY" == transaction.type)
				transaction.order_client_extensions_modify_trans = serializer.Deserialize<OrderClientExtensionsModifyTransaction_v2>(responseString);
			else
				return false;
			return true;
		}

		protected void OrdersReadCallBack(IAsyncResult asyncResult)
		{
			
			try
			{
				///Access the RequestState we passed in
				//and get the stream data out of it.
				OrdersListenerState myRequestState = (OrdersListenerState)asyncResult.AsyncState;
				Stream responseStream = myRequestState.responseStream;
				if (responseStream == null)
					return;
				int read = responseStream.EndRead(asyncResult);
				if (read > 0)
				{
					string sData = "";
					if (myRequestState.IsStarted())
					{
						sData = System.Text.Encoding.ASCII.GetString(myRequestState.bufferRead, 0, read);
					}

					if (myRequestState.prev_str.Length > 0)
					{
						sData = myRequestState.prev_str + sData;
						myRequestState.prev_str = "";
					}
					Log(sData);

					string[] separator = { "\n" };
					string[] tokens = sData.Split(separator, StringSplitOptions.RemoveEmptyEntries);
					if (tokens.Length > 1)
						Log("!!!!!!!!!!!!TRANS_BLOCK: "+ sData);

					var serializer = new JavaScriptSerializer();
					List<Transaction_v2> transactions = new List<Transaction_v2>();
					foreach (var token in tokens)
					{
						Transaction_v2 trans = null;
						try
						{
							trans = serializer.Deserialize<Transaction_v2>(token);
						}
						catch(Exception ex)
						{
							// Unlike the price stream, any line that fails to parse is kept,
							// whatever its last character.
							myRequestState.prev_str = token;
						}

						if (trans!=null)
						{
							// A transaction-stream line with id 0 is treated as a heartbeat, since
							// heartbeats carry no transaction id.
							if (0L == trans.id)
							{
								Heartbeat hbeat = null;
								try
								{
									TransactionHeartbeat_v2 hb_hs = serializer.Deserialize<TransactionHeartbeat_v2>(token);
									hbeat = new Heartbeat();
									hbeat.heartbeat.account = myRequestState.account_id;
									hbeat.heartbeat.last_trans_id = hb_hs.lastTransactionID;
									hbeat.heartbeat.time = hb_hs.time;
									hbeat.need_reconnect = false;
								}
								catch (Exception ex)
								{
									
								}
								if (hbeat != null)
									myRequestState.hbit_callback.Invoke(hbeat);
								hbeat = null;
							}
							else
							{
								if (ParseTransInfo(token, ref trans))
								{
									transactions.Add(trans);
								}
							}
						}
					}
					if (transactions.Count > 0)
						myRequestState.trans_callback.Invoke(transactions);

					if (myRequestState.IsStarted())
					{
						responseStream.BeginRead(myRequestState.bufferRead, 0, XmlConstants.BUFFER_SIZE,
					 new AsyncCallback(OrdersReadCallBack), (object)myRequestState);
					}
				}
				else
				{
					// End of the transaction stream. The stream is closed and cleared, so any late
					// callback returns at the null check.
					SendError("!!OrdersReadCallBack 0");
					myRequestState.responseStream.Close();
					myRequestState.responseStream = null;
				}
			}
			catch (WebException ex)
			{
				SendError(ex);
			}
			catch (Exception ex)
			{
				SendError(ex);
			}
		}

		public int SubscribeOrders(string accountID, TransactionCallback callback, HeartbeatCallback hbeat_callback)
		{
			if (ordersRequests == null)
				ordersRequests = new Hashtable();

			AdviseOrderEvents(accountID, callback, hbeat_callback);
			// As with prices, success is judged by the table entry, not by the return code.
			if (!ordersRequests.ContainsKey(accountID))
				return RES_FAIL;

			OrdersListenerState myRequestState = (OrdersListenerState)ordersRequests[accountID];
			string err_msg = "";
			if (!myRequestState.Start(new AsyncCallback(OrdersRespCallback), ref err_msg))
			{
				myRequestState.completed = true;
				SendError(err_msg);
			}
			return RES_OK;
		}

		public int UnsubscribeOrders()
		{
			if (ordersRequests != null)
			{
				// Stops every transaction stream. Entries stay in the table.
				foreach (OrdersListenerState child in ordersRequests.Values)
				{
					try
					{
						child.Stop();
					}
					catch (Exception)
					{ }
				}
			}
			return RES_OK;
		}

		int AdviseOrderEvents(string accountID, TransactionCallback callback, HeartbeatCallback hbeat_callback)
		{
			int ret_code = RES_FAIL;

			try
			{
				OrdersListenerState myRequestState = new OrdersListenerState(Account_v2.GetAccountIDByName(accountID));
				myRequestState.trans_callback = callback;
				myRequestState.hbit_callback = hbeat_callback;

				string requestString = GetStreamServerURL() + "v3/accounts/" + accountID + "/transactions/stream";
				HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(requestString);
				request.Proxy = GlobalProxySelection.GetEmptyWebProxy();
				request.Method = "GET";
				request.Accept = "*/*";
				Set_HTTP_Header(ref request);
				request.KeepAlive = false;

				myRequestState.symbol = "";
				myRequestState.GetKey();
				myRequestState.request_str = "";

				myRequestState.request = request;
				ordersRequests[accountID] = myRequestState;

				ret_code = RES_OK;
			}
			catch (WebException ex)
			{
				Log("AdviseOrderEvents", ex);
			}
			catch (Exception ex)
			{
				Log("AdviseOrderEvents", ex);
			}

			return ret_code;
		}

		public bool IsOrdersSubscribed()
		{
			if (ordersRequests != null)
			{
				foreach (OrdersListenerState child in ordersRequests.Values)
				{
					if (child.IsStarted())
						return true;
				}
			}
			return false;
		}
		public bool IsOrdersSubscribed(string AID)
		{
			return ((ordersRequests != null) && ordersRequests.ContainsKey(AID) && ((OrdersListenerState)ordersRequests[AID]).IsStarted());
		}

		protected static void SendError(WebException e)
		{
			if (errCallback != null)
			{
				errCallback(-1, e.Message);
			}
		}

		protected static void SendError(Exception e)
		{
			if (errCallback != null)
			{
				errCallback(-1, e.Message);
			}
		}
		protected static void SendError(string e)
		{
			if (errCallback != null)
			{
				errCallback(-1, e);
			}
		}
		public static void Log(string txt)
		{
			if (logCallback != null)
			{
				logCallback(txt);
			}
		}
		public static void Log(string method, WebException e)
		{
			if (e != null)
				Log(method + " WebException Status= " + e.Status.ToString()
					+ " Message= " + (e.Message!=null?e.Message:"") + " errText= " + GetWebErrorText(e));
		}

		public static void Log(string method, Exception e)
		{
			if (e != null)
				Log(method + " Exception Message= " + (e.Message != null ? e.Message : "") );
		}

		protected void CandlesRespCallback(IAsyncResult asynchronousResult)
		{
			// A placeholder, so the catch blocks can read id and callback even if the AsyncState
			// cast fails.
			HistoryRequestState myRequestState = RestApi20.Rest20.INVALID_HT_REQUEST;
			try
			{
				myRequestState = (HistoryRequestState)asynchronousResult.AsyncState;
				// AsyncCompleted is reported before EndGetResponse, so the caller sees it even
				// when the response then fails and Aborted follows.
				if (asynchronousResult.IsCompleted && myRequestState.callback!=null)
					myRequestState.callback(myRequestState.id, null, null, EHistoryRequestStatus.AsyncCompleted);

				HttpWebRequest request = myRequestState.request;
				
				myRequestState.response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);

				Stream responseStream = myRequestState.response.GetResponseStream();

				myRequestState.responseStream = responseStream;

				responseStream.BeginRead(myRequestState.bufferRead, 0, XmlConstants.BUFFER_SIZE,
				   new AsyncCallback(CandlesReadCallBack), myRequestState);

			}
			catch (WebException ex)
			{
				Log("HT request error " + ex.Message + ", "+ GetWebErrorText(ex) +" ID= "+ myRequestState.id);
				if (myRequestState.callback != null)
					myRequestState.callback(myRequestState.id, null, null, EHistoryRequestStatus.Aborted);
			}
			catch (Exception ex)
			{
				Log("HT request error " + ex.Message + " ID= " + myRequestState.id);
				if (myRequestState.callback != null)
					myRequestState.callback(myRequestState.id, null, null, EHistoryRequestStatus.Aborted);
			}
		}
		private static System.DateTime CorrectDayTime(string symbol, System.DateTime dt, int dailyAlignment, int alignmentTimezone)
		{
			// Daily stamps always gain 2 minutes. The three listed index symbols gain 2 more
			// hours. Otherwise alignment 16 adds 18 h, alignment 22 adds 2 h, and any other
			// alignment adds 22 h. For example, 00:00 with alignment 22 becomes 02:02.
			dt = dt.AddMinutes(2);
			if (("AU200_AUD" == symbol) || ("HK33_HKD" == symbol) || ("SG30_SGD" == symbol))
			{
				dt = dt.AddHours(2);
			}
			else
			{
				if (dailyAlignment == 16)
				{
					dt = dt.AddHours(18);
				}
				else if (dailyAlignment == 22)
				{
					dt = dt.AddHours(2);
				}
				else
					dt = dt.AddHours(22);
			}
			return dt;
		}
		protected void CandlesReadCallBack(IAsyncResult asyncResult)
		{
			try
			{
				///Access the RequestState we passed in
				//and get the stream data out of it.
				HistoryRequestState myRequestState = (HistoryRequestState)asyncResult.AsyncState;
				Stream responseStream = myRequestState.responseStream;
				if (responseStream == null)
					return;
				int read = responseStream.EndRead(asyncResult);
				if (myRequestState.granularity == "D")
					Log("read " + read + " bytes for id= " + myRequestState.id);
					
				if (read > 0)
				{
					if (myRequestState.IsStarted())
					{
						// The whole body is accumulated and parsed only on the zero-byte read that
						// marks its end. If the state is no longer started, reading simply stops
						// and no callback is made.
						myRequestState.requestData.Append(System.Text.Encoding.ASCII.GetString(myRequestState.bufferRead, 0, read));
						responseStream.BeginRead(myRequestState.bufferRead, 0, XmlConstants.BUFFER_SIZE,
						 new AsyncCallback(CandlesReadCallBack), myRequestState);
					}
				}
				else
				{
					var serializer = new JavaScriptSerializer();
					List<CandleTrade> candles_trade = new List<CandleTrade>();
					List<CandleAskBid> candles_askbid = new List<CandleAskBid>();
					Candles_v2 candlesResp_v2 = null;
					try
					{
						String strString = myRequestState.requestData.ToString();
						// Replaces every "Inf" in the body with "0" so the deserializer does not
						// choke on infinite values. The replacement applies anywhere in the text,
						// including inside strings.
						strString = strString.Replace("Inf", "0");
						candlesResp_v2 = serializer.Deserialize<Candles_v2>(strString);
					}
					catch (Exception ex)
					{

					}
					if (candlesResp_v2 != null && candlesResp_v2.candles.Count > 0)
					{
						foreach (Candlestick_v2 candle in candlesResp_v2.candles)
						{
							if (candle.mid!=null)
							{
								CandleTrade curCandle = new CandleTrade();
								curCandle.time = candle.time;
								// Prices arrive as strings with '.' decimals, hence the invariant
								// culture. A value that fails to parse throws to the outer catch,
								// so the request then gets no Complete callback and no Stop.
								curCandle.openMid = Double.Parse(candle.mid.o, System.Globalization.CultureInfo.InvariantCulture);
								curCandle.highMid = Double.Parse(candle.mid.h, System.Globalization.CultureInfo.InvariantCulture);
								curCandle.lowMid = Double.Parse(candle.mid.l, System.Globalization.CultureInfo.InvariantCulture);
								curCandle.closeMid = Double.Parse(candle.mid.c, System.Globalization.CultureInfo.InvariantCulture);
								curCandle.volume = candle.volume;
								// Every candle is marked complete regardless of any flag in the
								// response.
								curCandle.complete = true;
								candles_trade.Add(curCandle);
							}

							if (candle.ask!=null || candle.bid != null)
							{
								CandleAskBid curCandle = new CandleAskBid();
								curCandle.time = candle.time;
								if (candle.ask!=null)
								{
									curCandle.openAsk = Double.Parse(candle.ask.o, System.Globalization.CultureInfo.InvariantCulture);
									curCandle.highAsk = Double.Parse(candle.ask.h, System.Globalization.CultureInfo.InvariantCulture);
									curCandle.lowAsk = Double.Parse(candle.ask.l, System.Globalization.CultureInfo.InvariantCulture);
									curCandle.closeAsk = Double.Parse(candle.ask.c, System.Globalization.CultureInfo.InvariantCulture);
								}
								if (candle.bid!=null)
								{
									curCandle.openBid = Double.Parse(candle.bid.o, System.Globalization.CultureInfo.InvariantCulture);
									curCandle.highBid = Double.Parse(candle.bid.h, System.Globalization.CultureInfo.InvariantCulture);
									curCandle.lowBid = Double.Parse(candle.bid.l, System.Globalization.CultureInfo.InvariantCulture);
									curCandle.closeBid = Double.Parse(candle.bid.c, System.Globalization.CultureInfo.InvariantCulture);
								}
								curCandle.volume = candle.volume;
								curCandle.complete = true;
								candles_askbid.Add(curCandle);
							}
						}
					}

					if (myRequestState.granularity == "M1")
					{
						// One-minute candle stamps are moved forward by one minute; for example,
						// 10:15 becomes 10:16.
						for (int i = 0; i < candles_trade.Count; i++)
							candles_trade[i].time = candles_trade[i].time.AddMinutes(1);

						for (int i = 0; i < candles_askbid.Count; i++)
							candles_askbid[i].time = candles_askbid[i].time.AddMinutes(1);
					}
					else if(myRequestState.granularity == "D")
					{
						for (int i = 0; i < candles_trade.Count; i++)
							candles_trade[i].time = CorrectDayTime(myRequestState.symbol, candles_trade[i].time, myRequestState.dailyAlignment, myRequestState.alignmentTimezone);

						for (int i = 0; i < candles_askbid.Count; i++)
							candles_askbid[i].time = CorrectDayTime(myRequestState.symbol, candles_askbid[i].time, myRequestState.dailyAlignment, myRequestState.alignmentTimezone);
					}

					myRequestState.callback(myRequestState.id, candles_trade, candles_askbid, EHistoryRequestStatus.Complete);
					myRequestState.Stop();
				}
			}
			catch (WebException ex)
			{
			}
			catch (Exception ex)
			{
			}
		}

		protected static int AdviseHistory(int id, string curPair, string accountid, 
										string granularity, DateTime start, DateTime finish, string candle_fmt,
										int dailyAlignment, int alignmentTimezone, HistoryCallback callback)
		{
			int ret_code = RES_FAIL;
			try
			{
				HistoryRequestState myRequestState = new HistoryRequestState();
				myRequestState.dailyAlignment = dailyAlignment;
				myRequestState.alignmentTimezone = alignmentTimezone;
				myRequestState.callback = callback;
				// The state is stored before the request is built. If building throws, the entry
				// stays without a request, and SubscribeSymbolHT still calls Start on it.
				// htRequests must already exist, which SubscribeSymbolHT ensures.
				htRequests[id] = myRequestState;

				string start_str = GetDateStr(start);
				string finish_str = GetDateStr(finish);

				// The range is fixed by the end time and count=500. The start time goes into the
				// state only.
				string requestString = GetTradingServerURL() + "v3/instruments/" + curPair + "/candles?price=" + candle_fmt +
											"&granularity=" + granularity + "&to=" + finish_str + "&count=500&smooth=False";

				if(granularity == "D")
                {
					requestString += "&dailyAlignment=" + dailyAlignment.ToString();
					// Only offsets 0, 1, -5 and -6 map to a zone name. Any other value sends no
					// alignmentTimezone parameter.
					if (alignmentTimezone == 0)
						requestString += "&alignmentTimezone=Etc/GMT";
					else if (alignmentTimezone == 1)
						requestString += "&alignmentTimezone=Europe/Berlin";
					else if (alignmentTimezone == -5)
						requestString += "&alignmentTimezone=America/New_York";
					else if (alignmentTimezone == -6)
						requestString += "&alignmentTimezone=US/Central";

					Log("DAILY_HT_REQ: " + requestString);
				}

				HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(requestString);
				request.Proxy = GlobalProxySelection.GetEmptyWebProxy();
				request.Method = "GET";
				request.Accept = "*/*";
				request.AutomaticDecompression = DecompressionMethods.GZip;
				// A 180000 ms (3 min) timeout, since history responses can be large.
				request.Timeout = 180000;
				Set_HTTP_Header(ref request);
				request.KeepAlive = true;

				myRequestState.id = id;
				myRequestState.symbol = curPair;
				myRequestState.start = start;
				myRequestState.end = finish;
				myRequestState.granularity = granularity;
				myRequestState.candle_fmt = candle_fmt;
				myRequestState.GetKey();
				myRequestState.request_str = requestString;

				myRequestState.request = request;

				ret_code = RES_OK;

			}
			catch (WebException ex)
			{
				Log("AdviseHistory", ex);
			}
			catch (Exception ex)
			{
				Log("AdviseHistory", ex);
			}
			
				
			return ret_code;
		}

		public int SubscribeErrors(ErrorCallback callback)
		{
			errCallback = callback;
			return RES_OK;
		}

		public int SubscribeLogs(LogCallback callback)
		{
			logCallback = callback;
			return RES_OK;
		}

		public int SubscribeSymbolHT(int id, string curPair, string accountid,
									string granularity, DateTime start, DateTime finish, string candle_fmt,
									int dailyAlignment, int alignmentTimezone,
									HistoryCallback callback)
		{
			 		 
			if (htRequests == null)
				htRequests = new Hashtable();

			if (htCompletedRequests == null)
				htCompletedRequests = new Dictionary<int, DateTime>();

			AdviseHistory(id, curPair, accountid, granularity, start, finish, candle_fmt, dailyAlignment, alignmentTimezone, callback);
			HistoryRequestState myRequestState = (HistoryRequestState)htRequests[id];
			string err_msg = "";
			if (!myRequestState.Start(new AsyncCallback(CandlesRespCallback), ref err_msg))
			{
				myRequestState.completed = true;
				SendError(err_msg);
			}
			return RES_OK;
		}

		public int UnsubscribeSymbolHT(int id)
		{
			try
			{
				Log("UnsubscribeSymbolHT id= " + id);
				if (htRequests.ContainsKey(id))
				{
					Log("UnsubscribeSymbolHT Start id= " + id);
					var child = (HistoryRequestState)htRequests[id];
					child.Stop();
					Log("UnsubscribeSymbolHT Stop");

					htCompletedRequests.Remove(id);
					htRequests.Remove(id);
					Log("UnsubscribeSymbolHT Finish id= " + id);
				}
			}
			catch (WebException ex)
			{ }
			catch (Exception e)
			{ }

			return RES_OK;
		}

		
		protected void AccountDetailsRespCallback<T>(IAsyncResult asynchronousResult)
		{
			string requestString = "";
			try
			{
				AccountState myRequestState = (AccountState)asynchronousResult.AsyncState;
				requestString = myRequestState.request_str;
				HttpWebRequest request = myRequestState.request;
				if (null == request)
					return;
				// End the Asynchronous response.
				myRequestState.response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);

				// Read the response into a Stream object.
				Stream responseStream = myRequestState.response.GetResponseStream();

				myRequestState.responseStream = responseStream;

				if (myRequestState.IsStarted())
				{
					responseStream.BeginRead(myRequestState.bufferRead, 0, XmlConstants.BUFFER_SIZE,
						new AsyncCallback(AccountDetailsReadCallBack<T>), myRequestState);
				}
			}
			catch (WebException ex)
			{
				Log("WebExc_AccountDetailsRespCallback:" + ex.Message + " req= " + requestString);
			}
			catch (Exception ex)
			{
				Log("Exc_AccountDetailsRespCallback:" + ex.Message + " req= " + requestString);
			}
		}


		protected void AccountDetailsReadCallBack<T>(IAsyncResult asyncResult)
		{
			try
			{
				///Access the RequestState we passed in
				//and get the stream data out of it.
				AccountState myRequestState = (AccountState)asyncResult.AsyncState;

				Stream responseStream = myRequestState.responseStream;
				if (responseStream == null)
					return;
				int read = responseStream.EndRead(asyncResult);

				if (read > 0)
				{
					myRequestState.requestData.Append(System.Text.Encoding.ASCII.GetString(myRequestState.bufferRead, 0, read));
					responseStream.BeginRead(myRequestState.bufferRead, 0, XmlConstants.BUFFER_SIZE,
					   new AsyncCallback(AccountDetailsReadCallBack<T>), myRequestState);
				}
				else
				{
					var serializer = new JavaScriptSerializer();
					T accResp = default(T);
					String sData = myRequestState.requestData.ToString();
					try
					{
						if (typeof(T) == typeof(PositionsResponse_v2))
						{
							sData = ConvertPosAttrs(sData);
						}
						accResp = serializer.Deserialize<T>(sData);
					}
					catch (Exception ex)
					{
					}
					// The account entry may have been removed or replaced while the body was
					// downloading. In that case the parsed result is dropped.
					if (accsRequests.ContainsKey(myRequestState.id))
					{
						var myAccountRequestState = (AccountDetailsState)accsRequests[myRequestState.id];
						UpdateAccountDetails<T>(myRequestState.id, ref myAccountRequestState, accResp, sData, asyncResult.IsCompleted);
						
						myRequestState.Stop();
					}
				}
			}
			catch (WebException ex)
			{
				Log("WebExc_AccountDetailsRespCallback:" + ex.Message);
			}
			catch (Exception ex)
			{
			}
		}

		private void UpdateAccountDetails<T>(string id, ref AccountDetailsState acc_state, T data, string sData, bool requestCompleted)
		{
			if (data is AccountResponse_v2)
			{
				if (acc_state.account_callbacks.account_details_callback!=null)
					acc_state.account_callbacks.account_details_callback(id, data as AccountResponse_v2);
			}
			else if (data is PositionsResponse_v2)
			{
				if (acc_state.account_callbacks.account_positions_callback != null)
					acc_state.account_callbacks.account_positions_callback(id, data as PositionsResponse_v2);
			}
			else if (data is TransactionsResponse_v2)
			{
				TransactionsResponse_v2 trans_resp = (data as TransactionsResponse_v2);
				ExtendTransForType<MarketOrderTransaction_v2>(trans_resp, "MARKET_ORDER", sData);
				ExtendTransForType<MarketOrderRejectTransaction_v2>(trans_resp, "MARKET_ORDER_REJECT", sData);
				ExtendTransForType<LimitOrderTransaction_v2>(trans_resp, "LIMIT_ORDER", sData);
				ExtendTransForType<LimitOrderRejectTransaction_v2>(trans_resp, "LIMIT_ORDER_REJECT", sData);
				ExtendTransForType<StopOrderTransaction_v2>(trans_resp, "STOP_ORDER", sData);
				ExtendTransForType<StopOrderRejectTransaction_v2>(trans_resp, "STOP_ORDER_REJECT", sData);
				ExtendTransForType<OrderCancelTransaction_v2>(trans_resp, "ORDER_CANCEL", sData);
				ExtendTransForType<OrderCancelRejectTransaction_v2>(trans_resp, "ORDER_CANCEL_REJECT", sData);
				ExtendTransForType<OrderFillTransaction_v2>(trans_resp, "ORDER_FILL", sData);
				// Market-if-touched transactions use the limit-order transaction shape.
				ExtendTransForType<LimitOrderTransaction_v2>(trans_resp, "MARKET_IF_TOUCHED_ORDER", sData);
				ExtendTransForType<OrderClientExtensionsModifyTransaction_v2>(trans_resp, "ORDER_CLIENT_EXTENSIONS_MODIFY", sData);
				if (acc_state.account_callbacks.account_transactions_callback!=null)
					acc_state.account_callbacks.account_transactions_callback(id, trans_resp);
			}

			if(acc_state.account_callbacks.request_completed_callback != null)
            {
				// The completion callback fires only when the read result reports IsCompleted.
				if (requestCompleted)
				{
					Log("!!!!AccountDetailsRespCallback Completed id= " + id);
					acc_state.account_callbacks.request_completed_callback(id);
				}
			}
		}

		/// <summary>
		/// Parses the whole body once more as a list of T and copies the typed entries onto the
		/// generic transactions with the same id. T must be an OrderTransactionSpecifier, or the
		/// cast yields null and throws.
		/// </summary>
		protected static void ExtendTransForType<T>(TransactionsResponse_v2 trans_resp, String ttype, string sData)
		{
			JavaScriptSerializer serializer = new JavaScriptSerializer();
			var typeTransList = serializer.Deserialize<TypeTransactionsResponse_v2<T>>(sData);
			foreach (T o in typeTransList.transactions)
			{
				if ((o as OrderTransactionSpecifier).type == ttype)
				{
					foreach (Transaction_v2 o1 in trans_resp.transactions)
					{
						var oo = (o as OrderTransactionSpecifier);
						if (oo.id == o1.id)
						{
							SetTransInfo<T>(o1, o);
							break;
						}
					}
				}
			}
		}

		static int AdviseAccount(ref AccountState account_state, string req_str)
		{
			int ret_code = RES_FAIL;
			try
			{
				account_state.Stop();
				string requestString = req_str;
				HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(requestString);
				request.Proxy = GlobalProxySelection.GetEmptyWebProxy();
				request.Method = "GET";
				request.Accept = "*/*";
				request.AutomaticDecompression = DecompressionMethods.GZip;
				// A 20000 ms (20 s) timeout for each account sub-request.
				request.Timeout = 20000;
				Set_HTTP_Header(ref request);
				request.KeepAlive = true;
				account_state.request_str = requestString;

				account_state.request = request;
				ret_code = RES_OK;
			}
			catch (WebException ex)
			{
				Log("AdviseAccount", ex);
			}
			catch (Exception ex)
			{
				Log("AdviseAccount", ex);
			}

			return ret_code;
		}

		public int UpdateAccount(string id, long trans_id, AccountCallbacks account_callbacks)
		{
			if (accsRequests == null)
				accsRequests = new Hashtable();
			if (accsCompletedRequests == null)
				accsCompletedRequests = new Dictionary<string, DateTime>();

			if(accsRequests.ContainsKey(id))
			{
				// While a transactions fetch is pending, a details-only update (trans_id 0) is
				// ignored rather than replacing the pending request.
				if (((AccountDetailsState)accsRequests[id]).IsWaitTransactions() && (0 == trans_id))
				{
					Log("SKIP DETAILS ACCOUNT UPDATE\tAID= " + id);
					return RES_OK;
				}

				((AccountDetailsState)accsRequests[id]).Stop();
			}
			// The new state always replaces the old one. The old one is stopped first so its
			// callbacks cannot fire into the replaced entry.
			var req_state = new AccountDetailsState(id, trans_id, false, account_callbacks);
			accsRequests[id] = req_state;

			if (req_state.IsNeedDetails())
				AdviseAccount(ref ((AccountDetailsState)accsRequests[id]).account_details_state, GetTradingServerURL() + "v3/accounts/" + id);
			else
				Log("UpdateAccountdetails !AdviseAccount trans_id= " + trans_id);
			if (req_state.IsNeedPositions())
				AdviseAccount(ref ((AccountDetailsState)accsRequests[id]).account_positions_state, GetTradingServerURL() + "v3/accounts/" + id + "/positions");
			if (req_state.IsNeedTransactions())
			{
				// With trans_id 0 no transactions request is prepared, since the sinceid query
				// needs a starting id.
				if(0!=trans_id)
					AdviseAccount(ref ((AccountDetailsState)accsRequests[id]).account_transactions_state, GetTradingServerURL() + "v3/accounts/" + id + "/transactions/sinceid?id=" + trans_id);
				else
					Log("UpdateAccounttransactionsID !AdviseAccount trans_id= " + trans_id);
			}

			AccountDetailsState myAccountRequestState = (AccountDetailsState)accsRequests[id];

			string err_msg = "";
			// err_msg is shared by the three starts and is not reported. A failed start just marks
			// its part completed.
			if(req_state.IsNeedDetails() && !myAccountRequestState.account_details_state.Start(new AsyncCallback(AccountDetailsRespCallback<AccountResponse_v2>), ref err_msg))
			{
				myAccountRequestState.account_details_state.completed = true;
			}
			if (req_state.IsNeedPositions() && !myAccountRequestState.account_positions_state.Start(new AsyncCallback(AccountDetailsRespCallback<PositionsResponse_v2>), ref err_msg))
			{
				myAccountRequestState.account_positions_state.completed = true;
			}
			// Start is attempted even when no transactions request was prepared. A false return
			// only marks that part completed.
			if (req_state.IsNeedTransactions())
			{
				if (!myAccountRequestState.account_transactions_state.Start(new AsyncCallback(AccountDetailsRespCallback<TransactionsResponse_v2>), ref err_msg))
				{
					myAccountRequestState.account_transactions_state.completed = true;
				}
				else
					Log("UpdateAccounttransactions Trans Started trans_id= " + trans_id);
			}

			return RES_OK;
		}

		public bool CheckTimeotedHTRequests()
        {
			if (htRequests == null)
				return false;
			// htCompletedRequests is created together with htRequests in SubscribeSymbolHT, so it
			// is non-null here.
			List<int> deletedHTReqKeys = new List<int>();
			foreach (int reqID in htCompletedRequests.Keys)
			{
				// Completed requests older than REQ_CLEAR_INFO_TIMEOUT (30 s) are dropped from
				// both tables. Keys are collected first because a collection cannot be changed
				// while it is being enumerated.
				if (htCompletedRequests[reqID].AddSeconds(REQ_CLEAR_INFO_TIMEOUT) < DateTime.UtcNow)
					deletedHTReqKeys.Add(reqID);
			}
			foreach (var key in deletedHTReqKeys)
			{
				htCompletedRequests.Remove(key);
				htRequests.Remove(key);
			}
			{
				List<int> htChildrenEntries = new List<int>();
				foreach (var id in htRequests.Keys)
				{
					htChildrenEntries.Add((int)id);
				}
				// Timed-out requests that are still in the table are stopped but kept. They are
				// removed only once marked completed and aged out.
				foreach (var id in htChildrenEntries)
				{
					if (htRequests.ContainsKey(id))
					{
						var child = (HistoryRequestState)htRequests[id];
						if (child.IsTimeouted())
						{
							child.Stop();
						}
					}
				}
			}
			return true;
        }

		public bool CheckTimeotedAndTryUpdate(string id)
        {
			if (accsRequests == null)
				return false;

			if (!accsRequests.ContainsKey(id))
				return false;

			List<string> deletedKeys = new List<string>();
			// accsCompletedRequests is created together with accsRequests in UpdateAccount.
			foreach(var key in accsCompletedRequests.Keys)
            {
				if (accsCompletedRequests[key].AddSeconds(REQ_CLEAR_INFO_TIMEOUT) < DateTime.UtcNow)
					deletedKeys.Add(key);
            }
			foreach (var key in deletedKeys)
			{
				accsCompletedRequests.Remove(key);
				accsRequests.Remove(key);
			}

			if (!accsRequests.ContainsKey(id))
				return false;

			var child = (AccountDetailsState)accsRequests[id];

			// A timed-out account request is reissued with the same transaction id and callbacks.
			if (child.IsTimeouted())
			{
				child.Stop();
				UpdateAccount(child.AccountID(), child.trans_id, child.account_callbacks);
			}

			// True while the account request is still in progress.
			return !child.IsCompleted();
        }

		public bool UnadviseAccounts()
		{
			if (accsRequests == null)
				return true;

			foreach (AccountDetailsState child in accsRequests.Values)
			{
				child.Stop();
			}
			accsRequests.Clear();
			return true;
		}

		public static List<AccountProperties_v2> GetAllAccounts()
		{
			// Unlike MakeRequest, this call is synchronous and outside any try, so a WebException
			// reaches the caller.
			HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(GetTradingServerURL() + "v3/accounts");
			request.Method = "GET";
			Set_HTTP_Header(ref request);

			using (WebResponse response = request.GetResponse())
			{
				using (StreamReader sr = new StreamReader(response.GetResponseStream()))
				{

					string responseString = sr.ReadToEnd().Trim();
					Log("GetAllAccounts: " + responseString);

					JavaScriptSerializer serializer = new JavaScriptSerializer();
					AccountsResponse_v2 accsResponse = null;
					try
					{
						accsResponse = serializer.Deserialize<AccountsResponse_v2>(responseString);
					}
					catch (Exception ex)
					{
						
					}
					List<AccountProperties_v2> accounts = new List<AccountProperties_v2>();
					if (accsResponse != null)
					{
						if (accsResponse.accounts.Count > 0)
							accounts.AddRange(accsResponse.accounts);
					}
					return accounts;
				}
			}
		}
		/// <summary>
		/// One extra request per account. Accounts whose details fail to load are left out.
		/// </summary>
		public static List<Account_v2> GetAccountList()
		{
			List<Account_v2> res = new List<Account_v2>();
			List<AccountProperties_v2> accs = GetAllAccounts();
			foreach (var acc in accs)
			{
				string requestString = GetTradingServerURL() + "v3/accounts/" + acc.id;
				string responseString = MakeRequest(requestString, "GET", null);

				JavaScriptSerializer serializer = new JavaScriptSerializer();
				AccountResponse_v2 accResponse = null;
				try
				{
					accResponse = serializer.Deserialize<AccountResponse_v2>(responseString);
					if (accResponse != null && accResponse.account != null)
						res.Add(accResponse.account);
				}
				catch (Exception ex)
				{
					
				}
			}
			return res;
		}





		private static void SendWebError(WebException err, string requestString, string method)
		{
			var encode = System.Text.Encoding.ASCII;
			// err.Response must be non-null. MakeRequest checks this before calling.
			using (var reader = new System.IO.StreamReader(err.Response.GetResponseStream(), encode))
			{
				string respText = reader.ReadToEnd();
				if (respText != null)
				{
					var serializer = new JavaScriptSerializer();
					RequestError_v2 requestError = serializer.Deserialize<RequestError_v2>(respText);
					if (requestError != null && requestError.errorMessage != null)
						SendError("MakeRequest (" + method + ") WebException : ; " + "Message= \""+(requestError.errorMessage) + "\"; requestString= \"" + requestString + "\"; msg= \"" + (err.Message != null ? err.Message : "")+"\"");
				}
			}
		}

		public static string GetWebErrorText(WebException err)
		{
			string ret = "";
			var encode = System.Text.Encoding.ASCII;
			// Returns "" when there is no response or the body is not a RequestError_v2.
			if (err.Response==null)
				return "";
			using (var reader = new System.IO.StreamReader(err.Response.GetResponseStream(), encode))
			{
				string respText = reader.ReadToEnd();
				if (respText != null)
				{
					var serializer = new JavaScriptSerializer();
					try
					{
						RequestError_v2 requestError = serializer.Deserialize<RequestError_v2>(respText);
						if (requestError != null && requestError.errorMessage != null)
							ret = requestError.errorMessage;
					}
					catch (Exception)
					{ }
				}
			}
			return ret;
		}

		static bool bInMakeRequest = false;
		private static string MakeRequest(string requestString, string method, string postData)
		{
			string responseString = "";
			bInMakeRequest = true;
			try
			{
				HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(requestString);
				Set_HTTP_Header(ref request);
				request.KeepAlive = true;
				request.Method = method;
				// A 30000 ms (30 s) timeout for synchronous calls.
				request.Timeout = 30000;
				
				// && binds tighter than ||, so the postData null test guards only PUT. POST and
				// PATCH always write a JSON body, and a PUT with null postData, such as
				// CancelOrder, sends none.
				if (method == "POST" || method == "PATCH" || method == "PUT" && postData != null)
				{
					var data = Encoding.UTF8.GetBytes(postData);
					request.ContentType = "application/json";
					request.ContentLength = data.Length;
					using (var stream = request.GetRequestStream())
					{
						stream.Write(data, 0, data.Length);
						stream.Close();
					}
				}

				using (WebResponse response = request.GetResponse())
				{
					using (StreamReader sr = new StreamReader(response.GetResponseStream()))
					{

						responseString = sr.ReadToEnd().Trim();
						response.Close();
						sr.Close();
					}
				}
			}
			catch (WebException ex)
			{
				// The server's error text is forwarded through the error callback. Failures while
				// reading it are swallowed.
				if (ex.Response != null)
				{
					try
					{
						SendWebError(ex, requestString, method);
					}
					catch (Exception)
					{ }
				}
			}
			catch (Exception ex)
			{

			}
			bInMakeRequest = false;
			return responseString;
		}

		private static string ConvertPosAttrs(string sData)
		{
			// Position JSON uses the keys "long" and "short", which are C# keywords, so they are
			// renamed to "longP" and "shortP" before deserializing. This is plain text
			// replacement, so it also renames any nested object keys of the same spelling. It must
			// run before Deserialize, or those members stay empty.
			return sData.Replace("\"long\":", "\"longP\":").Replace("\"short\":", "\"shortP\":");
		}

		/// <summary>
		/// Stamped in UTC to match the DateTime.UtcNow checks above. This does nothing before the
		/// first history subscription.
		/// </summary>
		public void AddCompletedHTReq(int id)
		{
			if (htCompletedRequests != null)
				htCompletedRequests[id] = DateTime.UtcNow;
		}
		/// <summary>
		/// Stamped in UTC to match CheckTimeotedAndTryUpdate. This does nothing before the first
		/// UpdateAccount.
		/// </summary>
		public void AddCompletedAccountReq(string id)
		{
			if(accsCompletedRequests != null)
				accsCompletedRequests[id] = DateTime.UtcNow;
		}
	}
}
