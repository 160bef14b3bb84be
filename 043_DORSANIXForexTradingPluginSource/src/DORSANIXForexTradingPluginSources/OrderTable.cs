/*
 * Tracks the plugin's active orders by integer MC id, each tied to a broker order id, plus a
 * short-lived set of broker ids for recently finalized orders. Broker state updates come in
 * through OnAOState. It ignores ids finalized within the last 30 seconds, adds an entry for an
 * unknown broker id, and otherwise lets the stored order choose the action. FinalizeOrder moves an
 * order from the active table into the finalized set. Both collections are guarded by locking the
 * active-order dictionary.
 */
using System;
using System.Collections.Generic;
using ATPluginInterfaceInterop;
using LMAX.TradingPlugin;

namespace DORSANIX.TradingPlugin
{
    class OrderTable
    {
        readonly TradingPlugin m_master;

        readonly Dictionary<int, SActiveOrder> m_active_orders = new Dictionary<int, SActiveOrder>();
        /// <summary>
        /// Maps a finalized broker order id to the time it was finalized.
        /// </summary>
        readonly Dictionary<string, DateTime> m_finalized_orders = new Dictionary<string, DateTime>();
        /// <summary>
        /// Thirty seconds: how long a finalized broker id keeps later state updates from
        /// re-creating its order.
        /// </summary>
        TimeSpan finalize_interval = new TimeSpan(0, 0, 30);

        public OrderTable(TradingPlugin m_master)
        {
            this.m_master = m_master;
        }

        public void OnNewActiveOrder(int mc_id, string brok_id, SActiveOrder _ao)
        {
            lock (m_active_orders)
            {
                // SActiveOrder is a reference type, since ActiveOrder can return null, so these
                // fields are also set on the object the caller passed in.
                SActiveOrder ao = _ao;
                ao.MC_ID = mc_id;
                ao.BrokerID = brok_id;
                // The indexer replaces any entry already stored under the same mc_id.
                m_active_orders[mc_id] = ao;
            }
        }
        public SActiveOrder ActiveOrder(int mc_id)
        {
            lock (m_active_orders)
            {
                SActiveOrder ao;
                if(m_active_orders.TryGetValue(mc_id, out ao))
                    return ao;
            }
            return null;
        }
        public int OnNewActiveOrder(string brok_id, SActiveOrder _ao)
        {
            lock (m_active_orders)
            {
                SActiveOrder ao = _ao;
                ao.MC_ID = OrderUtils.Get_NextMC_ID();
                ao.BrokerID = brok_id;
                m_active_orders[ao.MC_ID] = ao;
                return ao.MC_ID;
            }
        }

        /// <summary>
        /// Scans every entry for the broker id; when none matches, it returns a fresh id without
        /// storing anything under it.
        /// </summary>
        public int GetMCID(string id)
        {
            lock (m_active_orders)
            {
                foreach(KeyValuePair<int, SActiveOrder> x in m_active_orders)
                    if(x.Value.BrokerID == id)
                        return x.Value.MC_ID;
                return OrderUtils.Get_NextMC_ID();
            }
        }

        public SActiveOrder.eModeAction ModifyOrder(SActiveOrder _ao, MTPA_ModifiableOrderFields fFields)
        {
            SActiveOrder.eModeAction res = SActiveOrder.eModeAction.eOMNone;
            
            lock (m_active_orders)
            {
                SActiveOrder ao;
                // An order not in the table is left alone and the result stays eOMNone.
                if (m_active_orders.TryGetValue(_ao.MC_ID, out ao))
                {
                    res = ao.ModifyOrder(_ao, fFields);
                    m_active_orders[ao.MC_ID] = ao;
                }

                return res;
            }
        }
        public bool IsFinalizedOrder(string BrokerID)
        {
            // Takes no lock of its own and relies on the caller's, as OnAOState provides. An entry
            // stored 31 seconds ago is dropped from the set, yet it still matches on this call
            // because matching runs over the copy.
            DateTime dt_to = DateTime.Now - finalize_interval;
            Dictionary<string, DateTime> tmp_finalized_orders = new Dictionary<string, DateTime>(m_finalized_orders);
            m_finalized_orders.Clear();			// as finalized list is littel clear all every iteration
			bool res = false;
			
            foreach (KeyValuePair<string, DateTime> p in tmp_finalized_orders)
            {
                if(p.Value > dt_to)
                    m_finalized_orders.Add(p.Key, p.Value);

                if (p.Key == BrokerID)// if order currently here than it's it's finalization
                    res = true;
            }
            return res;
        }

        public int OnAOState(LMAX.Common.Order _order, out SActiveOrder.eModeAction action)
        {
            lock (m_active_orders)
            {
				int mc_key = -1;				
                if (IsFinalizedOrder(_order.OrderId))// if order currently here than it's it's finalization
                {
					action = SActiveOrder.eModeAction.eOASkip;
                    return mc_key;
                }
                
				foreach (KeyValuePair<int, SActiveOrder> x in m_active_orders)
				{
					if (x.Value.BrokerID == _order.OrderId) 
					{
						mc_key = x.Key;
						break;
					}
				}						

                // An unknown broker id becomes a new entry built from the broker's order data.
                if (mc_key < 0)
                {
                    // if new order place it with pleasure
                    mc_key = OrderUtils.Get_NextMC_ID();
                    m_active_orders[mc_key] = new SActiveOrder(mc_key, _order, m_master);
                    action = SActiveOrder.eModeAction.eOMNone;
                }
                else
                {
                    SActiveOrder ao = m_active_orders[mc_key];
                    action = ao.OnOrderState(_order);
                    m_active_orders[mc_key] = ao;
                }
                return mc_key;
            }
        }

        public bool FinalizeOrder(int mc_id)
        {
            lock (m_active_orders)
            {
                // The indexer throws if mc_id is not tracked, and Add throws if this broker id is
                // already in the finalized set.
                SActiveOrder ao = m_active_orders[mc_id];
                m_finalized_orders.Add(ao.BrokerID, DateTime.Now);
                return m_active_orders.Remove(mc_id);
            }
        }

		public bool is_modified_mc_order(int id)
		{
			// Throws if no active order has this id.
			lock (m_active_orders)
				return m_active_orders[id].is_modified;
		}
		
		public void ReplaceAO(int id, SActiveOrder _ao)
		{
			lock (m_active_orders)
			{
				SActiveOrder ao = _ao;
                // The replacement is always stored as working, whatever state it arrived with.
                ao.State = MTPA_OrdrsStatus.MTPAORSTATUS_WORKING;
				m_active_orders[id] = ao;
			}
		}
		
        public void AddFinalizedBroker(string id)
        {
            lock (m_active_orders)
                m_finalized_orders.Add(id, DateTime.Now);
        }
    }
}
