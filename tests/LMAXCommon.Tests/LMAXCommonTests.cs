using System;
using System.Linq;
using System.Windows.Forms;
using Com.Lmax.Api;
using Com.Lmax.Api.OrderBook;
using LMAX.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LMAXCommon.Tests
{
    public class LMAXCommonTests
    {
        [Fact]
        public void Conversions()
        {
            int jd, jt;
            Utils.DateTime2JulianDate(new DateTime(2020, 1, 1, 12, 0, 0), out jd, out jt);
            Assert.Equal(43831, jd);
            Assert.Equal(43200, jt);
            Assert.Equal(new DateTime(2020, 1, 1, 12, 0, 0), Utils.JulianDate2DateTime(jd, jt));
            Assert.Equal(1m, Utils.MiniLotsQty("EUR/USD", 10, 10000));
            Assert.Equal(100m, Utils.NormalizeQty("XBT/USD", 1, 1));
            Assert.Equal(5m, Utils.MiniLotsQty("UK 100", 5, 1));
            string id; long instr;
            Utils.String2OrderID(Utils.OrderID2String("a", 5), out id, out instr);
            Assert.Equal("a", id);
            Assert.Equal(5, instr);
            Assert.Throws<UnsupportedSymbolCategoryException>(() => Utils.Category2Asset(IxteTo.DataFeeds.SymbolCategory.eSC_STOCK));
        }

        [Fact]
        public void PackingRoundTrips()
        {
            var bars = new[] { new Bar { TimeStamp = new DateTime(2020, 1, 2), Open = 1, High = 2, Low = 0.5, Close = 1.5, UpTicks = 3 } };
            Assert.Equal(bars, Packer.UnPack<Bar>(bars.Pack()));

            var ev = new OrderBookEvent
            {
                InstrumentId = 4001, Timestamp = 1356998400000,
                BidPrices = new[] { new PricePoint(1.1m, 10), new PricePoint(1.09m, 20) }.ToList(),
                AskPrices = new[] { new PricePoint(1.2m, 5) }.ToList(),
            };
            var dom = Packer.UnPackDOM(Packer.PackDOM(new DOMData(ev))).Single();
            Assert.Equal(3, dom.Depth);
            Assert.Equal(1.09, dom.Bids[1].Price);
            Assert.Equal(new DateTime(2013, 1, 1), dom.TimeStamp);
        }

        [Fact]
        public void HistoryCsvLineMakesMinuteBar()
        {
            var instr = LMAX.Common.Instrument.Empty;
            var rq = new HDataRequest(instr, FieldType.Bid, IxteTo.DataFeeds.Resolution.eR_MINUTE, DateTime.MinValue, DateTime.MaxValue, null, 1, false);
            Bar[] bars;
            Assert.True(Utils.MakeFromStringBar("1356998400000,1.3,1.31,1.29,1.305,0,0,0,0,0,0", null, rq, out bars));
            Assert.Equal(new DateTime(2013, 1, 1, 0, 1, 0), bars[0].TimeStamp);
            Assert.Equal(1.305, bars[0].Close);
            Assert.False(Utils.MakeFromStringBar(",,,,,,,,,,", null, rq, out bars));
            Assert.Throws<ApplicationException>(() => Utils.MakeFromStringBar("1,2", null, rq, out bars));

            // a Saturday 00:00 to Monday 17:00 session: a Sunday daily bar ends on Monday
            var daily = new HDataRequest(instr, FieldType.Bid, IxteTo.DataFeeds.Resolution.eR_DAY, DateTime.MinValue, DateTime.MaxValue,
                IxteTo.DataFeeds.SessionsParser.Parse("6 0 1 1020", null), 1, false);
            Assert.True(Utils.MakeFromStringBar("1357430400000,1.3,1.31,1.29,1.305,0,0,0,0,0,0", null, daily, out bars));
            Assert.Equal(new DateTime(2013, 1, 7, 17, 0, 0), bars[0].TimeStamp);
        }

        [Fact]
        public void LoginSettingsAreStoredPerContext()
        {
            var p = new LoginParams("https://web-order.london-demo.lmax.com", "tester", "secret-password", ProductType.CFD_DEMO) { CacheDownloadedFiles = true };
            ParamsStorage.Save(p, "Tests");
            Assert.Equal(p, ParamsStorage.Load("Tests"));
            Assert.Same(LoginParams.Default, ParamsStorage.Load("NoSuchContext"));

            // the password is not stored readable; settings stored readable before still load
            string path = ProductPathInfo.ProductPathInfo.RegisterPath + @"\LMAX\Tests";
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(path))
                Assert.DoesNotContain("secret-password", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String((string)key.GetValue("LoginSettings"))));
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(path))
                key.SetValue("LoginSettings", p.AsString());
            Assert.Equal(p, ParamsStorage.Load("Tests"));
            Assert.False(LoginParams.Default.IsFull);
        }

        [Fact]
        public void SettingsWindowStoresWhatIsEntered()
        {
            var dlg = new LoginParamsDlg(LoginParams.Default, "TestsDlg", "LMAX Data Feed Configuration", true);
            dlg.Shown += (s, e) =>
            {
                dlg.Controls.OfType<ComboBox>().Single().SelectedIndex = 1;
                var boxes = dlg.Controls.OfType<TextBox>().ToArray();
                boxes[1].Text = "live";
                boxes[2].Text = "secret";
                dlg.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
            };
            Assert.Equal(DialogResult.OK, dlg.ShowDialog());
            Assert.Equal(ProductType.CFD_LIVE, dlg.Params.PType);
            Assert.Equal(new LoginParamsDlg.DefaultConfigVSUrl()[ProductType.CFD_LIVE], dlg.Params.Url);
            Assert.Equal(dlg.Params, ParamsStorage.Load("TestsDlg"));
        }

        [Fact]
        public void DequeInsertAndRemove()
        {
            var d = new Deque<int>(4);
            for (int i = 0; i < 10; i++) d.Add(i);
            d.Insert(5, 99);
            d.RemoveAt(0);
            Assert.Equal(10, d.Count);
            Assert.Equal(99, d[4]);
            Assert.Equal(9, d.Last());
            d.Add(10);
            d.Add(11);
            d.Add(12); // opens a new chunk
            d.RemoveAt(d.Count - 1);
            Assert.Equal(11, d.Last());
        }
    }
}
