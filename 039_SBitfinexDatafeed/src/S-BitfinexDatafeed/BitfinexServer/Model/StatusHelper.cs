/*
 * Process-wide singleton holding the connection status, with an event raised when it changes, and
 * one RequestLimit for each RequestType value. IsCallRequest and CallLimitError look up the
 * limiter for the given type and delegate to it, so all callers share the same counters.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using BitfinexServer.Model;

namespace BitfinexServer.Model
{
    public class StatusHelper
    {
        /// <summary>
        /// The second null check inside the lock stops two threads that both saw null from each
        /// building an instance.
        /// </summary>
        public static StatusHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (objSync)
                    {
                        if (_instance == null)
                            _instance = new StatusHelper();
                    }
                }
                return _instance;
            }
        }


        private static StatusHelper _instance;

        private static readonly object objSync = new object();

        /// <summary>
        /// Fills the dictionary with every defined RequestType, so lookups by any enum value find a
        /// limiter.
        /// </summary>
        private StatusHelper() 
        {
            Array typeRequests = Enum.GetValues(typeof(RequestType));
            requests = new Dictionary<RequestType, RequestLimit>();
            foreach (RequestType reqType in typeRequests) { requests.Add(reqType, new RequestLimit(reqType)); }
        }

        private Dictionary<RequestType,RequestLimit> requests;

        public delegate void ChangeStatusConnect(bool status, string error);
        public event ChangeStatusConnect OnChangeStatusConnect;

        public bool StatusConnect 
        { 
            get 
            {
                return _statusConnect;
            } 
            private set { _statusConnect = value; }
        }
        /// <summary>
        /// Starts as connected, so a first SetStatusConnect(true, ...) changes nothing and raises
        /// no event.
        /// </summary>
        private bool _statusConnect = true;

        public string Error 
        { 
            get { return _error; } 
            private set { _error = value; } 
        }

        private string _error;

        /// <summary>
        /// Status, Error and the event change only when the status flips, so a new error text with
        /// an unchanged status is dropped.
        /// </summary>
        public void SetStatusConnect(bool status, string error)
        {
            if (status != this.StatusConnect)
            {
                this.StatusConnect = status;
                this.Error = error;

                if (OnChangeStatusConnect != null)
                {
                    OnChangeStatusConnect(status, error);
                }
            }
        }

        public bool IsCallRequest(RequestType requestType)
        {
            return requests[requestType].IsCallRequest();
        }

        public void CallLimitError(RequestType requestType,out int callCount)
        {
            requests[requestType].CallLimitError(out callCount);
        }
    }
}
