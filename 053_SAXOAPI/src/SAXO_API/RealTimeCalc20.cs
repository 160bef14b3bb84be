/*
 * Turns streaming one-minute chart bars and info-price snapshots into lists of OECRTData records
 * for a real-time consumer. UpdateOnRealTime walks each incoming bar and emits ask, bid and mid
 * minute bars, then synthetic ticks at the bar's open, high, low and close. It remembers the last
 * processed bar in prevRTBar to drop stale bars, detect a new minute and turn cumulative volume
 * into per-tick volume. InitRTTick fills the price and daily fields shared by those ticks.
 * UpdateOnInfoPrices, and the FxForwards path with no bar data, build a single tick from the
 * info-price snapshot.
 */
using RestApi20.DataTypes;
using System;
using System.Collections.Generic;

namespace SAXO_API
{
    public class RealTimeCalc20
    {
        // чтобы определить появился новый бар на следующей минуте.
        ChartRec_v1 prevBar;
        ChartRec_v1 curBar;
        /// <summary>
        /// Clone of the last bar handled by UpdateOnRealTime; until it is inited, the open, high
        /// and low ticks are skipped and the full bar volume is used.
        /// </summary>
        ChartRec_v1 prevRTBar;

        /// <summary>
        /// The three records are allocated before Reset runs, because Reset calls Reset on each of
        /// them and needs them non-null.
        /// </summary>
        public RealTimeCalc20()
        {
            prevBar = new ChartRec_v1();
            curBar = new ChartRec_v1();
            prevRTBar = new ChartRec_v1();
            Reset();
        }
        public void Reset()
        {
            prevBar.Reset();
            curBar.Reset();
            prevRTBar.Reset();
        }
        /// <summary>
        /// When the incoming previous bar is not inited, the bar held so far as current becomes the
        /// previous one, so prevBar still moves forward one step. In the code shown, only Update
        /// and Reset touch prevBar and curBar; UpdateOnRealTime's curBar parameter hides the field.
        /// </summary>
        public void Update(ChartRec_v1 prevBarUpd, ChartRec_v1 curBarUpd)
        {
            prevBar = prevBarUpd.IsInited() ? prevBarUpd : curBar;
            curBar = curBarUpd;
        }
        
