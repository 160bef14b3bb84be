using System;
using System.IO;
using System.Runtime.InteropServices;
using Fenvivia;

namespace FENBEREL.Concord
{
    /// <summary>The Concord trading plug-in the platform creates (the concrete COM class of BaseImplFENBEREL): registers the
    /// Concord broker (BrokerCreater) with its trading center; its connect runs the Concord licence login
    /// (ConcordBrokerLogin.CheckLogin) with the saved connection's user before logging in at the broker.</summary>
    [ComVisible(true), Guid("5B3C1F40-7E2A-4C8B-9E61-2F4A8D0C1E02"), ProgId("FENBEREL.Concord64.12"), ClassInterface(ClassInterfaceType.None)]
    public class ConcordTradingPlugin : BaseImplFENBEREL
    {
        public ConcordTradingPlugin() : this(true) { }

        /// <summary>checkLicence false: a trading center without the licence login (tests of the jobs behind the check).</summary>
        internal ConcordTradingPlugin(bool checkLicence)
            : base("Software\\IxteTo\\Concord BraraVex64\\TraderServer\\Concord64", Path.Combine(Path.GetTempPath(), "Concord", "Log") + Path.DirectorySeparatorChar,
                   "Concord", null, "Concord BraraVex64", checkLicence)
        {
            var creater = new Almedor.PELRATOR.Broker.Concords.BrokerCreater();
            creater.LoadMarketConfig();
            creater.Initialize(this);
        }

        public override string PropertyWindowCLSID { get { return string.Empty; } }

        protected override bool CheckLicence(BrokerConnectionParam param, out string msg)
        {
            string mcName, mcPwd;
            using (var login = new ConcordBrokerLogin())
            {
                if (login.CheckLogin(0, param.UserID ?? "", param.PassWD ?? "", out mcName, out mcPwd))
                {
                    msg = null;
                    return true;
                }
            }
            msg = "Concord 授權驗證失敗 (" + param.UserID + ")";
            return false;
        }
    }
}
