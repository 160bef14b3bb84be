/*
 * Pairs one SubscribeProxy with the symbol names that share it and a counter that starts at 1.
 * Subscribe with a name adds it only if it is not already listed. UnSubscribe detaches the proxy
 * from its Guide unless it is already disposed and then disposes it; Dispose only disposes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using MdcCSApi;
using SvcGuide;

namespace FENBEREL
{
    public class ArkSubscribeProxyItem : IDisposable
    {
        private SubscribeProxy subproxy_;

        public SubscribeProxy SP
        {
            get { return subproxy_; }
            set { subproxy_ = value; }
        }
        private List<string> mcName_ = new List<string>();
        public List<string> MCSymbolName
        {
            get
            {
                return mcName_;
            }
        }

        public int count = 0;

        public ArkSubscribeProxyItem(string MCSymbolName_, SubscribeProxy sp_)
        {
            if (!mcName_.Contains(MCSymbolName_))
                mcName_.Add(MCSymbolName_);
            subproxy_ = sp_;
            count = 1;
        }

        public void Subscribe(string MCSymbolName_)
        {
            if (!mcName_.Contains(MCSymbolName_))
                mcName_.Add(MCSymbolName_);
        }

        public void Subscribe()
        {
        }

        /// <summary>
        /// Always returns true; the IsDisposed check skips Guide.UnSubscribe for a proxy that was
        /// already disposed.
        /// </summary>
        public bool UnSubscribe()
        {
            if (!subproxy_.IsDisposed)
                subproxy_.Guide.UnSubscribe(subproxy_);
            subproxy_.Dispose();
            return true;
        }

        public void Dispose()
        {
            subproxy_.Dispose();
        }
    }
}
