/*
 * Holds two value types for passing symbol and order data to the ATCenterProxy interop layer.
 * MCSymbolInfo pairs an interop symbol record with a data-feed string. OrderParams keeps order
 * fields in plain form and converts them into an interop order on demand.
 */
using System;

namespace PowerLanguage.TradeManager
{
	/// <summary>
	/// Структура информации о символе (bar-data-loader-specific)
	/// </summary>
	public struct MCSymbolInfo
	{
		public ATCenterProxy.interop.MTPA_MCSymbolInfo2 symbol;
		public string data_feed;

		/// <summary>
		/// Stores both arguments as given; dataFeed is not checked for null.
		/// </summary>
		public MCSymbolInfo(ATCenterProxy.interop.MTPA_MCSymbolInfo2 symbol, string dataFeed)
		{
			this.symbol = symbol;
			this.data_feed = dataFeed;
		}
	}

	/// <summary>
	/// Object describing parameters of Order
	/// <remarks>Use this object as copying order reference</remarks>
	/// </summary>
	public struct OrderParams
	{
		public ATCenterProxy.interop.MTPA_OrdrActn action;
		public ATCenterProxy.interop.MTPA_OrdrCtgry category;
		public int contracts;
		public double stop_price;
		public double limit_price;
		public ATCenterProxy.interop.MTPA_OrdrTimeInForce tif;
		public DateTime gtd;

		/// <summary>
		/// Each read builds a new MTPA_SOrder3, mapping contracts to Quantity, gtd to TIFGTDDate
		/// and tif to TIFType.
		/// </summary>
		public ATCenterProxy.interop.MTPA_SOrder3 AsMTPA
		{
			get
			{
				return new ATCenterProxy.interop.MTPA_SOrder3()
				{
					Action = action,
					Category = category,
					LimitPrice = limit_price,
					StopPrice = stop_price,
					Quantity = contracts,
					TIFGTDDate = gtd,
					TIFType = tif
				};
			}
		}
	}
}
