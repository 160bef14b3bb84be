// Stand-in for the platform core's chart window and its .NET bridge: the core opens a chart window, asks the tool-bar
// pool (035 CustomToolBarsPool) for the chart's tool bar, puts the tool bar's window on the chart, and a study then
// fills the tool bar through ICustomToolBar. The window runs under the WinForms message loop (Xvfb here).
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PowerLanguage;

namespace PlatformHost
{
    public static class ChartToolBarHost
    {
        /// <summary>chart-toolbar [button...]: opens a chart window, gives two studies its tool bar, the first adds the buttons, clicks them, closes.</summary>
        public static int Run(string[] args)
        {
            string[] buttons = args.Length > 0 ? args : new[] { "Buy", "Sell", "Flatten" };
            var chart = new Form { Text = "Chart ESZ5 1 min", Width = 640, Height = 400 };
            var pool = new Pool();
            chart.Shown += (s, e) =>
            {
                IntPtr hwnd = chart.Handle;
                // two studies on the same chart ask for its tool bar: one tool bar per chart window
                var first = pool.Get(hwnd);
                var second = pool.Get(hwnd);
                Console.WriteLine("tool bars created for chart: {0}, same object for both studies: {1}", pool.Created, ReferenceEquals(first, second));

                // the first study adds its buttons from a worker thread; they are created on the chart's window thread
                var study = new Thread(() =>
                {
                    foreach (var text in buttons)
                    {
                        string name = text;
                        ((ICustomToolBar)first).AccessToolBar(tb =>
                        {
                            var item = tb.Items.Add(name);
                            item.Click += (o, a) => Console.WriteLine("study: button '{0}' clicked (thread {1})", name, Thread.CurrentThread.ManagedThreadId == chart.Tag as int? ? "chart" : "other");
                        });
                    }
                    ((ICustomToolBar)first).AccessToolBar(tb =>
                        Console.WriteLine("tool bar on chart: {0} items [{1}], docked {2}, shown {3}", tb.Items.Count,
                            string.Join(", ", tb.Items.Cast<ToolStripItem>().Select(i => i.Text)), tb.Dock, tb.Parent != null && tb.Parent.Parent == chart));
                    ((ICustomToolBar)first).AccessToolBar(tb => { foreach (ToolStripItem i in tb.Items) i.PerformClick(); });
                    chart.BeginInvoke(new MethodInvoker(() =>
                    {
                        pool.Free(second);
                        Console.WriteLine("second study removed: tool bar disposed {0}", first.Disposed);
                        pool.Free(first);
                        Console.WriteLine("first study removed: tool bar disposed {0}", first.Disposed);
                        chart.BeginInvoke(new MethodInvoker(chart.Close));
                    }));
                });
                study.Start();
            };
            chart.Tag = Thread.CurrentThread.ManagedThreadId;
            Application.Run(chart);
            Console.WriteLine("chart closed, controls left on it: {0}", chart.Controls.Count);
            return 0;
        }

        sealed class Pool : CustomToolBarsPool
        {
            public int Created;
            protected override CustomToolBar create_tb(IntPtr chart) { Created++; return new ChartToolBar(chart); }
        }

        /// <summary>The core's tool bar: its window goes on top of the chart window.</summary>
        sealed class ChartToolBar : CustomToolBar
        {
            public ChartToolBar(IntPtr chart) : base(chart) { start(); }
            Control Chart { get { return Control.FromHandle(ChartHwnd); } }
            protected override void on_create_control(IntPtr handle) { var c = Control.FromHandle(handle); c.Dock = DockStyle.Top; Chart.Controls.Add(c); }
            protected override void on_destroy_control(IntPtr handle) { Chart.Controls.Remove(Control.FromHandle(handle)); }
            protected override void hide_control() { }
            protected override void show_control() { }
            protected override void on_dock_changed(DockStyle style, bool before) { }
        }
    }
}
