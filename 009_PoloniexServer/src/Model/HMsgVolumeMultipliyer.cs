/*
 * Sends at most one warning per resolution (minute, hour, day) about a volume multiplier, either
 * exceeded or deficient according to the type fixed at construction. SendMessage asks
 * GetIsSendMessage whether the resolution's flag is still clear, sets it, formats the matching
 * resource text and posts it to the message center as a Warning. Once all three flags are set,
 * IsAllSends makes both methods return false from then on.
 */
using MessageCenterNet.Enum;
using MessageCenterNet.Interface;
using MessageCenterNet.Model;
using PoloniexServer.Properties;
using System.Collections.Generic;
using System.Linq;
using IxteTo.DataFeeds;

namespace PoloniexServer.Model
{
    public class HMsgVolumeMultipliyer
    {
        private bool _isAllSends = false;

        public TypeWarningVolume WarningVolumeType { get; private set; }

        public bool IsAllSends
        {
            get { return _isAllSends; }
            private set { _isAllSends = value; }
        }

        /// <summary>
        /// Only these three resolutions can ever produce a message; any other resolution makes
        /// GetIsSendMessage return false.
        /// </summary>
        private Dictionary<Resolution, bool> SendMessages = new Dictionary<Resolution, bool>()
        {
            { Resolution.Minute,false},
            { Resolution.Hour,false },
            { Resolution.Day,false}
        };

        public HMsgVolumeMultipliyer(TypeWarningVolume typeWV) {
            WarningVolumeType = typeWV;
        }

        /// <summary>
        /// True only when the resolution is a key whose flag is still false, so Hour after an Hour
        /// warning gives false.
        /// </summary>
        public bool GetIsSendMessage(Resolution resolution) {
            if (IsAllSends)
            {
                return false;
            }

            bool result = false;

            if (SendMessages.Keys.Contains(resolution))
            {
                result = !SendMessages[resolution];
            }

            return result;
        }

        public bool SendMessage(Resolution resolution,decimal volumeMultiplier,string symbol) {
            if (IsAllSends) {
                return false;
            }

            bool result = false;
            if (GetIsSendMessage(resolution)) {
                // The flag is set before the message is formatted, so a repeat call for the same
                // resolution returns false.
                SendMessages[resolution] = result = true;

                string msg = string.Empty;

                switch (WarningVolumeType)
                {
                    case TypeWarningVolume.Exceeded:
                        msg = string.Format(Resources.MsgVolumeExceeded,
                            Resolution2String.ToString(resolution), volumeMultiplier, symbol);
                        break;
                    case TypeWarningVolume.Deficiencyed:
                        msg = string.Format(Resources.MsgVolumeDeficiencyed,
                            Resolution2String.ToString(resolution), volumeMultiplier, symbol);
                        break;
                    default:
                        return false;
                }

                MessageCenterClient.SendMessageService(MessageType.Warning, string.Format("{0} {1}",ProductPathInfo.ProductPathInfo.ProductName, Resources.DatafeedName), msg, null, null, (IMessageCallBack)null, true);

                // After Minute, Hour and Day have each sent once, this becomes true and
                // short-circuits every later call.
                this.IsAllSends = SendMessages.Values.All(v => v);
            }

            return result;
        }
    }
}
