/*
 * Computes trade statistics for a list of per-trade profits and builds Monte Carlo variants of
 * that equity curve. EquityCurve calculates every statistic once in its constructor. GenerateABCD
 * then makes new curves by sampling a share of the trades without repeats and shuffling them, and
 * GenerateAABB does so by drawing trades with replacement. CurvesStorage runs one of these
 * generators on a background thread, shares one Random across all simulations and publishes
 * Progress as curves are added. AddOnChart plots cumulative equity, thinning long curves by a
 * granulation factor kept in the registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using OxyPlot;
using OxyPlot.Series;
using BrineLia;
using OxyPlotExtensions.Series;

namespace MonteCarloEngine
{
    /// <summary>
    /// Running totals of the trades, so [3, -1, 2] gives [3, 2, 4]. Initial capital is not added,
    /// and an empty list gives an empty series.
    /// </summary>
    public sealed class EquitySeria
    {
        private List<double> m_equity = new List<double>();
        public EquitySeria(List<double> _trades)
        {
            double e = 0.0;
            for (int i = 0; i < _trades.Count; ++i)
            {
                e += _trades[i];
                m_equity.Add(e);
            }
        }

        public List<double> Points
        {
            get { return m_equity; }
        }
    }

    public sealed class EquityCurve : BaseCurve
    {
        private const int default_granulation_factor = 200;
        private int m_granulation_factor;
        /// <summary>
        /// Every statistic is zeroed first, because calc_equity_params accumulates into these
        /// properties and compares against their current values.
        /// </summary>
        public EquityCurve(double[] _trades, double initialCapital) : base(_trades, initialCapital) 
        {
            TotalNetProfit = GrossProfit = GrossLoss = 0.0;
            TotalWinners = TotalLosers = EvenTrades = 0;
            LargestWin = AverageWin = LargestLoss = AverageLoss = 0.0;
            MaxSequentialWins = MaxSequentialLosses = 0;
            AvgNoSequentialWins = AvgNoSequentialLoss = 0.0;
            MaxDrawdown = 0.0; AverageTradeProfit = 0.0;
            MaxDrawdownPoint = MinDrawdownPoint = 0.0;
            calc_equity_params();
            string v = "";
            // If GranulationFactor cannot be read or does not parse as an integer, the default is
            // written back and used.
            if (!RegHelpers.ReadRegistryString("MonteCarloEngine", "GranulationFactor", ref v, null, false) ||
                !Int32.TryParse(v, out m_granulation_factor))
            {
                RegHelpers.SaveRegistryString("MonteCarloEngine", "GranulationFactor", default_granulation_factor.ToString(), false);
                m_granulation_factor = default_granulation_factor;
            }
        }
        /// <summary>
        /// Makes one pass over the trades in order, tracking the running net profit, its highest
        /// level so far and the current win and loss streak lengths.
        /// </summary>
        private void calc_equity_params()
        {
            int conWins = 0;
            int conLosses = 0;
            int conWinsTemp = 0;
            int conLossesTemp = 0;
            int nsw = 0;
            int nsl = 0;
            // The peak starts at 0, so a loss on the very first trade already counts as drawdown.
            double maxPeek = 0.0;
            double drawdown = 0.0;
            foreach (double trade in m_trades)
            {
                this.TotalNetProfit += trade;

                if (TotalNetProfit > maxPeek) maxPeek = TotalNetProfit;
                // Drawdown is the distance below the running peak. For trades +5, -8, +2 the net
                // goes 5, -3, -1, so MaxDrawdown becomes -8, MaxDrawdownPoint 5 and
                // MinDrawdownPoint -3.
                drawdown = TotalNetProfit - maxPeek;
                if (drawdown < this.MaxDrawdown)
                {
                    this.MaxDrawdown = drawdown;
                    this.MaxDrawdownPoint = maxPeek;
                    this.MinDrawdownPoint = TotalNetProfit;
                }

                if (trade > 0)
                {
                    this.TotalWinners += 1;
                    this.GrossProfit += trade;

                    if (trade > this.LargestWin) this.LargestWin = trade;
                    // nsw counts winning streaks, rising only on a win that starts a new streak.
                    if (conWinsTemp == 0) nsw++;
                    conWinsTemp++;
                    conWins++;

                    if (conWinsTemp > this.MaxSequentialWins)
                        this.MaxSequentialWins = conWinsTemp;

                    if (conLossesTemp > 0) conLossesTemp = 0;
                }
                else if (trade < 0)
                {
                    this.TotalLosers += 1;
                    this.GrossLoss += trade;

                    if (trade < this.LargestLoss) this.LargestLoss = trade;
                    if (conLossesTemp == 0) nsl++;
                    conLossesTemp++;
                    conLosses++;

                    if (conLossesTemp > this.MaxSequentialLosses)
                        this.MaxSequentialLosses = conLossesTemp;

                    if (conWinsTemp > 0) conWinsTemp = 0;
                }
                else
                {
                    // A zero trade resets neither streak, so win, even, win counts as one streak
                    // of two wins.
                    this.EvenTrades += 1;
                }
            }

            this.AverageWin = TotalWinners > 0 ? GrossProfit / TotalWinners : 0;
            this.AverageLoss = TotalLosers > 0 ? GrossLoss / TotalLosers : 0;
            this.AverageTradeProfit = m_trades.Count > 0 ? TotalNetProfit / m_trades.Count : 0;
            // Average streak length is total wins divided by the number of streaks: W W L W gives
            // 3 / 2 = 1.5.
            this.AvgNoSequentialWins = nsw > 0 ? ((double)conWins / (double)nsw) : 0.0;
            this.AvgNoSequentialLoss = nsl > 0 ? ((double)conLosses / (double)nsl) : 0.0;
        }

        public double TotalNetProfit { get; set; }                //Чистая прибыль – Общая прибыль – Общий убыток
        public int TotalWinners { get; set; }                     //Количество прибыльных сделок
        public double GrossProfit { get; set; }                   //Общая прибыль
        public double LargestWin { get; set; }                    //Наибольшая выигрывающая сделка
        public double AverageWin { get; set; }                    //Средняя выигрывающая сделка
        public int MaxSequentialWins { get; set; }                //Наибольшее количество последовательных выигрывающих сделок
        public double AvgNoSequentialWins { get; set; }           //Среднее количество последовательных сделок с выигрышем

        public int TotalLosers { get; set; }                      //Количество проигрывающих сделок
        public double GrossLoss { get; set; }                     //Общий убыток
        public double LargestLoss { get; set; }                   //Наибольшая проигрывающая сделка
        public double AverageLoss { get; set; }                   //Средняя проигрывающая сделка
        public int MaxSequentialLosses { get; set; }              //Наибольшее количество последовательных проигрывающих сделок
        public double AvgNoSequentialLoss { get; set; }           //Среднее количество последовательных сделок c убытком
        public double MaxDrawdown { get; set; }                   //Максимальная просадка
        public double AverageTradeProfit { get; set; }            //Средняя прибыль сделки

        /// <summary>
        /// GrossLoss is negative, so Abs keeps the ratio positive. With no losing trades the factor
        /// is 1.0.
        /// </summary>
        public double ProfitFactor
        {
            get { return GrossLoss != 0.0 ? Math.Abs(GrossProfit / GrossLoss) : 1.0; }
        }

        public int EvenTrades { get; set; }

        /// <summary>
        /// Equity at the peak before the largest drawdown. Together with MinDrawdownPoint, the
        /// trough, it lets the chart keep that drawdown visible when points are thinned.
        /// </summary>
        public double MaxDrawdownPoint { get; private set; }

        public double MinDrawdownPoint { get; private set; }

        /// <summary>
        /// Builds a shuffled variant: takes a random tradesPcnt share of the trades without
        /// repeats, then returns them in random order with the same initial capital.
        /// </summary>
        public EquityCurve GenerateABCD(double tradesPcnt, ref Random randomGenerator)
        {
            List<double> randomTrades = get_random_trades_list(tradesPcnt, ref randomGenerator);
            if (randomTrades.Count <= 1) return new EquityCurve(randomTrades.ToArray(), this.InitialCapital);

            List<int> remainder = new List<int>();
            int i;
            for (i = 0; i < randomTrades.Count; ++i) remainder.Add(i);
            List<double> newtrades = new List<double>();
            // Each step scales NextDouble over 0..remaining-1, rounds with Convert.ToInt32 and
            // removes the chosen index, so each sampled trade is used exactly once.
            for (i = 0; i < randomTrades.Count; ++i)
            {
                double db = Convert.ToDouble(remainder.Count - 1);

                int rn = Convert.ToInt32(randomGenerator.NextDouble() * db);

                newtrades.Add(randomTrades[remainder[rn]]);

                remainder.RemoveAt(rn);
            }

            return new EquityCurve(newtrades.ToArray(), this.InitialCapital);
        }

        private List<double> get_random_trades_list(double tradesPcnt, ref Random randomGenerator)
        {
            // Rounded count of trades to keep; for example, 50 trades at 0.3 gives 15.
            int tempStep = Convert.ToInt32((double)(m_trades.Count) * tradesPcnt);
            // Taking all trades returns the stored list itself, which the caller only reads.
            if (tradesPcnt == 1.0 || tempStep == m_trades.Count) return this.m_trades;

            List<double> trades = new List<double>();
            List<int> remainder = new List<int>();
            int i = 0;
            for (i = 0; i < m_trades.Count; ++i) remainder.Add(i);
            for (i = 0; i < tempStep; ++i)
            {
                double db = Convert.ToDouble(remainder.Count - 1);

                int rn = Convert.ToInt32(randomGenerator.NextDouble() * db);

                trades.Add(m_trades[remainder[rn]]);

                remainder.RemoveAt(rn);
            }
            return trades;

        }

        /// <summary>
        /// Builds a bootstrap variant: draws the rounded tradesPcnt share with replacement, so a
        /// trade can appear several times or not at all.
        /// </summary>
        public EquityCurve GenerateAABB(double tradesPcnt, ref Random randomGenerator)
        {
            List<double> trades = new List<double>();

            int tempStep = Convert.ToInt32((double)(this.m_trades.Count) * tradesPcnt);
            for (int i = 0; i < tempStep; ++i)
            {
                trades.Add(this.m_trades[Convert.ToInt32(randomGenerator.NextDouble() * (double)(this.m_trades.Count - 1))]);
            }
            return new EquityCurve(trades.ToArray(), this.InitialCapital);
        }

        public void AddOnChart(PlotModel _graph)
        {
            OxyColor color = OxyColor.FromUInt32(0x80808080);
            AddOnChart(_graph, color, null);
        }

        public void AddOnChart(PlotModel _graph, OxyColor color)
        {
            AddOnChart(_graph, color, null);
        }

        public void AddOnChart(PlotModel _graph, OxyColor color, string title)
        {
            granular_add_on_chart(_graph, color, title);
        }

        /// <summary>
        /// Plots equity against trade number, starting from (0, 0). Curves longer than the
        /// granulation factor are cut into blocks, and only one point per block is added.
        /// </summary>
        private void granular_add_on_chart(PlotModel _graph, OxyColor color, string title)
        {
            var ls = new LineSeries { TrackerFormatString = _equities_tracker_format() };
            ls.Color = color;
            ls.Points.Add(new DataPoint(0, 0));
            if (!string.IsNullOrEmpty(title)) ls.Title = title;
            ls.CanTrackerInterpolatePoints = false;
            ls.SelectionChanged += LsOnSelectionChanged;
            int j = 1;
            List<double> equity = new EquitySeria(m_trades).Points;

            // Granulation is off when the factor is zero or negative, or when the curve is no
            // longer than the factor.
            bool bEnabledGranulation = (m_granulation_factor > 0) && (equity.Count > m_granulation_factor);
            bool bFindedMaxDrawdown = false;
            bool bFindedMinDrawdown = false;

            // Integer division sets the block size. With factor 200, 1000 points give 5, plotting
            // k = 5, 10, ..., 1000. 450 points give 2, so about 225 points are plotted.
            double gF = bEnabledGranulation ? (equity.Count / m_granulation_factor) : 1;
            int k = 0;
            double blockEndPointer = gF;
            foreach (double point in equity)
            {
                if (bEnabledGranulation)
                {
                    ++k;
                    if (point == this.MaxDrawdownPoint) bFindedMaxDrawdown = true;
                    if (point == this.MinDrawdownPoint) bFindedMinDrawdown = true;
                    // A block also closes at the last point, so in this mode the final equity
                    // value is always plotted.
                    if ((k >= (Convert.ToInt32(Math.Floor(blockEndPointer)))) || (k == equity.Count))
                    {
                        blockEndPointer += gF;
                        // If the block passed the largest drawdown's peak or trough, that value
                        // replaces the block's last point so the drawdown stays visible. The peak
                        // wins when both fall in one block, and matching uses exact equality.
                        double setPoint = bFindedMaxDrawdown ? MaxDrawdownPoint : (bFindedMinDrawdown ? MinDrawdownPoint : point);
                        ls.Points.Add(new DataPoint((double)k, setPoint));
                        bFindedMaxDrawdown = bFindedMinDrawdown = false;
                    }
                }
                else
                {
                    ls.Points.Add(new DataPoint((double)j++, point));
                }
            }
            _graph.Series.Add(ls);
        }

        /// <summary>
        /// Builds the tracker text with line breaks. The X value shows no decimals and the Y value
        /// uses the culture's digit count, giving for example {4:F2} when that count is 2.
        /// </summary>
        private string _equities_tracker_format()
        {
            return String.Format("{{0}} {0}{{1}}: {{2:F0}} {0}{{3}}: {{4:F{1}}} ", 
                Environment.NewLine, SystemDecimals());
        }

        /// <summary>
        /// Clears the selection at once, so clicking a curve never leaves it selected.
        /// </summary>
        private void LsOnSelectionChanged(object sender, EventArgs eventArgs)
        {
            var ls = sender as LineSeries;
            if (ls != null && ls.IsSelected()) ls.ClearSelection();
        }

        public double GetProfitByTradeIndex(int idx)
        {
            // Trace.Assert reports an index outside 0..Count-1 but does not stop the lookup.
            Trace.Assert(0 <= idx && idx < m_trades.Count);
            return m_trades[idx];
        }

        public static Int32 SystemDecimals()
        {
            return System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalDigits;
        }
    }

    /// <summary>
    /// Holds simulated curves derived from one base curve. The constructor starts generation in the
    /// background and returns at once, so the list grows while callers watch Progress.
    /// </summary>
    public class CurvesStorage : List<EquityCurve>
    {
        public CurvesStorage(AnalysisType type, AnalysisSettings settings, EquityCurve baseCurve)
        {            
            m_baseCurve = baseCurve;
            Settings = settings;
            switch (type)
            {
                case AnalysisType.eShuffled:
                    {
                        // BeginInvoke runs the generator asynchronously, and its completion
                        // callback sets Progress to the full simulation count.
                        Action act = () => GenerateABCD();
                        act.BeginInvoke((ar) =>
                        {
                            Progress = Settings.NumberOfSimulations;
                        },null);
                        break;
                    }
                default:
                    {
                        Action act = () => GenerateAABB();
                        act.BeginInvoke((ar) =>
                        {
                            Progress = Settings.NumberOfSimulations;
                        }, null);
                        break;
                    }
            }
        }

        /// <summary>
        /// All simulations share m_rand_generator by ref, so each curve continues the same random
        /// sequence.
        /// </summary>
        private void GenerateABCD()
        {
            for (uint i = 0; i < Settings.NumberOfSimulations; ++i)
            {
                // NumberOfTrades is passed as the fraction of base trades per simulation.
                Add(m_baseCurve.GenerateABCD(Settings.NumberOfTrades, ref m_rand_generator));
                Progress = this.Count;
            }
        }

        private void GenerateAABB()
        {
            for (uint i = 0; i < Settings.NumberOfSimulations; ++i)
            {
                Add(m_baseCurve.GenerateAABB(Settings.NumberOfTrades, ref m_rand_generator));
                Progress = this.Count;
            }
        }

        public AnalysisSettings Settings { get; set; }

        /// <summary>
        /// Reads and writes lock on the storage object, so a polling thread sees the count set by
        /// the generator thread.
        /// </summary>
        public int Progress
        {
            get
            {
                lock (this)
                {
                    return m_progress;
                }
            }
            private set
            {
                lock (this)
                {
                    m_progress = value;
                }
            }
        }

        private volatile int m_progress;

        private EquityCurve m_baseCurve;

        private Random m_rand_generator = new Random();
    }

}
