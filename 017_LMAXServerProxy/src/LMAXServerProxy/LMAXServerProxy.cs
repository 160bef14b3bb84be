/*
 * Gives callers a disposable handle to the server, forwarding every ILMAXServer member through an
 * Activator to a server that is created lazily. Unless the process is on the server side, the
 * static constructor activates BSClientNET and creates and disposes one Activator, so the accessor
 * exists before any instance does. Calling the empty Activate only forces that static constructor
 * to run. An instance may call AccureLogin while it is being constructed, keeping an LMAX error
 * message instead of throwing. On Dispose it logs out only if that login succeeded, then disposes
 * its symbol cache and its Activator reference.
 */
using System.Diagnostics;

namespace LMAX.Server.Proxy
{
	using System;
	using System.Linq;
	using global::Com.Lmax.Api;
	using LMAX.Common;

	using System.Runtime.InteropServices;

	[ComVisible(false)]
	public sealed class LMAXServerProxy : IDisposable
	{
		#region Constructors

		static LMAXServerProxy()
		{
			// Server-side processes skip client activation and the early accessor setup.
			if (ServerSide.Value)
				return;

			BugSlayerClientNET.BSClientNET.Activate();

			// Touching Activator runs its static constructor, which creates the accessor; this
			// instance's own reference is added and released at once.
			using (Activator.Instance())
			{}
		}

		//***************************************************************

		public static void Activate()
		{}

		//***************************************************************

		public LMAXServerProxy() : this(null)
		{}

		//***************************************************************

		public LMAXServerProxy(LoginParams _params) : this(_params, true)
		{}

		//***************************************************************

		public LMAXServerProxy(LoginParams _params, bool _accure_login) : this(Activator.Instance(_params), _accure_login)
		{}

		//***************************************************************

		private LMAXServerProxy(IActivator _activator, bool _accure_login)
		{
			Trace.TraceInformation("instance {0} creating...", GetHashCode());
			m_activator = _activator;
			// The impl only stores the activator; no server is created until a member such as
			// Connection is read.
			m_proxy = new LMAXServerProxyImpl(m_activator);

			if (_accure_login)
			{
				try
				{
					// This first Connection access makes the activator create the server.
					Service.Connection.AccureLogin();
					// Recorded so that Dispose logs out only a session this instance opened.
					m_login_accured = true;
				}
				catch (LMAXException _e)
				{
					// LMAX errors leave the instance usable but not logged in, and the message is
					// exposed through LogoutReason.
					m_logout_reason = _e.Message;
				}
				catch (Exception _e)
				{
					Trace.TraceError(_e.ToString());
					// Any other failure releases the impl and the activator reference before
					// rethrowing, because the caller never receives this object.
					Dispose();
					throw;
				}
			}

			Trace.TraceInformation("instance {0} created...", GetHashCode());
		}

		#endregion

		#region Public members

		//***************************************************************

		public void Dispose()
		{
			if (disposed) return;
			disposed = true;

			Trace.TraceInformation("instance {0} disposed.", GetHashCode());

			if (!ReferenceEquals(null, m_proxy))
			{
				// The logout goes through the impl, so it reaches the server before the activator
				// reference is released below.
				if (m_login_accured)
					m_proxy.Connection.Logout();

				m_proxy.Dispose();
			}

			m_proxy = null;

			// Released last; if this was the final reference, the shared accessor is terminated.
			if (!ReferenceEquals(null, m_activator))
				m_activator.Dispose();

			GC.SuppressFinalize(this);
		}

		//***************************************************************

		public string LogoutReason { get { return m_logout_reason; } }

		//***************************************************************

		public ILMAXServer Service { get { return m_proxy; } }


		#endregion

		#region Private implementation

		#region private - impl server

		//*********************************************************

		private sealed class LMAXServerProxyImpl : ILMAXServer, IDisposable
		{
			//*********************************************************

			public LMAXServerProxyImpl(IActivator _activator)
			{
				// Each property reads the activator's Server again, which returns the same cached
				// server after the first call.
				m_activator = _activator;
			}

