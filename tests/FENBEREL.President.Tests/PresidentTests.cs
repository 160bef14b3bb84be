using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Fenvivia;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// The compiler recognizes this attribute by its full name, so declaring it here is enough to
    /// make InTempFolder run before any test in the assembly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute { }
}

namespace FENBEREL.President.Tests
{
    /// <summary>
    /// Tests run one at a time because they change the current directory, the registry and
    /// environment variables, which the whole process shares.
    /// </summary>
    public class PresidentTests
    {
        static readonly string Dir = Path.Combine(Path.GetTempPath(), "FENBEREL.President.Tests");

        /// <summary>The plug-in writes its logs under Windows paths (C:\...): point the product's install folder at a temporary one.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void InTempFolder()
        {
            Directory.CreateDirectory(Dir);
            // Relative paths the plug-in opens resolve under the temporary folder.
            Directory.SetCurrentDirectory(Dir);
            // The stored root ends with a slash, so file names can be appended to it directly.
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\IxteTo\President Braravex64"))
                key.SetValue("RootDirectory", Dir + "/");
        }

        /// <summary>
        /// Runs call and closes every message box it raises, returning each one as "caption: text".
        /// The timer ticks on this thread every 200 ms, inside the box's own modal loop.
        /// </summary>
        static List<string> ClosingMessageBoxes(Action call)
        {
            var texts = new List<string>();
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // ToArray takes a copy first, because closing a form changes OpenForms while it is
                // being walked.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().DeclaringType == typeof(MessageBox)).ToArray())
                {
                    // Where the box class has no such field, only the caption is kept.
                    FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    texts.Add(f.Text + ": " + (text == null ? "" : text.GetValue(f)));
                    f.Close();
                }
            };
            timer.Start();
            // The timer is disposed even when call throws, so it closes no box that appears later.
            try { call(); }
            finally { timer.Dispose(); }
            return texts;
        }

        [Fact]
        public void LoginLicenceCheckEndsWithTheRefusalTheLicenceServerGives()
        {
            using (var server = new LicenceServer.LicenceServer())
            {
                // Points the licence check at the local server. It is cleared in finally so later
                // tests see no override.
                Environment.SetEnvironmentVariable(LicenceUrl.SETTING, server.BaseUrl);
                try
                {
                    bool ok = true;
                    string mcName = null, mcPwd = null;
                    var boxes = ClosingMessageBoxes(() =>
                    {
                        using (var login = new PresidentBrokerLogin())
                            ok = login.CheckLogin(0, "a123456789", "pass", out mcName, out mcPwd);
                    });
                    Assert.False(ok);
                    // A refused login leaves the broker name empty, not null.
                    Assert.Equal("", mcName);
                    Assert.Contains("/PS_MCCheck/DRMCheck.aspx", server.LastPath);
                    Assert.Contains(boxes, b => b.Contains("President Braravex登入驗證失敗") && b.Contains("授權未開通"));
                }
                finally { Environment.SetEnvironmentVariable(LicenceUrl.SETTING, null); }
            }
        }

        [Fact]
        public void ContinuousMonthNameTakesTodaysMonthCodeOfItsIndex()
        {
            // File FO_i names the root whose continuous months are on line i of the day data: TXF
            // is 0, MXF is 1 and TEF is 2.
            for (int i = 0; i < 5; i++)
                File.WriteAllLines(Path.Combine(Dir, "FO_" + i + ".txt"), new[] { new[] { "TXF", "MXF", "TEF", "TFF", "XIF" }[i] });
            var con = new CConSmybol();
            // SetPath's day file needs kernel32 GetLocalTime (none under Mono): read the root files, give today's line
            typeof(CConSmybol).GetMethod("SetSymFile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(con, new object[] { Dir });
            var days = (string[])typeof(CConSmybol).GetField("m_strConMon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(con);
            // Digit N picks field N, so TXF1 gives A7 and TXF4 gives F7.
            days[0] = "L6|A7|B7|C7|F7";
            // Field 2 is blank, so MXF2 has no month to take.
            days[1] = "L6|A7|  |C7|F7";

            Assert.Equal("TXFA7", con.GetNowMonSymbol("TXF1"));
            Assert.Equal("TXFF7_AM", con.GetNowMonSymbol("TXF4_AM"));
            Assert.Equal("MXF2", con.GetNowMonSymbol("MXF2"));   // no such month for this root
            Assert.Equal("ZZZ1", con.GetNowMonSymbol("ZZZ1"));   // unknown root
            Assert.Equal("TEF1", con.GetNowMonSymbol("TEF1"));   // its day file was missing
            Assert.Equal("TXF1X", con.GetNowMonSymbol("TXF1X")); // not a continuous name
        }

        [Fact]
        public void StrategyPositionReadFailsWithoutThePlatformsGlobalVariables()
        {
            // The start values are non-zero to show that the failed read overwrites them.
            string strategy = null; double price = 1; int entry = 1, exit = 1, position = 1;
            Assert.False(UseGvData.GetStrategyPosition("G1", ref strategy, ref price, ref entry, ref exit, ref position));
            Assert.StartsWith("GV 查詢 Exception", strategy);
            Assert.Equal(0, position);
        }

        [Fact]
        public void PluginControlAnswersForThePlugInFromAnyThread()
        {
            var plugin = new PresidentTradingPlugin();
            // IsConnected is read from a pool thread while this thread blocks on Result, so it
            // must answer without this thread's message loop.
            using (var control = new PluginControl(plugin))
                Assert.False(Task.Run(() => control.IsConnected).Result);
        }
    }
}
