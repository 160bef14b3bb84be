/*
 * Wraps a WCF named-pipe channel to a manager service so callers can ping it, register or update a
 * plugin, save everything, and ask whether a project has a plugin. The constructor runs
 * InitConfig, which drops any old proxy and builds a channel from the static Address and Binding
 * that all instances share. IsInit is set only if a Ping over that channel returns true. Every
 * public call checks Proxy for null first and catches exceptions, returning false or doing nothing
 * instead of throwing.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using CustomResolutionsManager.Interface;
using BrineLia;

namespace CustomResolutionsManager.Model
{
    public class ManagerServiceClient
    {
        #region Members
        private IManagerService Proxy;
        /// <summary>
        /// True only after InitConfig has built a channel and the first Ping over it returned true.
        /// </summary>
        public bool IsInit { get; set; }
        /// <summary>
        /// The endpoint comes from ServiceAddress.Get with a fixed key; being static, it is
        /// resolved once and shared by every client instance.
        /// </summary>
        public static EndpointAddress Address = new EndpointAddress(ServiceAddress.Get("dc10dcff-bab7-4ac9-ae8c-a2a8faabbe05"));
        /// <summary>
        /// Named-pipe binding with no security, maximum timeouts in all four directions and up to
        /// 999 connections; ServiceAddress.For gets the endpoint URI with it and returns the
        /// binding that the channel factory uses.
        /// </summary>
        public static System.ServiceModel.Channels.Binding Binding = ServiceAddress.For(Address.Uri, new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
        {
            CloseTimeout = TimeSpan.MaxValue,
            OpenTimeout = TimeSpan.MaxValue,
            ReceiveTimeout = TimeSpan.MaxValue,
            SendTimeout = TimeSpan.MaxValue,
            MaxConnections = 999
           });
        #endregion

        public ManagerServiceClient()
        {
            InitConfig();
        }
        #region Public Methods

        /// <summary>
        /// Returns false both when there is no proxy and when the call throws; the error is traced,
        /// not rethrown.
        /// </summary>
        public bool Ping()
        {
            
            var ping = false;
            try
            {
                if (Proxy != null)
                {
                    ping = Proxy.Ping();
                }
            }
            catch (Exception exp)
            {
                Trace.TraceError("Error ManagerServiceClient Ping - {0}", exp.Message);
            }
            return ping;
        }

        /// <summary>
        /// With no proxy, error is empty; when the call throws, error carries the exception
        /// message, so the two failures differ only by that text.
        /// </summary>
        public bool RegUpdatePlugin(string projectPath, string filePath, out string error)
        {
            try
            {
                if (Proxy != null)
                {
                    return Proxy.RegUpdatePlugin(projectPath, filePath, out error);
                }
                else
                {
                    error = "";
                    return false;
                }
            }
            catch (Exception exp)
            {
                error = exp.Message;
                return false;
            }
        }

        public void SaveAll()
        {
            try
            {
                if (Proxy != null)
                {
                    Proxy.SaveAll();
                }
            }
            catch (Exception exp)
            {
            }
        }

        public bool IsPluginContains(string projectPath)
        {
            try
            {
                if (Proxy != null)
                {
                    return Proxy.IsPluginContains(projectPath);
                }
            }
            catch (Exception exp)
            {
            }
            return false;
        }
        #endregion


        #region Private Methods
        /// <summary>
        /// Sets Proxy to null first so Init always builds a fresh channel, then takes IsInit from
        /// Ping; calling it again discards the old proxy and reconnects.
        /// </summary>
        public bool InitConfig()
        {

            IsInit = false;
            Proxy = null;

            if (Init())
            {
                IsInit = Ping();
            }
            return this.IsInit;
        }
        /// <summary>
        /// Creating a channel does not contact the service, so a non-null Proxy here only means the
        /// factory accepted Binding and Address; the Ping in InitConfig shows whether the service
        /// answers.
        /// </summary>
        private bool Init()
        {
            if (Proxy == null)
            {
                try
                {
                    var factory = new ChannelFactory<IManagerService>(Binding, Address);
                    this.Proxy = factory.CreateChannel();
                }
                catch (Exception exp)
                {
                    Trace.TraceError("Error ManagerServiceClient Init - {0}", exp.Message);
                    this.Proxy = null;
                }
            }
            return Proxy != null;
        }
        #endregion
    }
}
