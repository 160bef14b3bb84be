/*
 * Small holder types for symbol requests. RequestSymbolHelper pairs request data with the callback
 * that receives results, and SymbolStreamInfo records a stream type with its channel id.
 * HMsgVolumeMultipliyer sends a warning at most once for each of the tick, minute and daily
 * history resolutions, choosing the text by its TypeWarningVolume. Once all three have gone out it
 * refuses everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxteTo.DataFeeds;

namespace BitfinexServer.Model
{
    public class RequestSymbolHelper<T1, T2>
    {
        public RequestSymbolHelper(T1 requestData, T2 sinkCallback)
        {
            RequestData = requestData;
            SinkCallback = sinkCallback;
        }

        public T1 RequestData { get; set; }
        public T2 SinkCallback { get; set; }
    }

    public class SymbolStreamInfo
    {
        public SymbolStreamInfo(ChanelStreamType streamType, string chanelId)
        {
            StreamType = streamType;
            ChanelId = chanelId;
        }

        public ChanelStreamType StreamType;
        public string ChanelId;
    }

    public class HMsgVolumeMultipliyer
    {
        public TypeWarningVolume WarningVolumeType
        {
            get;
            private set;
        }

        public bool IsAllSends
        {
            get { return _isAllSends; }
            private set { _isAllSends = value; }
        }

        private bool _isAllSends;

        /// <summary>
        /// Only these three resolutions can ever produce a message, and any other resolution is
        /// never sent.
        /// </summary>
        private Dictionary<IxteTo.DataFeeds.Resolution, bool> SendMessages = new Dictionary<IxteTo.DataFeeds.Resolution, bool>
        {
            { IxteTo.DataFeeds.Resolution.HistoryTick, false },
            { IxteTo.DataFeeds.Resolution.HistoryMinute, false },
            { IxteTo.DataFeeds.Resolution.HistoryDaily, false }
        };

        public HMsgVolumeMultipliyer(TypeWarningVolume typeWV)
        {
            WarningVolumeType = typeWV;
        }

        /// <summary>
        /// True only for a listed resolution whose warning has not gone out yet.
        /// </summary>
        public bool GetIsSendMessage(IxteTo.DataFeeds.Resolution resolution)
        {
            if (IsAllSends)
                return false;

            bool result = false;

            if (SendMessages.Keys.Contains(resolution))
                result = !SendMessages[resolution];

            return result;
        }

        /// <summary>
        /// Returns true only when this call produced a warning, and repeat calls for the same
        /// resolution return false.
        /// </summary>
        public bool SendMessage(IxteTo.DataFeeds.Resolution resolution, decimal volumeMultiplier, string symbol)
        {
            if (IsAllSends)
                return false;

            bool result = false;

            if (GetIsSendMessage(resolution))
            {
                // The resolution is marked as sent before the message is built.
                SendMessages[resolution] = result = true;
                string message = String.Empty;

                switch(this.WarningVolumeType)
                {
                    case TypeWarningVolume.Exceeded:
                        // The resource format receives the resolution text, the multiplier and the
                        // symbol, in that order.
                        message = String.Format(BitfinexServer.Properties.Resources.MsgVolumeExceeded,
                        Resolution2String.ToString(resolution), volumeMultiplier, symbol);
                        break;
                    case TypeWarningVolume.Deficiencyed:
                        message = String.Format(BitfinexServer.Properties.Resources.MsgVolumeDeficiencyed,
                        Resolution2String.ToString(resolution), volumeMultiplier, symbol);
                        break;
                    default:
                        return false;
                }


                // The warning's source is the product name followed by the datafeed name.
                MessageCenterNet.Model.MessageCenterClient.SendMessageService(MessageCenterNet.Enum.MessageType.Warning,
                                                                   ProductPathInfo.ProductPathInfo.ProductName + " " +
                                                                   BitfinexServer.Properties.Resources.DatafeedName,
                                                                   message, null, null, null, true);
                // After tick and minute have gone out this stays false, and after daily it becomes
                // true, so every later call returns false at once.
                IsAllSends = SendMessages.Values.All(v => v);
            }

            return result;
        }

    }
}