			//*********************************************************

			private ILMAXServer Impl { get { return m_activator.Server; } }

			//*********************************************************

			private sealed class SymbolFinderCache : Utils.MarshalByRefObjectInfiniteLifeTime, ISymbolFinder, IDisposable
			{
				//*********************************************************

				public SymbolFinderCache(ILMAXServer impl)
				{
					m_impl = impl;
					// Subscribing here lets a logout clear the cache; Dispose removes the handler.
					m_impl.Connection.ConnectionStateChanged += Connection_ConnectionStateChanged;
				}

				//*********************************************************

				public void Connection_ConnectionStateChanged(ConnectionState _old_state, ConnectionState _new_state)
				{
					// Only Logout matters here; other state changes keep the cached names.
					switch (_new_state)
					{
						case ConnectionState.Logout:
						{
							lock(this)
							{
								// The map is emptied rather than dropped, and GetByName treats an
								// empty map like a missing one and reloads it.
								if (null != m_cache) m_cache.Clear();
							}
						}
						break;
					}
				}

				//*********************************************************

				#region ISymbolFinder implementation

				//*********************************************************

				public Instrument GetByName(string _name)
				{
					if (disposed) throw new ObjectDisposedException("SymbolFinderCache");

					lock (this)
					{
						// Reloads from Symbology.Items when the map is missing or empty, so if
						// symbology returns no items, every call queries again. ToDictionary
						// throws if two instruments share a name.
						if (null == m_cache || 0 == m_cache.Count)
							m_cache = m_impl.Symbology.Items.ToDictionary(_1 => _1.Name);

						Instrument instrument;
						// An unknown name yields Instrument.Empty rather than null.
						if (m_cache.TryGetValue(_name, out instrument)) return instrument;
						else return Instrument.Empty;
					}
				}

				#region IDisposable implementation
				public void Dispose()
				{
					if (disposed) return;
					disposed = true;
					m_impl.Connection.ConnectionStateChanged -= Connection_ConnectionStateChanged;
				}
				#endregion

				#endregion

				#region Private data

				private readonly ILMAXServer m_impl;
				private System.Collections.Generic.Dictionary<string, Instrument> m_cache;
				private volatile bool disposed;
				#endregion
			}

			//*********************************************************

			#region ILMAXServer Members

			//*********************************************************

			public IConnector Connection { get { return Impl.Connection; } }
			public ITrading Trading { get { return Impl.Trading; } }
			public ITradingData TradingData { get { return Impl.TradingData; } }
			public ISymbology Symbology { get { return Impl.Symbology; } }
			/// <summary>
			/// Created on first read with the current server and reused afterwards.
			/// </summary>
			public ISymbolFinder SymbolFinder { get { return m_sym_fndr_cache ?? (m_sym_fndr_cache = new SymbolFinderCache(Impl)); } }

			//*********************************************************

			#endregion

			//*********************************************************

			#region IDisposable Members

			//*********************************************************

			public void Dispose()
			{
				if (disposed) return;
				disposed = true;
				// This only unhooks the cache from connection events; the server itself is left to
				// the activator.
				if (null != m_sym_fndr_cache) m_sym_fndr_cache.Dispose();
			}

			//*********************************************************

			#endregion

			//*********************************************************

			#region Private data

			private readonly IActivator m_activator;

			private volatile bool disposed;
			#region private - symbol finder cache

			private SymbolFinderCache m_sym_fndr_cache;
			#endregion

			#endregion
		}


		#endregion

		#region private

		//*********************************************************

		private readonly IActivator m_activator;
		/// <summary>
		/// Set to null on Dispose, after which Service returns null.
		/// </summary>
		private LMAXServerProxyImpl m_proxy;

		//------------------------------------

		private readonly bool m_login_accured;
		/// <summary>
		/// Stays null unless the constructor's AccureLogin threw an LMAXException.
		/// </summary>
		private string m_logout_reason;

		//*********************************************************

		private volatile bool disposed;

		#endregion

		#endregion
	}
}
