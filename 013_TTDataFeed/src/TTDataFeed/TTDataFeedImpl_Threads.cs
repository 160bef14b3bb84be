/*
 * Owns the worker threads and the connection state machine. start_threads sets bThreadActive and
 * starts four background threads: connection control, input, output and real-time output.
 * shut_down marks the state ConnectionShutDown, clears the flag and joins the threads in order,
 * pushing a null into each queue to wake its consumer. connect_control_loop idles until
 * NeedStartConnect sets StartConnection, then acts on m_connectionState every 100 ms. Both this
 * loop and the service callback OnConnectionState write that state. try_connect reads the key type
 * and application key from settings and asks the client to connect.
 */
using System;
using System.Diagnostics;

using IxteTo;
using IxteTo.Common;
using IxteTo.DataFeeds;

using ProductPathInfo;

namespace TTDataFeedImpl {
	partial
		class TTDataFeed {

		/// <summary>
		/// Static, so one lock is shared by every TTDataFeed instance; unadvise_impl holds it while
		/// unadvising and releasing the proxy.
		/// </summary>
		private static object m_proxy_locker = new object();

		System.Threading.Thread m_connectControlThread;
		System.Threading.Thread m_inputThread;
		System.Threading.Thread m_outputThread;
        System.Threading.Thread m_outputEx;

        /// <summary>
        /// Called by AdviseTransaction and AdviseStatusLine, so the control loop starts connecting
        /// only after the host first asks for data.
        /// </summary>
        private void NeedStartConnect() {
            StartConnection = true;
        }

		private void start_threads() {
			try {
				m_connectControlThread = new System.Threading.Thread(this.connect_control_loop);
				m_connectControlThread.IsBackground = true;

				m_inputThread = new System.Threading.Thread(this.input_loop);
				m_inputThread.IsBackground = true;

				m_outputThread = new System.Threading.Thread(this.output_loop);
				m_outputThread.IsBackground = true;

                m_outputEx = new System.Threading.Thread(this.output_loop_ex);
                m_outputEx.IsBackground = true;

                // The flag is set before any thread starts, because each loop exits at once when
                // it reads false.
                bThreadActive = true;

				if (!m_connectControlThread.IsAlive)
					m_connectControlThread.Start();

				if (!m_inputThread.IsAlive)
					m_inputThread.Start();

				if (!m_outputThread.IsAlive)
					m_outputThread.Start();

                if (!m_outputEx.IsAlive)
                    m_outputEx.Start();
			} catch (Exception) {
			}
		}

		private void shut_down() {
			try {
                // Setting the state first makes input_loop's connection check fail, so it stops
                // taking requests before the threads are joined.
                m_connectionState = EConnectionStates.ConnectionShutDown;
				bThreadActive = false;

				if (m_connectControlThread != null && m_connectControlThread.IsAlive)
					m_connectControlThread.Join();
				// The null wakes input_loop if it is blocked in Dequeue, so it can see
				// bThreadActive false and return before Join; output_loop is woken the same way
				// below. output_loop_ex sleeps in 10 ms steps and needs no wake-up.
				m_inputQueue.Enqueue(null);
				if (m_inputThread.IsAlive)
					m_inputThread.Join();
				m_outputQueue.Enqueue(null);
				if (m_outputThread.IsAlive)
					m_outputThread.Join();
                if (m_outputEx.IsAlive)
                    m_outputEx.Join();
			} catch (Exception) {
			}
		}

        /// <summary>
        /// Volatile, because it is set on host call threads and read by connect_control_loop.
        /// </summary>
        volatile bool StartConnection = false;

