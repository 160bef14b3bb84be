/*
 * Computes statistics over every equity curve in a CurvesStorage. One constructor gathers the
 * largest, smallest and average drawdown; the other collects one chosen per-curve metric, sorts it
 * ascending and maps percent keys from 1 to 100 to values at those percentiles, read back through
 * GetPoints.
 */
using System;
using System.Collections.Generic;

namespace MonteCarloEngine
{
    /// <summary>
    /// Selects which curve property calculateAABB gathers; values count up from zero.
    /// </summary>
    public enum StatisticsType
    {
        eByProfit=0,
        eByAvgProfit,
        eByMaxDrawdown,
        eByMaxSeqWins,
        eByMaxSeqLosses,
        eByGrossProfit,
        eByGrossLoss,
        eByProfitFactor
    }
    /// <summary>
    /// Класс MonteCarlo статистика - расширенная статистика для гистограмм
    /// </summary>
    public class MonteCarloStatistics
    {
        #region *** Variables ***
        /// <summary>
        /// Percent key mapped to the metric value at that percentile; filled only by
        /// CalcStatisticPoints and empty after the drawdown constructor.
        /// </summary>
        private Dictionary<uint, double> m_statistics_points = new Dictionary<uint, double>();
        #endregion
        #region *** ctor ***

        public MonteCarloStatistics(CurvesStorage storage)
        {
            defaults();
            calculateABCD(storage);
        }
        public MonteCarloStatistics(StatisticsType attr, ref CurvesStorage storage)
        {
            defaults();
            calculateAABB(attr, ref storage);
        }
        #endregion
        #region *** Public interface ***
        //ABCD
        public double MaxEquityDrawdown { get; private set; } // максимальная динамическая просадка
        public double MinEquityDrawdown { get; private set; }
        public double AvgEquityDrawdown { get; private set; } // средняя  динамическая просадка
        // AABB
        /// <summary>
        /// Вернуть точки вычисленной статистики
        /// </summary>
        /// <returns></returns>
        public Dictionary<uint,double> GetPoints()
        {
            // Returns the instance's own dictionary, so changes made by a caller alter this
            // object's points.
            return m_statistics_points;
        }
        #endregion
        #region *** Implementation ***
        /// <summary>
        /// Max starts at 0 and takes smaller values while Min starts at double.MinValue and takes
        /// larger ones, so drawdowns are treated as non-positive: with an empty storage Min stays
        /// double.MinValue and Max and Avg stay 0.
        /// </summary>
        private void defaults()
        {
            MaxEquityDrawdown = AvgEquityDrawdown = 0;
            MinEquityDrawdown = double.MinValue;
        }
        private void calculateABCD(CurvesStorage storage)
        {
            double sum_equites_drawdown = 0;
            double val;
            foreach(var curve in storage)
            {
                val = curve.MaxDrawdown;
                sum_equites_drawdown += val;
                // For drawdowns -50, -20 and -80 the result is Max -80, Min -20 and Avg -50.
                if (val < MaxEquityDrawdown)
                    MaxEquityDrawdown = val;
                if (val > MinEquityDrawdown)
                    MinEquityDrawdown = val;
            }
            AvgEquityDrawdown = storage.Count > 0 ?
                sum_equites_drawdown / storage.Count :
                0;
        }
        /// <summary>
        /// An attribute that matches no case adds nothing, which leaves the list and the points
        /// empty.
        /// </summary>
        private void calculateAABB(StatisticsType attr, ref CurvesStorage storage)
        {
            List<double> all_items = new List<double>();
            foreach(var curve in storage)
            {
                switch(attr)
                {
                    case StatisticsType.eByProfit:
                        all_items.Add(curve.TotalNetProfit);
                        break;
                    case StatisticsType.eByAvgProfit:
                        all_items.Add(curve.AverageTradeProfit);
                        break;
                    case StatisticsType.eByMaxDrawdown:
                        all_items.Add(curve.MaxDrawdown);
                        break;
                    case StatisticsType.eByMaxSeqWins:
                        all_items.Add(curve.MaxSequentialWins);
                        break;
                    case StatisticsType.eByMaxSeqLosses:
                        all_items.Add(curve.MaxSequentialLosses);
                        break;
                    case StatisticsType.eByGrossProfit:
                        all_items.Add(curve.GrossProfit);
                        break;
                    case StatisticsType.eByGrossLoss:
                        all_items.Add(curve.GrossLoss);
                        break;
                    case StatisticsType.eByProfitFactor:
                        {
                            all_items.Add(curve.ProfitFactor);
                        }
                        break;
                    default:
                        break;
                }
            }
            // The ascending sort makes higher percent keys map to larger values.
            all_items.Sort();
            CalcStatisticPoints(all_items);
        }
        private void CalcStatisticPoints(List<double> sorted_list)
        {
            m_statistics_points.Clear();
            int all = sorted_list.Count;
            if (all == 0)
                return;
            uint cur_percent = 1; // 1%
            int item_ind = 1; // item_ind сами значения, а не индекс
            // The division is done in int arithmetic, so the percentage is truncated before it
            // becomes a float.
            float fLItemPercent = 100 * item_ind / all;
            // не получится просто умножить параметр на процент, т.к. будет размножение одного значения на несколько процентов
            // т.е. просто (double)cur_percent * (double)all
            // Необходимо вычислить процент для текущего итема + узнать разницу с процентом следующего итема
            while ((float)cur_percent < fLItemPercent) // пока меньше первого процента
                cur_percent++;
            // Trace with 4 values a<b<c<d: cur_percent jumps to 25; a gives 25/50 and is stored at
            // 25, b at 50, c at 75, and the last item d goes to 100.
            foreach (var item in sorted_list)
            {
                double cur_val = (double)item;
                if (item_ind == all)
                {
                    // Earlier items never take key 100, because fTmp cannot exceed 100 for an item
                    // that is not last, so this Add never meets a duplicate key.
                    m_statistics_points.Add(100, cur_val); // последний - самый большой итем
                }
                else
                {
                    fLItemPercent = 100 * item_ind / all; // в этой формуле, ОБЯЗАТЕЛЬНО использовать по числу 100 в каждой из float дробей
                    // иначе примерное получается 49/480*100=1
                    float fTmp = 100 * (item_ind + 1) / all;
                    // An item is stored only when cur_percent lies between its own truncated
                    // percentage and the next one; with 200 items the first two are skipped and
                    // the third is stored at key 1.
                    if ((fLItemPercent <= (float)cur_percent) && (fTmp > (float)cur_percent))
                    {
                        m_statistics_points.Add(cur_percent, cur_val);
                        cur_percent++;
                    }
                    while ((float)cur_percent < fTmp)
                    {
                        cur_percent++;
                    }
                }
                item_ind++;
            }// foreach       
        }
        #endregion
    }// MonteCarloStatistics
}
