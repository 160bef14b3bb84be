/*
 * Keeps one reference-counted connection core to the LMAX trading API and keeps it logged in.
 * ServerCoreImplSingleton builds the core on the first AddRef and disposes it on the last Release.
 * The core logs in through LmaxApi and attaches each new API session to one long-lived
 * SessionWrap, so handlers subscribed to the wrapper outlive reconnects. A heartbeat timer and the
 * session's disconnect event both lead to a background retry loop that logs in again with the last
 * LoginParams. Work runs on three ActiveObject queues: session start, caller work sent through
 * Async, and reconnect attempts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Com.Lmax.Api;
using Com.Lmax.Api.Account;
using Com.Lmax.Api.MarketData;
using Com.Lmax.Api.Order;
using Com.Lmax.Api.Position;
using Com.Lmax.Api.Reject;
using LMAX.Common;
using static LMAX.Common.Utils;
using IxteTo.ActiveObject;

namespace LMAX.Server
{
	#region ServerCoreImplSingleton
	/// <summary>
	/// Holds the single ServerCoreImpl and counts its users, so the core exists only while at least
	/// one AddRef has no matching Release.
	/// </summary>
	internal sealed class ServerCoreImplSingleton
	{
		private static readonly ServerCoreImplSingleton s_this = new ServerCoreImplSingleton();

		private ServerCoreImpl m_impl;
		private volatile int m_counter;

		public static ServerCoreImplSingleton Instance { get { return s_this; } }

		public ServerCoreImpl Impl { get { return m_impl; } }

		/// <summary>
		/// Must be set before the first AddRef, because Create passes it to the ServerCoreImpl
		/// constructor.
		/// </summary>
		public LoginParams Params { get; set; }

		public void AddRef()
		{
			lock (this)
			{
				// Post-increment compares the old value, so only the call that moves the count
				// from 0 to 1 builds the core; for example, two AddRef calls leave the count at 2
				// and build one core.
				if (0 == m_counter++)
					Create();
			}
		}

		private void Create()
		{
			try
			{
				m_impl = new ServerCoreImpl(Params);
			}
			catch (Exception e)
			{
				// Raises an assertion with the exception text before rethrowing, so the failure
				// shows even if the caller swallows the exception.
				Trace.Assert(false, e.ToString());
				throw;
			}
		}

		public bool Release()
		{
			lock (this)
			{
				// The count must be positive here; a Release with no matching AddRef throws
				// instead of letting the count go negative.
				if (0 >= m_counter)
					throw new InvalidOperationException("excess Release method call");

				// Only the Release that drops the count to 0 disposes the core and returns true;
				// with the count at 2, the first Release returns false and the second disposes.
				if (0 == --m_counter)
				{
					Terminate();
					return true;
				}
				return false;
			}
		}

		private void Terminate()
		{
			// Release can only reach this after a successful AddRef, but the null check still
			// guards a Create that threw.
			if (!ReferenceEquals(null, m_impl))
				m_impl.Dispose();

			m_impl = null;
		}

		/// <summary>
		/// Owns the login state, the heartbeat watchdog, reconnection, and the Symbology and
		/// Trading objects, which both receive this core in the constructor.
		/// </summary>
		internal sealed class ServerCoreImpl : MarshalByRefObjectInfiniteLifeTime, IConnector, ILMAXServer
		{
			#region private fields

			/// <summary>
			/// Heartbeat timer period in seconds; it is also the pause between failed reconnect
			/// attempts.
			/// </summary>
			private const int CheckConnectionTimeOutSec = 5;

			private LoginParams m_last_login_params;
			/// <summary>
			/// Marks whether this core's handlers are on m_session, so subscribe never adds them
			/// twice across reconnects.
			/// </summary>
			bool _subscribed = false;

			private object accureLoginLocker = new object();
			/// <summary>
			/// Counts heartbeat ticks in a row with no answer; it resets to 0 when a heartbeat
			/// arrives, when the timer is built, or when it trips.
			/// </summary>
			private volatile int m_connection_lost_count = 0;

			private volatile ConnectionState m_current_connection = ConnectionState.Logout;
			/// <summary>
			/// One wrapper instance lives as long as the core, and each login attaches a new API
			/// session to it; outside code can therefore keep its handlers on this object.
			/// </summary>
			private readonly SessionWrap m_session = new SessionWrap(null);

			/// <summary>
			/// Login reference count: AccureLogin and the first successful login increase it,
			/// Logout decreases it, and _logout sets it to 0. A reconnect does not change it.
			/// </summary>
			private volatile int m_connection_cntr = 0;

			private readonly ActiveObject m_api_calls;
			private readonly ActiveObject m_process_chnl;
			private readonly ActiveObject m_connections_calls;

			private readonly Symbology m_symbology;
			private readonly Trading m_trading;

			// Current DateTime of last heartbeat request.
			private DateTime m_last_heart_beat_request = DateTime.MaxValue;
			private Timer m_heart_beat = null;
			/// <summary>
			/// Set true when a heartbeat arrives; the timer clears it before each request, so false
			/// on a later tick means the last request got no answer.
			/// </summary>
			private volatile bool m_last_heart_beat_response = false;

			private volatile bool disposed;

			#endregion

			#region public methods
			/// <summary>
			/// Based on the login count, not the session, so it stays true while a reconnect has
			/// the session detached and State is Connecting.
			/// </summary>
			public bool IsLoggedIn { get { return 0 < m_connection_cntr; } }

			public void AccureLogin()
			{
				// The lock makes the check and the login or increment one step for concurrent
				// AccureLogin callers.
				lock (accureLoginLocker)
				{
					if (!IsLoggedIn)
						Login(m_last_login_params);
					else
						++m_connection_cntr;
				}
			}

			public void Login(LoginParams _params)
			{
				if (null == _params)
					throw new LMAXException("Can't connect with empty params!");

				_params.CheckSEProduct();

				// Any earlier session is closed and the count set to 0 first, so an explicit Login
				// always starts from one fresh session holding a single count.
				_logout();
				_login(_params, false);
			}

			private void subscribe()
			{
				// Removes the handlers before adding them again, so repeated logins leave exactly
				// one copy of each handler on the wrapper.
				if (_subscribed) unsubscribe();

				this.m_session.InstructionRejected += _InstructionRejected;
				this.m_session.EventStreamFailed += _EventStreamFailed;
				this.m_session.EventStreamSessionDisconnected += this._EventStreamSessionDisconnected;
				this.m_session.HeartbeatReceived += OnHeartbeatReceived;
				_subscribed = true;
			}

			private void OnHeartbeatReceived(string token)
			{
				m_last_heart_beat_response = true;
				// Any heartbeat, even one answering an older request, clears the missed-tick
				// count.
				m_connection_lost_count = 0;
			}

			private void unsubscribe()
			{
				_subscribed = false;
				this.m_session.InstructionRejected -= _InstructionRejected;
				this.m_session.EventStreamFailed -= _EventStreamFailed;
				this.m_session.EventStreamSessionDisconnected -= this._EventStreamSessionDisconnected;
				this.m_session.HeartbeatReceived -= OnHeartbeatReceived;
			}

			private void _login(LoginParams _params, bool _reconnect)
			{
				// Each login or reconnect builds a new LmaxApi client with a connection limit of
				// 50 and a 10-second response timeout.
				var api = new LmaxApi(
					_params.Url,
					new LmaxApiOptions(ProductPathInfo.ProductPathInfo.ProductName)
						{
							DefaultConnectionLimit = 50,
							DefaultResponceTimeOut = TimeSpan.FromSeconds(10)
						});

				// Runs when login succeeds: it moves the new session into the wrapper. Only a
				// first login adds to the count, so a reconnect keeps the existing holders' count.
				OnLogin success_login
					= _session
					  =>
						  {
							  this.m_session.attach(_session);
							  Trace.TraceInformation("!!! After Login: SessionID = {0} !!!", this.m_session.Id);
							  if (!_reconnect) ++this.m_connection_cntr;
						  };

				lock (this)
				{
					// Login failure is only reported through the callback, not thrown.
					api.Login(new LoginRequest(_params.UserName, _params.Password, _params.PType), success_login, Utils.FailureCallback("login"));
					// The parameters are kept before any subscription, so a later reconnect can
					// reuse them even if the rest of this block throws.
					this.m_last_login_params = _params;

					subscribe();

					// The wrapper forwards Subscribe to the attached session; if the login
					// callback has not attached one yet, it throws NotLoggedException, which the
					// reconnect loop catches and retries.
					this.m_session.Subscribe(new OrderSubscriptionRequest(),
					   () => { },
					   Utils.FailureCallback("Order Subscription"));

					this.m_session.Subscribe(new HistoricMarketDataSubscriptionRequest(),
					   () => { },
					   Utils.FailureCallback("History Subscription"));

					this.m_session.Subscribe(new ExecutionSubscriptionRequest(),
					   () => { },
					   Utils.FailureCallback("Execution Subscription"));

					this.m_session.Subscribe(new AccountSubscriptionRequest(),
					   () => { },
					   Utils.FailureCallback("Account Subscription"));

					// Start is queued on m_api_calls rather than run on the calling thread;
					// _logout_light later waits for this queue.
					this.m_api_calls.DoAsync(m_session.Start);
					// A new timer is built on every login; the timer from the last session is
					// disposed in _logout_light.
					init_heart_beat();
				}

				// Reports Logout to Login on every successful pass, including reconnects whose
				// real earlier state was Connecting.
				_EConnectionChanged(ConnectionState.Logout, ConnectionState.Login);
			}

			private int CheckConnectionTimeOutms { get { return CheckConnectionTimeOutSec * 1000; } }

			private void init_heart_beat()
			{
				m_last_heart_beat_response = true;
				m_connection_lost_count = 0;
				// Ticks every 5 seconds, first 5 seconds after creation. Each tick either counts a
				// missed answer or sends a new request.
				m_heart_beat = new Timer(_state =>
					{
						try
						{
							ISession session = this.Session;
							// Session returns the wrapper, which is never null; calls on a
							// detached wrapper throw NotLoggedException, which the catch below
							// logs.
							if (!ReferenceEquals(null, session))
							{
								// m_last_heart_beat_request starts at DateTime.MaxValue, so the
								// first tick after startup always sends a request instead of
								// counting a miss. After a miss it returns without sending, so the
								// same request keeps being waited on.
								if (m_last_login_params.UseHeartbeats
								&& !m_last_heart_beat_response
								&& DateTime.MaxValue != m_last_heart_beat_request)
								{
									// Server is not repeared without response to the previous heartbeat request.
									connection_lost_detected(session);
									return;
								}

								// Cleared before sending, so only a heartbeat that arrives before
								// the next tick sets it true again.
								m_last_heart_beat_response = false;

								// The request's own success and failure callbacks are ignored;
								// only the HeartbeatReceived event marks an answer.
								session.RequestHeartbeat(
									new HeartbeatRequest(Utils.RequestIDGenStr),
									() => { },
									f => { });
								m_last_heart_beat_request = DateTime.Now;
							}
						}
						catch (Exception ex)
						{
							Trace.TraceError(ex.ToString());
						}
					}, null, CheckConnectionTimeOutms, CheckConnectionTimeOutms);
			}

			private void connection_lost_detected(ISession _sess)
			{
				const int CONNECTION_LOST_TRIGGER_CNT = 4;
				// Pre-increment: the fourth miss in a row trips it. With the 5-second period that
				// is about 20 seconds after the unanswered request.
				if (CONNECTION_LOST_TRIGGER_CNT <= ++m_connection_lost_count)
				{
					Trace.TraceError(
						"Did't recieve non one from {4} heartbeat responce during {3} seconds. SessionID={2}. Last request is {0}, now is {1}.",
						m_last_heart_beat_request, DateTime.Now, _sess.Id, CheckConnectionTimeOutSec * m_connection_lost_count, m_connection_lost_count);

					// Reset before the reconnect starts, so the count begins again from 0 for the
					// new session.
					m_connection_lost_count = 0;

					// Heartbeat loss goes through the same reconnect path as a disconnect event
					// from the session.
					_EventStreamSessionDisconnected();
				}
			}

			private void _EventStreamSessionDisconnected()
			{
				// No reconnect is started once Dispose has begun.
				if (disposed) return;
				// Shares loginControlLocker with Dispose, so a reconnect cannot be queued while
				// disposal is running.
				lock (loginControlLocker)
				{
					_EConnectionChanged(ConnectionState.Login, ConnectionState.Connecting);
					if (null != m_last_login_params)
					{
						// The retry loop runs on m_connections_calls, so neither the event thread
						// nor the timer thread waits for it.
						m_connections_calls.DoAsync(
							() =>
							{
								// Stops retrying when the core is disposed or Logout has dropped
								// the count to 0; reconnect=true keeps the count unchanged.
								while (!disposed && 0 != m_connection_cntr)
								{
									try
									{
										// The light logout detaches and stops the old session but
										// keeps the count, and it does not report a Logout state.
										_logout_light();
										_login(m_last_login_params, true);
									}
									catch (Exception ex)
									{
										Trace.TraceError(ex.ToString());
										// A failed attempt waits one heartbeat period (5 seconds)
										// before trying again.
										Thread.Sleep(CheckConnectionTimeOutms);
										continue;
									}
									break;
								}
							}
						);
					}
				}
			}

			private static void _EventStreamFailed(Exception exception)
			{
				Trace.TraceInformation("event stream failed: {0}", exception);
			}

			private static void _InstructionRejected(InstructionRejectedEvent instructionRejectedEvent)
			{
				Trace.TraceError("Reject: {0}", instructionRejectedEvent);
			}

			public void Logout()
			{
				// Only the call that drops the count to 0 really logs out; earlier calls just
				// release one reference.
				if ( 0 == (--m_connection_cntr) )
					_logout();
			}
			public ConnectionState State { get { return m_current_connection; } }

			public string LoggedInUserName
			{
				// While a reconnect has the session detached, IsLoggedIn can still be true and the
				// wrapper throws NotLoggedException.
				get { return IsLoggedIn ? Session.AccountDetails.Username : String.Empty; }
			}

			public LoginParams Settings { get { return this.m_last_login_params; } }

			public event TConnectionStateChanged ConnectionStateChanged;

			public LoginParams Params
			{
				get { return this.m_last_login_params; }
			}
			#endregion

			#region private methods

			private void _EConnectionChanged(ConnectionState _old_state, ConnectionState _new_state)
			{
				// The new state is stored before handlers run, so a handler reading State sees the
				// new value.
				this.m_current_connection = _new_state;
				Trace.TraceInformation("Connection changed: from {0} to {1}", _old_state, _new_state);
				if (ReferenceEquals(ConnectionStateChanged, null))
					return;

				Delegate[] handlers = null;

				// Copies the handler list under the lock and calls the copy outside it, so
				// handlers run without holding the lock.
				lock (this) { handlers = ConnectionStateChanged.GetInvocationList(); }

				foreach (var connectionStateChanged in handlers)
				{
					var tmp = ((TConnectionStateChanged) connectionStateChanged);
					// Each handler runs in its own try block, so one that throws is logged and the
					// rest still run.
					try
					{
						tmp(_old_state, _new_state);
					}
					catch (Exception ex)
					{
						Trace.TraceError(ex.ToString());
					}
				}
			}

			#endregion

			#region implementation IConnector

			public IConnector Connection { get { return this; } }

			#region implementation ICore

			public ITrading Trading { get { return this.m_trading; } }
			public ITradingData TradingData { get { return this.m_trading; } }
			public ISymbology Symbology { get { return this.m_symbology; } }
			#endregion

			public ISymbolFinder SymbolFinder { get { return this.Symbology; } }
			#endregion
			/// <summary>
			/// Only stores the parameters and builds the queues and the trading and symbol objects;
			/// no login happens here.
			/// </summary>
			public ServerCoreImpl(LoginParams _params)
				: base()
			{
				Trace.TraceInformation("Start server core creating ...");

				this.m_last_login_params = _params;

				// The three queues keep session start, caller work and reconnect attempts apart.
				this.m_api_calls = new ActiveObjectOnThread(true);
				this.m_process_chnl = new ActiveObjectOnThread(true);
				this.m_connections_calls = new ActiveObjectOnThread(true);

				this.m_symbology = new Symbology(this);
				this.m_trading = new Trading(this);

				Trace.TraceInformation("Finish server core creating.");
			}

			#region IDisposable Members

			public void Dispose()
			{
				lock (loginControlLocker)
				{
					// A repeated Dispose returns at once; the flag also stops Async and the
					// reconnect loop.
					if (disposed)
						return;

					disposed = true;

					Trace.TraceInformation("Start server core disposing ...");
					try
					{
						// Logs out and closes the session before the queues and objects that might
						// still use it are shut down.
						_logout();

						// The caller-work queue is stopped before Trading and Symbology are
						// disposed.
						this.m_process_chnl.Stop(false);

						this.m_trading.Dispose();
						this.m_symbology.Dispose();
						this.m_api_calls.Dispose();
						this.m_process_chnl.Dispose();

						this.m_connections_calls.Dispose();
					}
					catch (Exception e) { Trace.TraceError(e.ToString()); }
				}

				Trace.TraceInformation("Finish server core disposing.");
			}

			#endregion

			/// <summary>
			/// Queues work on m_process_chnl; after Dispose it is dropped silently, and queueing
			/// errors are logged rather than thrown.
			/// </summary>
			public void Async(TVoidFunc _lamda)
			{
				if( !disposed)
				{
					try { this.m_process_chnl.DoAsync(_lamda); }
					catch (Exception e) { Trace.TraceError(e.ToString()); }
				}
			}

			private void _logout()
			{
				bool was_logged_in;
				// Reads whether a session is attached under the same lock that detach uses.
				lock (this)
					was_logged_in = this.m_session.is_logged_in;

				// The Logout state is reported only if a session was really attached, so a
				// repeated logout raises no extra event.
				if (was_logged_in)
					_EConnectionChanged(ConnectionState.Login,
										ConnectionState.Logout);
                
				_logout_light();

				// Drops every login reference at once, whatever count AccureLogin had built up.
				this.m_connection_cntr = 0;
			}

			private readonly object loginControlLocker = new object();

			private void _logout_light()
			{
				ISession currentSession;
				// Detaching under the lock gives the wrapper no session from here on, and its
				// outside subscribers stay in place.
				lock (this) { currentSession = this.m_session.detach(); }

				if (ReferenceEquals(null, currentSession))
					return;

				try
				{
					// The heartbeat timer is stopped before the old session is logged out, so it
					// cannot count misses against a closed session.
					if (!ReferenceEquals(null, m_heart_beat))
						m_heart_beat.Dispose(5000);
				}
				catch (Exception) { }
				// Logout and Stop each have their own try block, so a failed logout still stops
				// the session.
				try
				{
					currentSession.Logout(() => { }, Utils.FailureCallback("logout"));
				}
				catch (Exception ex) { Trace.TraceError(ex.ToString()); }
				try
				{
					currentSession.Stop();
				}
				catch (Exception ex) { Trace.TraceError(ex.ToString()); }

				// Runs an empty action synchronously on m_api_calls, so this method waits for that
				// queue to reach it after earlier work such as the Start call queued by _login.
				m_api_calls.DoSync(() => { });
			}

			/// <summary>
			/// Returns the wrapper itself, never the raw API session, so callers keep the same
			/// object across reconnects.
			/// </summary>
			public ISession Session { get { lock (this) { return this.m_session; } } }
		}

		/// <summary>
		/// Stays the same ISession across reconnects: it forwards calls to whichever API session is
		/// attached and raises that session's events as its own.
		/// </summary>
		private sealed class SessionWrap : ISession
		{
			private ISession m_impl;
			private volatile bool disposed;

			public SessionWrap(ISession mImpl)
			{
				attach(mImpl);
			}

            #region Implementation detaching

            public void attach(ISession mImpl)
			{
				// Any earlier session is detached and its handlers removed first, so events from
				// an old session never reach this wrapper.
				this.detach();
				// Attaching null only detaches; the constructor uses this to start with no
				// session.
				if (null != mImpl)
				{
					this.m_impl = mImpl;
					this._subscribe();
				}
			}

            /// <summary>
            /// Connects each event of the inner session to a forwarder below; _unsubscribe removes
            /// the same handlers in reverse order.
            /// </summary>
            private void _subscribe()
            {
                this.m_impl.EventStreamFailed += this._impl_EventStreamFailed;
                this.m_impl.EventStreamSessionDisconnected += this._impl_EventStreamSessionDisconnected;
                this.m_impl.InstructionRejected += this._impl_InstructionRejected;
                this.m_impl.MarketDataChanged += this._impl_MarketDataChanged;
                this.m_impl.OrderBookStatusChanged += this._impl_OrderBookStatusChanged;
                this.m_impl.PositionChanged += this._impl_PositionChanged;
                this.m_impl.OrderExecuted += this._impl_OrderExecuted;
                this.m_impl.OrderChanged += this._impl_OrderChanged;
                this.m_impl.AccountStateUpdated += this._impl_AccountStateUpdated;
                this.m_impl.HistoricMarketDataReceived += this._impl_HistoricMarketDataReceived;
                this.m_impl.HeartbeatReceived += this._impl_HeartbeatReceived;
            }

            private void _unsubscribe()
            {
                this.m_impl.HeartbeatReceived -= this._impl_HeartbeatReceived;
                this.m_impl.HistoricMarketDataReceived -= this._impl_HistoricMarketDataReceived;
                this.m_impl.AccountStateUpdated -= this._impl_AccountStateUpdated;
                this.m_impl.OrderChanged -= this._impl_OrderChanged;
                this.m_impl.OrderExecuted -= this._impl_OrderExecuted;
                this.m_impl.PositionChanged -= this._impl_PositionChanged;
                this.m_impl.OrderBookStatusChanged -= this._impl_OrderBookStatusChanged;
                this.m_impl.MarketDataChanged -= this._impl_MarketDataChanged;
                this.m_impl.InstructionRejected -= this._impl_InstructionRejected;
                this.m_impl.EventStreamSessionDisconnected -= this._impl_EventStreamSessionDisconnected;
                this.m_impl.EventStreamFailed -= this._impl_EventStreamFailed;
            }

            void _impl_MarketDataChanged(Com.Lmax.Api.OrderBook.OrderBookEvent onorderbookevent)
            {
                // After Dispose every forwarder drops events, even if the inner session still
                // raises them.
                if( disposed )
                return;
                    
                if (!ReferenceEquals(null, MarketDataChanged) )
                    MarketDataChanged(onorderbookevent);
            }

            void _impl_OrderBookStatusChanged(Com.Lmax.Api.OrderBook.OrderBookStatusEvent onorderbookevent)
            {
                if( disposed )
                return;
                    
                if (!ReferenceEquals(null, OrderBookStatusChanged))
                    OrderBookStatusChanged(onorderbookevent);
            }

            void _impl_HeartbeatReceived(string token)
            {
                if( disposed )
                return;
                    
                if (!ReferenceEquals(null, HeartbeatReceived))
                    HeartbeatReceived(token);
            }

            void _impl_HistoricMarketDataReceived(string instructionid, List<Uri> uris)
            {
                if( disposed )
                return;
                    
                // Each forwarder checks for subscribers first, since raising an event with none
                // would throw NullReferenceException.
                if (!ReferenceEquals(null, HistoricMarketDataReceived))
                    HistoricMarketDataReceived(instructionid, uris);
            }

            void _impl_AccountStateUpdated(AccountStateEvent accountstate)
            {
                if( disposed )
                return;
                    
                if (!ReferenceEquals(null, AccountStateUpdated))
                    AccountStateUpdated(accountstate);
            }

            void _impl_OrderChanged(Com.Lmax.Api.Order.Order order)
            {
                if( disposed )
                return;
                    
                if (!ReferenceEquals(null, OrderChanged))
                    OrderChanged(order);
            }

            void _impl_OrderExecuted(Execution execution)
            {
                if( disposed )
                return;
                    
                if (!ReferenceEquals(null, OrderExecuted))
                    OrderExecuted(execution);
            }

            void _impl_PositionChanged(PositionEvent position)
            {
                if( disposed )
                return;
                    
                if (!ReferenceEquals(null, PositionChanged))
                    PositionChanged(position);
            }

            void _impl_InstructionRejected(InstructionRejectedEvent instructionrejectedevent)
            {
                if( disposed )
                return;
                    
                if (!ReferenceEquals(null, InstructionRejected))
                    InstructionRejected(instructionrejectedevent);
            }

            /// <summary>
            /// Through ServerCoreImpl's subscription, this forwarded event is what starts its
            /// reconnect loop.
            /// </summary>
            void _impl_EventStreamSessionDisconnected()
            {
                if( disposed )
                return;
                    
                if (!ReferenceEquals(null, EventStreamSessionDisconnected))
                    EventStreamSessionDisconnected();
            }

            void _impl_EventStreamFailed(Exception exception)
            {
                if( disposed )
                return;
                    
                if (!ReferenceEquals(null, EventStreamFailed))
                    EventStreamFailed(exception);
            }

			/// <summary>
			/// Disposing the wrapper only detaches; the detached inner session is not disposed or
			/// stopped here.
			/// </summary>
			public void Dispose()
			{
				if( disposed )
					return;
					
				disposed = true;
				detach();
			}

            /// <summary>
            /// In case, when we lose connection and reconnect it can throw access forbidden exception, 
            /// we shouldn't lose events connections and subscriptions.
            /// This function accure it.
            /// </summary>
            /// <returns>Detached ISession</returns>
            public ISession detach()
            {
                // With nothing attached, detach just returns null, so calling it twice is
                // harmless.
                if (null != this.m_impl)
                {
                    _unsubscribe();
                }

                ISession tmp = m_impl;
                this.m_impl = null;
                return tmp;
            }
            #endregion

			#region implementation ISession
			public AccountDetails AccountDetails { get { return MImpl.AccountDetails; } }
			public string Id { get { return MImpl.Id; } }
			public string UserAgent { get { return MImpl.UserAgent; } }

			/// <summary>
			/// True only while an inner session is attached.
			/// </summary>
			public bool is_logged_in { get { return !(null == m_impl); } }
			private ISession MImpl
			{
				get
				{
					// Every ISession member that needs the inner session goes through here, so any
					// call while detached throws NotLoggedException.
					if( null == m_impl )
						throw new NotLoggedException();

					return m_impl;
				}
			}
			/// <summary>
			/// Outside code subscribes to these wrapper events rather than to a session, which is
			/// how their subscriptions survive detach and attach.
			/// </summary>
			public event OnOrderBookEvent MarketDataChanged;
			public event OnOrderBookStatusEvent OrderBookStatusChanged;
			public event OnException EventStreamFailed;
			public event OnSessionDisconnected EventStreamSessionDisconnected;
			public event OnPositionEvent PositionChanged;
			public event OnExecutionEvent OrderExecuted;
			public event OnOrderEvent OrderChanged;
			public event OnRejectionEvent InstructionRejected;
			public event OnAccountStateEvent AccountStateUpdated;
			public event OnHistoricMarketDataEvent HistoricMarketDataReceived;
			public event OnHeartbeatReceivedEvent HeartbeatReceived;

			public void Subscribe(ISubscriptionRequest subscriptionRequest, OnSuccess successCallback, OnFailure failureCallback)
			{
				MImpl.Subscribe(subscriptionRequest, successCallback, failureCallback);
			}

			public void PlaceMarketOrder(MarketOrderSpecification marketOrderSpecification, OnInstructionResponse instructionCallback, OnFailure failureCallback)
			{
				MImpl.PlaceMarketOrder(marketOrderSpecification, instructionCallback, failureCallback);
			}

			public void PlaceLimitOrder(LimitOrderSpecification limitOrderSpecification, OnInstructionResponse instructionCallback, OnFailure failureCallback)
			{
				MImpl.PlaceLimitOrder(limitOrderSpecification, instructionCallback, failureCallback);
			}

			public void PlaceClosingOrder(ClosingOrderSpecification closingOrderSpecification, OnInstructionResponse instructionCallback, OnFailure failureCallback)
			{
				MImpl.PlaceClosingOrder(closingOrderSpecification, instructionCallback, failureCallback);
			}

			public void PlaceStopOrder(StopOrderSpecification stopOrderSpecification, OnInstructionResponse instructionCallback, OnFailure failureCallback)
			{
				MImpl.PlaceStopOrder(stopOrderSpecification, instructionCallback, failureCallback);
			}

			public void CancelOrder(CancelOrderRequest cancelOrderRequest, OnInstructionResponse instructionCallback, OnFailure failureCallback)
			{
				MImpl.CancelOrder(cancelOrderRequest, instructionCallback, failureCallback);
			}

			public void AmendStops(AmendStopLossProfitRequest amendStopLossProfitRequest, OnInstructionResponse instructionCallback, OnFailure failureCallback)
			{
				MImpl.AmendStops(amendStopLossProfitRequest, instructionCallback, failureCallback);
			}

			public void RequestAccountState(AccountStateRequest accountStateRequest, OnSuccess successCallback, OnFailure failureCallback)
			{
				MImpl.RequestAccountState(accountStateRequest, successCallback, failureCallback);
			}

			public void RequestHistoricMarketData(IHistoricMarketDataRequest historicMarketDataRequest, OnSuccess successCallback, OnFailure failureCallback)
			{
				MImpl.RequestHistoricMarketData(historicMarketDataRequest, successCallback, failureCallback);
			}

			public void RequestHeartbeat(HeartbeatRequest heartbeatRequest, OnSuccess successCallback, OnFailure failureCallback)
			{
				MImpl.RequestHeartbeat(heartbeatRequest, successCallback, failureCallback);
			}

			public void SearchInstruments(SearchRequest searchRequest, OnSearchResponse searchCallback, OnFailure onFailure)
			{
				MImpl.SearchInstruments(searchRequest, searchCallback, onFailure);
			}

			public void OpenUri(Uri uri, OnUriResponse uriCallback, OnFailure onFailure)
			{
				MImpl.OpenUri(uri, uriCallback, onFailure);
			}

			/// <summary>
			/// Start and Stop also go through MImpl, so they throw NotLoggedException when no
			/// session is attached.
			/// </summary>
			public void Start() { MImpl.Start(); }
			public void Stop() { MImpl.Stop(); }
			public void Logout(OnSuccess successCallback, OnFailure onFailure) { MImpl.Logout(successCallback, onFailure); }
			#endregion
		}
	}
	#endregion
}
