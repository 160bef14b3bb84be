// Stand-in for the platform core's data-feed configuration wizard: sets a feed's connection settings through its
// ItsSupplierCFG interface (user name, password, account type), applies them (Update) and reads them back.
using System;
using System.Globalization;

namespace PlatformHost
{
    public static class FeedConfig
    {
        /// <summary>feed-config CLSID [user=NAME] [password=PW] [demo=1|0]: the wizard's page of the feed.</summary>
        public static int Run(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: PlatformHost feed-config CLSID [user=NAME] [password=PW] [demo=1|0]");
                return 2;
            }
            object feed = Program.CreateComObject(args[0]);
            Console.WriteLine("Created " + feed.GetType().FullName);
            Type properties = ComCall.ParameterType(feed, "ItsSupplierCFG", "SetProperty", 0);
            var initialized = new object[] { 0 };
            ComCall.Show("IsInitialized", () => { ComCall.Call(feed, "ItsSupplierCFG", "IsInitialized", initialized); return initialized[0]; });
            for (int i = 1; i < args.Length; i++)
            {
                string[] nv = args[i].Split(new[] { '=' }, 2);
                string name = nv[0] == "user" ? "CFG_USER_NAME" : nv[0] == "password" ? "CFG_PW" : nv[0] == "demo" ? "CFG_ACCOUNT_TYPE" : nv[0];
                object value = name == "CFG_ACCOUNT_TYPE" ? (object)(nv[1] == "1" || nv[1] == "true") : nv[1];
                ComCall.Try("SetProperty(" + name + ", " + CoreSink.Format(value) + ")", () => ComCall.Call(feed, "ItsSupplierCFG", "SetProperty", Enum.Parse(properties, name), value));
            }
            ComCall.Try("Update", () => ComCall.Call(feed, "ItsSupplierCFG", "Update"));
            foreach (string name in new[] { "CFG_USER_NAME", "CFG_PW", "CFG_ACCOUNT_TYPE" })
            {
                var call = new object[] { Enum.Parse(properties, name), null };
                ComCall.Show("GetProperty(" + name + ")", () => { ComCall.Call(feed, "ItsSupplierCFG", "GetProperty", call); return call[1]; });
            }
            ComCall.Show("IsInitialized", () => { ComCall.Call(feed, "ItsSupplierCFG", "IsInitialized", initialized); return initialized[0]; });
            return 0;
        }
    }
}
