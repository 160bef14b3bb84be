/*
 * Builds ConcordsConnection objects for the trading center and merges fill messages. UnMapDeal
 * keeps the first message and adds the quantity (field "32") of each later message with an unseen
 * deal number (field "17"). It writes the running total back into that first message.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Fenvivia;
using FutCenter.FutAPI;

namespace FENBEREL.Concord
{
	class ConcordsConnectionCreater: IBrokerConnectionCreater
	{
		public void Initialize(BaseTradingCenter tradingCenter)
		{
			Almedor.PELRATOR.TW.MarketLoader.Initialize(tradingCenter, Almedor.PELRATOR.Broker.Concords.BrokerCreater.MarketSupport);
		}
		public BrokerConnection CreateBrokerConnection(BrokerConnectionParam param, BaseTradingCenter tradingCenter)
		{
			return new ConcordsConnection(param, tradingCenter);
		}
		
	}

	class UnMapDeal
	{
		public MessageBuilder MSB;
		public int dealqty;
		public List<string> dealNum = new List<string>();
		public UnMapDeal(MessageBuilder msb)
		{
			MSB = msb;
			dealNum.Add(msb["17"]);
			// A quantity that does not parse counts as 0.
			int.TryParse(msb["32"], out dealqty);
		}
		public void adddeal(MessageBuilder msb)
		{
			// Example: a first fill of 3, then deal B of 2, sets field "32" to "5". A repeat of B
			// is ignored.
			if (!dealNum.Contains(msb["17"]))
			{
				int tmpqty = 0;
				dealNum.Add(msb["17"]);
				int.TryParse(msb["32"], out tmpqty);
				dealqty += tmpqty;
				MSB["32"] = dealqty.ToString();
			}
		}
	}
}