        private void connect_control_loop() {
            // These ServicePointManager settings are process-wide. They affect every System.Net
            // HTTP connection in the process, not only this feed's.
            System.Net.ServicePointManager.MaxServicePoints = 10;
            System.Net.ServicePointManager.MaxServicePointIdleTime = 10000;
            System.Net.ServicePointManager.UseNagleAlgorithm = true;
            System.Net.ServicePointManager.Expect100Continue = true;
            System.Net.ServicePointManager.CheckCertificateRevocationList = true;
            System.Net.ServicePointManager.DefaultConnectionLimit = 2;

            // The loop starts from ConnectionFailed with prev_state equal to it, so the first pass
            // logs no failure. It still reports NotConnected and moves on to TryToConnect.
            m_connectionState = EConnectionStates.ConnectionFailed;
            // prev_state holds the state last acted on. Status reports and log lines are emitted
            // only when the current state differs from it.
            EConnectionStates prev_state = this.m_connectionState;
            while (bThreadActive) {
                if (StartConnection) {
                    try {
                        switch (m_connectionState) {
                            case EConnectionStates.ConnectionFailed:
                                if (prev_state != EConnectionStates.ConnectionFailed) {
                                    m_logger.LogText(Resource.ConnectionFailed);
                                }
                                Int32 day, millisec;
                                Utils.DateTime2JulianDate(DateTime.UtcNow, out day, out millisec);
                                OnFeedStatus(ConnectionStatus.NotConnected);
                                m_connectionState = EConnectionStates.TryToConnect;
                                prev_state = m_connectionState;
                                break;
                            case EConnectionStates.TryToConnect:
                                // The state is set to ConnectionLost before connecting, and this
                                // switch has no ConnectionLost case. The loop therefore waits
                                // until OnConnectionState reports a new state, or an exception
                                // turns it back to ConnectionFailed for another attempt.
                                m_connectionState = EConnectionStates.ConnectionLost;
                                try {
                                    try_connect(ref prev_state);
                                } catch (Exception ex) {
                                    m_logger.LogText(ex.Message);
                                    m_connectionState = EConnectionStates.ConnectionFailed;
                                }
                                break;
                            // Partial connections call try_connect on every 100 ms pass to reach
                            // Connected. The status and log line appear only on entry, because
                            // try_connect sets prev_state to the current state.
                            case EConnectionStates.ServerConnected:
                                if (prev_state != this.m_connectionState) {
                                    OnFeedStatus(ConnectionStatus.Disconnected);
                                    m_logger.LogText(string.Format("TCP Services are available only!"));
                                }
                                try_connect(ref prev_state);
                                break;
                            // With only the broker side up, the host is still told Connected.
                            case EConnectionStates.BrokerServerConnected:
                                if (prev_state != this.m_connectionState) {
                                    OnFeedStatus(ConnectionStatus.Connected);
                                    m_logger.LogText(string.Format("HTTP services are available only!"));
                                }
                                try_connect(ref prev_state);
                                break;
                            case EConnectionStates.Connected:
                                Int32 new_day, new_millisec;
                                Utils.DateTime2JulianDate(DateTime.UtcNow, out new_day, out new_millisec);
                                if (prev_state != EConnectionStates.Connected) {
                                    OnFeedStatus(ConnectionStatus.Connected);
                                    m_logger.LogText(Resource.ConnectionOK);
                                }
                                prev_state = m_connectionState;
                                break;
                            // On shutdown, NotConnected is reported on each pass that still runs.
                            case EConnectionStates.ConnectionShutDown:
                                OnFeedStatus(ConnectionStatus.NotConnected);
                                break;
                        }
                    } catch (Exception) { }
                }
                // Passes are 100 ms apart, also while StartConnection is false.
                System.Threading.Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Stamps the status with the current UTC Julian day and milliseconds and forwards it to
        /// the listener set by AdviseConnectionsStatus. With no listener it only traces.
        /// </summary>
        private void OnFeedStatus(ConnectionStatus status) {
            Trace.TraceInformation("tmp... OnFeedStatus {0}", status);

            Int32 day, millisec;
            Utils.DateTime2JulianDate(DateTime.UtcNow, out day, out millisec);
            if (null != m_conn_status_sink) {
                m_conn_status_sink.Status(day, millisec, 0, (int)status);
            }
        }

        /// <summary>
        /// If the settings can't be read, the state falls back to ConnectionFailed, and the next
        /// pass starts the cycle again.
        /// </summary>
        private void try_connect(ref EConnectionStates prev_state) {
            TTServiceRef.ConnectionParams connParams = new TTServiceRef.ConnectionParams();
            if (!read_connection_params(ref connParams)) {
                m_connectionState = EConnectionStates.ConnectionFailed;
                return;
            }

            if (m_connectionState != prev_state) {
                // Only the first TTPublicKeyPartLength characters of the key are logged, followed
                // by a placeholder; a key no longer than that is logged in full.
                var key = connParams.AppKey.Length > Utils.TTPublicKeyPartLength ? (connParams.AppKey.Substring(0, Utils.TTPublicKeyPartLength) + ":<secret>") : connParams.AppKey;
                m_logger.LogText(string.Format(Resource.Connecting, connParams.Type, key));
            }
            // prev_state is updated before Connect, so repeated calls in the same state don't log
            // the connecting line again.
            prev_state = m_connectionState;
            m_client.Connect(connParams);
        }

        /// <summary>
        /// Reads the key type and application key, in that order. It returns false only when
        /// ReadSettings fails; a type that isn't a valid ushort makes Parse throw. The key is
        /// trimmed.
        /// </summary>
        private bool read_connection_params(ref TTServiceRef.ConnectionParams connParams) {
            string[] res = null;
            bool success = Utils.ReadSettings(new string[] {
						Utils.PropName_KeyType,
						Utils.PropName_AppKey
			}, ref res);

            if (!success)
                return false;

            connParams.Type = ushort.Parse(res[0]);
            connParams.AppKey = res[1].Trim();
            return true;
        }
	}
}
