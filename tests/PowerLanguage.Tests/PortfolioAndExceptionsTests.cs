using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using PowerLanguage;
using PowerLanguage.Strategy.implementation;
using Xunit;

public class PortfolioAndExceptionsTests
{
    class Strategy : PortfolioStrategyBase
    {
        public bool Disposed;
        public override IStrategy[] Signals { get { return new IStrategy[0]; } }
        public override bool Paused { get; set; }
        public override double RiskCapital { get { return 0; } }
        public override void ForceClosePosition() { }
        public override void PartialClosePosition(bool isNextBar, int contracts) { }
        public override string Status { set { } }
        public override int EntryContracts { get; set; }
        public override bool AllowEntries { get; set; } public override bool AllowEntriesLong { get; set; }
        public override bool AllowEntriesShort { get; set; } public override bool AllowExits { get; set; }
        public override bool AllowExitsLong { get; set; } public override bool AllowExitsShort { get; set; }
        public override int MyIndex { get { return 0; } }
        /// <summary>
        /// This records disposal and then runs the base disposal, which the test expects to clear
        /// PortfolioData.
        /// </summary>
        public override void Dispose() { Disposed = true; base.Dispose(); }
    }

    class Portfolio : PortfolioStrategiesColl
    {
        /// <summary>
        /// m_strategies is reachable only from a subclass, so strategies are added through it.
        /// </summary>
        public void Add(IPortfolioStrategy s) { m_strategies.Items.Add(s); }
    }

    [Fact]
    public void Portfolio_SharesDataAndDisposesStrategies()
    {
        var portfolio = new Portfolio();
        var strategy = new Strategy();
        portfolio.Add(strategy);
        strategy.PortfolioData["risk"] = 0.02;
        portfolio.CommonPortfolioData["open"] = 3;
        Assert.Equal(0.02, strategy.PortfolioData["risk"]);
        // A missing key gives null, not an exception.
        Assert.Null(strategy.PortfolioData["missing"]);
        Assert.Equal(3, portfolio.CommonPortfolioData["open"]);
        // The collection has no per-strategy data of its own, so MyPortfolioData throws.
        Assert.Throws<NotSupportedException>(() => portfolio.MyPortfolioData);

        portfolio.Dispose();
        Assert.True(strategy.Disposed);
        // Disposing the collection disposes each strategy and clears that strategy's data.
        Assert.False(strategy.PortfolioData.ContainsKey("risk"));
        // Use after Dispose throws ObjectDisposedException.
        Assert.Throws<ObjectDisposedException>(() => portfolio.PortfolioStrategies);
    }

    [Fact]
    public void StudyExceptions_CarryTheirDataAcrossSerialization()
    {
        Assert.Equal("Too many text objects on the chart.", new TextObjectException(-11).Message);
        var formatter = new BinaryFormatter();
        using (var stream = new MemoryStream())
        {
            // BarsBack has to be part of the serialized data, or it would not survive the round
            // trip.
            formatter.Serialize(stream, new BarsBackException(42));
            stream.Position = 0;
            Assert.Equal(42, ((BarsBackException)formatter.Deserialize(stream)).BarsBack);
        }
    }
}
