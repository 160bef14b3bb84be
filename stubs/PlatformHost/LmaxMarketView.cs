// The platform side of the LMAX server's market view (005 Symbology.MarketView: the latest bid and ask of every
// instrument), reached as the LMAX plug-ins reach the server: LMAXServerProxy logs in through the server in the server
// host (stubs/ServerHost, started for its CLSID when none runs). After SECONDS the rows are read and printed.
//   lmax-marketview USER PASSWORD [SECONDS]        (the demo venue)
extern alias LMAX;
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using LMAX::LMAX.Common;
using ProductType = LMAX::Com.Lmax.Api.ProductType;

namespace PlatformHost
{
    public static class LmaxMarketView
    {
        public static int Run(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: PlatformHost lmax-marketview USER PASSWORD [SECONDS]");
                return 2;
            }
            var login = new LoginParams(new LoginParamsDlg.DefaultConfigVSUrl()[ProductType.CFD_DEMO], args[0], args[1], ProductType.CFD_DEMO);
            using (var proxy = new LMAX::LMAX.Server.Proxy.LMAXServerProxy(login))
            {
                if (!proxy.Service.Connection.IsLoggedIn)
                {
                    Console.WriteLine("Login failed: " + proxy.LogoutReason);
                    return 1;
                }
                var view = proxy.Service.Symbology.MarketView;
                Thread.Sleep(1000 * (args.Length > 2 ? int.Parse(args[2], CultureInfo.InvariantCulture) : 3));
                var names = proxy.Service.Symbology.Items.ToDictionary(i => i.MyID.ToString(CultureInfo.InvariantCulture), i => i.Name);
                MarketViewData[] rows = view.Items;
                foreach (MarketViewData row in rows)
                    Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} {1}: bid={2} ask={3} at {4:HH:mm:ss.fff}",
                        row.ID, names[row.ID], row.Bid, row.Ask, row.Time));
                Console.WriteLine("rows={0} with bid and ask={1}", rows.Length, rows.Count(r => r.Bid > 0 && r.Ask > 0));
            }
            return 0;
        }
    }
}
