using System;
using System.IO;
using System.Runtime.Remoting;
using Com.Lmax.Api;
using LMAX.Common;
using LMAX.Server.Proxy;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LMAXServerProxy.Tests
{
    /// <summary>The proxy reaches the server in the ServerHost process (started for its CLSID, as COM would).</summary>
    public class LMAXServerProxyTests
    {
        const string Url = "https://web-order.london-demo.lmax.com";

        /// <summary>
        /// Runs once before any test and points SERVERHOST_DIR at a fresh temp folder, so host
        /// files from other runs are never found.
        /// </summary>
        static LMAXServerProxyTests()
        {
            string dir = Path.Combine(Path.GetTempPath(), "LMAXServerProxy.Tests." + Guid.NewGuid());
            Environment.SetEnvironmentVariable("SERVERHOST_DIR", dir);
            // A host that still runs (this process) but whose only client has ended: the proxy starts its own, as COM would.
            Directory.CreateDirectory(dir);
            // The file is named for the host's CLSID and gives port 1 on loopback together with
            // this process's id, so the host looks alive but unusable.
            File.WriteAllText(Path.Combine(dir, "6273d759-f429-486b-969e-3e182045508a.port"),
                "tcp://127.0.0.1:1\n" + System.Diagnostics.Process.GetCurrentProcess().Id + "\n" + int.MaxValue);
        }

        [Fact]
        public void ProxyLogsInThroughTheServerAndCachesSymbols()
        {
            using (var proxy = new LMAX.Server.Proxy.LMAXServerProxy(new LoginParams(Url, "demo", "demo", ProductType.CFD_DEMO)))
            {
                // Connection is a remoting transparent proxy, so calls cross into the host
                // process.
                Assert.True(RemotingServices.IsTransparentProxy(proxy.Service.Connection));
                Assert.True(proxy.Service.Connection.IsLoggedIn);
                // A successful login leaves no logout reason.
                Assert.True(string.IsNullOrEmpty(proxy.LogoutReason));
                Assert.Equal("Gold (Spot)", proxy.Service.SymbolFinder.GetByName("Gold (Spot)").Name);
                Assert.True(Instrument.Empty == proxy.Service.SymbolFinder.GetByName("XYZ"));
                var view = proxy.Service.Symbology.MarketView; // its rows cross from the server host
                // Rows arrive asynchronously from the host; polls for up to 5 s (100 × 50 ms).
                for (int i = 0; i < 100 && view.Items.Length < 5; i++) System.Threading.Thread.Sleep(50);
                Assert.Equal(5, view.Items.Length);
            }
        }

        [Fact]
        public void RefusedLoginLeavesTheReason()
        {
            // A refused login does not throw from the constructor.
            using (var proxy = new LMAX.Server.Proxy.LMAXServerProxy(new LoginParams(Url, "demo", "wrong", ProductType.CFD_DEMO)))
            {
                Assert.False(proxy.Service.Connection.IsLoggedIn);
                // The refusal text is kept on LogoutReason.
                Assert.Contains("invalid username or password", proxy.LogoutReason);
            }
        }

        [Fact]
        public void ComAutomationWrapperLogsIn()
        {
            // Not in a using block, so Destroy at the end is the only release.
            var com = new LMAXCOMServerProxy();
            com.Login(Url, "demo", "demo", (int)ProductType.CFD_DEMO);
            Assert.True(com.IsLoggedIn);
            Assert.Equal("demo", com.LoggedInUserName);
            com.Logout();
            Assert.False(com.IsLoggedIn);
            com.Destroy();
        }
    }
}
