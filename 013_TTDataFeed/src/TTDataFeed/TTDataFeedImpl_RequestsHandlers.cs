/*
 * Runs three worker loops that move work between the host listeners and the service client.
 * input_loop takes requests from m_inputQueue once the connection state allows it and turns
 * real-time, DOM and search requests into service calls. It keeps m_rt_requests, which maps a
 * symbol hash to every live request sharing that hash, so the service is subscribed only once per
 * hash. output_loop takes service results from m_outputQueue and turns them into sink calls.
 * output_loop_ex polls real-time ticks buffered in m_data about every 10 ms and fans them out to
 * the requests in m_rt_requests. Every loop ends when bThreadActive turns false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using IxteTo;
using IxteTo.Common;
using IxteTo.DataFeeds;

namespace TTDataFeedImpl {
	partial
		class TTDataFeed {
		/// <summary>
		/// Consumer of m_inputQueue, run on its own background thread started by start_threads.
		/// Each request is handled inside a try, so a failing service call is logged and the loop
		/// goes on with the next request.
		/// </summary>
		private void input_loop() {
			object request = null;

			while (bThreadActive) {
                // In any state other than Connected, ServerConnected or BrokerServerConnected,
                // nothing is taken off the queue. The loop rechecks every 500 ms, so requests wait
                // in the queue until a connection exists.
                if (m_connectionState != EConnectionStates.Connected
                        && m_connectionState != EConnectionStates.ServerConnected
                        && m_connectionState != EConnectionStates.BrokerServerConnected
                    ) {
                    System.Threading.Thread.Sleep(500);
                    continue;
                }

				try {
					request = null;
					// Dequeue may block until an item arrives. An exception leaves request null,
					// and the null check below skips the turn. shut_down enqueues a null to wake
					// this call so the loop can reread bThreadActive and end.
					request = m_inputQueue.Dequeue();
				} catch (Exception) { }

				if (request == null)
					continue;
                    
				try {
					if (request.GetType() == typeof(HistoryRequest)) {

					}
					else if (request.GetType() == typeof(RealTimeRequest)) {
						// Both real-time data and status-line requests arrive here; bAdvise
						// chooses subscribe or stop, and a non-empty DomRequest chooses depth of
						// market over trade data.
						RealTimeRequest rt = request as RealTimeRequest;

                        // While only the broker server is connected, the request goes back to the
                        // tail of the queue and is taken again on a later turn. It keeps cycling
                        // until the state changes.
                        if (this.m_connectionState == EConnectionStates.BrokerServerConnected) {
                            this.m_inputQueue.Enqueue(rt);
                            continue;
                        }

                        // The service identifies instruments by name, exchange and description,
                        // all copied from the request.
                        TTServiceRef.Symbol symbol = new TTServiceRef.Symbol();
                        symbol.Name = rt.Symbol;
                        symbol.Exchange = rt.Exchange;
                        symbol.Description = rt.Description;

                        if (rt.bAdvise) {
                            // DOM requests are subscribed per request id and not shared by symbol
                            // hash, so every DOM request gets its own service subscription.
                            if (rt.DomRequest.Length > 0) {
                                m_logger.LogText(string.Format("Subscribe DOM for {0}-{1}-{2} (id={3})", rt.Symbol, rt.Exchange, rt.Description, rt.Id));
                                this.m_client.DOMSubscribe(this.m_CID, rt.Id, symbol);
                            } else {
                                m_logger.LogText(string.Format("Request real time data for {0}-{1}-{2} (id={3})", rt.Symbol, rt.Exchange, rt.Description, rt.Id));

                                //upd session
                                Int32 new_day, new_millisec;
                                // Before any subscription, the sink gets an Update and an
                                // Ok/Connected status. The status is stamped with the current UTC
                                // time, split into a Julian day and milliseconds within that day.
                                Utils.DateTime2JulianDate(DateTime.UtcNow, out new_day, out new_millisec);
                                this.m_sink.Update(rt.Id);
                                this.m_sink.Status(rt.Id, (int)RequestStatus.Ok, new_day, new_millisec, (uint)ConnectionStatus.Connected);

                                // The first request for a hash creates the list and makes the
                                // single DataSubscribe call. Later requests with the same hash
                                // only join the list and share the ticks already flowing. Example:
                                // ids 5 and 7 produce the same hash. Id 5 creates the list and
                                // subscribes, and id 7 is only appended, giving a two-entry list.
                                lock (m_rt_requests)
                                if (m_rt_requests.ContainsKey(rt.HashString())) {
                                    m_rt_requests[rt.HashString()].Add(rt);
                                } else {
                                    List<RealTimeRequest> rt_list = new List<RealTimeRequest>();
                                    rt_list.Add(rt);
                                    m_rt_requests.Add(rt.HashString(), rt_list);
                                    try {
                                        this.m_client.DataSubscribe(this.m_CID, symbol);
                                    } catch (TTSubscribeException) {
                                        m_rt_requests.Remove(rt.HashString());
                                        m_inputQueue.Enqueue(request);
                                    }
                                }
                            }
                        } else {
                            // DOM subscriptions are ended by request id alone; m_rt_requests is
                            // not touched.
                            if (rt.DomRequest.Length > 0) {
                                m_logger.LogText(string.Format("Unsubscribe DOM for {0}-{1}-{2} (id={3})", rt.Symbol, rt.Exchange, rt.Description, rt.Id));
                                this.m_client.DOMUnsubscribe(this.m_CID, rt.Id);
                            } else {
                                m_logger.LogText(string.Format("Stop real time data for {0}-{1}-{2} (id={3})", rt.Symbol, rt.Exchange, rt.Description, rt.Id));
                                lock (m_rt_requests)
                                if (m_rt_requests.ContainsKey(rt.HashString())) {
                                    // Only the last request for a hash ends the service
                                    // subscription and removes the key, after which the sink gets
                                    // Update and Complete for that id. With more entries, the
                                    // request only leaves the list, and the subscription stays for
                                    // the others. An unknown hash is ignored.
                                    if (m_rt_requests[rt.HashString()].Count == 1) {
                                        this.m_client.DataUnsubscribe(this.m_CID, symbol);

                                        string hash = rt.HashString();

                                        m_rt_requests[hash].Remove(rt);
                                        m_rt_requests.Remove(hash);

                                        m_sink.Update(rt.Id);
                                        m_sink.Complete(rt.Id);
                                    } else {
                                        m_rt_requests[rt.HashString()].Remove(rt);
                                    }
                                }
                            }
                        }
					} else if (request.GetType() == typeof(SearchRequest)) {
						// Symbol searches are sent with the pattern only. The results come back
						// through OnSymbolSearch into the output queue.
						SearchRequest sreq = request as SearchRequest;

                        // In the ServerConnected state a search goes back on the queue instead of
                        // being sent, and it is retried on later turns.
                        if (this.m_connectionState == EConnectionStates.ServerConnected) {
                            this.m_inputQueue.Enqueue(sreq);
                            continue;
                        }

                        this.m_client.SearchSymbols(this.m_CID, sreq.m_pattern);
					}
				} catch (Exception e) {
					// Only the message is logged; the request is dropped and not retried.
					m_logger.LogText("Input loop request handling exception: " + e.Message);
				}
			}
		}

		/// <summary>
		/// Consumer of m_outputQueue, filled by the service callbacks. Items are dispatched by
		/// their exact runtime type, so a subclass of a handled type matches no branch. Any
		/// exception while handling an item is swallowed and the loop moves on.
		/// </summary>
		private void output_loop() {
			object data = null;

			while (bThreadActive) {
				try {
					data = null;
					data = m_outputQueue.Dequeue();
				} catch (Exception) { }

				if (data == null)
					continue;

				try {
					// Status-line data goes only to bStatusLine requests under the matching symbol
					// hash. Each request receives a two-row table: field ids in the first row and,
					// in the same column order, the values UTC time, open, high, low and volume in
					// the second.
					if (data.GetType() == typeof(TTServiceRef.SLData)) {
                        TTServiceRef.SLData sl = data as TTServiceRef.SLData;

                        List<RealTimeRequest> requests;
                        lock (m_rt_requests)
                            requests = m_rt_requests[sl.SymbolHash].Where(req => req.bStatusLine).ToList();
                        if (requests != null) {
                            foreach (RealTimeRequest req in requests) {
                                Int32 day, millisec;
                                Utils.DateTime2JulianDate(DateTime.UtcNow, out day, out millisec);
                                object[,] data_items = {
								{ StatusLineFields.slfLastUpdateTime, StatusLineFields.slfOpen, StatusLineFields.slfHigh, StatusLineFields.slfLow, StatusLineFields.slfVolume },
								{ DateTime.UtcNow, sl.Open,  sl.High , sl.Low , sl.Volume }
							    };
                                ((TTDataFeedInterop.ItsStatusLineListener)this.m_sink).StatusLine(req.Id, data_items);
                            }
                        }
					}
					else if (data.GetType() == typeof(HistoryTickData)) {
						HistoryTickData ticks = data as HistoryTickData;

                        // An empty batch sends no data but still completes the request, so the
                        // host gets an empty history and does not wait.
                        if (ticks.m_ticks.Count > 0) {
                            m_logger.LogText(string.Format("Sending {0} ticks from {1} to {2} on Request = {3}", ticks.m_ticks.Count, ticks.m_ticks[0].Time, ticks.m_ticks[ticks.m_ticks.Count - 1].Time , ticks.m_reqID));

                            // Each HTick is converted to an STick, and the array is packed into
                            // one byte block for a single DataChanged call.
                            var stick_data = ticks.m_ticks.Select(Converters.HTick2STick).ToList();

                            m_sink.DataChanged(ticks.m_reqID, BarsPack.Bars2Bytes(stick_data.ToArray()));
                        }

                        m_logger.LogText(string.Format("History tick request complete = {0}", ticks.m_reqID));
						m_sink.Complete(ticks.m_reqID);
					}
					else if (data.GetType() == typeof(HistoryBarData)) {
						HistoryBarData bars = data as HistoryBarData;

						if (bars.m_bars.Count > 0) {
							m_logger.LogText(string.Format("Sending {0} bars from {1} to {2} on Request = {3}", bars.m_bars.Count, bars.m_bars[0].Time, bars.m_bars[bars.m_bars.Count-1].Time , bars.m_reqID ));

                            // Ids recorded in m_daily_requests by AdviseTransaction for Day
                            // resolution use the extended bar conversion. Every other bar request
                            // uses the plain one.
                            if (m_daily_requests.Contains(bars.m_reqID)) {
                                var sbar_ex_data = bars.m_bars.Select(Converters.HBar2SBarEx).ToList();
                                m_sink.DataChanged(bars.m_reqID, BarsPack.Bars2Bytes(sbar_ex_data.ToArray()));
                            } else {
                                var sbar_data = bars.m_bars.Select(Converters.HBar2SBar).ToList();
                                m_sink.DataChanged(bars.m_reqID, BarsPack.Bars2Bytes(sbar_data.ToArray()));
                            }
						}

						m_logger.LogText(string.Format("History bar request complete = {0}", bars.m_reqID));
						// Each bar batch is taken as the whole answer, so Complete follows at
						// once.
						m_sink.Complete(bars.m_reqID);
					}
					else if (data.GetType() == typeof(SymbolsData)) {
                        // The whole symbol batch is handled under m_addSymbolLocker, the same lock
                        // OnConnectionState uses for the AddSymbol dialog.
                        lock (m_addSymbolLocker) {
                            SymbolsData symbols = data as SymbolsData;

                            // A pattern equal to the search-complete marker is not a real result.
                            // It ends the symbol-list transaction with slComplete and carries no
                            // symbols.
                            if (symbols.m_pattern == Utils.TTSearchCompleteString) {
                                Trace.TraceInformation("search complete");

                                lock (m_addSymbolLocker) {
                                    if (null != m_sym_list_sink)
                                        m_sym_list_sink.StatusChanged(m_symbolTransID, (int)ESymbolListState.slComplete, "No Symbols");
                                }

                                continue;
                            }

                            List<TTServiceRef.Symbol> raw_symbols = new List<TTServiceRef.Symbol>(symbols.m_symbols);

                            Trace.TraceInformation("{0} symbols came", raw_symbols.Count);

                            // Empty batches are skipped without notifying the symbol list sink.
                            if (raw_symbols.Count == 0) {
                                continue;
                            }

                            // Type "Futures" maps to the futures category, and its root is the
                            // name minus its last two characters; a six-character name gives a
                            // four-character root. Any other type counts as equities, with the
                            // full name as root. The price scale is passed through _2PS_ as a
                            // decimal, and the min move as a double.
                            var symbol_infos_raw = raw_symbols.ConvertAll<SymbolInfo>(instr => {
                                SymbolInfo si = SymbolInfoPack.CreateSymbolInfo(instr.Name,
                                                    instr.SymbolType == "Futures" ? SymbolCategory.Futures : SymbolCategory.Equities,
                                                    instr.SymbolType == "Futures" ? instr.Name.Substring(0, instr.Name.Length - 2) : instr.Name,
                                                    instr.Description,
                                                    instr.Exchange,
                                                    instr.ExpiryDate,
                                                    "",
                                                    _2PS_((decimal)instr.PriceScale),
                                                    instr.PointValue, (double)instr.MinMove
                                        );
                                return si;
                            }
                            );
                            var symbol_infos = symbol_infos_raw.ToArray();

                            lock (m_addSymbolLocker) {
                                // The sink is checked for null under the lock, and the whole
                                // converted array goes in one DataChanged call for
                                // m_symbolTransID.
                                if (null != m_sym_list_sink)
                                    m_sym_list_sink.DataChanged(m_symbolTransID, SymbolInfoPack.SymbolInfo2Bytes(symbol_infos));
                            }
                        }
					}
					else if (data.GetType() == typeof(DOMDataEx)) {
                        if (m_log_prices) {
                            Trace.TraceInformation("Unpack DOM data.");
                        }

                        DOMDataEx domData = data as DOMDataEx;
                        // Exactly TTDOMDepth rows are built from the first TTDOMDepth levels of
                        // the snapshot. They are handed to the listener registered for this
                        // request id in m_DOM_listeners.
                        TTDataFeedInterop.SDOMRow[] rows = new TTDataFeedInterop.SDOMRow[TTDOMDepth];
                        var dom_listener = m_DOM_listeners[domData.ID];
                        for (int i = 0; i < TTDOMDepth; ++i) {
                            TTServiceRef.DOMLevel dom_lvl = domData.Data.Levels[i];
                            TTDataFeedInterop.SDOMRow row = new TTDataFeedInterop.SDOMRow();
                            DOMLevel_2_SDOMRow(ref row, dom_lvl, i);
                            
                            if (m_log_prices) {
                                Trace.TraceInformation("Next row for {3}, {0}-{1}, last {2}", dom_lvl.Ask, dom_lvl.Bid, domData.Data.Last, domData.ID);
                            }

                            // When the snapshot carries a positive last price, each row gets flag
                            // 0x200 set and the same last price.
                            if (domData.Data.Last > 0) {
                                row.Flags |= 0x200;
                                row.Last = domData.Data.Last;
                            }

                            rows[i] = row;
                        }

                        dom_listener.UpdateDOM(domData.ID, rows);
                    }
				}
				catch (Exception) { }
			}
		}

        /// <summary>
        /// Polling consumer of real-time ticks. Each pass reads m_data.DataRT, grouped by symbol
        /// hash and then by field, and delivers each group to the requests that want it. It then
        /// clears the buffer and sleeps 10 ms.
        /// </summary>
        private void output_loop_ex() {
            while (bThreadActive) {
                try {
                    var data = this.m_data.DataRT;

                    foreach (var pair in data) {
                        // Hashes with no live requests are skipped; their ticks are discarded by
                        // ClearRT below.
                        if (m_rt_requests.ContainsKey(pair.Key)) {
                            foreach (var ticksByField in pair.Value) {
                                List<RealTimeRequest> requests;
                                lock (m_rt_requests)
                                    requests = m_rt_requests[pair.Key].Where(req => req.Field == ticksByField.Key || req.bStatusLine).ToList();
                                if (requests != null) {
                                    foreach (RealTimeRequest rt in requests) {
                                        if (rt.bStatusLine) {
                                            Int32 day, millisec;
                                            Utils.DateTime2JulianDate(DateTime.UtcNow, out day, out millisec);

                                            // Status-line requests get only the newest tick of the
                                            // group. Trade fills last price and size, Ask and Bid
                                            // fill their price and size, and any other field sends
                                            // nothing. The volume is cast to int.
                                            switch (ticksByField.Key) {
                                                case Field.Trade:
                                                    {
                                                        object[,] data_items = {
                                                                { StatusLineFields.slfLastUpdateTime, StatusLineFields.slfLastPrice, StatusLineFields.slfLastSize },
                                                                { DateTime.UtcNow,                    ticksByField.Value.Last().Price, (int)ticksByField.Value.Last().Volume }
							                                };
                                                        ((TTDataFeedInterop.ItsStatusLineListener)this.m_sink).StatusLine(rt.Id, data_items);
                                                    }
                                                    break;
                                                case Field.Ask:
                                                    {
                                                        object[,] data_items = {
                                                                { StatusLineFields.slfLastUpdateTime, StatusLineFields.slfAskPrice, StatusLineFields.slfAskSize },
                                                                { DateTime.UtcNow,                    ticksByField.Value.Last().Price, (int)ticksByField.Value.Last().Volume }
							                                };
                                                        ((TTDataFeedInterop.ItsStatusLineListener)this.m_sink).StatusLine(rt.Id, data_items);
                                                    }
                                                    break;
                                                case Field.Bid:
                                                    {
                                                        object[,] data_items = {
                                                                { StatusLineFields.slfLastUpdateTime, StatusLineFields.slfBidPrice, StatusLineFields.slfBidSize },
                                                                { DateTime.UtcNow,                    ticksByField.Value.Last().Price, (int)ticksByField.Value.Last().Volume }
							                                };
                                                        ((TTDataFeedInterop.ItsStatusLineListener)this.m_sink).StatusLine(rt.Id, data_items);
                                                    }
                                                    break;
                                            }
                                        }
                                        else {
                                            // Chart requests get the whole tick group packed as
                                            // bytes, followed by Update. Once the current UTC time
                                            // has reached rt.To, Complete is also sent for that
                                            // id.
                                            this.m_sink.DataChanged(rt.Id, BarsPack.Bars2Bytes(ticksByField.Value.ToArray()));
                                            this.m_sink.Update(rt.Id);

                                            if (DateTime.UtcNow >= rt.To) {
                                                m_sink.Complete(rt.Id);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // ClearRT runs on both the normal path and the exception path, so a batch that
                    // failed part way is dropped rather than delivered again on the next pass.
                    m_data.ClearRT();
                } catch (Exception e) {
                    m_data.ClearRT();
                    Trace.TraceInformation("Output loop real time extracting exception: " + e.Message);
                }
                // The 10 ms sleep sets the polling rate and bounds how long ticks wait in m_data.
                System.Threading.Thread.Sleep(10);
            }
        }
	}
}
