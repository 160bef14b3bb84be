using System;
using System.IO;
using System.Runtime.InteropServices;
using Fenvivia;

namespace FENBEREL.President
{
    /// <summary>The President trading plug-in the platform creates (the concrete COM class of BaseImplFENBEREL). Its
    /// connect runs the President licence login (PresidentBrokerLogin.CheckLogin) with the saved connection's user.</summary>
    [ComVisible(true), Guid("5B3C1F40-7E2A-4C8B-9E61-2F4A8D0C1E01"), ProgId("FENBEREL.President64.12"), ClassInterface(ClassInterfaceType.None)]
    public class PresidentTradingPlugin : BaseImplFENBEREL
    {
        public PresidentTradingPlugin()
            : base(Properties.Resources.CommonRegKey, Path.Combine(Path.GetTempPath(), "President", "Log") + Path.DirectorySeparatorChar,
                   "President", null, "President Braravex64", true)
        {
        }

        public override string PropertyWindowCLSID { get { return string.Empty; } }

        protected override bool CheckLicence(BrokerConnectionParam param, out string msg)
        {
            string mcName, mcPwd;
            using (var login = new PresidentBrokerLogin())
            {
                if (login.CheckLogin(0, param.UserID ?? "", param.PassWD ?? "", out mcName, out mcPwd))
                {
                    msg = null;
                    return true;
                }
            }
            msg = "President 授權驗證失敗 (" + param.UserID + ")";
            return false;
        }
    }
}
