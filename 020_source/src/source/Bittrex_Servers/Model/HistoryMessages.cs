using System;
using System.Collections.Generic;
using System.Linq;
using BittrexServer.Interfaces;
using IxteTo.DataFeeds;

namespace BittrexServer.Model
{
    /// <summary>
    /// Monitoring of history
    /// </summary>
    public class SymbolHTRequestMonitoring : IRequestsMonitoring
    {
        SymbolHelper _symbol;
        int _requestID;
        bool _isCancel = false;
        /// <summary>
        /// Monitoring history for symbol
        /// </summary>
        public SymbolHTRequestMonitoring(SymbolHelper symbol, int requestID)
        {
            _symbol = symbol;
            _requestID = requestID;
        }
        /// <summary>
        /// Get request information
        /// </summary>
        public bool GetIsRequestCancel()
        {
            if(!_isCancel)
            {
                _isCancel = _symbol.GetIsContainsRefHistory(_requestID) == null;
            }
            return _isCancel;
        }

    }
    /// <summary>
    /// Subscribed messages monitoring for simbol
    /// </summary>
    public class SymbolRTRequestMonitoring : IRequestsMonitoring
    {
        SymbolHelper _symbol;
        bool _isCancel = false;
        /// <summary>
        /// Subscribed messages monitoring for simbol
        /// </summary>
        public SymbolRTRequestMonitoring( SymbolHelper symbol)
        {
            _symbol = symbol;
        }
        /// <summary>
        /// Get request information
        /// </summary>
        public bool GetIsRequestCancel()
        {
            if (!_isCancel)
            {
                _isCancel = !_symbol.GetIsSubscribdedStatus();
            }
            return _isCancel;
        }
    }
    /// <summary>
    /// Symbol reqest helper
    /// </summary>
    public class RequestSymbolHelper<T1, T2>
    {
        /// <summary>
        /// Request messages
        /// </summary>
        public T1 RequestData { get; set; }
        /// <summary>
        /// Callback sink
        /// </summary>
        public T2 SinkCallback { get; set; }
        /// <summary>
        /// Symbol reqest helper
        /// </summary>
        public RequestSymbolHelper(T1 requestData, T2 sinkCallback)
        {
            RequestData = requestData;
            SinkCallback = sinkCallback;
        }
    }

    /// <summary>
    /// Volume notification multiplier
    /// </summary>
    public class HMsgVolumeMultipliyer
    {
        /// <summary>
        /// Volume notification multiplier
        /// </summary>
        public HMsgVolumeMultipliyer(TypeWarningVolume typeWV)
        {
            WarningVolumeType = typeWV;    
        }
        /// <summary>
        /// Warning type 
        /// </summary>
        public TypeWarningVolume WarningVolumeType { get; private set; }
        /// <summary>
        /// Check whether the notification should be sent 
        /// </summary>
        public bool GetIsSendMessage(Resolution resolution)
        {
            if (IsAllSends) return false;
            bool isSend = false;
            if (SendMessages.Keys.Contains(resolution))
            {
                isSend = !SendMessages[resolution];
            }
            return isSend;
        }
        /// <summary>
        /// Notification status for send
        /// </summary>
        private bool _isAllSends = false;
        /// <summary>
        /// All notifications sent
        /// </summary>
        public bool IsAllSends { get { return _isAllSends; } private set { _isAllSends = value; } }
        /// <summary>
        /// Notification status for send
        /// </summary>
        Dictionary<Resolution,bool> SendMessages = new Dictionary<Resolution,bool>()
        {
            {Resolution.Minute,false},
            {Resolution.Hour,false},
            {Resolution.Day,false}
        };
        /// <summary>
        /// Attempt send notification
        /// </summary>
        public bool SendMessage(Resolution resolution, decimal volumeMultiplier, string symbol)
        {
            if (IsAllSends) return false;
            bool isSend = false;
            if (GetIsSendMessage( resolution))
            {
                SendMessages[resolution] = isSend = true;
                string message = string.Empty;
                switch (WarningVolumeType)
                {
                    case TypeWarningVolume.Exceeded:
                        message = string.Format(Properties.Resources.MsgVolumeExceeded, Resolution2String.ToString(resolution), volumeMultiplier, symbol);
                        break;
                    case TypeWarningVolume.Deficiencyed:
                        message = string.Format(Properties.Resources.MsgVolumeDeficiencyed, Resolution2String.ToString(resolution), volumeMultiplier, symbol);
                        break;
                    default:
                        return false;
                }
             MessageCenterNet.Model.MessageCenterClient.SendMessageService(MessageCenterNet.Enum.MessageType.Info
                ,string.Format("{0} {1}", ProductPathInfo.ProductPathInfo.ProductName, Properties.Resources.DatafeedName)
                ,message, null, null, null, true);
                IsAllSends = SendMessages.Values.All(v => v);
            }
            return isSend;
        }
        

    }
}
