/*
 * Registers order factories for one futures market and three other markets and exposes them
 * through the static Creaters instance. Each factory builds a ConcordsOrderFut or ConcordsOrderRf
 * only when its SymbolMarket accepts the account's market, and reports the outcome through the out
 * result. For roll-overs it maps the method to a constructor that gets either a delivery month or
 * a negated quantity.
 */
using System;
using System.Runtime.InteropServices;
using Fenvivia;
using TW = Almedor.PELRATOR.TW;

namespace FENBEREL.Concord
{
	[ComVisible(false)]
	class ConcordsOrderCreaters : BrokerOrderCreaters
	{
		public ConcordsOrderCreaters()
		{
			base.AddOrderCreater(new OrderCreater_TwFut());
			base.AddOrderCreater(new OrderCreater_RfBase(TW.MarketLoader.FrFutHSymbolMarket));
			base.AddOrderCreater(new OrderCreater_RfBase(TW.MarketLoader.FrFutLSymbolMarket));
			base.AddOrderCreater(new OrderCreater_RfBase(TW.MarketLoader.FrFutMSymbolMarket));
		}

		class OrderCreater_TwFut : BrokerOrderCreater
		{
			public OrderCreater_TwFut()
				: base(TW.MarketLoader.TwFutSymbolMarket)
			{
			}
			#region ComOrderCreater_fromBrokerOrderCreater 成員

			
			/// <summary>
			/// Returns null with InvalidAccMarket when the symbol market does not list the
			/// account's market; otherwise it returns a new futures order with Okay.
			/// </summary>
			public override BrokerOrder CreateBrokerOrder(IBrokerOrderOwner owner, AccRec accRec, BrokerSymbol bsymb, OrderPType ptype, double pri, int qty, OrderEType etype, out CreateBrokerOrderResult result)
			{
				if (SymbolMarket.HasAccMarket(accRec.AccMarket))
				{
					result = CreateBrokerOrderResult.Okay;
					return new ConcordsOrderFut(owner, accRec, bsymb, ptype, pri, qty, etype);
				}

				result = CreateBrokerOrderResult.InvalidAccMarket;
				return null;
			}
			/// <summary>
			/// Abandon and any unlisted method give no order. MoveByMarket passes 0 as the
			/// delivery, so the order stays on the first leg alone. MoveToNew passes the new
			/// YYYYMM, which the constructor joins to the first leg as a second leg. Both
			/// MoveByCust cases use the overload taking etype, with the quantity negated: an
			/// inventory of 2 becomes -2.
			/// </summary>
			public override BrokerOrder CreateRollOverOrder(IBrokerOrderOwner owner, AccRec accRec, BrokerSymbol bsymb, int newDeliveryYYYYMM, int qtyInventory, InventoryRollOverMethod method, OrderEType etype)
			{
				switch (method)
				{
					default:
					case InventoryRollOverMethod.Abandon://放棄
						return null;
					case InventoryRollOverMethod.MoveByMarket:
						return new ConcordsOrderFut(owner, accRec, bsymb, 0, qtyInventory);
					case InventoryRollOverMethod.MoveToNew:
						return new ConcordsOrderFut(owner, accRec, bsymb, newDeliveryYYYYMM, qtyInventory);
					case InventoryRollOverMethod.MoveByCust://對做到新月份
						return new ConcordsOrderFut(owner, accRec, bsymb, 0, -qtyInventory, etype);
					case InventoryRollOverMethod.MoveByCustDeal://真的對做到新月份
						return new ConcordsOrderFut(owner, accRec, bsymb, 0, -qtyInventory, etype);
				}
			}

			#endregion
		}
		class OrderCreater_RfBase : BrokerOrderCreater
		{
			public OrderCreater_RfBase(SymbolMarket market)
				: base(market)
			{
			}
			#region ComOrderCreater_fromBrokerOrderCreater 成員

			
			public override BrokerOrder CreateBrokerOrder(IBrokerOrderOwner owner, AccRec accRec, BrokerSymbol bsymb, OrderPType ptype, double pri, int qty, OrderEType etype, out CreateBrokerOrderResult result)
			{
				// Two-leg symbols are refused before the market check, so such a request reports
				// NotSupportComplexSymbol even when the account's market is also invalid.
				if (bsymb.HasLeg2)
				{
					result = CreateBrokerOrderResult.NotSupportComplexSymbol;
					return null;
				}

				if (SymbolMarket.HasAccMarket(accRec.AccMarket))
				{
					result = CreateBrokerOrderResult.Okay;
					// The market's Flags are passed to the order along with the price, quantity
					// and types.
					return new ConcordsOrderRf(owner, accRec, bsymb, ptype, pri, qty, etype, SymbolMarket.Flags);
				}

				result = CreateBrokerOrderResult.InvalidAccMarket;
				return null;
			}
			/// <summary>
			/// Uses the same method-to-constructor mapping as the futures factory but builds
			/// ConcordsOrderRf, so Abandon and unlisted methods again return null.
			/// </summary>
			public override BrokerOrder CreateRollOverOrder(IBrokerOrderOwner owner, AccRec accRec, BrokerSymbol bsymb, int newDeliveryYYYYMM, int qtyInventory, InventoryRollOverMethod method, OrderEType etype)
			{
				switch (method)
				{
					default:
					case InventoryRollOverMethod.Abandon://放棄
						return null;
					case InventoryRollOverMethod.MoveByMarket:
						return new ConcordsOrderRf(owner, accRec, bsymb, 0, qtyInventory);
					case InventoryRollOverMethod.MoveToNew:
						return new ConcordsOrderRf(owner, accRec, bsymb, newDeliveryYYYYMM, qtyInventory);
					case InventoryRollOverMethod.MoveByCust://對做到新月份
						return new ConcordsOrderRf(owner, accRec, bsymb, 0, -qtyInventory, etype);
					case InventoryRollOverMethod.MoveByCustDeal://真的對做到新月份
						return new ConcordsOrderRf(owner, accRec, bsymb, 0, -qtyInventory, etype);
				}
			}

			#endregion
		}
		/// <summary>
		/// Built once when the class is initialized; its constructor registers all four factories.
		/// </summary>
		public static readonly BrokerOrderCreaters Creaters = new ConcordsOrderCreaters();
	}
}
