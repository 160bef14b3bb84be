using System;
using System.Reflection;
using Xunit;

namespace FENBEREL.Concord.Tests
{
    public class ConcordLoginTests
    {
        [Fact]
        public void LicenceCheckEndsWithTheRefusalTheLicenceServerGives()
        {
            using (var server = new LicenceServer.LicenceServer())
            {
                Environment.SetEnvironmentVariable(Fenvivia.LicenceUrl.SETTING, server.BaseUrl);
                try
                {
                    bool ok = true;
                    string mcName = null, mcPwd = null;
                    var boxes = Sim.ClosingMessageBoxes(() =>
                    {
                        using (var login = new ConcordBrokerLogin())
                            ok = login.CheckLogin(0, "a123456789", "pass", out mcName, out mcPwd);
                    });
                    Assert.False(ok);
                    Assert.Equal("", mcName);
                    Assert.True(server.Requests > 0);
                    Assert.Contains("/CD_MCCheck/DRMCheck.aspx", server.LastPath);
                    Assert.Contains(boxes, b => b.Contains("登入驗證失敗") && b.Contains("授權未開通"));
                }
                finally { Environment.SetEnvironmentVariable(Fenvivia.LicenceUrl.SETTING, null); }
            }
        }

        static bool UpdataCheck(string componentInfos)
        {
            bool passed = false;
            Sim.ClosingMessageBoxes(() =>
            {
                using (var login = new ConcordBrokerLogin())
                {
                    typeof(ConcordBrokerLogin).GetField("componentInfos", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(login, componentInfos);
                    passed = (bool)typeof(ConcordBrokerLogin).GetMethod("updataCheck", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(login, null);
                }
            });
            return passed;
        }

        [Fact]
        public void ComponentVersionCheckFailsWhenTheLicenceNamesANewerComponent()
        {
            Assert.True(UpdataCheck("MC,12.0|BK,1.0|DF,1.0"));
            Assert.False(UpdataCheck("MC,12.0|BK,1.2|DF,1.0"));
        }
    }
}
