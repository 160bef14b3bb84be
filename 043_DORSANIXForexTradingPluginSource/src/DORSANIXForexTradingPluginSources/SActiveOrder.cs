/*
 * Tracks one broker order and carries out a modification as cancel-then-replace. ModifyOrder
 * writes the new price or quantity into m_order3 and asks the caller to cancel. Each later broker
 * update goes through OnOrderState and is routed by m_omode. The returned eModeAction tells the
 * caller whether to cancel or place m_order3. m_order3old keeps the fields from before the change,
 * so a rejected replacement can be placed again with them. Filled quantity, average price and the
 * broker ids are refreshed on every update.
 */
using System;
using LMAX.Common;
using LMAX.TradingPlugin;
using ATPluginInterfaceInterop;

namespace DORSANIX.TradingPlugin
{
    public class SActiveOrder
    {
        /// <summary>
        /// m_order3 holds the fields to send on the next placement; m_order3old is the snapshot
        /// taken when a modification or market conversion starts.
        /// </summary>
        MTPA_SOrder3 m_order3;
        MTPA_SOrder3 m_order3old;
        MTPA_OrdrsStatus m_state;
        int filled_qty;
        double m_avg_price;
        string m_Broker_Symbol;
        string m_Account;

        /// <summary>
        /// Instruction returned to the caller after a state change: place m_order3, cancel the live
        /// order, or do nothing.
        /// </summary>
        public enum eModeAction { eOMNone, eOMPlace, eOMCancel, eOASkip };
        /// <summary>
        /// Premodified means the cancel was requested; Modified means the replacement was placed;
        /// RestoreOld means the old fields are being placed again after a rejection.
        /// </summary>
        public enum eOrderMode { eOMDefult, eOMPremodified, eOMModified, eOMRestoreOld};
        eOrderMode m_omode;

        int m_mc_id;
        string m_broker_id;
        long m_instrument_id;

		public string BrokerSpecificID { get; private set; }
		
        // Actions
        public bool is_modified
        {
            get
            {
                switch (m_omode)
                {
                    case eOrderMode.eOMPremodified:
                    case eOrderMode.eOMModified:
                    case eOrderMode.eOMRestoreOld:
                        return true;
                    default: return false;
                }
            }
        }

        /// <summary>
        /// Returns eOMNone without change while another modification is in progress, so m_order3old
        /// is never overwritten mid-cycle.
        /// </summary>
        public eModeAction ModifyOrder(SActiveOrder order, MTPA_ModifiableOrderFields fFields)
        {
            if (is_modified) return eModeAction.eOMNone;

            m_omode = eOrderMode.eOMPremodified;
            // Snapshot before copying, so OnModifiedState or RestoreOldOrder can bring back the
            // old price and quantity.
            m_order3old = m_order3;

            if ((fFields & MTPA_ModifiableOrderFields.MOF_PRICE) != 0)
            {
                m_order3.LimitPrice = order.m_order3.LimitPrice;
                m_order3.StopPrice = order.m_order3.StopPrice;
            }

            if ((fFields & MTPA_ModifiableOrderFields.MOF_QTY) != 0)
                m_order3.Quantity = order.m_order3.Quantity;

            // The live order is not changed in place; the caller cancels it and the Canceled
            // update triggers placing the new fields.
            return eModeAction.eOMCancel;
        }

