using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ChartingPlugin;
using PowerLanguage;
using Xunit;

public class ChartPluginTests
{
    static Symbol MakeSymbol(int dataStream)
    {
        var settings = new Instrument("EURUSD", "FX", "EUR", "Euro", DateTime.MinValue, DateTime.MinValue, 0.00001, 100000, 1,
            new Resolution(EResolution.Minute, 1), 0, "Sim", ESymbolCategory.Forex, RequestTimeZone.Local, RequestQuoteField.Ask,
            "24h", DataRequest.CreateBarsBack(new DateTime(2025, 6, 2), 300), 0, OptionType.Call, BuildVolumeOn.TickCount, 0, 0, 0,
            null, null, null, null);
        return new Symbol(new IntPtr(100 + dataStream), settings, new ROList<SessionObject>(), dataStream);
    }

    /// <summary>The charting core's side of the host.</summary>
    class Host : ChartPluginHostBase
    {
        public readonly List<string> Events = new List<string>();
        public override IChartCustomDrawRegistrator GetRegistrator(Symbol instr) { return null; }
        public override void ShowPropertiesFor(Symbol instr) { }
        public override ChartingPlugin.IDrawObject Selected { get { return null; } }
        protected override void on_drawing_added(Symbol instr, ChartingPlugin.IDrawObject obj) { Events.Add("+" + obj.Name + "@" + instr.DataStream); }
        protected override void on_drawing_removed(Symbol instr, ChartingPlugin.IDrawObject obj) { Events.Add("-" + obj.Name + "@" + instr.DataStream); }
        public int Count(int dataStream) { return m_drawings[dataStream].Count; }
    }

    /// <summary>A chart label of a plug-in.</summary>
    class Label : DrawObjectBase
    {
        public readonly List<string> Done = new List<string>();
        public override string Name { get { return "Pos +2"; } }
        public override double GetDistance(int x, int y) { return Math.Sqrt(x * x + y * y); }
        public override IDrawObjectCommand[] Commands
        {
            get { return new IDrawObjectCommand[] { new DrawObjectCommandImpl(() => Done.Add("close"), "Close", "Close position", true) }; }
        }
    }

    [Fact]
    public void Host_KeepsDrawingsPerDataStream()
    {
        var host = new Host();
        IChartPluginHost api = host;
        var data1 = MakeSymbol(1);
        var label = new Label();
        api.AddDrawObject(data1, label);
        api.AddDrawObject(MakeSymbol(2), new Label());
        Assert.Equal(1, host.Count(1));
        api.RemoveDrawObject(data1, label);
        api.RemoveDrawObject(data1, label);    // removing twice reports once
        Assert.Equal(new[] { "+Pos +2@1", "+Pos +2@2", "-Pos +2@1" }, host.Events.ToArray());
        Assert.Equal(0, host.Count(1));
    }

    [Fact]
    public void Label_TurnsHostMouseCallsIntoEventsAndRunsCommands()
    {
        var label = new Label();
        ChartingPlugin.IDrawObject api = label;
        var seen = new List<string>();
        label.MouseClick += (s, e) => seen.Add("click " + e.Button + " " + e.X + "," + e.Y);
        label.MouseMove += (s, e) => seen.Add("move " + e.Button + " " + e.X + "," + e.Y);
        label.MouseLeave += (s, e) => seen.Add("leave");
        api.OnClick(MouseButtons.Left, IntPtr.Zero, 5, 7);
        api.OnMove(IntPtr.Zero, 1, 2);
        api.OnLeave(IntPtr.Zero);
        api.OnDblClick(MouseButtons.Left, IntPtr.Zero, 0, 0);   // nobody listens: nothing happens
        Assert.Equal(new[] { "click Left 5,7", "move None 1,2", "leave" }, seen.ToArray());

        var command = api.Commands[0];
        Assert.True(command.IsDefault);
        command.Execute();
        Assert.Equal("close", label.Done[0]);
        Assert.Equal(5, api.GetDistance(3, 4));
    }

    [Fact]
    public void Symbol_BuildsRequestAndPriceContextFromSettings()
    {
        var symbol = MakeSymbol(1);
        var request = symbol.Request;
        Assert.Equal("EURUSD", request.Symbol);
        Assert.Equal(DataRequestType.BarsBack, request.Range.RequestType);
        Assert.Equal(300, request.Range.Count);
        Assert.Equal(RequestQuoteField.Ask, request.QuoteField);
        Assert.Equal("1.23457", symbol.Ctx.ToString(1.234567));

        var notifications = new SymbolObject { Symbol = symbol };
        var seen = new List<string>();
        notifications.SymbolChanged += s => seen.Add("symbol " + s.Settings.Name);
        notifications.NewRTBar += (s, e) => seen.Add("new bar");
        notifications.FireSymbolChanged();
        notifications.FireNewRTBar();
        notifications.FireUpdateRTBar();
        Assert.Equal(new[] { "symbol EURUSD", "new bar" }, seen.ToArray());
        Assert.Equal(new IntPtr(101), notifications.ID);
    }
}
