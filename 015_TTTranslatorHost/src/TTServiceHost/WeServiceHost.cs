/*
 * Hosts the TTService WCF service on a local named-pipe endpoint for as long as a WeServiceHost
 * object lives. Construction sets up the assembly resolver first, then opens the host, and Destroy
 * aborts it. Start, stop and the Faulted handler all share one ServiceHost field, so a fault
 * replaces the host with a new one.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Windows.Forms;
using IxteTo.Resolvers;

namespace TTServiceLib
{
    public class WeServiceHost
    {
                public WeServiceHost()
        {
            // Must run before StartServiceEx, so that the AssemblyResolve handler exists when
            // ProductPathInfo, which StartServiceEx uses, is loaded.
            AssemblyResolver.Resolve();
            StartServiceEx();
        }

        public void Destroy()
        {
            StopServiceEx();
        }

        private Type TypeOfTTService()
        {
            return typeof (TTService);
        }

        private void StartServiceEx()
        {
            try
            {
                const string SERVICE_NAME = "TTService";
                // Spaces and dots are removed from the product name, so "My App 2.1" becomes
                // "MyApp21" in the pipe path.
                var sname = ProductPathInfo.ProductPathInfo.ProductName.Replace(" ", "").Replace(".", "");
                Uri memNamedPipeUri = IxteTo.WCFConfiguration.ServiceUri(new Uri("net.pipe://localhost/TTServiceLib/" + SERVICE_NAME + "/" + sname));
                m_host = new ServiceHost(TypeOfTTService(), memNamedPipeUri);
                IxteTo.WCFConfiguration.ServiceConfig(m_host, typeof(ITTService));
                m_host.Faulted += MHostOnFaulted;
                m_host.Open();
                Trace.TraceInformation("Start TT service.");
            }
            catch (Exception ex)
            {
                // If Open throws, m_host may still hold a host that never opened, and a later
                // StopServiceEx aborts it.
                Trace.Assert(false, ex.Message);
            }
        }

        private void MHostOnFaulted(object sender, EventArgs eventArgs)
        {
            Trace.TraceWarning("Service object turned to Faulted state.");
            StopServiceEx();
            // The message box blocks this handler until it is dismissed, so the restart waits for
            // the user.
            System.Windows.Forms.MessageBox.Show(TTResource.WeServiceHost_MHostOnFaulted_TODO__Faulted_State_);
            StartServiceEx();
        }

        private void StopServiceEx()
        {
            try
            {
                Trace.TraceInformation("Stop TT service.");
                if (m_host == null)
                    return;
                // Unhooked before Abort so that the discarded host no longer calls into this
                // object.
                m_host.Faulted -= MHostOnFaulted;
                m_host.Abort();
                m_host = null;
                Trace.TraceInformation("Stop TT completed.");
            }
            catch (Exception ex)
            {
                Trace.TraceError("Stop service error: " + ex.Message);
            }
        }

        private ServiceHost m_host;
    }
}