        eModeAction OnPremodifiedState(MTPA_OrdrsStatus state)
        {
            switch (state)
            {
                case MTPA_OrdrsStatus.MTPAORSTATUS_CANCELED:
                    m_state = MTPA_OrdrsStatus.MTPAORSTATUS_NEW;
                    m_omode = eOrderMode.eOMModified;
                    return eModeAction.eOMPlace;
                case MTPA_OrdrsStatus.MTPAORSTATUS_FILLED:
                    {
                        // m_order3.Quantity already holds the requested new quantity, e.g. new 10
                        // with 4 filled places a replacement for 6; 10 filled or more ends the
                        // order as filled.
                        int qty = m_order3.Quantity - Filled;
                        if (qty > 0)
                        {
                            m_state = MTPA_OrdrsStatus.MTPAORSTATUS_NEW;
                            m_omode = eOrderMode.eOMModified;
                            m_order3.Quantity = qty;
                            return eModeAction.eOMPlace;
                        }
                        else
                        {
                            m_state = state;
                            m_omode = eOrderMode.eOMDefult;
                        }
                    }
                    break;
                // A rejected cancel leaves the original order live, so the old fields come back
                // and the state returns to Working.
                case MTPA_OrdrsStatus.MTPAORSTATUS_REJECTED:
                    RestoreOldOrder();
                    return eModeAction.eOMNone;
            }

            return eModeAction.eOMNone;
        }

        public void RestoreOldOrder()
        {
            m_omode = eOrderMode.eOMDefult;
            m_state = MTPA_OrdrsStatus.MTPAORSTATUS_WORKING;
            m_order3 = m_order3old;
        }

        /// <summary>
        /// Handles updates for the replacement order and for an order being placed again with its
        /// old fields.
        /// </summary>
        eModeAction OnModifiedState(MTPA_OrdrsStatus state)
        {
            switch (state)
            {
                case MTPA_OrdrsStatus.MTPAORSTATUS_REJECTED:
                    // The first rejection places the old fields again in RestoreOld mode; a second
                    // rejection in that mode gives up and marks the order rejected.
                    m_order3 = m_order3old;
                    if (m_omode == eOrderMode.eOMRestoreOld)
                    {
                        m_state = MTPA_OrdrsStatus.MTPAORSTATUS_REJECTED;
                        m_omode = eOrderMode.eOMDefult;
                        return eModeAction.eOMNone;
                    }
                    m_state = MTPA_OrdrsStatus.MTPAORSTATUS_NEW;
                    m_omode = eOrderMode.eOMRestoreOld;
                    return eModeAction.eOMPlace;
                // A partial fill keeps the modification mode until a final or other state arrives.
                case MTPA_OrdrsStatus.MTPAORSTATUS_PARTIALLY_FILLED:
                    break;
                default:
                    m_omode = eOrderMode.eOMDefult;
                    m_state = state;
                    break;
            }

            return eModeAction.eOMNone;
        }

        eModeAction OnDefaultState(MTPA_OrdrsStatus state)
        {
            m_state = state;
            return eModeAction.eOMNone;
        }

        /// <summary>
        /// The fill and id fields are updated before routing, so the premodified handler reads the
        /// latest Filled.
        /// </summary>
        public eModeAction OnOrderState(LMAX.Common.Order order)
        {
            // update filled
            filled_qty = (int)order.FilledQuantity;
            avg_price = order.FilledPriceD;

            m_broker_id = order.OrderId;

            BrokerSpecificID = order.BrokerOrderId;

            switch (m_omode)
            {
                case eOrderMode.eOMPremodified: return OnPremodifiedState(order.State);
                case eOrderMode.eOMModified: 
                case eOrderMode.eOMRestoreOld:
                    return OnModifiedState(order.State);
                default:
                    // Only outside a modification are the order fields refreshed from the broker;
                    // during one, m_order3 keeps the requested values.
                    m_order3 = OrderUtils.SOrder3FromOrder(order);
                    return OnDefaultState(order.State);

            }
        }

        public SActiveOrder(int mc_id, LMAX.Common.Order order, TradingPlugin _pl)
        {
            m_mc_id = mc_id;
            m_broker_id = order.OrderId;
            m_omode = eOrderMode.eOMDefult;
            m_order3 = OrderUtils.SOrder3FromOrder(order);
            m_state = order.State;
            filled_qty = (int)order.FilledQuantity;
            avg_price = order.FilledPriceD;

            m_Broker_Symbol = _pl.BrokerSymbol(order.InstrumentId);
            m_Account = order.AccountId.ToString();
            m_instrument_id = order.InstrumentId;
			BrokerSpecificID = order.BrokerOrderId;
        }