        /// <summary>
        /// Returns an empty list when price is null and the asset is not FxForwards. Otherwise, for
        /// each bar, records are added in a fixed order: ask, bid and mid minute bars
        /// (non-FxForwards only), then an open tick on a new minute, then high and low ticks, then
        /// the close tick.
        /// </summary>
        public List<OECRTData> UpdateOnRealTime(string strContract, string Account, string AssetType, OECRTData curBar, ChartUpdate_v1 price, InfoPricesRec_v1 _infoPricesRec)
        {
            DateTime curLocalTime = DateTime.Now;
            List<OECRTData> results = new List<OECRTData>();
            
            if(null != price)
            {
                if(null != price.Data)
                {
                    int n = price.Data.Length;
                    n = 0;
                    foreach (var bar in price.Data)
                    {
                        n++;
                        // Bars stamped earlier than the last processed one are ignored, so
                        // replayed or out-of-order bars add nothing. A bar with the same stamp is
                        // processed again as an update of the forming minute.
                        if (prevRTBar.IsInited() && prevRTBar.Time > bar.Time)
                            continue;
                        int Vol;

                        // Добавляем RT-тики без учета пробежки цены
                        if ("FxForwards" != AssetType)
                        {
                            OECRTData AskBidRTData = new OECRTData();
                            AskBidRTData.m_ContractID = strContract;
                            AskBidRTData.m_Account = Account;

                            // A zero close price is taken as no ask side, so no ask minute bar is
                            // added.
                            if (0 != bar.CloseAsk)
                            {
                                AskBidRTData.m_SubscrType = TORLAFENSubscrType.SubscrType_AskMinute;
                                AskBidRTData.m_Open = bar.OpenAsk;
                                AskBidRTData.m_High = bar.HighAsk;
                                AskBidRTData.m_Low = bar.LowAsk;
                                AskBidRTData.m_Last = bar.CloseAsk;
                                // The bar's time is its start, so adding one minute stamps the
                                // record with the minute's end; for example, a bar at 10:15 local
                                // is reported at 10:16.
                                AskBidRTData.m_LastTime = bar.Time.ToLocalTime().AddMinutes(1);

                                AskBidRTData.m_TotalVol = (int)bar.Volume;

                                AskBidRTData.m_RTTick = true;
                                AskBidRTData.m_Interval = 1;

                                AskBidRTData.m_SubscrType = TORLAFENSubscrType.SubscrType_AskMinute;
                                AskBidRTData.m_UpVol = AskBidRTData.m_TotalVol;
                                AskBidRTData.m_DownVol = 0;
                                AskBidRTData.m_UpTicks = 0;
                                AskBidRTData.m_DownTicks = 0;
                                AskBidRTData.m_Interval = 1;

                                results.Add(AskBidRTData);
                            }

                            if (0 != bar.CloseBid)
                            {
                                AskBidRTData.m_SubscrType = TORLAFENSubscrType.SubscrType_BidMinute;
                                AskBidRTData.m_Open = bar.OpenBid;
                                AskBidRTData.m_High = bar.HighBid;
                                AskBidRTData.m_Low = bar.LowBid;
                                AskBidRTData.m_Last = bar.CloseBid;
                                AskBidRTData.m_LastTime = bar.Time.ToLocalTime().AddMinutes(1);
                                
                                AskBidRTData.m_TotalVol = (int)bar.Volume;

                                AskBidRTData.m_RTTick = true;
                                AskBidRTData.m_Interval = 1;

                                AskBidRTData.m_SubscrType = TORLAFENSubscrType.SubscrType_BidMinute;
                                AskBidRTData.m_UpVol = AskBidRTData.m_TotalVol;
                                AskBidRTData.m_DownVol = 0;
                                AskBidRTData.m_UpTicks = 0;
                                AskBidRTData.m_DownTicks = 0;
                                AskBidRTData.m_Interval = 1;

                                results.Add(AskBidRTData);
                            }

                            // здесь Mid-candles, недостающие в стандартной мостовской компоненте
                            // Последние цены тиков отображаются на линии и в легенде. Датировка в ней определяется датировкой последнего уже обработанного ранее новоприбывшего бара, 
                            // а м.б., бар прибыл ранее и был обработан. Если для внутренней одноминутки дата этого бара будет новая, то качнется окно. 
                            // Это не очень, если мы просто обновляем RT-цены внутри уже сформированного бара одноминутки, м.б., даже закрывшегося. 
                            // В этом случае следует иметь в виду датировку последнего незакрывшегося RT-бара, который ещё формируется. 
                            // UDD: по сути, это будет тогда последний по времени прибытия из новоприбывших баров, что эквивалентно предыдущему пункту "последний уже обработанный" . Потому новый апдейт был излишним
                            AskBidRTData.m_SubscrType = TORLAFENSubscrType.SubscrType_Minute;
                            // When the plain OHLC fields are zero, each mid value is the ask/bid
                            // average; for example, OpenAsk 1.2002 and OpenBid 1.2000 give an Open
                            // of 1.2001.
                            AskBidRTData.m_Open = 0 != bar.Open ? bar.Open : (bar.OpenAsk + bar.OpenBid) / 2.0;
                            AskBidRTData.m_High = 0 != bar.High ? bar.High : (bar.HighAsk + bar.HighBid) / 2.0;
                            AskBidRTData.m_Low = 0 != bar.Low ? bar.Low : (bar.LowAsk + bar.LowBid) / 2.0;
                            AskBidRTData.m_Last = 0 != bar.Close ? bar.Close : (bar.CloseAsk + bar.CloseBid) / 2.0;
                            AskBidRTData.m_LastTime = bar.Time.ToLocalTime().AddMinutes(1);

                            AskBidRTData.m_TotalVol = (int)bar.Volume;

                            AskBidRTData.m_RTTick = true;
                            AskBidRTData.m_Interval = 1;

                            AskBidRTData.m_SubscrType = TORLAFENSubscrType.SubscrType_Minute;
                            AskBidRTData.m_UpVol = AskBidRTData.m_TotalVol;
                            AskBidRTData.m_DownVol = 0;
                            AskBidRTData.m_UpTicks = 0;
                            AskBidRTData.m_DownTicks = 0;
                            AskBidRTData.m_Interval = 1;

                            results.Add(AskBidRTData);
                        }

                        // Добавляем RT-бар

                        OECRTData RTData = new OECRTData();

                        RTData.m_ContractID = strContract;
                        RTData.m_Account = "";
                        // This record later carries the open, high, low and close ticks; its time
                        // is derived from the bar start plus seconds from the local clock.
                        RTData.m_SubscrType = TORLAFENSubscrType.SubscrType_Status;
                        RTData.m_Interval = 0;

                        {
                            DateTime lastTime = bar.Time;

                            RTData.m_LastTime = lastTime.ToLocalTime();

                            // The tick lands inside the bar's minute. If it is the current minute,
                            // it takes the current second, so a bar at 10:15 with the clock at
                            // 10:15:23 gives 10:15:23. If the minute has passed, 59 seconds are
                            // added, giving 10:15:59. Only minute fields are compared, so for a
                            // bar at 10:59 with the clock at 11:00 neither branch runs and the bar
                            // start is kept.
                            if (curLocalTime.Minute == RTData.m_LastTime.Minute)
                                RTData.m_LastTime = RTData.m_LastTime.AddSeconds(curLocalTime.Second);
                            else if (curLocalTime.Minute > RTData.m_LastTime.Minute)
                                RTData.m_LastTime = RTData.m_LastTime.AddSeconds(59);

                            RTData.m_LastTimeLocal = curLocalTime;
                        }

                        RTData.m_RTTick = false;

                        // Only a bar newer than the previous one gets an open tick, and only when
                        // some open differs from its close, high or low. A flat bar would repeat
                        // the same price as its close tick.
                        if (prevRTBar.IsInited() && bar.Time > prevRTBar.Time)
                        {
                            if (bar.OpenAsk != bar.CloseAsk ||
                                bar.OpenBid != bar.CloseBid ||
                                bar.OpenAsk != bar.HighAsk ||
                                bar.OpenBid != bar.HighBid ||
                                bar.OpenAsk != bar.LowAsk ||
                                bar.OpenBid != bar.LowBid ||
                                bar.Open != bar.Close ||
                                bar.Open != bar.High ||
                                bar.Open != bar.Low)
                            {
                                InitRTTick(ref RTData, AssetType, bar.OpenAsk, bar.OpenBid, bar.Open, 0, _infoPricesRec);
                                results.Add(RTData);
                            }
                        }

                        // For an update of the same minute, a high or low tick is added only when
                        // that extreme moved beyond the previous update and is not the current
                        // close. For a new minute, it is added when the extreme differs from both
                        // open and close, because those points are covered by the open and close
                        // ticks.
                        if (prevRTBar.IsInited() && bar.Time >= prevRTBar.Time)
                        {
                            bool bAdded = false;
                            OECRTData tickOnHigh = new OECRTData();
                            bool bAdded2 = false;
                            OECRTData tickOnLow = new OECRTData();

                            if (bar.Time == prevRTBar.Time)
                            {
                                if ((bar.HighAsk > prevRTBar.HighAsk && bar.HighAsk != bar.CloseAsk) || (bar.HighBid > prevRTBar.HighBid && bar.HighBid != bar.CloseBid) || (bar.High > prevRTBar.High && bar.High != bar.Close))
                                {
                                    InitRTTick(ref RTData, AssetType, bar.HighAsk, bar.HighBid, bar.High, 0, _infoPricesRec);
                                    tickOnHigh = RTData;
                                    bAdded = true;
                                }
                                if ((bar.LowAsk < prevRTBar.LowAsk && bar.LowAsk != bar.CloseAsk) || (bar.LowBid < prevRTBar.LowBid && bar.LowBid != bar.CloseBid) || (bar.Low < prevRTBar.Low && bar.Low != bar.Close))
                                {
                                    InitRTTick(ref RTData, AssetType, bar.LowAsk, bar.LowBid, bar.Low, 0, _infoPricesRec);
                                    tickOnLow = RTData;
                                    bAdded2 = true;
                                }
                            }
                            else
                            {
                                if ((bar.HighAsk != bar.OpenAsk && bar.HighAsk != bar.CloseAsk) || (bar.HighBid != bar.OpenBid && bar.HighBid != bar.CloseBid) || (bar.High != bar.Open && bar.High != bar.Close))
                                {
                                    InitRTTick(ref RTData, AssetType, bar.HighAsk, bar.HighBid, bar.High, 0, _infoPricesRec);
                                    tickOnHigh = RTData;
                                    bAdded = true;
                                }
                                if ((bar.LowAsk != bar.OpenAsk && bar.LowAsk != bar.CloseAsk) || (bar.LowBid != bar.OpenBid && bar.LowBid != bar.CloseBid) || (bar.Low != bar.Open && bar.Low != bar.Close))
                                {
                                    InitRTTick(ref RTData, AssetType, bar.LowAsk, bar.LowBid, bar.Low, 0, _infoPricesRec);
                                    tickOnLow = RTData;
                                    bAdded2 = true;
                                }
                            }
                            // When both extremes are added, the one nearer the open comes first.
                            // For example, open 100, high 105 and low 99 give |100-105| = 5 >
                            // |100-99| = 1, so the low tick is added before the high. When Open is
                            // zero, the ask open and ask prices are compared instead.
                            if (bAdded && bAdded2 )
                            {
                                bool bOpenCloser2High = 0 != bar.Open ? Math.Abs(bar.Open - tickOnHigh.m_Last) > Math.Abs(bar.Open - tickOnLow.m_Last) : Math.Abs(bar.OpenAsk - tickOnHigh.m_Ask) > Math.Abs(bar.OpenAsk - tickOnLow.m_Ask);
                                if (bOpenCloser2High)
                                {
                                    results.Add(tickOnLow);
                                    results.Add(tickOnHigh);
                                }
                                else
                                {
                                    results.Add(tickOnHigh);
                                    results.Add(tickOnLow);
                                }
                            }
                            else if(bAdded)
                                results.Add(tickOnHigh);
                            else if(bAdded2)
                                results.Add(tickOnLow);
                        }

                        // Within the same minute, volume is cumulative, so only the increase is
                        // reported; for example, previous 120 and now 150 give 30. A new minute, a
                        // first bar, or a decrease reports the whole bar volume.
                        Vol = (prevRTBar.IsInited() && bar.Time == prevRTBar.Time && bar.Volume >= prevRTBar.Volume ) ? (int)(bar.Volume - prevRTBar.Volume) : (int)bar.Volume;
                        
                        // The close tick is always added last for each bar. It is the only tick
                        // that carries volume, because the open, high and low ticks pass 0.
                        InitRTTick(ref RTData, AssetType, bar.CloseAsk, bar.CloseBid, bar.Close, Vol, _infoPricesRec);
                        results.Add(RTData);
                        
                        // The stored copy becomes the reference for skipping, new-minute detection
                        // and volume deltas on the next bar or call.
                        prevRTBar = (ChartRec_v1)bar.Clone();
                    }
                }
            }
            else if ("FxForwards" == AssetType) // No need to apply OHLC to unchanged ticker
            {
                OECRTData RTData = new OECRTData();
                RTData.m_ContractID = strContract;
                RTData.m_Account = Account;
                RTData.m_SubscrType = TORLAFENSubscrType.SubscrType_Tick;
                RTData.m_TotalVol = 0;
                RTData.m_LastVol = 0;
                RTData.m_LastTimeLocal = curLocalTime;
                RTData.m_RTTick = true;
                RTData.m_Interval = 0;

                if (null != _infoPricesRec)
                {
                    if (null != _infoPricesRec.PriceInfo)
                    {
                        // Zero values in the snapshot count as missing and are replaced by the
                        // matching field of the curBar argument.
                        RTData.m_High = 0 != _infoPricesRec.PriceInfo.High ? _infoPricesRec.PriceInfo.High : curBar.m_High;
                        RTData.m_Low = 0 != _infoPricesRec.PriceInfo.Low ? _infoPricesRec.PriceInfo.Low : curBar.m_Low;

                        if (null != _infoPricesRec.Quote)
                        {
                            RTData.m_Ask = 0 != _infoPricesRec.Quote.Ask ? _infoPricesRec.Quote.Ask : curBar.m_Ask;
                            RTData.m_AskVol = 0;
                            RTData.m_Bid = 0 != _infoPricesRec.Quote.Bid ? _infoPricesRec.Quote.Bid : curBar.m_Bid;
                            RTData.m_BidVol = 0;
                            RTData.m_Last = 0 != _infoPricesRec.Quote.Mid ? _infoPricesRec.Quote.Mid : curBar.m_Last;
                            RTData.m_LastTime = _infoPricesRec.LastUpdated.ToLocalTime();
                        }
                        // The previous price is derived as last minus net change; for example, a
                        // mid of 1.1050 and NetChange 0.0020 give 1.1030. With a zero net change,
                        // the argument's m_Prev is kept.
                        RTData.m_Prev = 0 != _infoPricesRec.PriceInfo.NetChange ? RTData.m_Last - _infoPricesRec.PriceInfo.NetChange : curBar.m_Prev;
                    }
                    if (null != _infoPricesRec.PriceInfoDetails)
                    {
                        RTData.m_TotalVol = (int)_infoPricesRec.PriceInfoDetails.Volume;
                    }
                }
                results.Add(RTData);
            }
            return results;
        }
        
