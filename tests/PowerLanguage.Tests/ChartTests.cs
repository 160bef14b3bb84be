using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PowerLanguage;
using Xunit;

public class ChartTests
{
    /// <summary>The chart window's side of custom drawing: hooks painting while drawers are registered.</summary>
    class ChartRegistrator : ChartCustomDrawRegistrator
    {
        public readonly List<string> Calls = new List<string>();
        protected override void activate() { Calls.Add("activate"); }
        protected override void deactivate() { Calls.Add("deactivate"); }
        public override void ReDraw() { }
        public override IDrawDataEnviroment Environment { get { return null; } }
        public void Initialize() { OnInitialize(); }
        public void Paint(DrawContext ctx) { OnDraw(ctx, EDrawPhases.Final); }
    }

    class Drawer : IChartCustomDrawer
    {
        public EDrawPhases? Phase;
        public void Draw(DrawContext context, EDrawPhases phase)
        {
            Phase = phase;
        }
    }

    [Fact]
    public void CustomDraw_ActivatesWhileDrawersAreRegistered()
    {
        var reg = new ChartRegistrator();
        IChartCustomDrawRegistrator api = reg;
        var drawer = new Drawer();
        api.Register(drawer);
        Assert.Empty(reg.Calls);              // the chart is not initialized yet
        reg.Initialize();
        Assert.Equal(new[] { "deactivate", "activate" }, reg.Calls);

        // Under Mono Font.FromHfont (DrawContext's status-line font) fails in libgdiplus, so the chart paints
        // without a DrawContext here; on Windows the chart builds it from its window DC and font.
        reg.Paint(null);
        Assert.Equal(EDrawPhases.Final, drawer.Phase);

        api.Unregister(drawer);
        Assert.Equal("deactivate", reg.Calls[reg.Calls.Count - 1]);
    }

    /// <summary>The chart's side of the tool bar: puts the tool bar's window on the chart window.</summary>
    class ChartToolBar : CustomToolBar
    {
        public ChartToolBar(IntPtr chart) : base(chart) { start(); }
        protected override void on_create_control(IntPtr handle) { Control.FromHandle(ChartHwnd).Controls.Add(Control.FromHandle(handle)); }
        protected override void on_destroy_control(IntPtr handle) { }
        protected override void hide_control() { }
        protected override void show_control() { }
        protected override void on_dock_changed(DockStyle style, bool before) { }
    }

    class Pool : CustomToolBarsPool
    {
        public int Created;
        protected override CustomToolBar create_tb(IntPtr h) { Created++; return new ChartToolBar(h); }
    }

    [Fact]
    public void ToolBar_OnePerChartWindowAndRunsOnItsThread()
    {
        using (var chart = new Form())
        {
            IntPtr hwnd = chart.Handle;
            var pool = new Pool();
            var tb = pool.Get(hwnd);
            Assert.Same(tb, pool.Get(hwnd));
            Assert.Equal(1, pool.Created);

            int thread = -1;
            ((ICustomToolBar)tb).AccessToolBar(strip => { strip.Items.Add("Buy"); thread = Environment.CurrentManagedThreadId; });
            Assert.Equal(Environment.CurrentManagedThreadId, thread);
            ToolStrip found = null;
            ((ICustomToolBar)tb).AccessToolBar(strip => found = strip);
            Assert.Equal("Buy", found.Items[0].Text);

            pool.Free(tb);
            Assert.False(tb.Disposed);        // still referenced once
            pool.Free(tb);
            Assert.True(tb.Disposed);
            for (int i = 0; i < 100 && !found.IsDisposed; i++)
            {
                Application.DoEvents();       // the window thread removes the tool bar
                System.Threading.Thread.Sleep(20);
            }
            Assert.True(found.IsDisposed);
            var again = pool.Get(hwnd);       // a chart that comes back gets a new tool bar
            Assert.NotSame(tb, again);
            Assert.Equal(2, pool.Created);
            pool.Free(again);
        }
    }

    /// <summary>A tool bar whose last Free lets another study's thread ask the pool for the chart's tool bar, if the pool is not busy.</summary>
    class RacedToolBar : ChartToolBar
    {
        readonly CustomToolBarsPool m_pool;
        public CustomToolBar GotWhileDisposing;
        public RacedToolBar(IntPtr chart, CustomToolBarsPool pool) : base(chart) { m_pool = pool; }
        protected override bool Dispose()
        {
            var study = new System.Threading.Thread(() =>
            {
                if (!System.Threading.Monitor.TryEnter(m_pool)) return;
                System.Threading.Monitor.Exit(m_pool);
                GotWhileDisposing = m_pool.Get(ChartHwnd);
            });
            study.Start();
            study.Join();
            return base.Dispose();
        }
    }

    class RacedPool : CustomToolBarsPool
    {
        protected override CustomToolBar create_tb(IntPtr h) { return new RacedToolBar(h, this); }
    }

    [Fact]
    public void ToolBar_GetWhileTheLastFreeDisposesItGivesNoDisposedToolBar()
    {
        using (var chart = new Form())
        {
            IntPtr hwnd = chart.Handle;
            var pool = new RacedPool();
            var tb = (RacedToolBar)pool.Get(hwnd);
            pool.Free(tb);
            Assert.True(tb.Disposed);
            Assert.True(tb.GotWhileDisposing == null || !tb.GotWhileDisposing.Disposed);
            var again = pool.Get(hwnd);
            Assert.NotSame(tb, again);
            Assert.False(again.Disposed);
            pool.Free(again);
        }
    }
}
