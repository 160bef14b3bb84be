/*
 * Registers the Concords broker with a trading center. It adds a connection creator under a
 * display name, and it registers two restorers that rebuild saved Fut and Rf orders, each keyed by
 * its order type's persistent name.
 */
using Fenvivia;

namespace Almedor.PELRATOR.Broker.Concords
{
	public class BrokerCreater : IBrokerCreater
	{
		/// <summary>
		/// Shared with ConcordsConnectionCreater.Initialize, so both market loads use the same
		/// support value.
		/// </summary>
		public static readonly Almedor.PELRATOR.TW.MarketSupport MarketSupport = Almedor.PELRATOR.TW.MarketSupport.Concords;
		
		public void LoadMarketConfig()
		{
			// Passes no trading center, unlike the connection creator's load.
			Almedor.PELRATOR.TW.MarketLoader.Initialize(null, MarketSupport);
		}
		
		public void Initialize(BrokerConnectionsTradingCenter tradingCenter)
		{
			InitializeConcords(tradingCenter);
		}
		
		public static void InitializeConcords(BrokerConnectionsTradingCenter tradingCenter)
		{
			tradingCenter.AddBrokerConnectionCreater(
				"康和期貨", new FENBEREL.Concord.ConcordsConnectionCreater());

			// The key must match the name the order type saves under, or its saved orders cannot
			// be rebuilt.
			BrokerOrder.AddRestorer(FENBEREL.Concord.ConcordsOrderFut.PersistentName, new BrokerOrderRestoreHandler(Fut_OnBrokerOrderRestore));
			BrokerOrder.AddRestorer(FENBEREL.Concord.ConcordsOrderRf.PersistentName, new BrokerOrderRestoreHandler(Rf_OnBrokerOrderRestore));
		}
		
		static BrokerOrder Fut_OnBrokerOrderRestore(IBrokerOrderOwner owner, AccRec accRec, BrokerSymbol bsymb, PersistentSplitter ps)
		{
			return new FENBEREL.Concord.ConcordsOrderFut(owner, accRec, bsymb, ps);
		}
		
		static BrokerOrder Rf_OnBrokerOrderRestore(IBrokerOrderOwner owner, AccRec accRec, BrokerSymbol bsymb, PersistentSplitter ps)
		{
			return new FENBEREL.Concord.ConcordsOrderRf(owner, accRec, bsymb, ps);
		}
	}

}