        /// <summary>
        /// Always returns exactly one tick, even when _infoPricesRec is null; in that case only the
        /// identity, time and zero volume fields are set.
        /// </summary>
        public List<OECRTData> UpdateOnInfoPrices(string strContract, string Account, string AssetType, OECRTData curBar, InfoPricesRec_v1 _infoPricesRec)
        {
            DateTime curTime = DateTime.Now;
            List<OECRTData> results = new List<OECRTData>();
            OECRTData RTData = new OECRTData();
            RTData.m_ContractID = strContract;
            RTData.m_Account = Account;
            RTData.m_SubscrType = TORLAFENSubscrType.SubscrType_Tick;
            RTData.m_TotalVol = 0;
            RTData.m_LastVol = 0;
            RTData.m_LastTimeLocal = curTime;
            RTData.m_RTTick = true;
            RTData.m_Interval = 0;

            if (null != _infoPricesRec)
            {
                if (null != _infoPricesRec.PriceInfo)
                {
                    RTData.m_High = 0 != _infoPricesRec.PriceInfo.High ? _infoPricesRec.PriceInfo.High : curBar.m_High;
                    RTData.m_Low = 0 != _infoPricesRec.PriceInfo.Low ? _infoPricesRec.PriceInfo.Low : curBar.m_Low;

                    if (null != _infoPricesRec.Quote)
                    {
                        RTData.m_Ask = 0 != _infoPricesRec.Quote.Ask ? _infoPricesRec.Quote.Ask : curBar.m_Ask;
                        RTData.m_AskVol = 0;
                        RTData.m_Bid = 0 != _infoPricesRec.Quote.Bid ? _infoPricesRec.Quote.Bid : curBar.m_Bid;
                        RTData.m_BidVol = 0;
                        RTData.m_Last = 0 != _infoPricesRec.Quote.Mid ? _infoPricesRec.Quote.Mid : curBar.m_Last;
                        // LastTime is set only when a quote is present; without one it keeps
                        // whatever a new OECRTData holds.
                        RTData.m_LastTime = _infoPricesRec.LastUpdated.ToLocalTime();
                    }
                    // m_Prev is computed after the quote block, so it uses the freshly set m_Last
                    // when a quote exists.
                    RTData.m_Prev = 0 != _infoPricesRec.PriceInfo.NetChange ? RTData.m_Last - _infoPricesRec.PriceInfo.NetChange : curBar.m_Prev;
                }
                if (null != _infoPricesRec.PriceInfoDetails)
                {
                    RTData.m_TotalVol = (int)_infoPricesRec.PriceInfoDetails.Volume;
                }
            }
            results.Add(RTData);
            
            return results;
        }

