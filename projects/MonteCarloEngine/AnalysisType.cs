namespace MonteCarloEngine
{
    /// <summary>What the window shows; the values are its tab indexes (base curve, shuffled "ABCD", distributed "AABB").</summary>
    public enum AnalysisType
    {
        eBaseCurve = 0,
        eShuffled = 1,
        eDistributed = 2
    }
}
