/*
 * Keeps the session's list of tradable instruments and routes history and realtime requests for
 * them through one connection. On login the instrument list is fetched page by page on a pool
 * thread and added to the collection; only then is SymbolsLoaded raised, and every lookup here
 * blocks until that load has finished. Nested HistoryData groups history requests by hash into
 * transactions, lets fewer than 10 run at once and retries the rest from a 5-second timer; each
 * transaction asks the session for file URIs, downloads the gzipped files in parallel loaders and
 * hands parsed bars or ticks to its sinks in loader order. Nested RTPool keeps one subscriber per
 * instrument that turns order book events into ask, bid, trade, DOM and status line callbacks, and
 * MarketViewImpl uses it to keep an ask/bid snapshot for every instrument.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using ICSharpCode.SharpZipLib.GZip;
using LMAX.Common;
using IxteTo.ActiveObject;
using Com.Lmax.Api;
using Com.Lmax.Api.OrderBook;
using Instrument = LMAX.Common.Instrument;

namespace LMAX.Server
{
	/// <summary>
	/// дает доступ к спискам доступных активов, а так же позвоялет подписаться на данные по ним
	/// </summary>
	sealed class Symbology : BaseCollectionItems<Instrument>, ISymbology
	{
		#region - открытый контракт ISymbology -

		/// <summary>
		/// исторические данные текущего подключенеия
		/// </summary>
		/// <remarks>
		/// коннект: <see cref="ICore.Symbology"/>
		/// </remarks>
		public IHistoryData History { get { return m_history; } }
		/// <summary>
		/// Created in the constructor and disposed with this object, so every history request made
		/// through History shares one pool and one request limit.
		/// </summary>
		readonly HistoryData m_history;

		/// <summary>
		/// realtime данные текущего подключенеия
		/// </summary>
		/// <remarks>
		/// коннект: <see cref="ICore.Symbology"/>
		/// </remarks>
		public IRealTimeData RT { get { return m_rt; } }
		readonly RTPool m_rt;

		/// <summary>
		/// Connection context: its state changes drive symbol loading, and its Session runs the
		/// instrument search.
		/// </summary>
		readonly ICore m_ctx;

		/// <summary>
		/// подключение считается установленным если бизнес логика загрузила данные по символам
		/// </summary>
		/// <remarks>
		/// логика такова: запрос <see cref="Symbols"/> первый раз следует слать на пустую строку
		/// в ответ мы получим поток данных породящих <see cref="IProcessingCtx.Added"/>,
		/// после этого запросы следует делать на основе названий этих инструментов.
		/// 
		/// сообщение о том, что данные загружены фаайрит <see cref="SymbolsLoaded"/>
		/// писать бота следует начиная с этого события
		/// </remarks>
		public event EventHandler SymbolsLoaded;

		/// <summary>
		/// символы загружены
		/// </summary>
		/// <seealso cref="SymbolsLoaded"/>
		public bool IsLoaded { get { return m_symbols_loaded; } }
		/// <summary>
		/// Set only on the processing channel after the loaded instruments have been queued there,
		/// and reset on each login; volatile because waiting lookups poll it from other threads.
		/// </summary>
		volatile bool m_symbols_loaded;
		/// <summary>
		/// Keeps reload_symbols from queuing a second load while one is running; cleared when a
		/// load succeeds or fails.
		/// </summary>
		volatile bool m_symbols_loading;

		/// <summary>
		/// подогреваем инструменты вручную
		/// </summary>
		/// <remarks>
		/// после того как пришли символы неплохо бы до запросить историю по ним
		/// так как для использования загрузчика нужно чтобы инструменты уже были загружены эта операция локальная
		/// </remarks>
		/// <param name="_ctx">контекст</param>
		public Symbology(ICore _ctx) : base(_ctx, true)
		{
			m_ctx = _ctx;
			m_ctx.ConnectionStateChanged += _ctx_ConnectionStateChanged;
			m_rt = new RTPool(_ctx);
			m_history = new HistoryData(_ctx);
		}

		/// <summary>
		/// Only Login and Logout matter here; any other state change is ignored.
		/// </summary>
		void _ctx_ConnectionStateChanged(
			ConnectionState _old_state
		, ConnectionState _new_state
		)
		{
			switch (_new_state)
			{
				case ConnectionState.Login:
					_on_connected();
					break;
				case ConnectionState.Logout:
					_on_disconnected();
					break;
			}
		}

		void _on_disconnected()
		{
			// Empties the collection but leaves m_symbols_loaded as it is, so between logout and
			// the next login lookups do not wait and simply find nothing.
			_removed_all();
		}

		/// <summary>
		/// загружаем сипсок и инфу по всем доступным активам
		/// </summary>
		/// <remarks>
		/// сообщение о том, что данные загружены фаайрит <see cref="SymbolsLoaded"/>
		/// </remarks>
		void _on_connected()
		{
			// Reset before reloading so that every lookup blocks until the fresh list arrives, and
			// unknown IDs reported in the previous session may trigger a reload again.
			m_symbols_loaded = false;
			m_bad_symbols.Clear();
			reload_symbols();
		}

		public void reload_symbols()
		{
			// A call made while a load is in progress returns at once; the running load will raise
			// SymbolsLoaded for both callers.
			if (m_symbols_loading)
				return;

			m_symbols_loading = true;
			// The load runs on a pool thread because it waits up to 10 seconds for the processing
			// channel, which must not happen on the thread that raised the state change.
			ThreadPool.QueueUserWorkItem(_dummy => _get_symbols());
		}

		void _get_symbols()
		{
			try
			{
				var list = new List<Instrument>();
				// An empty search string asks for all instruments; _request_instruments follows
				// the pages itself, and the list is read right after this call returns, so all
				// pages must have been delivered through the callbacks by then.
				_request_instruments("", list);

				_added(list.ToArray());
				// loaded once the instruments are in the collection (_added runs on the processing channel); the event after that
				var loaded = new ManualResetEvent(false);
				// The flags are flipped as a job on the processing channel, so they become true
				// only after the _added work queued just before has run.
				m_ctx.Async(() => { m_symbols_loading = false; m_symbols_loaded = true; loaded.Set(); });
				// The wait is bounded to 10 seconds; if it times out, SymbolsLoaded is still
				// raised and IsLoaded turns true later when the channel gets to the job.
				loaded.WaitOne(10000);
				// запускаем не из рабочего потока так как там может быть более одного слота подписавшегося на событие
				// и тогда бот будет ставить задания на выполнение в J оториваясь на подписавшихся
				// а те, руководствуясь своими интересами, могут невсегда освобождать рабочую очередь
				if (!ReferenceEquals(null, SymbolsLoaded))
					SymbolsLoaded(this, EventArgs.Empty);
			}
			catch (NotLoggedException _e)
			{
				// Not logged in: no retry here, only the loading flag is cleared; the next Login
				// starts a new load.
				Trace.TraceError(_e.ToString());
				m_symbols_loading = false;
			}
			catch (Exception e)
			{
				// Any other failure clears the flag and queues a fresh load straight away, so
				// loading repeats until it succeeds or the session reports it is not logged in.
				Trace.TraceError(e.ToString());
				m_symbols_loading = false;
				reload_symbols();
			}
		}

		/// <summary>
		/// The base collection's request path also waits for symbols so that subscribers never see
		/// a half-filled list.
		/// </summary>
		protected override void _request_entities(TItemsChanged<Instrument> _sink)
		{
			_check_for_symbols_loaded();
			base._request_entities(_sink);
		}

		/// <summary>
		/// Teardown order: history transactions, the market view if it was ever created, realtime
		/// subscriptions, then the state handler and the base collection.
		/// </summary>
		public override void Dispose()
		{
			if (disposed)
				return;
			disposed = true;

			m_history.Dispose();
			if (!ReferenceEquals(null, m_mv)) m_mv.Dispose();
			m_rt.Dispose();
			m_ctx.ConnectionStateChanged -= _ctx_ConnectionStateChanged;
			base.Dispose();
		}

		/// <summary>
		/// выбираем продукт по классу
		/// </summary>
		/// <param name="_asset_class">набор статических строковых констант из класса <see cref="Assets"/></param>
		/// <returns>продукты указанных классов</returns>
		public List<Instrument> GetByAsset(string[] _asset_class)
		{
			// Matches Asset by exact, case-sensitive string equality against each pattern; an
			// empty pattern array returns an empty list.
			_check_for_symbols_loaded();

			var list = new List<Instrument>();
			// Locks this instance while scanning m_entities so the result is taken from one
			// consistent view of the collection.
			lock (this)
			{
				foreach (var dv in m_entities.Values)
				{
					if (ContainStr(dv.Asset, _asset_class))
						list.Add(dv);
				}
			}
			return list;
		}

		static bool ContainStr(string _tst, string[] _patterns)
		{
			foreach (string str in _patterns)
			{
				if (_tst == str)
					return true;
			}
			return false;
		}

		/// <summary>
		/// выбириаем ссимвол по имени
		/// </summary>
		/// <param name="_name">имя продукта биржи</param>
		/// <returns>продукт с заданным именем или пустой продукт</returns>
		public Instrument GetByName(string _name)
		{
			// Linear scan returning the first instrument whose Name equals _name; when none
			// matches it returns Instrument.Empty instead of null.
			_check_for_symbols_loaded();

			lock (this)
			{
				foreach (Instrument dv in m_entities.Values)
				{
					if (dv.Name == _name)
						return dv;
				}
				return Instrument.Empty;
			}
		}

		/// <summary>
		/// массив всех доступных бирж
		/// </summary>
		/// <remarks>
		/// блокирует исполнение до завершения загрузки всей необходимой информации
		/// переопределение требуется так как символы загружается лазее нежели сам класс
		/// а загрузчику символов требуется доступ к доделываемому классу перед тем как символы будут доделаны
		/// </remarks>
		public override Instrument[] Items
		{
			get
			{
				// Waits for the symbol load first, so a caller that reads Items right after login
				// gets the full list rather than an empty one.
				_check_for_symbols_loaded();
				return base.Items;
			}
		}

		/// <summary>
		/// Instead of throwing, an unknown ID yields null; the first miss for a given ID also logs
		/// every known instrument and triggers a reload. Example: looking up "X" twice when it is
		/// unknown logs and reloads once, and the second call only returns null, until the next
		/// login clears m_bad_symbols.
		/// </summary>
		public override Instrument GetByID(string _id)
		{
			_check_for_symbols_loaded();

			try
			{
				return base.GetByID(_id);
			}
			catch (Exception)
			{
				if (!m_bad_symbols.Contains(_id))
				{
					var builder = new StringBuilder();
					// Items waits for the load as well, so this listing reflects the complete
					// collection.
					foreach (var instr in Items)
						builder.AppendFormat("{0} [{1}]\n", instr.Name, instr.MyID);
					Trace.TraceWarning("!!!ALARMA!!! ID [{0}] not founded. Instruments:\n{1}", _id, builder);

					m_bad_symbols.Add(_id);
					reload_symbols();
				}
			}
			return null;
		}

		public override bool TryGetByID(string _id, out Instrument _result)
		{
			_check_for_symbols_loaded();

			return base.TryGetByID(_id, out _result);
		}

		public override bool TryGetByID(Predicate<Instrument> _finder, out Instrument _result)
		{
			_check_for_symbols_loaded();
			return base.TryGetByID(_finder, out _result);
		}

		public override bool IsExist(string _id)
		{
			_check_for_symbols_loaded();
			return base.IsExist(_id);
		}

		void _check_for_symbols_loaded()
		{
			// Pumps messages and sleeps 1 ms per pass: it runs at least 10000 passes while symbols
			// are not loaded, keeps going past that for as long as a load is still in progress,
			// and stops early once loaded or disposed. If the symbols are still not loaded after
			// the loop, including after disposal, it throws.
			for (int wait = 0; (wait < 10000 || m_symbols_loading) && !m_symbols_loaded && !disposed; ++wait)
			{
				// DoEvents keeps a WinForms message loop responsive when a lookup is made from a
				// UI thread during the wait.
				System.Windows.Forms.Application.DoEvents();
				Thread.Sleep(1);
			}
			if (!m_symbols_loaded)
				throw new ApplicationException("can't wait symbols loaded");
		}

		void _request_instruments(string _request, ICollection<Instrument> _instruments)
		{
			_request_instruments(_request, 0, _instruments);
		}

		/// <summary>
		/// Paging: when a page says more results exist, the next request starts from the Id of that
		/// page's last instrument. Example: a page ending with Id 500 leads to a request starting
		/// at 500, and results accumulate into the same collection.
		/// </summary>
		void _request_instruments(string _request, long _id, ICollection<Instrument> _instruments)
		{
			m_ctx.Session.SearchInstruments(new SearchRequest(_request, _id)
				, (instruments, hasMoreResults) =>
				{
					foreach (var instr in instruments)
						_instruments.Add(new Instrument(instr));
					if (hasMoreResults)
						_request_instruments(_request, instruments[instruments.Count - 1].Id, _instruments);
				}
			, Utils.FailureCallback("recieve instruments")
			);
		}

		/// <summary>
		/// IDs already reported as missing by GetByID; each one triggers at most one reload until
		/// the next login clears the set.
		/// </summary>
		readonly HashSet<string> m_bad_symbols = new HashSet<string>();

		/// <summary>
		/// Created lazily under the lock on first access; creating it subscribes ask/bid for every
		/// instrument, so it is only built when a caller asks for it.
		/// </summary>
		public IMarketViewData MarketView { 
			get {
				lock (this)
				{
					if (ReferenceEquals(null, m_mv))
						m_mv = new MarketViewImpl(m_ctx);
					return m_mv;
				}
			}
		}

		MarketViewImpl m_mv;

		#endregion

		#region - класс истории -

		/// <summary>
		/// класс обрабатывает получение исторических данных
		/// </summary>
		sealed class HistoryData : LMAX.Common.Utils.MarshalByRefObjectInfiniteLifeTime, IHistoryData
		{
			#region - открытый контракт IHistoryData -

			/// <param name="_ctx">подключение</param>
			public HistoryData(ICore _ctx)
			{
				// The timer fires every 5 seconds, first after 5 seconds, and starts transactions
				// that were delayed by the request limit.
				m_ctx = _ctx;
				m_delay_loader = new Timer(_dummy => _check_delay_loaders(), null, 5000, 5000);
				m_ctx.ConnectionStateChanged += _ConnectionStateChanged;
			}

			/// <summary>
			/// After a reconnect, every active transaction restarts its unfinished downloads or
			/// re-requests its URIs.
			/// </summary>
			void _ConnectionStateChanged(ConnectionState _old_state, ConnectionState _new_state)
			{
				if (disposed)
					return;

				switch (_new_state)
				{
					case ConnectionState.Login:
						lock (this)
						{
							foreach (var tran in m_active_transactions)
								tran.DoRecoverAfterConnectionLost();
						}
						break;
				}
			}

			void _check_delay_loaders()
			{
				if (disposed)
					return;

				// The timer thread only hops onto the processing channel; the delayed queue is
				// drained there.
				m_ctx.Async(_check_delay_loaders_impl);
			}

			private void _check_delay_loaders_impl()
			{
				if (!CanAddRequest)
					return;

				IHistoryTransaction[] additional_transactions;
				lock (this)
				{
					// The whole delayed list is taken at once; each DoRequest passes through
					// try_do_request again, so any over the limit go back to the list. Example:
					// with 8 active and 5 delayed, two start and three are re-queued.
					additional_transactions = m_delayed_transactions.ToArray();
					m_delayed_transactions.Clear();
				}

				foreach (var tran in additional_transactions)
					tran.DoRequest();
			}

			public void Dispose()
			{
				if (disposed)
					return;
				disposed = true;
				m_ctx.ConnectionStateChanged -= _ConnectionStateChanged;
				// Disposing the timer first stops further drains before the queues are cleared.
				m_delay_loader.Dispose(1 * 1000);
				// Останавливаем все подгрузчики и чистим очередь
				lock (this)
				{
					m_delayed_transactions.Clear();
					m_active_transactions.Clear();
					// Transaction disposal is asynchronous, so this returns before every
					// transaction has finished tearing down.
					foreach (var one_instr_data in m_pool.Values)
					{
						foreach (var tran in one_instr_data)
							tran.Dispose();
					}
					m_pool.Clear();
				}
			}

			public void LoadData(HDataRequest _params, TOnHistory _sink)
			{
				// Finished transactions are purged before and after each new request so the pool
				// does not grow with dead entries.
				_check_items_for_dispose();
				if (_params.IsTickRequest)
					LoadDataImpl<RTTick>(_params, _sink, LMAX.Common.Utils.MakeFromStringTick);
				else
					LoadDataImpl<Bar>(_params, _sink, LMAX.Common.Utils.MakeFromStringBar);
				_check_items_for_dispose();
			}

			void _check_items_for_dispose()
			{
				// A transaction can be disposed once it has no sinks left, whether or not its
				// download finished; it is removed from its bucket and from the delayed list under
				// the lock and disposed after the lock is released.
				var to_be_disposed = new List<IHistoryTransaction>();
				lock (this)
				{
					List<string> completed_imtems_keys = new List<string>();
					foreach (var kvp in m_pool)
					{
						var l = kvp.Value;
						// The index only advances when nothing was removed, so RemoveAt does not
						// skip the next element.
						for (int i = 0; i < l.Count; )
						{
							var it = l[i];
							if (it.CanBeDisposed)
							{
								l.RemoveAt(i);
								to_be_disposed.Add(it);
								m_delayed_transactions.Remove(it);
							}
							else
								++i;
						}

						// Buckets whose lists became empty are dropped so m_pool only holds hashes
						// that still have transactions.
						if (l.Count == 0)
							completed_imtems_keys.Add(kvp.Key);
					}

					foreach (var key in completed_imtems_keys)
						m_pool.Remove(key);

					if (0 < completed_imtems_keys.Count)
						Trace.TraceInformation("{0} transactions finished. {1} remains", completed_imtems_keys.Count, m_pool.Count);
					else if (0 < m_pool.Count)
						Trace.TraceInformation("{0} transactions still remains", m_pool.Count);
				}

				foreach (var item in to_be_disposed)
					item.Dispose();

				// A full collection is forced only when something was disposed and the managed
				// heap is at least 500 MiB (500 × 1024 × 1024 bytes).
				if (0 < to_be_disposed.Count && 500L * 1024 * 1024 <= GC.GetTotalMemory(false))
				{
					LMAX.Common.Utils.CallGC();
				}
			}

			/// <summary>
			/// останавливаем пребывание в запросе
			/// </summary>
			/// <param name="_params">то же что и в момент запроса</param>
			/// <param name="_sink">делегат</param>
			public void StopLoadData(HDataRequest _params, TOnHistory _sink)
			{
				// Removes _sink from every transaction in the request's hash bucket whose interval
				// covers the request, then purges transactions left without sinks.
				Trace.TraceInformation("HData StopLoadData: {0}", _params);
				lock (this)
				{
					List<IHistoryTransaction> l;
					if (m_pool.TryGetValue(_params.Hash, out l))
					{
						foreach (var transaction in l.Where(_tran => _tran.IsSubRequest(_params)))
							transaction.RemoveSink(_sink);
					}
				}
				_check_items_for_dispose();
			}
			#endregion

			/// <summary>
			/// может ли загрузчик принять дополнительный запрос
			/// </summary>
			/// <remarks>
			/// если за раз выполняется слишком много запросов то заказчику начинает приходить куча http 5** и 4** сообщений
			/// defect#11269 LMAX: 503 (Service Unavailable) and 404 (Not Found) responses due to URL overflow
			/// оказывается, что одновременно разрешается выполнять не более 16 запросов.
			/// плюс если запросили за майнут данных по всем инструментам то освобождается часть слотов,
			/// а проверка входа в пул с DoRequest только раз в 5 секунд...
			/// </remarks>
			bool CanAddRequest
			{
				get
				{
					// Fewer than 10 active transactions means a new one may start; the rest wait
					// in m_delayed_transactions.
					lock (this)
						return 10 > m_active_transactions.Count;
				}
			}
			volatile bool disposed;
			/// <summary>
			/// Transactions grouped by request hash; one bucket can hold several transactions with
			/// different intervals.
			/// </summary>
			readonly Dictionary<string, List<IHistoryTransaction>> m_pool = new Dictionary<string, List<IHistoryTransaction>>();
			readonly List<IHistoryTransaction> m_delayed_transactions = new List<IHistoryTransaction>();
			readonly List<IHistoryTransaction> m_active_transactions = new List<IHistoryTransaction>();
			readonly ICore m_ctx;
			readonly Timer m_delay_loader;

			/// <summary>
			/// делаем запрос
			/// </summary>
			void LoadDataImpl<T>(HDataRequest _params, TOnHistory _sink, LMAX.Common.Utils.TMakeFromStringBar<T> _creator) where T : IBarBase
			{
				// Unknown symbols are rejected before anything is pooled or requested.
				if (!m_ctx.Symbology.Exists(_params.Instrument.ID))
					throw new UnknownSymbolException(_params.Instrument.Name);

				Trace.TraceInformation("HData request: {0}", _params);

				lock (this)
				{
					List<IHistoryTransaction> transactions;
					if (m_pool.TryGetValue(_params.Hash, out transactions))
					{
						// The first transaction in the bucket that covers the requested interval
						// and accepts a new sink gets this sink, and the method returns; otherwise
						// a new transaction joins the same bucket. Example: a request inside an
						// existing closed interval is shared, but if either one ends at now a new
						// transaction is created.
						foreach (var transaction in transactions.Where(_tran => _tran.IsSubRequest(_params)).Where(_tran => _tran.CanAddSink(_params)))
						{
							Trace.TraceInformation("Request params {0} hit in existing {1}", _params, transaction.Params);
							transaction.AddSink(_sink);
							return;
						}
						_add_to_pool(new HistoryTransaction<T>(_params, _sink, this, _creator));
					}
					else
					{
						var transaction = new HistoryTransaction<T>(_params, _sink, this, _creator);
						// The bucket key is the transaction's HashRequest, which equals the
						// request's Hash, so later lookups by _params.Hash find it.
						m_pool[transaction.HashRequest] = new List<IHistoryTransaction>();
						_add_to_pool(transaction);
					}
				}
			}

			void _add_to_pool(IHistoryTransaction _item)
			{
				m_pool[_item.HashRequest].Add(_item);
				// Added to the bucket before DoRequest so that a delayed transaction can still
				// take new sinks and be purged.
				_item.DoRequest();
			}

			bool try_do_request(IHistoryTransaction _item)
			{
				lock (this)
				{
					// Check and insertion happen under the same lock, so the active count cannot
					// pass the limit between them.
					if (!CanAddRequest)
					{
						// Отложим пока можно добавить запрос
						Trace.TraceInformation("DoRequest delay for {0}", _item.Params);
						m_delayed_transactions.Add(_item);
						return false;
					}

					m_active_transactions.Add(_item);
					return true;
				}
			}

			void request_finished(IHistoryTransaction _item)
			{
				Trace.TraceInformation("request_finished for {0}", _item.Params);
				// Frees a slot; delayed transactions are not started here but on the next timer
				// tick.
				lock (this)
					m_active_transactions.Remove(_item);
			}

			#region - интерфейс HistoryTransaction -

			/// <summary>
			/// интерфейс транзакции истории
			/// </summary>
			/// <remarks>
			/// for Diagnostics
			/// </remarks>
			interface IHistoryTransaction : IDisposable
			{
				/// <summary>
				/// Bucket key in HistoryData.m_pool; equal to the request's Hash.
				/// </summary>
				string HashRequest { get; }
				bool IsSubRequest(HDataRequest _params);
				bool CanAddSink(HDataRequest _req);
				void AddSink(MulticastDelegate _sink);
				void RemoveSink(MulticastDelegate _sink);
				bool CanBeDisposed { get; }
				HDataRequest Params { get;  }
				ICore Core { get;  }
				void DoRequest();
				void DoRecoverAfterConnectionLost();
			}
			#endregion

			#region - HistoryTransaction -

			/// <summary>
			/// One history download shared by all sinks with a compatible request. The constructor
			/// hooks HistoricMarketDataReceived; DoRequest takes a slot from the parent and
			/// requests URIs on m_transport's thread; the URIs of the matching response become
			/// HistoryLoader objects, and OnDataLoaded forwards completed loaders to the sinks in
			/// order, disposing the transaction after the last one.
			/// </summary>
			sealed class HistoryTransaction<T> : IHistoryTransaction where T : IBarBase
			{
				/// <param name="_params">параметры</param>
				/// <param name="_sink">делегат над массивом тиков/баров, которые нужно получить</param>
				/// <param name="_parent">HistoryGetter</param>
				/// <param name="_creator">Загрузчик тиков/баров</param>
				public HistoryTransaction(HDataRequest _params, TOnHistory _sink, HistoryData _parent, LMAX.Common.Utils.TMakeFromStringBar<T> _creator)
				{
					m_parent = _parent;
					m_sinks.Add(_sink);
					m_creator = _creator;
					m_ctx = m_parent.m_ctx;
					m_params = _params;
					// Every transaction sees every HistoricMarketDataReceived and keeps only
					// responses carrying its own id.
					m_ctx.Session.HistoricMarketDataReceived += _HistoricMarketDataReceived;
				}

				public ICore Core
				{
					get { return m_ctx; }
				}

				/// <summary>
				/// начинает запрос если можно и откладывает в противном случае
				/// </summary>
				/// <remarks>для доступа из <see cref="HistoryData"/></remarks>
				public void DoRequest()
				{
					Trace.TraceInformation("DoRequest for {0}",
					m_params.ToString());
					// When no slot is free the parent keeps this transaction in its delayed list,
					// and the timer calls DoRequest again later.
					if (m_parent.try_do_request(this))
						_do_send_url_request(0);
				}

				/// <summary>
				/// дополняет существующий запрос дополнительным заказчиком
				/// </summary>
				/// <returns>возможно ли выполнить такое дополнение</returns>
				public bool CanAddSink(HDataRequest _req)
				{
					if (disposed)
						return false;

					// Requests that end at now never share a transaction, in either direction,
					// because their data keeps changing.
					if (m_params.ToIsNow || _req.ToIsNow)
						return false;
					return true;
				}

				public void AddSink(MulticastDelegate _sink)
				{
					// Sinks must be TOnHistory; any other delegate type throws here.
					TOnHistory own_sink = (TOnHistory) _sink;
					lock (m_sinks)
					{
						Trace.Assert(!m_sinks.Contains(own_sink));
						m_sinks.Add(own_sink);
					}

					// The new sink is first replayed the data already forwarded to earlier sinks,
					// and gets the rest through OnDataLoaded.
					fire(own_sink);
				}

				TOnHistory[] Sinks
				{
					get { lock (m_sinks) return m_sinks.ToArray(); }
				}
				readonly List<TOnHistory> m_sinks = new List<TOnHistory>();

				public bool CanBeDisposed
				{
					get
					{
						// True once every sink has been removed; the parent then disposes the
						// transaction even if downloads are still running.
						lock (m_sinks)
							return m_sinks.Empty();
					}
				}

				public HDataRequest Params
				{
					get { return m_params; }
				}

				/// <summary>
				/// удаляем одного из заказчиков
				/// </summary>
				public void RemoveSink(MulticastDelegate _sink)
				{
					lock (m_sinks)
						m_sinks.Remove((TOnHistory) _sink);
				}

				/// <summary>
				/// Sent as the request's instruction id and compared with the id of each
				/// HistoricMarketDataReceived; responses with other ids are ignored.
				/// </summary>
				readonly long id = Utils.RequestIDGen;
				readonly List<HistoryLoader> m_loaders = new List<HistoryLoader>();
				readonly ICore m_ctx;
				readonly HistoryData m_parent;
				readonly LMAX.Common.Utils.TMakeFromStringBar<T> m_creator;
				/// <summary>
				/// Own worker thread: URI requests, response handling, loader starts and data
				/// processing for this transaction run on it one after another.
				/// </summary>
				readonly ActiveObject m_transport = new ActiveObjectOnThread(false);
				/// <summary>
				/// Number of leading loaders whose data has already been forwarded to sinks;
				/// loaders are forwarded strictly in list order.
				/// </summary>
				int m_cur_loaded_idx;

				/// <summary>
				/// неупакованные данные от загрузчиков приходят в одном потоке и можно нижеперечисленных полей не блокировать
				/// упакованными же данными оперирует произвольный поток
				/// </summary>
				/// <remarks>
				/// упакованные данные требуются для быстрого добавления новых клиентов
				/// </remarks>
				/// all: объекты <see cref="HistoryData"/> привязаны к нуждающимся ботам(даже если это будет один бот в треде логики)
				/// и живут столько же, так что не имеет смысла их представаить как синглтон
				public string HashRequest
				{
					get { return m_params.Hash; }
				}

				public bool IsSubRequest(HDataRequest _params)
				{
					return m_params.IsSubInterval(_params);
				}


				void DoAsync(TVoidFunc _func)
				{
					if (disposed)
						return;
					// The thread is started lazily on first use; after disposal all work is
					// dropped.
					if (!m_transport.IsActive)
					{
						m_transport.Start();
					}
					m_transport.DoAsync(_func);
				}

				void fire(byte[] _packed_data, bool _complete)
				{
					// Each sink is called separately so an exception in one is logged and does not
					// stop delivery to the others.
					foreach (var sink in Sinks)
					{
						try
						{
							sink(_packed_data, _complete);
						}
						catch (Exception e)
						{
							Trace.TraceError(e.ToString());
						}
					}
				}

				void fire(TOnHistory _sink)
				{
					if (disposed)
					{
						lock (this)
						{
							if (m_loaders.Empty())
								_sink(Packer.Pack(new T[0]), true);
						}
					}

					lock (this)
					{
						// Replays every forwarded, completed loader to the single new sink; only
						// the final loader in the list is flagged as complete. Example: with 3
						// loaders and 2 forwarded, loaders 0 and 1 are replayed as not complete,
						// and the third arrives through OnDataLoaded.
						for (int i = 0; i < m_cur_loaded_idx; ++i)
						{
							var loader = m_loaders[i];
							if (loader.IsComplete)
							{
								try
								{
									loader.SendData(m_loaders.Count == i + 1, _sink, m_params);
								}
								catch (Exception _e)
								{
									Trace.TraceError(_e.ToString());
								}
							}
						}
					}
				}

				/// <summary>
				/// вызывается загрузчиками данных по отдельным url для выполнения запросов
				/// </summary>
				/// <remarks>
				/// запрос указанного подключения выполнен - посылаем клиентвам доступные нам данные
				/// </remarks>
				void OnDataLoaded()
				{
					Trace.TraceInformation("OnDataLoaded for {0}", m_params.ToString());
					if (disposed)
						return;

					bool is_complete = false;
					lock (this)
					{
						// Walks forward from m_cur_loaded_idx and stops at the first incomplete
						// loader, even if later ones are done. Example: loaders [A done, B
						// pending, C done] send only A; when B finishes, B and then C are sent, C
						// as complete.
						while (m_cur_loaded_idx < m_loaders.Count)
						{
							var loader = m_loaders[m_cur_loaded_idx];
							if (!loader.IsComplete)
								break;

							is_complete = m_loaders.Count == m_cur_loaded_idx + 1;
							loader.SendData(is_complete, fire, m_params);
							++m_cur_loaded_idx;
						}
					}

					// Once the final loader has been forwarded the transaction tears itself down,
					// which also frees its slot in the parent.
					if (is_complete)
						Dispose();
				}

				#region - IDisposable Members -

				/// <summary>
				/// release resources
				/// </summary>
				/// <remarks>работа по освобождению ресурсов может занять какое-то время</remarks>
				/// <remarks>
				/// Удаление объекта возможно только после сообщения лув о том, что запрос завершен.
				/// Если этого не делать то будут продолжать приходить данные в делегат уже перестветпованный ботом.
				/// В итоге получается бага с нарастающей задержкой в фках.
				/// Одна проблема - если лмакс не отрабатывает запрос то объекты, и то, что они дергают - текут с скоростью запрсов.
				/// </remarks>
				public void Dispose()
				{
					// Dispose can be reached from OnDataLoaded running on m_transport's own
					// thread, so the teardown, which disposes m_transport, is handed to another
					// thread.
					new Action(dispose_impl).BeginInvoke(_ar => { }, null);
				}

				void dispose_impl()
				{
					if (disposed)
						return;
					disposed = true;

					// The slot is released first so a delayed transaction can start on the next
					// timer tick.
					m_parent.request_finished(this);
					stop_work();
					m_transport.Dispose();
				}

				public void DoRecoverAfterConnectionLost()
				{
					if (disposed)
						return;
					DoAsync(DoRecoverAfterConnectionLostImpl);
				}

				void DoRecoverAfterConnectionLostImpl()
				{
					Trace.TraceInformation("DoRecoverAfterConnectionLostImpl for {0}", m_params.ToString());
					if (disposed)
						return;

					List<HistoryLoader> disposed_loaders = new List<HistoryLoader>();
					List<HistoryLoader> re_loaders = new List<HistoryLoader>();
					bool emulate_reconnect;
					lock (this)
					{
						// No loaders means the URI response never arrived, so recovery asks for
						// the URIs again instead of restarting downloads.
						emulate_reconnect = m_loaders.Count == 0;

						// Only unfinished loaders after the forwarded ones are replaced, and in
						// the same slots, so delivery order is unchanged.
						for (var i = m_cur_loaded_idx; i < m_loaders.Count; i++)
						{
							var loader = m_loaders[i];
							if (loader.IsComplete)
								continue;
							var new_loader = new HistoryLoader(loader.Uri, this);
							m_loaders[i] = new_loader;
							disposed_loaders.Add(loader);
							re_loaders.Add(new_loader);
						}
					}

					if (emulate_reconnect)
					{
						_do_send_url_request(0);
						return;
					}

					// Old loaders are disposed and new ones started outside the lock; starting
					// only queues work on the transport thread.
					foreach (var loader in disposed_loaders)
						loader.Dispose();
					foreach (var new_loader in re_loaders)
						new_loader.LoadAsync();
				}

				void stop_work()
				{
					// Unhooking first stops new URI responses from creating loaders while the list
					// is being cleared.
					m_ctx.Session.HistoricMarketDataReceived -= _HistoricMarketDataReceived;
					HistoryLoader[] loaders;
					lock (this)
					{
						loaders = m_loaders.ToArray();
						m_loaders.Clear();
						m_cur_loaded_idx = 0;
					}
					foreach (var l in loaders)
						l.Dispose();
				}

				volatile bool disposed;
				#endregion

				#region - запросы заказчика -

				/// <summary>
				/// запрашивает url где посмотреть данные в ответ на исходный запрос и только после этого начинает запрашивать эти данные
				/// </summary>
				void _do_send_url_request(int iter)
				{
					DoAsync(() => _send_url_request(iter));
				}

				void _send_url_request(int iter)
				{
					if (disposed)
						return;

					// Up to 500 attempts, 100 ms apart, and retries continue only while the
					// connection is logged in; a failure while logged out ends the attempts,
					// leaving recovery to the next login.
					if (iter < 500)
					{
						try
						{
							// The success callback does nothing; the URIs arrive later through
							// HistoricMarketDataReceived with this id.
							m_ctx.Session.RequestHistoricMarketData(m_params.MakeRequest(id), () => { }, Utils.FailureCallback(m_params.ToString()));
							Trace.TraceInformation("Request urls for {0} successed", m_params.ToString());
						}
						catch (Exception e)
						{
							if (m_ctx.State == ConnectionState.Login)
							{
								Trace.TraceError("Error during request: {0}", e);
								Thread.Sleep(100);
								_do_send_url_request(iter + 1);
							}
						}
					}
					else
					{
						Trace.TraceError("Request urls for {0} failed {1} times. Emulate no data.", m_params.ToString(), iter);
						// After 500 failures an empty URI list with this transaction's own id is
						// fed in, so sinks get an empty, complete result and the transaction
						// disposes itself.
						_HistoricMarketDataReceived(id.ToString(CultureInfo.InvariantCulture), new List<Uri>());
					}

				}

				/// <summary>
				/// событие в которое прилетают все события биржи
				/// </summary>
				void _HistoricMarketDataReceived(string instructionId, List<Uri> uris)
				{
					// The list is copied before the hand-off so the worker thread does not share
					// the caller's list.
					var _cloned = uris.ToList();
					DoAsync(() => _HistoricMarketDataReceivedImpl(instructionId, _cloned));
				}

				void _HistoricMarketDataReceivedImpl(string instructionId, List<Uri> uris)
				{
					if (disposed)
						return;

					if (id.ToString(CultureInfo.InvariantCulture) != instructionId)
						return;
					// No files for this request: sinks get an empty, complete result and disposal
					// is queued on the processing channel.
					if (uris.Count == 0)
					{
						fire(Packer.Pack(new T[0]), true);
						m_ctx.Async(Dispose);
						return;
					}
					lock (this)
					{
						// Loaders are created in the reverse of the received order, and data is
						// forwarded in that reversed order.
						uris.Reverse();
						Uri prev = null;
						foreach (Uri t in uris)
						{
							// Only neighbouring URIs are compared, so this assertion catches a URI
							// repeated back to back.
							Trace.Assert(prev != t);
							m_loaders.Add(new HistoryLoader(t, this));
							prev = t;
						}
						foreach (var loader in m_loaders)
							loader.LoadAsync();
					}
				}

				List<Uri> filter_dublicates(List<Uri> uris)
				{
					if (uris.Count == 0)
						return uris;

					var new_uris = new List<Uri>(uris.Count);
					var first = uris[0];
					new_uris.Add(first);

					for (int i = 1; i < uris.Count; i++)
					{
						var current = uris[i];
						if (!new_uris.Contains(current))
							new_uris.Add(current);
					}

					return new_uris;
				}
				#endregion

				/// <summary>
				/// загрузчик файлов с данными
				/// </summary>
				/// <remarks>
				/// т.е. то что одной текущей транзакцией запрашивается больше одного url
				/// а поэтэму может сложховать один из находящихся в работе
				/// без таймаута бот выходил из строя надолго.
				/// </remarks>
				sealed class HistoryLoader : IDisposable
				{

					#region - загрузчик -

					const int c_requests_limit = 3;				// Сколько раз пробуем подгрузить из-за остановки
					const int c_time_out_ms = 1000 * 10;		// Через сколько времени проверяем не зависла ли подгрузка

					public HistoryLoader(Uri m_url, HistoryTransaction<T> m_parent)
					{
						this.m_url = m_url;
						this.m_parent = m_parent;
						// Downloads carry the session id as the Cookie header and the session's
						// user agent.
						m_downloader.Headers.Add("Cookie", m_parent.m_ctx.Session.Id);
						m_downloader.Headers.Add("user-agent", m_parent.m_ctx.Session.UserAgent);
						m_downloader.DownloadDataCompleted += _downloader_DownloadDataCompleted;
						m_downloader.DownloadProgressChanged += _downloader_DownloadProgressChanged;
					}

					void _downloader_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
					{
						// Any progress refreshes the stall timestamp read by the guardian; a log
						// line is written only when the percentage changes.
						m_proggress_last_updt = DateTime.Now;
						if (m_proggress_last_prcnt != e.ProgressPercentage)
						{
							Trace.TraceInformation("download from {0} progress: {1}%", m_url, e.ProgressPercentage);
						}
						m_proggress_last_prcnt = e.ProgressPercentage;
					}

					/// <summary>
					/// начинает загружать и после завершения оповещает владельца
					/// </summary>
					public void LoadAsync()
					{
						m_parent.DoAsync(run_download);
					}

					void run_download()
					{
						if (disposed)
							return;

						// A cached file is processed instead of downloading; in that case no
						// guardian is started.
						if (_check_cache())
							return;

						_stop_guardian();
						Trace.TraceInformation(string.Format("start download from {0} for parent {1}", m_url, m_parent.Params));
						m_downloader.DownloadDataAsync(m_url);
						_start_guardian();
					}

					private bool _check_cache()
					{
						// Reload requests, disabled caching and requests ending at now always
						// download; an empty cached file counts as a miss, and any read error is
						// logged and falls back to a download.
						if (m_parent.Params.IsReload)
							return false;

						if (!m_parent.Core.Params.CacheDownloadedFiles || m_parent.m_params.ToIsNow)
							return false;

						try
						{
							// One lock shared by all loaders guards cache reads and writes, so a
							// file is never read while another loader writes it.
							lock (s_file_cache_locker)
							{
								var file = new FileInfo(CachePath);
								if (file.Exists)
								{
									var bytes = File.ReadAllBytes(file.FullName);
									if (0 < bytes.Length)
									{
										Trace.TraceInformation("File {0} in cache founded: {1}", m_url, file.FullName);
										run_process_data(bytes);
										return true;
									}
								}
							}
						}
						catch (Exception _e)
						{
							Trace.TraceError(_e.ToString());
						}

						return false;
					}

					void run_process_data(byte[] _content)
					{
						// The bytes are copied and parsed on the transaction's worker thread,
						// where all processing for this transaction runs.
						var _cloned = _content.ToArray();
						m_parent.DoAsync(() => process_data(_cloned));
					}

					string CachePath
					{
						get
						{
							// Mirrors the URL's host and path under the temp directory and creates
							// the directory on every access, so the path can be written at once.
							var path = String.Format("{0}/{1}/{2}",
								Path.GetTempPath(),
								m_url.Host,
								m_url.AbsolutePath);
							FileInfo file = new FileInfo(path);
							if (!String.IsNullOrEmpty(file.DirectoryName))
								Directory.CreateDirectory(file.DirectoryName);
							return file.FullName;
						}
					}

					public Uri Uri
					{
						get { return m_url; }
					}

					/// <summary>
					/// стережет загрузку данных, если сервер не шлет данных, то просто убиваем загрузку
					/// </summary>
					void _start_guardian()
					{
						_stop_guardian();
						m_proggress_last_updt = DateTime.Now;
						m_proggress_last_prcnt = 0;
						// Checks every 10 seconds and cancels the download once a minute has
						// passed without progress. Example: with the last progress at 0 s, the
						// first check at or after 60 s cancels, so somewhere between 60 and 70 s.
						m_re_downloader = new Timer(
							_dummy =>
							{
								if (disposed)
									return;
								if (DateTime.Now - m_proggress_last_updt < TimeSpan.FromMinutes(1))
									return;
								m_downloader.CancelAsync();
							}
						, null
						, c_time_out_ms, c_time_out_ms
						);
					}

					void _stop_guardian()
					{
						m_re_downloader.Dispose(5 * 1000);
					}

					void _downloader_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
					{
						if (!e.Cancelled)
						{
							if (e.Error == null)
							{
								// A late success after the loader was already marked complete is
								// ignored.
								if (m_complete)
									return;

								Trace.TraceInformation(String.Format("download from {0} complete", m_url));
								run_process_data(e.Result);
								if (m_parent.Core.Params.CacheDownloadedFiles)
									lock (s_file_cache_locker)
									{
										try
										{
											// Cache write failures are swallowed; the data has
											// already been queued for processing.
											File.WriteAllBytes(CachePath, e.Result);
										}
										catch { }
									}
							}
							else
							{
								Trace.TraceWarning("download from {0} failed: {1}", m_url, e.Error);
								// A download error is not retried: the loader counts as complete
								// with no data, so the transaction can still move past it.
								m_complete = true;
								m_parent.OnDataLoaded();
							}
						}
						else // Убили по таймауту
						{
							Trace.TraceWarning("download from {0} was cancelled", m_url);
							// Pre-increment: cancellations 1, 2 and 3 restart the download, and
							// the 4th gives up, so at most four attempts are made.
							if (c_requests_limit >= ++m_request_count)
								LoadAsync();
							else
							{
								Trace.TraceWarning("download from {0} was finished unsuccessfully after {1} attempt(s).", m_url, m_request_count);
								m_complete = true;
								m_parent.OnDataLoaded();
							}
						}
					}

					readonly Uri m_url;
					readonly HistoryTransaction<T> m_parent;
					volatile bool m_complete;
					Timer m_re_downloader;
					readonly WebClient m_downloader = new WebClient();
					volatile int m_request_count;
					int m_proggress_last_prcnt;
					DateTime m_proggress_last_updt;
					volatile bool disposed;
					static readonly object s_file_cache_locker = new object();
					/// <summary>
					/// Parsed items in file order; filled under the lock in process_data and read
					/// under the same lock in FilteredData.
					/// </summary>
					readonly Deque<T> m_data = new Deque<T>();

					#endregion
					/// <summary>
					/// ленивый обработчик данных
					/// извлекает данные в поисках подходящих баров до тех пор покуда бот не нанагибается
					/// </summary>
					/// <param name="_req">запрос</param>
					/// <returns>(еще ли что есть)/(указанные с начала или до конца бары)</returns>
					/// <remarks>
					/// транзакция в многопоточной среде
					/// </remarks>
					IEnumerable<KeyValuePair<bool, T[]>> FilteredData(HDataRequest _req)
					{
						// Items whose time falls in the request's interval are paged out in groups
						// of 100000, and a final page flagged true always follows, possibly empty.
						// Example: 250000 hits give pages of 100000, 100000 and 50000, with only
						// the last flagged. The lock stays held while the caller handles each
						// page.
						var results = new List<T>();
						lock (this)
						{
							foreach (T tick in m_data)
							{
								if (_req.IntervalHit(tick.Time))
									results.Add(tick);

								if (100000 <= results.Count)
								{
									var array = results.ToArray();
									results.Clear();
									yield return new KeyValuePair<bool, T[]>(false, array);
								}
							}
						}
						yield return new KeyValuePair<bool, T[]>(true, results.ToArray());
					}

					public bool IsComplete
					{
						get { return m_complete; }
					}

					public void SendData(bool is_last, TOnHistory _sink, HDataRequest _params)
					{
						var data_pages = FilteredData(_params);
						bool any_data = false;
						int count = 0;
						foreach (var lst_to_send in data_pages)
						{
							// A page is marked complete only when it is the final page of the
							// final loader, so a sink sees complete exactly once per transaction.
							_sink(Packer.Pack(lst_to_send.Value), lst_to_send.Key && is_last);
							count += lst_to_send.Value.Length;
							any_data = true;
						}

						if (is_last && !any_data)
						{
							_sink(Packer.Pack(new T[0]), true);
						}

						if (any_data)
							Trace.TraceInformation("Sent {0} bars for request {1}", count, _params);
						else if (is_last)
							Trace.TraceInformation("Sent NO DATA for request {0}", _params);
					}

					void process_data(byte[] _bytes)
					{
						if (disposed)
							return;
						try
						{
							using (var zip_is = new GZipInputStream(new MemoryStream(_bytes, false)))
							using (var sr = new StreamReader(zip_is))
							{
								lock (this)
								{
									// The parser gets each line together with the line before it;
									// the first line is paired with null.
									string prev_line = null;
									while (!sr.EndOfStream)
									{
										var line = sr.ReadLine();
										Accept(line, prev_line);
										prev_line = line;
									}
								}
							}

							Trace.TraceInformation("{0} bars loaded from {1}", m_data.Count, m_url);
							// Completion is set only after every line has been parsed; if
							// decompression or reading throws, the error goes to Trace.Fail and
							// this loader stays incomplete.
							m_complete = true;
							m_parent.OnDataLoaded();
						}
						catch (Exception e)
						{
							Trace.Fail(e.ToString());
						}
					}

					void Accept(string _line, string _prev_line)
					{
						try
						{
							T[] data;
							// Если плохо рапарсился - все до него идет в топку!
							if (m_parent.MakeDataFromString(_line, _prev_line, out data))
							{
								foreach (var t in data)
									if (t.Valid)
										m_data.Add(t);
									else
										Trace.TraceInformation("skip bad bar: {1}( {0} )", _line, t);
							}
						}
						catch (Exception) { }
					}

					public void Dispose()
					{
						if (disposed)
							return;
						disposed = true;
						// The guardian is stopped and the handlers removed before cancelling, so
						// the cancellation does not come back here as a retry.
						_stop_guardian();
						m_downloader.DownloadProgressChanged -= _downloader_DownloadProgressChanged;
						m_downloader.DownloadDataCompleted -= _downloader_DownloadDataCompleted;
						m_downloader.CancelAsync();
						m_downloader.Dispose();
					}
				}

				/// <summary>
				/// создает данные на основе загруженного массива
				/// </summary>
				bool MakeDataFromString(string _line, string _prev_line, out T[] _bars)
				{
					// Passes the request parameters to the creator so parsing can use the
					// request's settings.
					return m_creator(_line, _prev_line, m_params, out _bars);
				}
				readonly HDataRequest m_params;
			}
			#endregion
		}
		#endregion

		#region - пул realtime подписок -

		/// <summary>
		/// класс обрабатывает получение и подписку на текущие данные
		/// </summary>
		sealed class RTPool : LMAX.Common.Utils.MarshalByRefObjectInfiniteLifeTime, IRealTimeData
			, IDisposable
		{
			#region - открытый контракт IRealTimeData -


			/// <summary>
			/// Low-priority subscriptions are queued on m_subcribe_channel; high-priority ones
			/// subscribe on the caller's thread.
			/// </summary>
			public RTPool(ICore _ctx)
			{
				m_ctx = _ctx;
				m_subcribe_channel = new ActiveObjectOnThread(true);
				m_ctx.ConnectionStateChanged += _ConnectionStateChanged;
			}

			SubscribeHelper access_item(Instrument _instr, bool _high_priority)
			{
				// Unknown symbols are rejected before a subscriber is created.
				if (!m_ctx.Symbology.Exists(_instr.ID))
					throw new UnknownSymbolException(_instr.Name);

				lock (m_pool)
				{
					RTSubscriber item;
					if (!m_pool.TryGetValue(_instr, out item))
					{
						item = new RTSubscriber(m_ctx, _instr);
						m_pool.Add(_instr, item);
					}

                    // The actual session subscription happens when the returned helper is
                    // disposed, so callers attach their handlers inside a using block first; a
                    // null channel makes it synchronous.
                    return new SubscribeHelper(item, _high_priority ? null : m_subcribe_channel);
				}
			}

			void ReSubscribe()
			{
				RTSubscriber[] items;
				lock (m_pool)
				{
					// The pool is copied under the lock and resubscribed outside it, because each
					// resubscription calls the session.
					items = new RTSubscriber[m_pool.Values.Count];
					m_pool.Values.CopyTo(items, 0);
				}

				foreach (RTSubscriber item in items)
					item.ReSubscribe();
			}

			/// <summary>
			/// подписывает клиента на получение данных
			/// </summary>
			/// <param name="_request">данные о интересующем активе</param>
			/// <param name="_sink">делегат(клиента), куда будут приходить запрашиваемые данные</param>
			/// <param name="_dont_fire_cur_state">не посылать первоначальное состояние</param>
			public void SubscribeToRT(RTDataRequest _request, TOnRealTime _sink, bool _dont_fire_cur_state)
			{
				// Without an explicit priority, subscriptions are high priority and subscribe on
				// the caller's thread.
				SubscribeToRT(_request, _sink, _dont_fire_cur_state, true);
			}

			public void SubscribeToRT(RTDataRequest _request, TOnRealTime _sink)
			{
				SubscribeToRT(_request, _sink, false);
			}
            
			public void SubscribeToRT(RTDataRequest _request, TOnRealTime _sink, bool _dont_fire_cur_state, bool _high_priority)
			{
				// The helper is disposed even when an unsupported field throws, so the instrument
				// is subscribed on the session in that case as well.
				using (var item = access_item(_request.Instrument, _high_priority))
				{
					switch (_request.Field)
					{
						case FieldType.AskBid:
							item.Item.SubscribeOnAskBid(_sink, _dont_fire_cur_state);
							break;
						case FieldType.Trade:
							item.Item.SubscribeTrade(_sink, _dont_fire_cur_state);
							break;
						case FieldType.Ask:
							item.Item.SubscribeOnAsk(_sink, _dont_fire_cur_state);
							break;
						case FieldType.Bid:
							item.Item.SubscribeOnBid(_sink, _dont_fire_cur_state);
							break;
						default:
							throw new UnsupportedFiledTypeException(_request.Field);
					}
				}
			}

			/// <summary>
			/// делигат для клиента
			/// </summary>
			/// <param name="_request">инструмент</param>
			/// <param name="_sink">на какие биды он подписался</param>
			public void UnSubscribeFromRT(RTDataRequest _request, TOnRealTime _sink)
			{
				// The dictionary indexer throws if no subscriber exists for the instrument; an
				// unknown field removes nothing but still runs the disposal check.
				RTSubscriber item = get_item(_request.Instrument);
				switch (_request.Field)
				{
					case FieldType.Ask:
						item.OnAsk -= _sink;
						break;
					case FieldType.Bid:
						item.OnBid -= _sink;
						break;
					case FieldType.AskBid:
						item.OnAskBid -= _sink;
						break;
					case FieldType.Trade:
						item.OnTrade -= _sink;
						break;
				}
				_check_for_dispose(item);
			}

			void _check_for_dispose(RTSubscriber _item)
			{
				// Checked again under the lock because a handler may have been added between the
				// first check and taking the lock; once removed, later events for that instrument
				// find no entry and are dropped.
				if (!_item.HaveSubscribers)
				{
					lock (m_pool)
					{
						if (!_item.HaveSubscribers)
						{
							m_pool.Remove(_item.Instrument);
							_item.Dispose();
						}
					}
				}
			}

			RTSubscriber get_item(Instrument instrument)
			{
				lock (m_pool)
				{
					return m_pool[instrument];
				}
			}

			bool try_get_item(Instrument instrument, out RTSubscriber _result)
			{
				lock (m_pool)
				{
					return m_pool.TryGetValue(instrument, out _result);
				}
			}

			#endregion

			public void SubscribeDOM(DomRequest _request, TOnDOM _sink)
			{
				// DOM and status line subscriptions are always high priority.
				using (var item = access_item(_request.Instrument, true))
				{
					item.Item.OnDOM += _sink;
				}
			}

			public void UnSubscribeDOM(DomRequest _request, TOnDOM _sink)
			{
				RTSubscriber item = get_item(_request.Instrument);
				item.OnDOM -= _sink;
				_check_for_dispose(item);
			}

			public void SubscribeSL(StatusLineRequest _request, TOnStatusLine _sink)
			{
				using (var item = access_item(_request.Instrument, true))
				{
					item.Item.OnStatusLine += _sink;
				}
			}

			public void UnSubscribeSL(StatusLineRequest _request, TOnStatusLine _sink)
			{
				RTSubscriber item = get_item(_request.Instrument);
				item.OnStatusLine -= _sink;
				_check_for_dispose(item);
			}

			/// <summary>
			/// отписываем всех подписчиков
			/// </summary>
			public void Dispose()
			{
				if (disposed)
					return;
 				disposed = true;
				m_ctx.ConnectionStateChanged -= _ConnectionStateChanged;
				// Subscribers are disposed under the pool lock, after which incoming events find
				// nothing to deliver to.
				lock (m_pool)
				{
					foreach (var sub in m_pool.Values)
					{
						sub.Dispose();
					}
					m_pool.Clear();
				}
				m_subcribe_channel.Dispose();
			}
			
			void _MarketDataChanged(OrderBookEvent onOrderBookEvent)
			{
				RTSubscriber item;
				// A key Instrument is built from the event's id to find the subscriber; events for
				// instruments nobody subscribed to are ignored.
				if (try_get_item(new Instrument(onOrderBookEvent.InstrumentId), out item))
				{
					item.MarketDataChanged(onOrderBookEvent);
				}
			}

			void _ConnectionStateChanged(ConnectionState _old_state, ConnectionState _new_state)
			{
				switch (_new_state)
				{
					case ConnectionState.Login:
						// On each login the handler is attached and every pooled instrument is
						// subscribed again, since subscriptions from the previous session do not
						// carry over.
						m_ctx.Session.MarketDataChanged += _MarketDataChanged;
						ReSubscribe();
						break;
					case ConnectionState.Logout:
						m_ctx.Session.MarketDataChanged -= _MarketDataChanged;
						break;
				}
			}

			/// <summary>
			/// One per instrument: keeps the handler lists and the last ask, bid, trade, DOM and
			/// status line so a new handler can be sent the current state at once.
			/// </summary>
			sealed class RTSubscriber : IDisposable
			{
				public RTSubscriber(ICore _ctx, Instrument _symbol)
				{
					m_ctx = _ctx;
					m_symbol = _symbol;
					Trace.Assert(!string.IsNullOrEmpty(m_symbol.Name));
				}

				public void Subscribe(ActiveObject _channel)
				{
					// The session subscription is made once per subscriber; later calls do
					// nothing, and ReSubscribe repeats it only if it was made.
					if (!m_subscribed)
					{
						m_subscribed = true;
						if (_channel == null)
						{
							_do_subscribe();
						}
						else
						{
							_channel.DoAsync(_do_subscribe);
						}
					}
				}

				public void ReSubscribe()
				{
					if (m_subscribed)
					{
						_do_subscribe();
					}
				}

				void _do_subscribe()
				{
					// After disposal no subscription is sent; failures are logged and not retried
					// until the next login.
					if (disposed)
						return;
					try
					{
						Trace.Assert(!string.IsNullOrEmpty(m_symbol.Name));
						Trace.TraceInformation("Subscribe for {0} ...", m_symbol);
                        m_ctx.Session.Subscribe(new OrderBookSubscriptionRequest(m_symbol.MyID), () => { }, Utils.FailureCallback(string.Format("Request data for {0} failed", m_symbol.Name)));
					}
					catch (Exception e)
					{
						Trace.TraceError(e.ToString());
					}
				}
				public Instrument Instrument { get { return m_symbol; } }

				public bool HaveSubscribers
				{
					get
					{
						lock (this)
							return null != OnAsk || null != OnBid || null != m_on_dom_event || null != OnAskBid || null != OnTrade || null != m_on_sl_event;
					}
				}

				static void _fire_impl(TOnDOM _delegate, params DOMData[] _ticks)
				{
					// The DOM message is packed once and each handler is called separately, so one
					// throwing handler does not stop the others.
					if (ReferenceEquals(_delegate, null))
						return;
					var msg = Packer.PackDOM(_ticks);
					foreach (Delegate deleg in _delegate.GetInvocationList())
					{
						var realDeleg = (TOnDOM)deleg;
						try
						{
							realDeleg(msg);
						}
						catch (Exception e)
						{
							Trace.TraceError(e.ToString());
						}
					}
				}

				static void _fire_impl(TOnRealTime _delegate, params RTTick[] _ticks)
				{
					if (ReferenceEquals(_delegate, null))
						return;

					foreach (Delegate deleg in _delegate.GetInvocationList())
					{
						var realDeleg = (TOnRealTime)deleg;
						try
						{
							realDeleg(_ticks);
						}
						catch (Exception e)
						{
							Trace.TraceError(e.ToString());
						}
					}
				}

				static void _fire_impl(TOnStatusLine _delegate, StatusLine _sl)
				{
					if (ReferenceEquals(_delegate, null))
						return;

					foreach (Delegate deleg in _delegate.GetInvocationList())
					{
						var realDeleg = (TOnStatusLine)deleg;
						try
						{
							realDeleg(_sl);
						}
						catch (Exception e)
						{
							Trace.TraceError(e.ToString());
						}
					}
				}

				static T CloneDelegate<T>(T _inp) where T : class, ICloneable
				{
					// Gives a snapshot of the delegate taken under the lock, so invoking it
					// afterwards is not affected by handlers added or removed meanwhile.
					return ReferenceEquals(null, _inp) ? null : (T) _inp.Clone();
				}

				void _refire(TOnDOM _delegate)
				{
					DOMData dom;
					lock (this)
						dom = m_last_dom;
					// Nothing is sent to the new handler until the first order book event has
					// arrived.
					if (null != dom)
						_delegate(Packer.PackDOM(dom));
				}

				void _refire(TOnStatusLine _delegate)
				{
					StatusLine? sl;
					lock (this)
						sl = m_last_sl;
					if (sl.HasValue)
						_delegate(sl.Value);
				}

				void _refire(TOnRealTime _delegate, params RTTick?[] _last)
				{
					var _cloned_delegate = CloneDelegate(_delegate);
					// Replays on the processing channel, one call per stored tick that has a
					// value; for AskBid that is ask then bid, and a missing value is skipped.
					m_ctx.Async(
						() =>
						{
							try
							{
								foreach (var last in _last)
									if (last.HasValue)
										_cloned_delegate(last.Value);
							}
							catch (Exception e)
							{
								Trace.TraceWarning(e.ToString());
							}
						}
					);
				}

				/// <summary>
				/// слался срм лмакса - fire делегатов - заказчикам
				/// </summary>
				internal void MarketDataChanged(OrderBookEvent onOrderBookEvent)
				{
					TOnRealTime ask_del = null, bid_del = null, askbid_del = null, trade_del = null;
					TOnDOM dom_del;
					TOnStatusLine sl_del;
					RTTick? ask_tick = null, bid_tick = null;
					RTTick[] trades_ticks = null;
					var ab_list = new List<RTTick>(2);
					// Under the lock only state is updated and delegate snapshots taken; all
					// handlers run afterwards outside it, in the order ask, bid, ask/bid, DOM,
					// status line, trade. Example: an event where only the bid volume changed
					// gives no bid tick and no ask/bid call, but DOM and status line still fire.
					lock (this)
					{
						if (0 < onOrderBookEvent.BidPrices.Count)
						{
							// Best bid and best ask are taken from the first price level of each
							// side; an empty side leaves the stored value unchanged.
							var new_bid = new RTTick(FieldType.Bid, onOrderBookEvent.BidPrices[0], onOrderBookEvent.Timestamp, m_symbol.MyID);
							if (CheckForChanged(m_last_bid, new_bid))
							{
								ab_list.Add(new_bid);
								bid_del = CloneDelegate(OnBid);
								bid_tick = m_last_bid = new_bid;
							}
						}
						if (0 < onOrderBookEvent.AskPrices.Count)
						{
							var new_ask = new RTTick(FieldType.Ask, onOrderBookEvent.AskPrices[0], onOrderBookEvent.Timestamp, m_symbol.MyID);
							if (CheckForChanged(m_last_ask, new_ask))
							{
								ab_list.Add(new_ask);
								ask_del = CloneDelegate(OnAsk);
								ask_tick = m_last_ask = new_ask;
							}
						}
						if (!m_ctx.Settings.BuildTradesFromAskBid)
						{
							if (onOrderBookEvent.HasLastTradedPrice)
							{
								var new_trade = new RTTick(FieldType.Trade, onOrderBookEvent.Timestamp, (double)onOrderBookEvent.LastTradedPrice, 0, m_symbol.MyID);
								if (CheckForChanged(m_last_trade, new_trade))
								{
									trade_del = CloneDelegate(OnTrade);
									m_last_trade = new_trade;
									trades_ticks = new[] {new_trade};
								}
							}
						}
						else
						{
							// With trades built from quotes, the ask and bid ticks that changed in
							// this event become the trades, ordered by time, and the latest
							// becomes the stored last trade.
							if (ab_list.Count > 0)
							{
								trade_del = CloneDelegate(OnTrade);
								ab_list.Sort((_1, _2) => _1.Time.CompareTo(_2.Time));
								m_last_trade = ab_list[ab_list.Count - 1];
								trades_ticks = ab_list.ToArray();
							}
						}

						if (0 < ab_list.Count)
							askbid_del = CloneDelegate(OnAskBid);
						// DOM and status line are stored on every event so new DOM or status line
						// handlers can be sent them.
						m_last_dom = new DOMData(onOrderBookEvent);
						m_last_sl = new StatusLine(onOrderBookEvent);
						dom_del = CloneDelegate(m_on_dom_event);
						sl_del = CloneDelegate(m_on_sl_event);
					}
					// если после плотного обстрела рт информацией подпишить "все рты" оне будут присылать старье
					// потому что при подписке лмакс не присылает актуальных данных
					if (null != ask_del)
						_fire_impl(ask_del, ask_tick.Value);
					if (null != bid_del)
						_fire_impl(bid_del, bid_tick.Value);
					if (null != askbid_del)
						_fire_impl(askbid_del, ab_list.ToArray());
					_fire_impl(dom_del, new DOMData(onOrderBookEvent));
					StatusLine sl = new StatusLine(onOrderBookEvent);
					_fire_impl(sl_del, sl);
					if (null != trade_del)
						_fire_impl(trade_del, trades_ticks);
					// Warns when the event time is at least 5 seconds behind local time, at most
					// once every 30 seconds.
					if (DateTime.Now - sl.Time.ToLocalTime() >= TimeSpan.FromSeconds(5) &&
						DateTime.Now - m_last_logging_time >= TimeSpan.FromSeconds(30))
					{
						m_last_logging_time = DateTime.Now;
						Trace.TraceWarning("!!! Realtime delayed !!! Tick time - {0}, local time - {1}", sl.Time.ToLocalTime(), DateTime.Now);
					}
				}

				DateTime m_last_logging_time = DateTime.Now;

				/// <summary>
				/// BestBid меняется не только когда меняется цена, но и когда у этой цены меняется обьем
				/// поэтому нужно смотреть - изменился ли сам бид и не слать сообщение если изменился только объем
				/// </summary>
				static bool CheckForChanged(RTTick? _prev, RTTick _el)
				{
					// Only the price value is compared. Example: a previous bid of 1.2345 followed
					// by 1.2345 with a new volume is not a change.
					return !_prev.HasValue || _prev.Value.Data != _el.Data;
				}


				internal event TOnRealTime OnAsk;
				internal void SubscribeOnAsk(TOnRealTime _value, bool _dont_fire)
				{
					// The handler is added before the replay, so it may receive the stored value
					// and a fresh event close together.
					OnAsk += _value;
					if (!_dont_fire)
						_refire(_value, m_last_ask);
				}
				internal event TOnRealTime OnBid;
				internal void SubscribeOnBid(TOnRealTime _value, bool _dont_fire)
				{
					OnBid += _value;
					if (!_dont_fire)
						_refire(_value, m_last_bid);
				}
				internal event TOnRealTime OnAskBid;
				internal void SubscribeOnAskBid(TOnRealTime _value, bool _dont_fire)
				{
					OnAskBid += _value;
					if (!_dont_fire)
						_refire(_value, m_last_ask, m_last_bid);
				}
				internal event TOnRealTime OnTrade;
				internal void SubscribeTrade(TOnRealTime _value, bool _dont_fire)
				{
					OnTrade += _value;
					if (!_dont_fire)
						_refire(_value, m_last_trade);
				}
				public event TOnDOM OnDOM
				{
					// Adding a DOM or status line handler always replays the stored value, with no
					// opt-out as for the ticks.
					add { m_on_dom_event = (TOnDOM)Delegate.Combine(m_on_dom_event, value); _refire(value); }
					remove { m_on_dom_event = (TOnDOM)Delegate.Remove(m_on_dom_event, value); }
				}
				public event TOnStatusLine OnStatusLine
				{
					add { m_on_sl_event = (TOnStatusLine)Delegate.Combine(m_on_sl_event, value); _refire(value); }
					remove { m_on_sl_event = (TOnStatusLine)Delegate.Remove(m_on_sl_event, value); }
				}

				public void Dispose()
				{
					if (disposed)
						return;
					// Only marks the subscriber; from then on _do_subscribe sends nothing.
					disposed = true;
				}
				readonly ICore m_ctx;
				readonly Instrument m_symbol;
				volatile bool m_subscribed;
				DOMData m_last_dom;
				StatusLine? m_last_sl;
				RTTick? m_last_ask;
				RTTick? m_last_bid;
				RTTick? m_last_trade;
				volatile bool disposed;
				TOnDOM m_on_dom_event;
				TOnStatusLine m_on_sl_event;
			}
			readonly ICore m_ctx;
			readonly Dictionary<Instrument, RTSubscriber> m_pool = new Dictionary<Instrument, RTSubscriber>();
			volatile bool disposed;
			readonly ActiveObject m_subcribe_channel;

            /// <summary>
            /// Defers the session subscription to the end of a using block so the handlers are
            /// attached first; disposing twice subscribes once.
            /// </summary>
            sealed class SubscribeHelper : IDisposable
            {
                public SubscribeHelper(RTSubscriber m_subscr, ActiveObject m_channel)
                {
                    this.m_subscr = m_subscr;
                    this.m_channel = m_channel;
                }

                public RTSubscriber Item
                {
                    get { return m_subscr; }
                }

                readonly RTSubscriber m_subscr;
                readonly ActiveObject m_channel;
                volatile bool disposed;
                #region - IDisposable Members -

                public void Dispose()
                {
                    if (disposed)
                        return;
                    disposed = true;
                    // With a null channel this subscribes synchronously, otherwise it is queued on
                    // the shared low-priority channel.
                    m_subscr.Subscribe(m_channel);
                    GC.SuppressFinalize(this);
                }

                #endregion
            }
		}
		#endregion class Subscriber

		#region - класс быстрого доступа к рыночным данным -

		/// <summary>
		/// Snapshot collection with one MarketViewData per instrument, updated from low-priority
		/// ask/bid subscriptions to every instrument.
		/// </summary>
		private sealed class MarketViewImpl : BaseCollectionItems<MarketViewData>
			, IMarketViewData
		{
			readonly ICore m_ctx;
			/// <summary>
			/// The ask/bid requests made for the snapshot, kept so they can be unsubscribed on
			/// logout.
			/// </summary>
			readonly List<RTDataRequest> m_my_requests = new List<RTDataRequest>();
			public MarketViewImpl(ICore _ctx)
				: base(_ctx, false, 100, false)
			{
				m_ctx = _ctx;
				m_ctx.ConnectionStateChanged += _ConnectionStateChanged;
				m_ctx.Symbology.SymbolsLoaded += _SymbolsLoaded;
				// If symbols are already loaded the subscriptions are made now, otherwise when
				// SymbolsLoaded is raised.
				if (m_ctx.Symbology.IsLoaded) _on_connected();
			}

			void _SymbolsLoaded(object sender, EventArgs e)
			{
				_on_connected();
			}

            void _ConnectionStateChanged(ConnectionState _old_state, ConnectionState _new_state)
			{
				switch (_new_state)
				{
					case ConnectionState.Logout:
						_on_disconnected();
						break;
				}
			}

			void _on_connected()
			{
				// Each instrument gets a snapshot entry before subscribing, so the first tick
				// always finds its entry.
				foreach (var instr in m_ctx.Symbology.Items)
				{
					m_my_requests.Add(new RTDataRequest(instr, FieldType.AskBid));
					_added(new MarketViewData(instr.MyID));
				}
				foreach (var rq in m_my_requests)
				{
					try
					{
						// Low priority and with current-state replay; a failure for one instrument
						// is logged and the rest are still subscribed.
						m_ctx.Symbology.RT.SubscribeToRT(rq, OnRT, false, false);
					}
					catch (Exception e)
					{
						Trace.TraceError(e.ToString());
					}
				}
			}

			void OnRT(RTTick[] data)
			{
				// Ticks are applied on the processing channel, where the collection's change
				// notifications are raised.
				m_ctx.Async(() => OnRTImpl(data));
			}

			void OnRTImpl(IEnumerable<RTTick> data)
			{
				foreach (var tick in data)
				{
					try
					{
						// The entry is found by the tick's instrument ID as a string, and the
						// updated value is reported as a change.
						_changed(GetByID(tick.InstrumentID.ToString()).Update(tick));
					}
					catch (Exception e)
					{
						Trace.Assert(false, e.ToString());
					}
				}
			}

			void _on_disconnected()
			{
				try
				{
					// A single try covers the loop, so one failure ends it, but the request list
					// and collection are still cleared.
					foreach (var rq in m_my_requests)
					{
						m_ctx.Symbology.RT.UnSubscribeFromRT(rq, OnRT);
					}
				}
				catch (Exception e)
				{
					Trace.TraceError(e.ToString());
				}
				m_my_requests.Clear();
				_removed_all();
			}

			public override void Dispose()
			{
				if (disposed)
					return;
				disposed = true;
				m_ctx.Symbology.SymbolsLoaded -= _SymbolsLoaded;
				m_ctx.ConnectionStateChanged -= _ConnectionStateChanged;
				base.Dispose();
			}
		}

		#endregion
	}
}
