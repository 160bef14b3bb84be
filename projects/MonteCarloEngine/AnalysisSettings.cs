namespace MonteCarloEngine
{
    /// <summary>Settings of one Monte Carlo run.</summary>
    public class AnalysisSettings
    {
        public AnalysisSettings(int numberOfSimulations, double numberOfTrades)
        {
            NumberOfSimulations = numberOfSimulations;
            NumberOfTrades = numberOfTrades;
        }

        /// <summary>How many curves are simulated.</summary>
        public int NumberOfSimulations { get; set; }

        /// <summary>Part of the base curve's trades (0..1) each simulated curve takes.</summary>
        public double NumberOfTrades { get; set; }
    }
}
