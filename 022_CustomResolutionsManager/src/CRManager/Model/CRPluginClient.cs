/*
 * Connects to a separate editor process through a duplex WCF proxy and starts that process when no
 * other instance has done so. The constructor calls InitConfig. InitConfig uses Init to claim a
 * per-user named event, launch the editor if this instance created the event, and build a proxy.
 * It then retries the callback handshake once per second. Each public operation forwards to the
 * proxy only when it exists and swallows every exception, so a failed call returns false or does
 * nothing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using CustomResolutionsManager.Interface;

namespace CustomResolutionsManager.Model
{
    public class CRPluginClient
    {
        /// <summary>
        /// Null means there is no usable connection. InitConfig clears it at the start and again
        /// after each failed handshake.
        /// </summary>
        private ICRPluginService Proxy;

        public bool IsInit { get; set; }

        /// <summary>
        /// Used as the prefix of both the named event and the service address, and passed to the
        /// editor as its /service: argument.
        /// </summary>
        private string ServicePredicate = "";

        /// <summary>
        /// Holds the named event only while InitConfig runs, and only if this instance created it.
        /// That keeps the event alive so that retries inside InitConfig do not launch a second
        /// editor.
        /// </summary>
        private EventWaitHandle startupHandle;

        /// <summary>
        /// With every timeout at MaxValue, a call to an unresponsive editor waits indefinitely
        /// instead of failing.
        /// </summary>
        private NetNamedPipeBinding binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
        {
            CloseTimeout = TimeSpan.MaxValue, OpenTimeout = TimeSpan.MaxValue, ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue
        };

        public CRPluginClient(string servicePredicate, ICRPluginCallBack crPluginCallBack)
        {
            ServicePredicate = servicePredicate;
            InitConfig(crPluginCallBack);
        }

        /// <summary>
        /// Returns false both when there is no proxy and when the call throws.
        /// </summary>
        public bool Ping()
        {
            bool res = false;
            try
            {
                if (Proxy != null)
                {
                    res = Proxy.Ping();
                }
            }
            catch (Exception)
            {

            }
            return res;
        }

        public void OpenProject(string projectPath, string filePath, string name, string vendor, string description)
        {
            try
            {
                if (Proxy != null)
                {
                    Proxy.OpenProject(projectPath, filePath, name, vendor, description);
                }
            }
            catch (Exception)
            {
            }
        }

        public void NewProject()
        {
            try
            {
                if (Proxy != null)
                {
                    Proxy.NewProject();
                }
            }
            catch (Exception)
            {
            }
        }

        public void Close(bool isSave)
        {
            try
            {
                if (Proxy != null)
                {
                    Proxy.Close(isSave);
                }
            }
            catch (Exception)
            {
            }
        }

        public bool VerifierByDocument(string projectPath)
        {
            try
            {
                if (Proxy != null)
                {
                    return Proxy.VerifierByDocument(projectPath);
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        public void Flash()
        {
            try
            {
                if (Proxy != null)
                {
                    Proxy.Flash();
                }
            }
            catch (Exception)
            {
            }
        }

        public bool InitConfig(ICRPluginCallBack crPluginCallBack = null)
        {
            IsInit = false;
            Proxy = null;

            Process process = null;

            // The loop also runs when a process was started but proxy creation failed. In that
            // case the null proxy throws, and the catch retries.
            if (Init(crPluginCallBack, ref process) || process != null)
            {
                // Sixty attempts one second apart give the newly started editor about a minute to
                // begin listening.
                int count = 60;
                while (!IsInit && count > 0)
                {
                    try
                    {
                        Proxy.InitCallBackService();
                        IsInit = true;
                    }
                    catch (Exception)
                    {
                        IsInit = false;
                        Proxy = null;
                        // startupHandle still holds the event, so this Init call sees an existing
                        // event and only rebuilds the proxy without launching another process.
                        Init(crPluginCallBack, ref process);
                        count--;
                        Thread.Sleep(1000);
                    }
                }
            }
            // Releasing the event here lets a later InitConfig in any process start the editor
            // again.
            if (startupHandle != null)
            {
                startupHandle.Dispose();
                startupHandle = null;
            }
            return IsInit;
        }

        private bool Init(ICRPluginCallBack crPluginCallBack, ref Process process)
        {
            bool createdNew = true;
            EventWaitHandle waitHandle = null;
            try
            {
                waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, string.Format(@"Global\{0}{1}", ServicePredicate, Regex.Replace(WindowsIdentity.GetCurrent().Name, "[^\\p{L}0-9]", "")), out createdNew);
                waitHandle.Set();
                // Only the creator keeps the handle; otherwise the editor is assumed to be started
                // already.
                if (createdNew)
                {
                    startupHandle = waitHandle;
                }
                else
                {
                    waitHandle.Dispose();
                }
            }
            catch (Exception)
            {
                // If the event cannot be opened, the code treats it as existing and does not
                // launch the editor.
                waitHandle = null;
                createdNew = false;
            }

            if (createdNew)
            {
                Proxy = null;

                string execPath = Path.Combine(ProductPathInfo.ProductPathInfo.ProductPath, "CustomResolutionsEditor.exe");
                if (File.Exists(execPath))
                {
                    process = new Process()
                    {
                        StartInfo = new ProcessStartInfo(execPath)
                        {
                            Arguments = string.Format("/service:{0}", ServicePredicate)
                        }
                    };
                    process.Start();
                }
                else
                {
                    // Without the executable there is nothing to connect to, so no proxy is built.
                    return false;
                }
            }

            if (crPluginCallBack == null)
            {
                crPluginCallBack = new CRPluginCallBack();
            }

            if (Proxy == null)
            {
                try
                {
                    // Derives the address from the same per-user name as the event, so the client
                    // reaches the editor it may have launched.
                    EndpointAddress endpointAddress = new EndpointAddress(ServiceAddress.Get(string.Format(@"{0}{1}", ServicePredicate, Regex.Replace(WindowsIdentity.GetCurrent().Name, "[^\\p{L}0-9]", "")), ServiceAddress.EditorTcpPortVariable));
                    DuplexChannelFactory<ICRPluginService> pipeFactory = new DuplexChannelFactory<ICRPluginService>(crPluginCallBack, ServiceAddress.For(endpointAddress.Uri, binding), endpointAddress);
                    Proxy = SerializedChannel<ICRPluginService>.Wrap(pipeFactory.CreateChannel());
                }
                catch (Exception)
                {
                }
            }

            return Proxy != null;
        }
    }
}
