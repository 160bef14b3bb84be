// The core's side of custom resolutions: it creates the Custom Resolutions Manager (CLSID dc10dcff-...), lists its
// plug-ins, and builds a chart of one plug-in's bars from a tick stream, handing the plug-in the core's bar, params,
// instrument options and price scale.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CustomResolutionsManager;
using CustomResolutionsTypes;

namespace PlatformHost
{
    public static class CustomResolutions
    {
        public const string ManagerClsid = "dc10dcff-bab7-4ac9-ae8c-a2a8faabbe05";

        /// <summary>cres-list: every plug-in the manager loads (built-in and registered).</summary>
        public static int List(string[] args)
        {
            var manager = (ICustomResolutionsManager)Program.CreateComObject(ManagerClsid);
            manager.LoadAll();
            Console.WriteLine("{0} custom resolution(s)", manager.Count);
            for (int i = 0; i < manager.Count; i++)
            {
                ICustomPluginInfo info;
                manager.GetPluginInfo(i, out info);
                Console.WriteLine("{0}\t{1}\t{2}\tbuilt-in={3}\tactive={4}\tstatus={5}", info.PluginName, info.PluginGuid, info.PluginVendor, info.BuiltIn, info.PluginActivity, info.PluginStatus);
            }
            return 0;
        }

        /// <summary>cres-run NAME PARAMS MINMOVE POINTVALUE PRICE...: builds NAME's bars from the ticks; PARAMS = field values "v0,v1,...".</summary>
        public static int Run(string[] args)
        {
            if (args.Length < 5)
            {
                Console.WriteLine("Usage: cres-run <plug-in name> <param0,param1,...> <min movement> <point value> <price> [<price> ...]");
                return 2;
            }
            var manager = (ICustomResolutionsManager)Program.CreateComObject(ManagerClsid);
            manager.LoadAll();
            string guid = null;
            for (int i = 0; i < manager.Count && guid == null; i++)
            {
                ICustomPluginInfo info;
                manager.GetPluginInfo(i, out info);
                if (info.PluginName == args[0])
                    guid = info.PluginGuid;
            }
            if (guid == null)
            {
                Console.WriteLine("No custom resolution named {0}", args[0]);
                return 1;
            }
            object instance;
            manager.GetInstanceByGuid(guid, out instance);
            var plugin = (ICustomResolutionPlugin)instance;
            var parameters = new HostParams(args[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(v => (object)Number(v)));
            var options = new HostOptions { MinMovement = Number(args[2]), PointValue = Number(args[3]) };
            Console.WriteLine("{0} ({1}) by {2}: {3}", plugin.Name, plugin.Guid, plugin.Vendor, plugin.Description);
            plugin.Reset();
            plugin.Init(options, parameters);
            var bar = new HostBar();
            long ticks = new DateTime(2026, 12, 10, 9, 0, 0).Ticks;
            for (int i = 4; i < args.Length; i++)
            {
                double price = Number(args[i]);
                plugin.OnData(bar, ticks + i * TimeSpan.TicksPerSecond, i - 4, price, price, price, price, 1, 1, 0, ECustomBarTrendType.UpBar, true);
            }
            foreach (string line in bar.Closed)
                Console.WriteLine("closed  " + line);
            if (bar.Current != null)
                Console.WriteLine("open    " + bar.Current);
            return 0;
        }

        static double Number(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        class HostOptions : IBaseOptions
        {
            public double MinMovement { get; set; }
            public double PointValue { get; set; }
        }

        class HostParams : IParams
        {
            readonly List<object> m_values;

            public HostParams(IEnumerable<object> values)
            {
                m_values = values.ToList();
            }

            public int Count { get { return m_values.Count; } }

            public object GetValue(int field)
            {
                return field < m_values.Count ? m_values[field] : null;
            }

            public void SetValue(int field, object value)
            {
                while (m_values.Count <= field)
                    m_values.Add(null);
                m_values[field] = value;
            }
        }

        /// <summary>The chart's last bar: what the plug-in updates is drawn, what it closes is kept.</summary>
        class HostBar : ICustomBar
        {
            public readonly List<string> Closed = new List<string>();
            public string Current;

            public void UpdateBar(long timeTicks, int tickId, double open, double high, double low, double close, long volume, long upVolume, long downVolume, ECustomBarTrendType trend)
            {
                Current = string.Format(CultureInfo.InvariantCulture, "{0:HH:mm:ss} O={1} H={2} L={3} C={4} V={5} {6}", new DateTime(timeTicks), open, high, low, close, volume, trend);
            }

            public void CloseBar()
            {
                if (Current != null)
                    Closed.Add(Current);
                Current = null;
            }
        }
    }
}
