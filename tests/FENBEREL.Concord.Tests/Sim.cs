using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ATPluginInterface;
using Concord.API.Future.Client;
using Fenvivia;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute { }
}

namespace FENBEREL.Concord.Tests
{
    /// <summary>The Concord plug-in's trading center (without the licence login) initialized with the core's host, and
    /// connections of the project's Concord broker to the simulated broker behind the ucClient stand-in.</summary>
    static class Sim
    {
        static ConcordTradingPlugin center_;

        /// <summary>The plug-in writes its logs under Windows paths (C:\...), relative here: keep them out of the sources.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void InTempFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "FENBEREL.Concord.Tests");
            Directory.CreateDirectory(dir);
            Directory.SetCurrentDirectory(dir);
            // the product's install folder (read by the Concord login) and the trading center's log folder
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\IxteTo\Concord BraraVex64"))
                key.SetValue("RootDirectory", dir + "/");
            const string regKey = @"Software\IxteTo\Concord BraraVex64\TraderServer\Concord64";
            CommonSettings settings = CommonSettings.Load(regKey, dir + "/");
            settings.LogPath = dir + "/";
            settings.Save(regKey);
        }
        public static readonly StringWriter HostOut = new StringWriter();
        public static string Month { get { return DateTime.Today.ToString("yyyyMM"); } }

        public static ConcordTradingPlugin Center
        {
            get
            {
                if (center_ == null)
                {
                    center_ = new ConcordTradingPlugin(false);
                    var host = new PlatformHost.TradingHost { Out = HostOut };
                    ((MTPA_ITradingPlugin)center_).Initialize((MTPA_HOST_ITradingPluginEvents)host.Object);
                }
                return center_;
            }
        }

        /// <summary>Logs in (reports raised before Login returns) and waits for nothing more.</summary>
        public static ConcordsConnection Connect(string user, string pwd = "pass")
        {
            var conn = new ConcordsConnection(new BrokerConnectionParam(true, "康和期貨", user, pwd, "127.0.0.1", "", "", ""), Center);
            ucClient.AsyncReports = false;
            try { conn.ConnectToBroker(Path.GetTempPath()); }
            finally { ucClient.AsyncReports = true; }
            return conn;
        }

        public static bool Wait(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(50);
            return done();
        }

        /// <summary>Runs a call that may show modal message boxes; a WinForms timer records and closes them.</summary>
        public static List<string> ClosingMessageBoxes(Action call)
        {
            var texts = new List<string>();
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().DeclaringType == typeof(MessageBox)).ToArray())
                {
                    FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    texts.Add(f.Text + ": " + (text == null ? "" : text.GetValue(f)));
                    f.Close();
                }
            };
            timer.Start();
            try { call(); }
            finally { timer.Dispose(); }
            return texts;
        }
    }
}
