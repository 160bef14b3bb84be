/*
 * Keeps one shared BridaRoCoreImpl behind a reference count. Construct hooks an assembly resolver
 * and activates the BugSlayer client, then, under a lock on the type, creates the instance if
 * absent and counts the caller. Destroy takes the same lock and decrements the count; on the last
 * release it disconnects and clears the instance. Each Construct needs one matching Destroy.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Threading;
namespace BridaRoAPI
{
    public sealed class BridaRoCoreImpl : BridaRoWrapper
    {
        #region Singlton members and methods
        private static BridaRoCoreImpl m_server;
        private static volatile int m_counter;
        private BridaRoCoreImpl() { }
        /// <summary>
        /// Private, so only Destroy can disconnect the shared instance, once the count reaches
        /// zero.
        /// </summary>
        private void Dispose() {
            m_server.Disconnect();
            Trace.TraceInformation("BridaRoAPI.BridaRoCoreImpl.Dispose");
        }
        static string bugSlayerResolveName = "BugSlayerNETClient";
        static string bugSlayerResolveModule = "BugSlayerNETClient4.dll";
        static string productPIResolveName = "ProductPathInfo";
        static string productPIResolveModule = "ProductPathInfo.dll";
        public static BridaRoCoreImpl Construct()
        {
            // Manually add assembly redirection to new assembly.
            AppDomain.CurrentDomain.AssemblyResolve += delegate(object sender, ResolveEventArgs args)
            {
                try
                {
                    // Matches by substring, so any requested name containing these fragments is
                    // redirected, whatever its version or culture.
                    bool reToBugSlayer = args.Name.IndexOf(bugSlayerResolveName) >= 0;
                    bool reToProductPI = args.Name.IndexOf(productPIResolveName) >= 0;
                    if (reToBugSlayer || reToProductPI)
                    {
                        string binPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                        // Cuts the path at the last "BridaRo", e.g. C:\App\BridaRoClient\bin
                        // becomes C:\App\, giving C:\App\BugSlayerNETClient4.dll. Without
                        // "BridaRo", Substring gets -1 and throws ArgumentOutOfRangeException,
                        // caught below as ArgumentException.
                        binPath = binPath.Substring(0, binPath.LastIndexOf("BridaRo"));
                        string path = Environment.GetEnvironmentVariable("PATH");
                        Environment.SetEnvironmentVariable("PATH", path + ";" + binPath);
                        return Assembly.LoadFrom(binPath + (reToBugSlayer ? bugSlayerResolveModule : productPIResolveModule));
                        
                    }
                }
                catch (ArgumentException)
                {
                    Trace.Assert(false, String.Format("ArgumentException. args.Name = {0}, reqAssembly = {1}", args.Name, args.RequestingAssembly));
                }
                catch (Exception ex)
                {
                    Trace.Assert(false, ex.Message);
                }
                // Null tells the runtime this handler supplied nothing, so other names fail to
                // load as usual.
                return null;
            };
            try
            {
                BugSlayerClientNET.BSClient.Activate();
            }
            catch (Exception exceptEvent)
            {
                // A failure only raises an assertion; construction still continues.
                Trace.Assert(false, exceptEvent.Message);
            }
            
            Trace.TraceInformation("BridaRoAPI.BridaRoCoreImpl.Construct.");
            // Make Singleton thread safe
            Type OMonitor = null;
            bool lockTaken = false;
            try
            {
                // The type object is also the lock used by Destroy, so the check, creation and
                // count update act as one step.
                Monitor.Enter(OMonitor = typeof(BridaRoCoreImpl), ref lockTaken);
                if (object.ReferenceEquals(null, m_server))
                {
                    m_server = new BridaRoCoreImpl();
                }
                m_counter++;
                return m_server;
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(OMonitor);
            }
        }
        public static void Destroy()
        {
            Trace.TraceInformation("BridaRoAPI.BridaRoCoreImpl.Destroy");
            // Make Singleton destruction thread safe
            Type OMonitor = null;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(OMonitor = typeof(BridaRoCoreImpl), ref lockTaken);
                // E.g. after two Construct calls the count is 2. The first Destroy leaves 1, and
                // the second reaches 0 and disconnects.
                if (--m_counter == 0)
                {
                    m_server.Dispose();
                    m_server = null;
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(OMonitor);
            }
        }
#endregion
    }
}
