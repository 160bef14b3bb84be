using System.IO;
using System.Linq;
using BridaRoDataFeedInterop;
using CynoDor;
using CynoDor.BridaRoServiceRef;
using IxteTo.DataFeeds;
using PlatformHost;
using Xunit;

namespace BridaRoDataFeed.Tests
{
    public class FeedTests
    {
        [Fact]
        public void Capabilities_TicksInRealTimeAndMinuteSizesInHistory()
        {
            var feed = new CynoDor.BridaRoDataFeed();
            object answer;
            feed.GetFields(0, 1, 1, "", "", 0, 1, 1, 0, "", out answer);
            // Field codes come back in the order 202, 200, 201.
            Assert.Equal(new uint[] { 202, 200, 201 }, (uint[])answer);
            feed.GetResolutionSizes(0, 1, 1, "", "", 0, (int)Resolution.Resolution_Min, 0, "", out answer);
            Assert.Equal(new uint[] { 1, 3, 5, 15, 30 }, (uint[])answer);
            int provides;
            // First argument 1 asks about real time and 0 about history.
            feed.IsProvide(1, 1, 0, 1, (int)Resolution.Resolution_Min, 201, out provides);
            Assert.Equal(0, provides); // real time: ticks only
            feed.IsProvide(0, 1, 0, 2, (int)Resolution.Resolution_Min, 201, out provides);
            Assert.Equal(0, provides); // no 2-minute history
            feed.IsProvide(0, 1, 0, 15, (int)Resolution.Resolution_Min, 201, out provides);
            Assert.Equal(1, provides);
        }

        [Fact]
        public void BarsPack_LaysTicksOutAsTheCoreReadsThem()
        {
            var tick = Converters.HTick2STick(new HTick { Time = new System.DateTime(2020, 1, 2, 10, 0, 30), Price = 10.5, Volume = 7 });
            byte[] bytes = BarsPack.Bars2Bytes(new[] { tick, tick });
            // Two ticks take 48 bytes, so each record is 24 bytes. The second tick's price is 8
            // bytes into its record.
            Assert.Equal(48, bytes.Length);
            Assert.Equal(10.5, System.BitConverter.ToDouble(bytes, 24 + 8));
            // The int at offset 4 is seconds since midnight: 10 × 3600 + 30 = 36030.
            Assert.Equal(36000 + 30, System.BitConverter.ToInt32(bytes, 4));
        }

        [Fact]
        public void AddSymbolsDialog_ShowsFoundSymbolsAndAddsThem()
        {
            var sink = new FeedSink { Out = new StringWriter() };
            string searched = null;
            int advised = 0;
            // The advise and unadvise callbacks move one counter, so they must balance back to 0.
            using (var dialog = new BridaRoAddSymbols(1, (IqmAddingSymbol)sink.Object, p => searched = p, () => advised++, () => advised--))
            {
                dialog.Show();
                dialog.Search("eni");
                dialog.OnSearch(new SymbolsData("eni", new[] { new Symbol { Name = "ENI", Description = "MTA.MTA.123;ENI SPA", Exchange = "MTA", SymbolType = "Stocks" } }));
                // Pending window messages are pumped before the dialog is inspected.
                System.Windows.Forms.Application.DoEvents();
                Assert.Equal("eni", searched);
                Assert.Equal(1, dialog.Found);
                Assert.Equal(1, dialog.AddSelected());
                dialog.Unadvise();
            }
            Assert.Equal(0, advised);
            Assert.Contains("AddSymbol", sink.Out.ToString());
            Assert.Contains("ENI", sink.Out.ToString());
        }
    }
}
