// Stand-in for the platform's native core, the host that loads the plug-ins over COM. It creates a plug-in's COM class
// by its CLSID from the assemblies of the install folder, as CoCreateInstance would, plays the core's side of the
// job (the sinks and host objects the core hands to a plug-in) and prints what comes back. One command per job.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace PlatformHost
{
    public static class Program
    {
        static readonly Dictionary<string, Func<string[], int>> Commands = new Dictionary<string, Func<string[], int>>
        {
            { "cres-list", CustomResolutions.List },
            { "cres-run", CustomResolutions.Run },
            { "cres-new", CustomResolutionsEditing.New },
            { "trade-manager", TradeCenter.Run },
            { "chart-toolbar", ChartToolBarHost.Run },
            { "feed-info", DataFeeds.Info },
            { "feed-symbols", DataFeeds.Symbols },
            { "feed-rt", DataFeeds.RealTime },
            { "feed-history", DataFeeds.History },
            { "feed-dom", DataFeeds.Dom },
            { "feed-statusline", DataFeeds.StatusLine },
            { "feed-config", FeedConfig.Run },
            { "feed-properties", FeedProperties.Run },
            { "login-opener", LoginOpener.Run },
            { "trade", Trading.Run },
            { "broker", BrokerApi.Run },
            { "bitfinex-server", BitfinexServerCommand.Run },
            { "lmax-marketview", LmaxMarketView.Run },
            { "bc-api", BarchartApi.Run },
        };

        [STAThread]
        public static int Main(string[] args)
        {
            Func<string[], int> command;
            args = MessageBoxes.Take(args);
            if (args.Length == 0 || !Commands.TryGetValue(args[0], out command))
            {
                Console.WriteLine("Usage: PlatformHost <command> [arguments]");
                Console.WriteLine("Commands: " + string.Join(", ", Commands.Keys));
                return 2;
            }
            try
            {
                return command(args.Skip(1).ToArray());
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex);
                return 1;
            }
        }

        /// <summary>Creates the COM class registered under clsid, looking through the assemblies beside this program.</summary>
        public static object CreateComObject(string clsid)
        {
            Guid guid = new Guid(clsid);
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string file in Directory.GetFiles(folder, "*.dll"))
            {
                Assembly assembly;
                try { assembly = Assembly.LoadFrom(file); }
                catch (BadImageFormatException) { continue; }
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
                Type type = types.FirstOrDefault(t => t.IsClass && !t.IsAbstract && t.IsDefined(typeof(GuidAttribute), false) && t.GUID == guid);
                if (type != null)
                    return Activator.CreateInstance(type);
            }
            throw new COMException("Class not registered: " + clsid, unchecked((int)0x80040154));
        }
    }
}
