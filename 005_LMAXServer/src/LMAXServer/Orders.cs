/*
 * Keeps the order collection in step with the trading session. Orders placed through Add are held
 * both in the collection and in m_placed_orders under their instruction ID. When the session later
 * reports a change or execution for that instruction, the local entry is dropped without an event
 * and the session's version is added. Session handlers are attached on Login and detached on
 * Logout or on dropping from Login to Connecting, but only Logout clears the collection.
 */
using System;
using System.Collections.Generic;
using LMAX.Common;
using static LMAX.Common.Utils;

namespace LMAX.Server
{
    sealed class Orders : BaseCollectionItems<Order>, IOrders
    {
        readonly private ICore                        m_ctx;
        /// <summary>
        /// Locally placed orders awaiting a session report, keyed by instruction ID and guarded by
        /// locking the dictionary itself.
        /// </summary>
        readonly private Dictionary<string,  Order>   m_placed_orders = new Dictionary<string,  Order>();

        public Orders( ICore _ctx ) : base( _ctx, true )     
        {
            m_ctx = _ctx; 

            m_ctx.ConnectionStateChanged += _ConnectionStateChanged;
        }

        void
        _ConnectionStateChanged( ConnectionState _old_state, ConnectionState _new_state )
        {
            switch( _new_state )
            {
            case ConnectionState.Login:
                m_ctx.Session.OrderChanged          += _OrderChanged;
                m_ctx.Session.OrderExecuted         += _OrderExecuted;
                m_ctx.Session.InstructionRejected   += _InstructionRejected; 
                break;

            case ConnectionState.Logout:
                m_ctx.Session.OrderChanged          -= _OrderChanged;
                m_ctx.Session.OrderExecuted         -= _OrderExecuted;
                m_ctx.Session.InstructionRejected   -= _InstructionRejected; 

                _removed_all();
                break;

            case ConnectionState.Connecting:
                // Handlers are detached only when the previous state was Login, the one state that
                // attached them; orders stay in the collection, unlike on Logout.
                if( _old_state == ConnectionState.Login )
                {
                    m_ctx.Session.OrderChanged          -= _OrderChanged;
                    m_ctx.Session.OrderExecuted         -= _OrderExecuted;
                    m_ctx.Session.InstructionRejected   -= _InstructionRejected; 
                }
                break;
            }
        }

        void
        _InstructionRejected( 
            Com.Lmax.Api.Reject.InstructionRejectedEvent _ev
        )
        {
            if( ! OnRejected( _ev.InstructionId, _ev.InstrumentId, _ev.Reason ) )
            {
                // Rejections for instructions this collection does not hold are logged, except for
                // these two reasons, which are dropped silently.
                if( _ev.Reason == "UNKNOWN_ORDER" ) { return; }
                if( _ev.Reason == "NO_QUANTITY_TO_CANCEL" ) { return; }

                System.Diagnostics.Trace.TraceError( _ev.ToString() );
            }
        }

        bool
        FindOrderByIntID( string id, long instrumentId, out Order _item )
        {
            return TryGetByID( order => ( order.InstructionId == id && order.InstrumentId == instrumentId ), out _item );
        }

        void
        erase_placed_order( Order _order )
        {
            Order ord = null;

            // If nothing was placed locally under this instruction ID, ord stays null and nothing
            // is removed.
            lock( m_placed_orders )
            {
                if( m_placed_orders.TryGetValue( _order.InstructionId, out ord ) )
                {
                    m_placed_orders.Remove( _order.InstructionId );
                }
            }

            // The entry is removed without an event, so listeners see only the addition of the
            // session's copy that follows.
            if( null != ord && FindOrderByIntID( ord.InstructionId, ord.InstrumentId, out _order ) )
            {
                _removed_no_fire( _order );
            }
        }

        void
        _OrderExecuted( Com.Lmax.Api.Order.Execution execution )
        {
            var ord = new Order( execution );

            erase_placed_order( ord );

            _added( ord);

            // A fill that completes the order still goes through _added first, so listeners get an
            // addition immediately followed by a removal.
            if( execution.Order.IsFinalState() ) { _removed( ord ); }
        }

        void
        _OrderChanged( Com.Lmax.Api.Order.Order order )
        {
            try
            {
                var ord = new Order( order );

                erase_placed_order( ord );

                if( ! ord.IsFinalState ) { _added( ord ); }
            }
            catch( Exception ex )
            {
                System.Diagnostics.Trace.TraceError( ex.ToString() );
            }

        }

        protected override Order
        _update( Order entity ) 
        { 
            return m_entities[ entity.ID ].Merge( entity );
        }

        override public void Dispose()
        {
            if( disposed ) { return; }
            disposed = true;
            
            m_ctx.ConnectionStateChanged -= _ConnectionStateChanged;
            
            base.Dispose();
        }

        #region Methods

        public void Add( 
            OrderPlaceParams    _params, 
            string              _order_id
        )
        {
            var ord = new Order( _params, _order_id );

            lock( m_placed_orders )
            {
                // Dictionary.Add throws ArgumentException if an order with the same instruction ID
                // is still pending.
                m_placed_orders.Add( ord.InstructionId, ord );
            }

            _added( ord );
        }

        private bool
        OnRejected(  
            string  InstructionId,  
            long    InstrumentId, 
            string  _reason 
        )
        {
            Order ord;

            if( FindOrderByIntID( InstructionId, InstrumentId, out ord ) )
            {
                lock( m_placed_orders )
                {
                    m_placed_orders.Remove( InstructionId );
                }

                // The pending entry is dropped first, so a later session update for this
                // instruction finds nothing to erase; the order then fires a change followed by a
                // removal.
                ord.OnReject( _reason );

                _changed( ord );
                _removed( ord );
                return true;
            }

            return false;
        }


        public void Remove( 
            OrderPlaceParams    _params,  
            string              _order_id,
            string              _reason
        )
        {
            // A removal is handled exactly like a rejection with the given reason; the result is
            // ignored, so removing an unknown order does nothing.
            OnRejected( _order_id, _params.InstrumentID, _reason );
        }


        #endregion Methods
    }
}
