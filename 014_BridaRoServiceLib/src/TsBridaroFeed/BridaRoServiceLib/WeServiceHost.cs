/*
 * Hosts BridaRoService on a named-pipe WCF endpoint for the life of this object. Construction
 * opens the host and Destroy tears it down. A fault stops the host, shows a message box and starts
 * a new one. Start failures go to Trace.Assert instead of being thrown, so the constructor does
 * not throw.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Windows.Forms;

namespace BridaRoServiceLib
{
    public class WeServiceHost
    {
        private ServiceHost m_host;

        public WeServiceHost()
        {
            StartServiceEx();
        }

        public void Destroy()
        {
            StopServiceEx();
        }

        private Type TypeOfBridaRoService()
        {
            return typeof(BridaRoService);
        }

        private void StartServiceEx()
        {
            try
            {
                var serviceUri = ServiceAddress.Get("net.pipe://localhost/BridaRoServiceLib/BridaRoService");
                m_host = new ServiceHost(TypeOfBridaRoService(), serviceUri);
                ServiceAddress.AddEndpoint(m_host, serviceUri);
                // Subscribing before Open means a fault while opening or afterwards takes the
                // restart path.
                m_host.Faulted += MHostOnFaulted;
                m_host.Open();
                
                Trace.TraceInformation("Start BridaRo service.");
            }
            catch (Exception exc)
            {
                Trace.Assert(false, exc.Message);
            }
        }

        private void MHostOnFaulted(object sender, EventArgs eventArgs)
        {
            Trace.TraceWarning("Service object turned to Faulted state.");
            // Stopping first aborts the faulted host and detaches its handler before a new host is
            // built. The message box blocks the restart until it is dismissed.
            StopServiceEx();
            MessageBox.Show(BridaRoResource.WeServiceHost_MHostOnFaulted_TODO__Faulted_State_);
            StartServiceEx();
        }

        private void StopServiceEx()
        {
            try
            {
                Trace.TraceInformation("Stop BridaRo service.");
                if (m_host == null) return;
                // Detaching the handler keeps this host's later state changes out of the restart
                // logic.
                m_host.Faulted -= MHostOnFaulted;
                if (m_host.SingletonInstance != null)
                    ((BridaRoService)m_host.SingletonInstance).Disconnect();
                // Abort is used instead of Close because a faulted host cannot close gracefully.
                // Setting the field to null makes repeat calls return early.
                m_host.Abort();
                m_host = null;
            }
            catch (Exception exc)
            {
                Trace.TraceError("Stop service error: " + exc.Message);
            }
        }
    }
}
