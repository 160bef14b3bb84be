using System;
using System.Collections;
using System.Collections.Generic;

using System.Text;


using System.Security.Cryptography.X509Certificates;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Microsoft.Win32;

using System.Windows.Forms;

using RestApi20;
using RestApi20.Communications;
using RestApi20.Realtime;
using RestApi20.DataTypes;

using System.Web.Script.Serialization;



using WebSocketSharp;
using WebSocketSharp.Net;

using streaming_api_v2.Messages;
using streaming_api_v2.DataModel;
using streaming_api_v2.DataModel.Pricing;
using streaming_api_v2.Framework;


namespace SAXO_API
{
    public sealed partial class SAXO20_APIClass : ITS_APIInterface
    {
        #region external special data-contract compliant classes for websockets

        // Common Web Socket message envelope
        public class WebSocketMessage
        {
            // MessageIds are message-based incremental identifiers. Each message gets incremental message ID.
            // We can use them to catch lost messages if client makes sure
            // messages are processed in the order they were received.
            public Int64 MessageId { get; set; }

            // Reference ID can be used to understand which request(subscription handle) message belongs to.
            public String ReferenceId { get; set; }

            // Output format of Payload 0 - message content was binary encoded as UTF8. 1 - message content was gzip compressed and binary encoded as UFT8
            public Int32 PayloadFormat { get; set; }

            public Byte[] Payload { get; set; }
        }

        // Message received over websocket when streaming ended for inactivity, unsubscription or error .
        public class HeartbeatControlMessage
        {
            // referenceId provided in subscribe request
            public String ReferenceId { get; set; }

            public Heartbeat_v1[] Heartbeats { get; set; }
        }

        public class Heartbeat_v1
        {
            public String OriginatingReferenceId { get; set; }

            public String Reason { get; set; }
        }

        // If streaming backend is restarted, all subscriptions need to be re-established
        public class ResetSubscriptionsControlMessage
        {
            // reference id in message envelope can be used to re-establish ALL previously active subscriptions
            public String ReferenceId { get; set; }

            // you can also use list of targetReferenceIds to figure out which subscriptions need to be recreated
            public String[] TargetReferenceIds { get; set; }
        }

        // Disconnect message is received before websocket connection is dropped
        public class DisconnectControlMessage
        {
            // reference id can be used to catch disconnect messages on specific subscription
            public String ReferenceId { get; set; }
        }
        #endregion

        /// <summary>
        /// Handles closed-position updates. Payload is read as UTF-8 JSON text, and only a
        /// top-level array is processed; any other JSON shape leaves state untouched.
        /// </summary>
        void OnWSClosedPositionEvent(string RefID, WebSocketMessage parsedMessage)
        {
            // A malformed payload or a failing update ends handling of this one message here; the
            // exception does not reach the socket event.
            try
            {
                var responseString = System.Text.Encoding.UTF8.GetString(parsedMessage.Payload);

                JContainer v = JsonConvert.DeserializeObject(responseString) as JContainer;
                if (v != null && v.Type == JTokenType.Array)
                {
                    // The raw message is logged at most once per message, and only when some
                    // element carries POSITION_ID; an array of N positions gives one log line.
                    bool bLogged = false;
                    for (int i = 0; i < v.Count; i++)
                    {
                        // Only JSON objects pass this cast, since JObject is an
                        // IDictionary<string, JToken>; other elements are skipped.
                        var posInfo = v[i] as System.Collections.Generic.IDictionary<string, JToken>;
                        if (posInfo != null)
                        {
                            if (!bLogged && posInfo.ContainsKey(POSITION_ID))
                            {
                                bLogged = true;
                                Log(parsedMessage.MessageId.ToString() + "  referenceId= " + parsedMessage.ReferenceId + " : " + responseString);
                            }
                            UpdateClosedPosInfo(RefID, posInfo);
                            // Runs once per object, so a message with N closed positions triggers
                            // N balance updates.
                            UpdateBalances();
                        }
                    }
                }
            }catch(Exception)
            {

            }
        }

        // How To Close Client Websocket
        void Close()
        {
            //Close the client-initiated websocket
            if (null != wbs && WebSocketSharp.WebSocketState.Open == wbs.ReadyState)
                wbs.Close();

        }
        void wbs_OnOpen(object sender, EventArgs e)
        {
            Log("wbs_OnOpen");
            if (this.OnConnected != null) this.OnConnected(); 
       }


        /// <summary>
        /// These statics are shared by every SAXO20_APIClass instance in the process.
        /// </summary>
        static DateTime AccessTokenUpdateTime = new DateTime();
        static long AuthErrCount = 0;
        static int numHTReq = 0;

        static string LOGGING_LEVEL = "LogLevel";

        static int timer_n = 0;
        static bool bInTimer = false;

        /// <summary>
        /// An empty tradePricesSubscrRefID means not subscribed; the constructor keeps it non-null
        /// so Length is always readable.
        /// </summary>
        class CRTSubscrInfo
        {
            public String tradePricesSubscrRefID;

            public CRTSubscrInfo()
            {
                tradePricesSubscrRefID = "";
            }

            public bool IsSubscribed()
            {
                return tradePricesSubscrRefID.Length > 0;
            }

        }

        public enum ChanelStreamType { None, ticker, trades, book, candles};
        
        /// <summary>
        /// Only two distinct values exist: LogActivity equals All (0) and LOGLEVEL_ERROR equals
        /// NoRT (1).
        /// </summary>
        public enum LogLevel { All, NoRT, LOGLEVEL_ERROR = NoRT, LogActivity = All };
    }
}