        /// <summary>
        /// Fills the price, volume and daily fields of the tick passed by reference. For FxForwards
        /// the ask, bid and last fields are not touched, so they keep their earlier values.
        /// </summary>
        private void InitRTTick(ref OECRTData RTData, string AssetType, double Ask, double Bid, double Close, int Vol, InfoPricesRec_v1 _infoPricesRec)
        {
            if ("FxForwards" != AssetType)
            {
                RTData.m_Ask = Ask;
                RTData.m_AskVol = 0;
                RTData.m_Bid = Bid;
                RTData.m_BidVol = 0;
                // A zero close falls back to the ask/bid midpoint, the same rule used for mid
                // minute bars.
                RTData.m_Last = 0 != Close ? Close : (RTData.m_Ask + RTData.m_Bid) / 2.0;
            }
            // TotalVol is reset here and replaced by the daily volume from the snapshot when
            // details are present; the per-tick amount goes in LastVol.
            RTData.m_TotalVol = 0;
            RTData.m_LastVol = Vol;

            if (null != _infoPricesRec)
            {
                if (null != _infoPricesRec.PriceInfo)
                {
                    // Unlike UpdateOnInfoPrices, the snapshot's high, low and net change are
                    // copied without a zero check, so zeros pass through unchanged.
                    RTData.m_High = _infoPricesRec.PriceInfo.High;
                    RTData.m_Low = _infoPricesRec.PriceInfo.Low;
                    RTData.m_Prev = RTData.m_Last - _infoPricesRec.PriceInfo.NetChange;
                }
                if (null != _infoPricesRec.PriceInfoDetails)
                {
                    RTData.m_TotalVol = (int)_infoPricesRec.PriceInfoDetails.Volume;
                }
            }
        }
    }
}
