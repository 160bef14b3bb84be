/*
 * Callback from a bars-back offset to a value, the type taken by PortfolioEntriesPriority.
 */
namespace PowerLanguage {
	public delegate T GetLambda<T>(int barsBack);
}
