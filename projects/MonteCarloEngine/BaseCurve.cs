using System.Collections.Generic;

namespace MonteCarloEngine
{
    /// <summary>A strategy's closed-trade profits/losses, in order, and its initial capital.</summary>
    public class BaseCurve
    {
        protected List<double> m_trades;

        public BaseCurve(double[] trades, double initialCapital)
        {
            m_trades = new List<double>(trades);
            InitialCapital = initialCapital;
        }

        public double InitialCapital { get; private set; }
    }
}
