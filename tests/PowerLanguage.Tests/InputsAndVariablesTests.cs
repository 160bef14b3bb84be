using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PowerLanguage;
using Xunit;

public class InputsAndVariablesTests
{
    public enum Mode { Fast, Slow }

    class Study
    {
        [Input] public double Length { get; set; }
        [Input] public Color Color { get; set; }
        [Input] public Mode Mode { get; set; }
        /// <summary>
        /// The attribute arguments become the input's list of allowed values.
        /// </summary>
        [Input("One", "Two")] public string Name { get; set; }
        /// <summary>
        /// Without [Input] the property is not scanned, which is why only four keys appear.
        /// </summary>
        public int NotAnInput { get; set; }
    }

    class BadStudy
    {
        /// <summary>
        /// Scan rejects a List input type with WrongInputFormatException.
        /// </summary>
        [Input] public List<int> Values { get; set; }
    }

    class SessionStudy
    {
        [Input] public DateTime Start { get; set; }
    }

    [Fact]
    public void Scan_EditsAndAppliesInputs()
    {
        var study = new Study { Length = 9, Color = Color.Red, Name = "One" };
        var inputs = InputsScaner.Scan(study).ToDictionary(p => p.Name);

        // The keys are expected in declaration order.
        Assert.Equal(new[] { "Length", "Color", "Mode", "Name" }, inputs.Keys.ToArray());
        Assert.Equal("9", inputs["Length"].Value);
        Assert.Equal("Red", inputs["Color"].Value);
        // For an enum input, the allowed values are the enum names.
        Assert.Equal(new[] { "Fast", "Slow" }, inputs["Mode"].ValuesList);
        Assert.Equal(new[] { "One", "Two" }, inputs["Name"].ValuesList);
        Assert.True(inputs["Color"].SupportCustomEdit);
        // Color has a custom editor; a double does not.
        Assert.False(inputs["Length"].SupportCustomEdit);

        inputs["Length"].Value = "2.5";
        inputs["Color"].Value = "Blue";
        // The lowercase "slow" still gives Mode.Slow.
        inputs["Mode"].Value = "slow";
        // Setting Value leaves the study untouched until Apply is called.
        Assert.Equal(9, study.Length);
        foreach (var input in inputs.Values)
            input.Apply();

        Assert.Equal(2.5, study.Length);
        Assert.Equal(Color.Blue, study.Color);
        Assert.Equal(Mode.Slow, study.Mode);
    }

    [Fact]
    public void Scan_RejectsBadValuesAndTypes()
    {
        var length = InputsScaner.Scan(new Study()).First(p => p.Name == "Length");
        Assert.ThrowsAny<FormatException>(() => length.Verify("abc"));
        Assert.Throws<WrongInputFormatException>(() => InputsScaner.Scan(typeof(BadStudy)));
    }

    [Fact]
    public void Scan_AppliesCompactAfternoonTimes()
    {
        var study = new SessionStudy();
        var start = InputsScaner.Scan(study).Single();
        // The compact text "1530" is read as 15:30.
        start.Value = "1530";
        start.Apply();
        Assert.Equal(new TimeSpan(15, 30, 0), study.Start.TimeOfDay);
    }

    /// <summary>The study engine's side: keeps the variables and one indexer per data stream.</summary>
    class Engine : IStudyControl
    {
        /// <summary>
        /// The indexer is built with 4. Reading series[4] below throws, while series[2] works.
        /// </summary>
        public readonly Indexator Indexer = new Indexator(4);
        public readonly List<IVariablesControl> Vars = new List<IVariablesControl>();
        public Indexator GetIndexer(int dataStream) { return Indexer; }
        public void AddVariable(IVariablesControl var, int dataStream) { Vars.Add(var); }
        public void AddFunction(IFunctionAbstract func) { }
        public int StudyDataNumber { get { return 1; } }
        public void Start() { Vars.ForEach(v => v.Initialize()); }
        /// <summary>
        /// Variables close before NextBar, so the closed values belong to the bar being left.
        /// </summary>
        public void CloseBar() { Vars.ForEach(v => v.CloseBar()); Indexer.NextBar(); }
        public void Tick() { Vars.ForEach(v => v.Recovery()); }
    }

    [Fact]
    public void Variables_KeepValuesPerBarAndRecoverIntrabar()
    {
        var engine = new Engine();
        var series = new VariableSeries<double>(engine, 7);
        // The last argument marks the series as intrabar-persist, so its value survives Recovery.
        var persist = new VariableSeries<double>(engine, 0, 0, true);
        var obj = new VariableObject<int>(engine, 1);
        var arr = new ArraySeries<int>(engine, 2);
        engine.Start();
        // 7 is the initial value given to the series.
        Assert.Equal(7, series.Value);

        series.Value = 10; obj.Value = 5; arr[0][1] = 3; persist.Value = 1;
        engine.CloseBar();
        Assert.Equal(10, series[0]);          // a new bar starts from the closed values
        Assert.Equal(10, series[1]);
        Assert.Equal(3, arr[1][1]);

        series.Value = 11; obj.Value = 6; arr[0][1] = 4; persist.Value = 2;
        engine.Tick();                        // intrabar recalculation restores the closed values
        Assert.Equal(10, series.Value);
        Assert.Equal(5, obj.Value);
        Assert.Equal(3, arr[0][1]);
        Assert.Equal(2, persist.Value);       // intrabar-persist series keep theirs

        series.Value = 12;
        engine.CloseBar();
        Assert.Equal(12, series[1]);
        // After two closes, series[1] is the last closed bar (12) and series[2] the one before it
        // (10).
        Assert.Equal(10, series[2]);
        Assert.Throws<BarsBackException>(() => series[4]);
    }

    [Fact]
    public void Variables_ArraysStartAgainFromZeroOnRecalculation()
    {
        var engine = new Engine();
        var arr = new ArraySimple<int>(engine, 2);
        engine.Start();
        arr[0][1] = 3;
        engine.Start();                       // the study is recalculated
        // Initializing again resets arrays to zero rather than keeping their earlier contents.
        Assert.Equal(0, arr[0][1]);
    }
}