        /// <summary>
        /// Builds an order not yet sent: no MC id, empty broker id, and Working state until the
        /// first broker update.
        /// </summary>
        public SActiveOrder(MTPA_SOrder3 order3, string broker_symbol, string account, long instr_id)
        {
            m_mc_id = 0;
            m_broker_id = "";

            m_omode = eOrderMode.eOMDefult;
            m_order3 = OrderUtils.NormalizeOrder3(order3);
            m_state = MTPA_OrdrsStatus.MTPAORSTATUS_WORKING;
            filled_qty = 0;
            avg_price = 0.0;
            m_Broker_Symbol = broker_symbol;
            m_Account = account;
            m_instrument_id = instr_id;
        }

        public MTPA_SOrder3 Order3
        {
            get { return m_order3; }
            set { m_order3 = OrderUtils.NormalizeOrder3(value); }
        }
        public OrderPlaceParams OrderPlaceParams
        {
            get
            {
                // Throws FormatException if the account string is not a number.
                return OrderUtils.ParamsFromOrder(Int64.Parse(m_Account), m_instrument_id, this.m_order3);
            }
        }

        /// <summary>
        /// Entering Modified mode with a snapshot means a rejected market order leads to the old
        /// order being placed again.
        /// </summary>
        public void Convert2Market()
        {
                m_order3old = m_order3;
                m_order3.Category = MTPA_OrdrCtgry.MTPAORCAT_FIRST_MARKET;
                m_omode = eOrderMode.eOMModified;
        }

        /// <summary>
        /// Only leaves modification mode; m_order3 keeps any modified fields.
        /// </summary>
        public void  CancelModify()
        {
            m_omode = eOrderMode.eOMDefult;
        }


        /// <summary>
        /// Filled, canceled and rejected are the only states treated as final.
        /// </summary>
        public static bool IsFinalState(MTPA_OrdrsStatus state)
        {
            switch (state)
            {
                case MTPA_OrdrsStatus.MTPAORSTATUS_FILLED:
                case MTPA_OrdrsStatus.MTPAORSTATUS_CANCELED:
                case MTPA_OrdrsStatus.MTPAORSTATUS_REJECTED:
                    return true;
                default: 
                    return false;
            }
        }

        public bool is_final { get { return IsFinalState(m_state); } }

        public bool IsStopOrder()
        {
            return m_order3.Category == MTPA_OrdrCtgry.MTPAORCAT_STOP;
        }

        public bool IsSupportedOrder()
        {
            switch (m_order3.Category)
            {
                case MTPA_OrdrCtgry.MTPAORCAT_FIRST_MARKET:
                case MTPA_OrdrCtgry.MTPAORCAT_STOP:
                case MTPA_OrdrCtgry.MTPAORCAT_SECOND_LIMIT: 
                    return true;
                default: 
                    return false;
            }
        }

        public int MC_ID
        {
            get { return m_mc_id; }
            set { m_mc_id = value; }
        }
        public string BrokerID
        {
            get { return m_broker_id; }
            set { m_broker_id = value; }
        }

        public string Symbol
        {
            get { return m_Broker_Symbol; }
        }

        public long SymbolID
        {
            get { return m_instrument_id; }
        }

        public string Account
        {
            get { return m_Account; }
        }
        public long AccID
        {
            // Parsed on each read; throws if the account text is not numeric.
            get { return Int64.Parse(m_Account); }
        }

        public MTPA_OrdrsStatus State
        {
            get { return m_state; }
            set { m_state = value; }
        }

        public int Filled
        {
            get { return filled_qty; }
        }
        public double FilledPriceD
        {
            get { return avg_price; }
        }

        private double avg_price
        {
            get { return m_avg_price; }
            set 
            { 
                // An update that reports a price within 1E-10 of zero keeps the previous average
                // instead of clearing it.
                if(Math.Abs(value - 0.0) > 1E-10)
                    m_avg_price = value; 
            }
        }
    }
}
