/*
 * Turns streamed real-time market data into flat tick records for the rest of the class.
 * MDInstrumentUpdate takes a quote batch under rt_lock2 and merges it into the instrument's stored
 * state with mergeRealTimeData. That state covers best bid and ask, the last trade, session
 * open/high/low/close and sorted depth-of-market lists. The method then replays the batch as
 * per-quote OECRTData records through OnRTTick, and MDTimeBarReportReceived does the same for
 * one-minute bars. Each record is appended under rt_lock to the parallel arrays of m_RTData at
 * m_CurRTIndex; the arrays grow by UPDATE_TICK_COUNT when nearly full, and once the index passes
 * that count ProcessAllData is requested through m_Events. Instruments touched by an update are
 * flagged in DOMInstrs, which UpdateDOM drains.
 */
using System;

using System.Windows.Forms;
using System.Collections;
using System.Linq;
using WebSocket4Net;
using ProtoBuf;

namespace BRILEREX
{
    public sealed partial class BRILEREXClass :
        ITS_APIInterface,
        SampleWebApp.IConnectionProvider,
        SampleWebApp.IMarketDataListenerInterface,
        SampleWebApp.ITradingConsumerInterface,
        SampleWebApp.ISessionInfoConsumerInterface,
        SampleWebApp.IHistoricalDataConsumerInterface
    {
        /// <summary>
        /// Grows the tick arrays by UPDATE_TICK_COUNT slots and copies the first Count entries from
        /// the old arrays into the new ones; returns false without copying when CreateRTArr fails.
        /// Its only caller here, AddRTTick, holds rt_lock, so m_CurRTIndex cannot move while the
        /// copy runs.
        /// </summary>
        private bool ExpRTArr()
        {
            // Holds the current arrays so their contents can still be copied after CreateRTArr,
            // which receives m_RTData by ref, builds the larger ones.
            OECRTDataArr RTData = m_RTData;
            int Count = GetRTArrLength();
            if (false == CreateRTArr(Count + UPDATE_TICK_COUNT, ref m_RTData)) return false;

            Log("ExpRTArr len= " + GetRTArrLength());

            for (int i = 0; i < Count; ++i)
            {
                m_RTData.m_ContractID[i] = RTData.m_ContractID[i];
                m_RTData.m_Ask[i] = RTData.m_Ask[i];
                m_RTData.m_Bid[i] = RTData.m_Bid[i];
                m_RTData.m_Last[i] = RTData.m_Last[i];
                m_RTData.m_AskVol[i] = RTData.m_AskVol[i];
                m_RTData.m_BidVol[i] = RTData.m_BidVol[i];
                m_RTData.m_LastVol[i] = RTData.m_LastVol[i];
                m_RTData.m_Change[i] = RTData.m_Change[i];
                m_RTData.m_ChangePercent[i] = RTData.m_ChangePercent[i];
                m_RTData.m_Open[i] = RTData.m_Open[i];
                m_RTData.m_High[i] = RTData.m_High[i];
                m_RTData.m_Low[i] = RTData.m_Low[i];
                m_RTData.m_Prev[i] = RTData.m_Prev[i];
                m_RTData.m_TotalVol[i] = RTData.m_TotalVol[i];
                m_RTData.m_LastTime[i] = RTData.m_LastTime[i];
                m_RTData.m_LastTimeLocal[i] = RTData.m_LastTimeLocal[i];
                m_RTData.m_OpenInt[i] = RTData.m_OpenInt[i];
                m_RTData.m_UpVol[i] = RTData.m_UpVol[i];
                m_RTData.m_DownVol[i] = RTData.m_DownVol[i];
                m_RTData.m_SubscrType[i] = RTData.m_SubscrType[i];
                m_RTData.m_RTTick[i] = RTData.m_RTTick[i];
                m_RTData.m_Interval[i] = RTData.m_Interval[i];
            }

            // The first added slot gets contract ID 0, so the entry after the copied data reads as
            // empty. Example: growing 100 slots leaves index 100 at contract 0.
            m_RTData.m_ContractID[Count] = 0;
            return true;
        }

        /// <summary>
        /// Copies one record's fields into slot Index of each parallel array; the subscription type
        /// enum is stored as its int value. The record's m_UpTicks and m_DownTicks are not carried
        /// over.
        /// </summary>
        private void InitRTTick(ref OECRTDataArr RTData, ref OECRTData Rec, int Index)
        {
            RTData.m_ContractID[Index] = Rec.m_ContractID;
            RTData.m_Ask[Index] = Rec.m_Ask;
            RTData.m_Bid[Index] = Rec.m_Bid;
            RTData.m_Last[Index] = Rec.m_Last;
            RTData.m_AskVol[Index] = Rec.m_AskVol;
            RTData.m_BidVol[Index] = Rec.m_BidVol;
            RTData.m_LastVol[Index] = Rec.m_LastVol;
            RTData.m_Change[Index] = Rec.m_Change;
            RTData.m_ChangePercent[Index] = Rec.m_ChangePercent;
            RTData.m_Open[Index] = Rec.m_Open;
            RTData.m_High[Index] = Rec.m_High;
            RTData.m_Low[Index] = Rec.m_Low;
            RTData.m_Prev[Index] = Rec.m_Prev;
            RTData.m_TotalVol[Index] = Rec.m_TotalVol;
            RTData.m_UpVol[Index] = Rec.m_UpVol;
            RTData.m_DownVol[Index] = Rec.m_DownVol;
            RTData.m_LastTime[Index] = Rec.m_LastTime;
            RTData.m_LastTimeLocal[Index] = Rec.m_LastTimeLocal;
            RTData.m_OpenInt[Index] = Rec.m_OpenInt;
            RTData.m_SubscrType[Index] = (int)Rec.m_SubscrType;
            RTData.m_RTTick[Index] = Rec.m_RTTick;
            RTData.m_Interval[Index] = Rec.m_Interval;
        }
        /// <summary>
        /// Appends a record at m_CurRTIndex under rt_lock. Growth starts when the index reaches the
        /// last slot, so that slot is never written before the arrays grow: with 100 slots, writes
        /// go to 0..98, and the call at index 99 first grows the arrays to 100 + UPDATE_TICK_COUNT.
        /// If growth fails, the record is dropped and the index stays put.
        /// </summary>
        private void AddRTTick(ref OECRTData RTData)
        {
            lock (rt_lock)
            {
                if (m_CurRTIndex >= GetRTArrLength() - 1)
                {
                    if (!ExpRTArr()) return;
                }

                InitRTTick(ref m_RTData, ref RTData, m_CurRTIndex);
                ++m_CurRTIndex;
            }
        }
        /// <summary>
        /// Single entry point through which every tick built in this code reaches the array.
        /// </summary>
        private void OnRTTick(ref OECRTData RTData)
        {
            AddRTTick(ref RTData);
        }

        /// <summary>
        /// Marks the instrument's symbol for a depth-of-market refresh; the value tells UpdateDOM
        /// whether this is a new request. If a symbol is marked more than once before UpdateDOM
        /// runs, only the last flag is kept.
        /// </summary>
        private void OnInstrDOM(InstrumentData instrument, bool bNewRequest)
        {
            DOMInstrs[instrument.Metadata.contract_symbol] = bNewRequest;
        }

        /// <summary>
        /// Zero in a raw price field is treated as "no value", so zero prices never overwrite
        /// stored ones.
        /// </summary>
        private static bool IsValidPrice(int price)
        {
            return (0 != price);
        }
        /// <summary>
        /// Copies the nonzero open, high, low and close of the newest market_values entry into the
        /// instrument's StaticData, logging when a stored nonzero value changes. Does nothing while
        /// StaticData is still null or there are no market values, so it relies on a snapshot
        /// having created StaticData first.
        /// </summary>
        private void UpdatePricesFromMarketValues(WebAPI_1.RealTimeMarketData source, InstrumentData destination)
        {
            if (source.market_values != null &&
                destination.StaticData != null && source.market_values.Count > 0)
            {
                if (IsValidPrice(source.market_values.Last().open_price))
                {
                    if (IsValidPrice(destination.StaticData.open_price) &&
                        destination.StaticData.open_price != source.market_values.Last().open_price)
                    {
                        Log("New Open " + destination.Metadata.contract_symbol + " " + source.market_values.Last().open_price);
                    }
                    destination.StaticData.open_price = source.market_values.Last().open_price;
                }

                if (IsValidPrice(source.market_values.Last().high_price))
                {
                    if (IsValidPrice(destination.StaticData.high_price) &&
                        destination.StaticData.high_price != source.market_values.Last().high_price)
                    {
                        Log("New High " + destination.Metadata.contract_symbol + " " + source.market_values.Last().high_price + " " + destination.StaticData.high_price);
                    }
                    destination.StaticData.high_price = source.market_values.Last().high_price;
                }

                if (IsValidPrice(source.market_values.Last().low_price))
                {
                    if (IsValidPrice(destination.StaticData.low_price) &&
                        destination.StaticData.low_price != source.market_values.Last().low_price)
                    {
                        Log("New Low " + destination.Metadata.contract_symbol + " " + source.market_values.Last().low_price);
                    }
                    destination.StaticData.low_price = source.market_values.Last().low_price;
                }

                if (IsValidPrice(source.market_values.Last().close_price))
                {
                    if (IsValidPrice(destination.StaticData.close_price) &&
                        destination.StaticData.close_price != source.market_values.Last().close_price)
                    {
                        Log("New Close " + destination.Metadata.contract_symbol + " " + source.market_values.Last().close_price);
                    }
                    destination.StaticData.close_price = source.market_values.Last().close_price;
                }
            }
        }

        /// <summary>
        /// Folds one real-time message into the instrument's stored state, which MDInstrumentUpdate
        /// then reads to build records. Snapshots seed the session fields. Quotes update best ask,
        /// best bid, last trade and the two depth lists, and the lists are finally trimmed against
        /// a changed best price.
        /// </summary>
        private void mergeRealTimeData(
            WebAPI_1.RealTimeMarketData source,
            InstrumentData destination)
        {
            // True only for a snapshot of a contract already in CurPrices, i.e. one that has
            // produced records before. Such a repeated snapshot does not replace the stored best
            // quotes or last trade, but its best prices still trim the depth lists.
            bool isSnap = false;
            if (source.is_snapshot)
            {
                if(destination.StaticData == null)
                    destination.StaticData = new WebAPI_1.MarketValues();

                // Last() needs a non-empty list, so a snapshot is expected to carry at least one
                // market values entry.
                WebAPI_1.MarketValues lastMarketValues = source.market_values.Last();
                if (IsValidPrice(lastMarketValues.open_price))
                {
                    destination.StaticData.open_price = lastMarketValues.open_price;
                }
                if (IsValidPrice(lastMarketValues.high_price))
                {
                    destination.StaticData.high_price = lastMarketValues.high_price;
                }
                if (IsValidPrice(lastMarketValues.low_price))
                {
                    destination.StaticData.low_price = lastMarketValues.low_price;
                }
                // The remaining session fields, zero ones included, are taken only when the close
                // price is nonzero. A snapshot without a close therefore leaves volume, open
                // interest and yesterday's values unchanged.
                if(IsValidPrice(lastMarketValues.close_price))
                {
                    destination.StaticData.open_interest = lastMarketValues.open_interest;
                    destination.StaticData.day_index = lastMarketValues.day_index;
                    destination.StaticData.indicative_open = lastMarketValues.indicative_open;
                    destination.StaticData.yesterday_close =
                        lastMarketValues.yesterday_close;
                    destination.StaticData.yesterday_settlement =
                        lastMarketValues.yesterday_settlement;
                    destination.StaticData.total_volume =
                        lastMarketValues.total_volume;

                    destination.StaticData.close_price = lastMarketValues.close_price;
                }

                if (CurPrices.ContainsKey((int)source.contract_id))
                {
                    isSnap = true;
                }
            }

            // Runs for every message, snapshot or not; for a snapshot it reapplies the OHLC values
            // just written.
            UpdatePricesFromMarketValues(source, destination);

            if (source.quote!=null)
            {
                // Raw prices are integers; this scale is used here only to print trade prices in
                // logs.
                double scale = destination.Metadata.correct_price_scale;
                int tmp_ask=0, tmp_bid=0;
                bool bask_recieved = false,
                    bbid_recieved = false;
                // Latest timestamp among the stored best ask, best bid and last trade. Each new
                // best quote or trade is stamped with at least this value, so stored timestamps
                // never go backwards: a bid stored at 1000 ms followed by an ask sent at 900 ms
                // stores the ask at 1000 ms.
                long last_time =0;
                if (null != destination.BAsk)
                    if (destination.BAsk.quote_utc_time > last_time)
                        last_time = destination.BAsk.quote_utc_time;
                if (null != destination.BBid)
                    if (destination.BBid.quote_utc_time > last_time)
                        last_time = destination.BBid.quote_utc_time;
                if (null != destination.LastTrade)
                    if (destination.LastTrade.quote_utc_time > last_time)
                        last_time = destination.LastTrade.quote_utc_time;
                foreach(WebAPI_1.Quote quote in source.quote)
                {

                    switch ((WebAPI_1.Quote.Type)quote.type)
                    {
                        case WebAPI_1.Quote.Type.BESTASK:
                            if (!isSnap)
                            {
                                // A best-ask change counts as received only when a previous best
                                // ask exists and its price differs, so the very first best ask for
                                // an instrument does not trigger depth trimming. Once set, the
                                // flag stays true for the rest of the batch.
                                if ((null != destination.BAsk) && !bask_recieved)
                                {
                                    bask_recieved = (destination.BAsk.price != quote.price);
                                }
                                destination.BAsk = quote;
                                last_time = destination.BAsk.quote_utc_time =
                                    Math.Max(last_time, destination.BAsk.quote_utc_time);
                            }
                            else
                                bask_recieved = true;

                            // Once the flag is set, tmp_ask keeps the last best-ask price of the
                            // batch; it is the bound used to trim DomAsks afterwards.
                            if (bask_recieved)
                                tmp_ask = quote.price;

                            break;
                        case WebAPI_1.Quote.Type.BESTBID:
                            if (!isSnap)
                            {
                                if ((null != destination.BBid) && !bbid_recieved)
                                {
                                    // Same rule as for asks: trimming DomBids needs a previous
                                    // best bid with a different price.
                                    bbid_recieved = (destination.BBid.price != quote.price);
                                }
                                destination.BBid = quote;
                                last_time = destination.BBid.quote_utc_time =
                                    Math.Max(last_time, destination.BBid.quote_utc_time);
                            }
                            else
                                bbid_recieved = true;

                            if (bbid_recieved)
                                tmp_bid = quote.price;

                            break;
                        // DomAsks is kept in descending price order, so the lowest (best) ask is
                        // at the end. The scan stops at the first level not above the quote. An
                        // equal price is replaced, or removed when volume is 0; otherwise the
                        // quote is inserted there. Example: asks 105, 103, 101 and a quote at 102
                        // stop at index 2, and the quote goes in before 101.
                        case WebAPI_1.Quote.Type.ASK:
                        {
                            bool price_found = false;
                            int ask_num = 0;
                            while (ask_num < destination.DomAsks.Count &&
                                quote.price < destination.DomAsks[ask_num].price)
                            {
                                ++ask_num;
                            }
                            if (destination.DomAsks.Count != ask_num &&
                                quote.price == destination.DomAsks[ask_num].price)
                            {
                                price_found = true;
                                if (quote.volume == 0)
                                    destination.DomAsks.RemoveAt(ask_num);
                                else
                                    destination.DomAsks[ask_num] = quote;
                            }

                            if (!price_found)
                                destination.DomAsks.Insert(ask_num, quote);
                            
                            break;
                        }

                        // DomBids uses the same descending order, so the highest (best) bid is
                        // first; matching, removal on zero volume and insertion follow the ask
                        // logic.
                        case WebAPI_1.Quote.Type.BID:
                        {
                            bool price_found = false;
                            int bid_num = 0;
                            while (bid_num < destination.DomBids.Count &&
                                quote.price < destination.DomBids[bid_num].price)
                            {
                                ++bid_num;
                            }
                            if (destination.DomBids.Count != bid_num &&
                                quote.price == destination.DomBids[bid_num].price)
                            {
                                price_found = true;
                                if (quote.volume == 0)
                                    destination.DomBids.RemoveAt(bid_num);
                                else
                                    destination.DomBids[bid_num] = quote;
                            }
                            if (!price_found)
                                destination.DomBids.Insert(bid_num, quote);
                            break;
                        }

                        // Zero-volume trades, and every trade in a repeated snapshot, leave the
                        // stored state untouched.
                        case WebAPI_1.Quote.Type.TRADE:
                            if (!isSnap)
                            {
                                if (0 != quote.volume)
                                {
                                    // Indicator values 1, 2 and 3 are handled as new open, new
                                    // high and new low, as the log lines show. A new open also
                                    // restarts the day's total volume at 0, and MDInstrumentUpdate
                                    // adds trade volumes back on top.
                                    if (quote.indicator.Contains(1))
                                    {
                                        Log(destination.Metadata.contract_symbol + " NEW_OPEN= " + quote.price*scale);
                                        destination.StaticData.open_price = quote.price;
                                        destination.StaticData.total_volume = 0;
                                    }
                                    if (quote.indicator.Contains(2))
                                    {
                                        Log(destination.Metadata.contract_symbol + " NEW_HIGH= " + quote.price * scale);
                                        destination.StaticData.high_price = quote.price;
                                    }
                                    if (quote.indicator.Contains(3))
                                    {
                                        Log(destination.Metadata.contract_symbol + " NEW_LOW= " + quote.price * scale);
                                        destination.StaticData.low_price = quote.price;
                                    }
                                    // Independently of indicators, a trade outside the stored
                                    // range widens high or low, but only when that bound is
                                    // already nonzero.
                                    if (IsValidPrice(destination.StaticData.high_price) &&
                                        quote.price > destination.StaticData.high_price)
                                    {
                                        Log("New high on last " + source.contract_id + " " + quote.price);
                                        destination.StaticData.high_price = quote.price;
                                    }
                                    if (IsValidPrice(destination.StaticData.low_price) &&
                                        quote.price < destination.StaticData.low_price)
                                    {
                                        Log("New low on last " + source.contract_id + " " + quote.price);
                                        destination.StaticData.low_price = quote.price;
                                    }
                                    destination.LastTrade = quote;
                                    last_time = destination.LastTrade.quote_utc_time =
                                        Math.Max(last_time, destination.LastTrade.quote_utc_time);
                                }
                            }
                            break;
                        // Settlement quotes are ignored here, as is any type not listed.
                        case WebAPI_1.Quote.Type.SETTLEMENT:
                            break;
                    }
                }

                // Drops ask levels priced below the new best ask, which sit at the end of the
                // list. Example: asks 105, 104, 103, 102 with tmp_ask 103: the backward scan stops
                // at index 2 (103), and RemoveRange(3, 1) deletes 102. If every level is below
                // tmp_ask, ask_num ends at -1 and the whole list is cleared.
                if (bask_recieved && destination.DomAsks.Count>0)
                {
                    int ask_num = destination.DomAsks.Count - 1;
                    for (; ask_num >= 0; --ask_num)
                    {
                        if (tmp_ask <= destination.DomAsks[ask_num].price)
                            break;
                    }
                    if (ask_num < destination.DomAsks.Count - 1)
                        destination.DomAsks.RemoveRange(ask_num + 1,destination.DomAsks.Count - 1-ask_num);
                }

                // Drops bid levels priced above the new best bid, which sit at the front. Example:
                // bids 101, 100, 99 with tmp_bid 100 lose the first entry, leaving 100 and 99.
                if (bbid_recieved && destination.DomBids.Count > 0)
                {
                    int bid_num= 0;
                    while (bid_num < destination.DomBids.Count && destination.DomBids[bid_num].price > tmp_bid)
                    {
                        ++bid_num;
                    }
                    if(bid_num>0)
                        destination.DomBids.RemoveRange(0, bid_num);
                }
            }
        }
        /// <summary>
        /// Handles one real-time message for a contract. Under rt_lock2 it merges the message into
        /// the instrument state and stores a full record in CurPrices. It then walks the quotes
        /// again to emit one record per best ask, best bid or trade through OnRTTick. Exceptions
        /// inside are swallowed, so a failure mid-batch keeps the records already emitted and skips
        /// the rest. When m_CurRTIndex has passed UPDATE_TICK_COUNT, ProcessAllData is requested
        /// after the lock is released.
        /// </summary>
        public void MDInstrumentUpdate(WebAPI_1.RealTimeMarketData data)
        {
            bool bLimit=false;
            lock (rt_lock2)
            {
                try
                {
                    if (!m_Instruments.ContainsKey(data.contract_id))
                    {
                        return;
                    }
                    // Instrument state is merged even for contracts not in m_SubscribedSymbols;
                    // only record emission is limited to subscribed ones. These early returns also
                    // skip the limit check below.
                    mergeRealTimeData(data, m_Instruments[data.contract_id]);

                    OECRTData RTData = new OECRTData();
                    InstrumentData instr = m_Instruments[data.contract_id];
                    if (!m_SubscribedSymbols.ContainsKey(data.contract_id))
                        return;
                    GetRTData(ref instr, ref RTData);

                    // cur_time is a floor for tick times: the previous record's time, or today's
                    // UTC midnight for the first message of a contract. It is read before
                    // CurPrices is overwritten with the new full record.
                    bool FirstRT = !CurPrices.ContainsKey(RTData.m_ContractID);
                    DateTime cur_time = DateTime.UtcNow.Date;
                    if (!FirstRT) cur_time = ((OECRTData)CurPrices[RTData.m_ContractID]).m_LastTime;
                    CurPrices[RTData.m_ContractID] = RTData;

                    double scale = instr.Metadata.correct_price_scale;

                    // One working record per quote kind: UpdateRTData for bids, UpdateRTData2 for
                    // asks, UpdateRTData3 for trades. InitRTData with contract 0 leaves the price
                    // at INVALID_PRICE, which marks a record not yet used in this batch; the first
                    // quote of its kind re-initialises it with the real contract and time. Later
                    // quotes of the same kind overwrite only their own fields, which works because
                    // AddRTTick copies the record on each call.
                    OECRTData UpdateRTData = new OECRTData();
                    OECRTData UpdateRTData2 = new OECRTData();
                    OECRTData UpdateRTData3 = new OECRTData();
                    InitRTData(0, ref UpdateRTData, new DateTime());
                    InitRTData(0, ref UpdateRTData2, new DateTime());
                    InitRTData(0, ref UpdateRTData3, new DateTime());

                    foreach (WebAPI_1.Quote quote in data.quote)
                    {
                        // quote_utc_time is milliseconds after m_BaseTime; a quote without a
                        // positive time uses cur_time.
                        DateTime tick_time = quote.quote_utc_time > 0 ?
                            m_BaseTime.AddMilliseconds(quote.quote_utc_time) : cur_time;
                        switch ((WebAPI_1.Quote.Type)quote.type)
                        {
                            case WebAPI_1.Quote.Type.BESTASK:
                                {
                                    // Best quotes older than the time already reached are dropped.
                                    // Example: with cur_time 10:00:05, an ask stamped 10:00:03
                                    // emits nothing.
                                    if (cur_time > tick_time)
                                        break;

                                    if (INVALID_PRICE == UpdateRTData2.m_Ask)
                                        InitRTData(data.contract_id, ref UpdateRTData2, tick_time);
                                    UpdateRTData2.m_Ask = quote.price * scale;
                                    UpdateRTData2.m_AskVol = (int)quote.volume;

                                    UpdateRTData2.m_LastTime = tick_time;
                                    OnRTTick(ref UpdateRTData2);
                                }
                                break;

                            case WebAPI_1.Quote.Type.BESTBID:
                                {
                                    if (cur_time > tick_time)
                                        break;

                                    if (INVALID_PRICE == UpdateRTData.m_Bid)
                                        InitRTData(data.contract_id, ref UpdateRTData, tick_time);
                                    UpdateRTData.m_Bid = quote.price * scale;
                                    UpdateRTData.m_BidVol = (int)quote.volume;

                                    UpdateRTData.m_LastTime = tick_time;
                                    OnRTTick(ref UpdateRTData);
                                
                                }
                                break;

                            case WebAPI_1.Quote.Type.TRADE:
                                {
                                    // Unlike best quotes, an older trade is kept but restamped
                                    // with cur_time.
                                    if (cur_time > tick_time)
                                        tick_time = cur_time;

                                    if (INVALID_PRICE == UpdateRTData3.m_Last)
                                        InitRTData(data.contract_id, ref UpdateRTData3, tick_time);

                                    UpdateRTData3.m_Last = quote.price * scale;
                                    UpdateRTData3.m_LastVol = (int)quote.volume;

                                    UpdateRTData3.m_LastTime = tick_time;
                                    if (UpdateRTData3.m_LastVol > 0)
                                    {
                                        // Trade volume is added to the session total here, since
                                        // mergeRealTimeData does not add it; GetStaticRTData below
                                        // then copies the running total into the trade record.
                                        instr.StaticData.total_volume+=(uint)UpdateRTData3.m_LastVol;

                                    }
                                    GetStaticRTData(ref instr, ref UpdateRTData3);
                                    OnRTTick(ref UpdateRTData3);
                                    

                                }
                                break;
                        }
                        // Advances cur_time to the newest tick time seen so far in the batch, so
                        // later quotes in the same message are checked against it.
                        switch((WebAPI_1.Quote.Type)quote.type)
                        {
                            case WebAPI_1.Quote.Type.TRADE:
                            case WebAPI_1.Quote.Type.BESTBID:
                            case WebAPI_1.Quote.Type.BESTASK:
                                if(tick_time>cur_time)
                                    cur_time = tick_time;
                                break;

                        }
                    }

                    // Queues a depth-of-market refresh for this symbol with a false flag,
                    // replacing any pending flag for it.
                    OnInstrDOM(instr, false);
                }
                catch (Exception)
                {
                }
                
                if(m_CurRTIndex>UPDATE_TICK_COUNT)
                {
                    Log("LIMIT_RT!!!!!!!");
                    bLimit = true;
                }
            }
            // Runs after rt_lock2 is released, so the lock is not held while ProcessAllData is
            // dispatched through m_Events.
            if (bLimit)
                m_Events.Invoke(new MethodInvoker(() => { ProcessAllData(); }));
        }

        /// <summary>
        /// Turns a one-minute time-bar report into RT records. request_id is mapped back to a
        /// contract through m_ReqIDToContrIDRTMinSymbols. Unknown requests, unknown contracts and
        /// unsubscribed contracts are ignored, and exceptions are swallowed.
        /// </summary>
        public void MDTimeBarReportReceived(WebAPI_1.TimeBarReport report)
        {
            lock (rt_lock2)
            {
                try
                {
                    if (!m_ReqIDToContrIDRTMinSymbols.ContainsKey(report.request_id))
                    {
                        return;
                    }
                    uint con_id = m_ReqIDToContrIDRTMinSymbols[report.request_id];
                    if (!m_Instruments.ContainsKey(con_id))
                        return;
                    InstrumentData instr = m_Instruments[con_id];
                    if (!m_SubscribedSymbols.ContainsKey(con_id))
                        return;
                    // One record is reused for every bar, since AddRTTick copies it on each call.
                    // Fields not set below keep whatever the new OECRTData started with.
                    OECRTData res_time_bar = new OECRTData();
                    res_time_bar.m_ContractID = (int)con_id;
                    res_time_bar.m_LastTimeLocal = DateTime.UtcNow;

                    double scale = instr.Metadata.correct_price_scale;
                    foreach (WebAPI_1.TimeBar bar in report.time_bar)
                    {
                        // Bars with both zero volume and zero close carry no trading and are
                        // skipped.
                        if (0 != bar.volume || bar.close_price != 0)
                        {
                            // A bar's time is its start plus one minute, so the record is stamped
                            // with the bar's end: a bar starting at 09:30 is stored at 09:31.
                            res_time_bar.m_LastTime = m_BaseTime.AddMilliseconds(bar.bar_utc_time);
                            res_time_bar.m_LastTime = res_time_bar.m_LastTime.AddMinutes(1);

                            res_time_bar.m_Open = bar.open_price * scale;
                            res_time_bar.m_High = bar.high_price * scale;
                            res_time_bar.m_Low = bar.low_price * scale;
                            res_time_bar.m_Last = bar.close_price * scale;
                            res_time_bar.m_TotalVol = (int)bar.volume;
                            res_time_bar.m_RTTick = true;
                            res_time_bar.m_Interval = 1;
                            res_time_bar.m_SubscrType = (int)TORLAFENSubscrType.SubscrType_Minute;

                            // The whole bar volume is counted as up volume.
                            res_time_bar.m_UpVol = res_time_bar.m_TotalVol;
                            res_time_bar.m_DownVol = 0;
                            res_time_bar.m_UpTicks = 0;
                            res_time_bar.m_DownTicks = 0;
                            res_time_bar.m_Interval = 1;

                            OnRTTick(ref res_time_bar);
                        }
                    }

                }
                catch (Exception)
                {
                }
            }
        }


        /// <summary>
        /// Clears depth row r: prices, sizes and the level-2 flag to 0, and the market maker to an
        /// empty string.
        /// </summary>
        private void ResetDOMRow(ref OECDOMRowArr rows, int r)
        {
            rows.Ask[r] = 0;
            rows.AskSize[r] = 0;
            rows.Bid[r] = 0;
            rows.BidSize[r] = 0;
            rows.MarketMaker[r] = "";
            rows.bDepthL2[r] = 0;
        }

        /// <summary>
        /// Counts the decimal places of a tick size from its string form. A value below 1 in
        /// exponent form uses the exponent (1E-05 gives 5); otherwise the string length minus the
        /// two characters of "0." is used (0.25 gives 2, 0.001 gives 3). A tick of 1 or more
        /// returns its integer part.
        /// </summary>
        int GetNumDigits(double MinTick)
        {
            if (MinTick >= 1) return (int)MinTick;
            string tmp = MinTick.ToString();
            int dExpInd = tmp.IndexOf("E-");
            int place = 1;
            if (-1 != dExpInd)
            {
                place = int.Parse(tmp.Substring(dExpInd + 2));
            }
            else place = tmp.Length - 2;

            return place;
        }

        /// <summary>
        /// Rounds n to nd decimals by scaling with 10^nd. Math.Round rounds midpoints to the even
        /// neighbour, so 12.5 with nd 0 gives 12.
        /// </summary>
        double _Round(double n, int nd)
        {
 	        double pow = System.Math.Pow(10, nd);
 	        return System.Math.Round(n*pow)/pow;
        }
        /// <summary>
        /// Rounds price to num_digs decimals through _Round.
        /// </summary>
        double GetPrice(double price, int num_digs)
        {
            double n = _Round(price, num_digs);
 	        return n;
        }
        /// <summary>
        /// Fills open, high, low, previous close (yesterday_close) and session volume of RTData
        /// from the instrument's static data, scaling prices to real values. Returns false and
        /// leaves RTData unchanged when no static data exists yet. A stored zero price comes out as
        /// 0.0, not INVALID_PRICE.
        /// </summary>
        private bool GetStaticRTData(ref InstrumentData data, ref OECRTData RTData)
        {
            bool isSnap = false;
            double scale = data.Metadata.correct_price_scale;
            if (data.StaticData != null)
            {
                RTData.m_Open = data.StaticData.open_price * scale;
                RTData.m_High = data.StaticData.high_price * scale;
                RTData.m_Low = data.StaticData.low_price * scale;
                RTData.m_Prev = data.StaticData.yesterday_close * scale;
                RTData.m_TotalVol = (int)data.StaticData.total_volume;
                isSnap = true;
            }
            return isSnap;
        }

        /// <summary>
        /// Builds a full record from the stored state. Its time is the newest timestamp of best
        /// ask, best bid and last trade, or m_BaseTime itself if none exists. Ask, bid and last
        /// stay INVALID_PRICE when that quote has not been seen.
        /// </summary>
        private void GetRTData(ref InstrumentData data, ref OECRTData RTData)
        {
            long last_time = 0;
            if(null!=data.BAsk)
                if (data.BAsk.quote_utc_time > last_time)
                    last_time = data.BAsk.quote_utc_time;
            if (null != data.BBid)
                if (data.BBid.quote_utc_time > last_time)
                    last_time = data.BBid.quote_utc_time;
            if (null != data.LastTrade)
                if (data.LastTrade.quote_utc_time > last_time)
                    last_time = data.LastTrade.quote_utc_time;

            DateTime dt_time = m_BaseTime.AddMilliseconds(last_time);
            InitRTData(data.Metadata.contract_id, ref RTData, dt_time);

            double scale = data.Metadata.correct_price_scale;

            if (data.BAsk != null)
            {
                RTData.m_Ask = data.BAsk.price * scale;
                RTData.m_AskVol = (int)data.BAsk.volume;
            }

            if (data.BBid != null)
            {
                RTData.m_Bid = data.BBid.price * scale;
                RTData.m_BidVol = (int)data.BBid.volume;
            }

            if (data.LastTrade != null)
            {
                RTData.m_Last = data.LastTrade.price * scale;
                RTData.m_LastVol = (int)data.LastTrade.volume;
            }

            GetStaticRTData(ref data, ref RTData);
        }


        /// <summary>
        /// Resets every field of a record: prices to INVALID_PRICE, volumes and counters to 0,
        /// subscription type to status and m_RTTick to false. MDInstrumentUpdate relies on the
        /// INVALID_PRICE prices to detect an unused working record.
        /// </summary>
        private void InitRTData(uint ContrID, ref OECRTData RTData, DateTime PrevTime)
        {
            RTData.m_ContractID = (int)ContrID;
            RTData.m_LastTime = PrevTime;
            RTData.m_OpenInt = 0;
            RTData.m_Change = 0;
            RTData.m_ChangePercent = 0;
            RTData.m_Prev = INVALID_PRICE;
            RTData.m_Interval = 0;
            RTData.m_SubscrType = (int)TORLAFENSubscrType.SubscrType_Status;
            RTData.m_UpVol = 0;
            RTData.m_DownVol = 0;
            RTData.m_UpTicks = 0;
            RTData.m_DownTicks = 0;
            RTData.m_RTTick =  false;
            RTData.m_Ask = INVALID_PRICE;
            RTData.m_AskVol = 0;
            RTData.m_Bid = INVALID_PRICE;
            RTData.m_BidVol = 0;
            RTData.m_Last = INVALID_PRICE;
            RTData.m_LastVol = 0;
            RTData.m_TotalVol = 0;
            RTData.m_Open = INVALID_PRICE;
            RTData.m_High = INVALID_PRICE;
            RTData.m_Low = INVALID_PRICE;
        }

        /// <summary>
        /// Drains the pending DOM flags. The table is copied and cleared first, so flags set while
        /// this runs wait for the next call. Each symbol is mapped to a contract name, which must
        /// be in DOMContr and resolve through GetContractByString to a known instrument. Only then
        /// is the overload UpdateDOM called with the stored flag; symbols failing any step are
        /// dropped.
        /// </summary>
        private void UpdateDOM()
        {
            Hashtable tmp_hash = (Hashtable)DOMInstrs.Clone();
            DOMInstrs.Clear();
            foreach (string str_symb in tmp_hash.Keys)
            {
                string str_contr = GetMCContrName(str_symb);
                if (DOMContr.ContainsKey(str_contr))
                {
                    InstrumentData instr = null;
                    if (1 == GetContractByString(str_contr, ref instr))
                    {
                        if (m_Instruments.ContainsKey(instr.Metadata.contract_id))
                        {
                            UpdateDOM(
                                m_Instruments[instr.Metadata.contract_id],
                                (bool)tmp_hash[str_symb]);
                            
                        }
                    }
                }
            }
        }
    }
}
