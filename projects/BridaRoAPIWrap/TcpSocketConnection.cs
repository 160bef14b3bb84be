using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace BridaRoAPI
{
    /// <summary>
    /// One TCP connection to the T3 OPEN gateway's push port. Commands ("function=...|item=...") go out one per line
    /// ("\r\n"); the gateway pushes pipe-delimited records, each ending with "\r\n", which are handed to the callback in
    /// whole records. A connection that drops (or cannot be made) is reported once through OnConnectionLoss, unless
    /// the owner switched that off (connect_loss_inactivate) or stopped/disposed it. RestartService reconnects and sends
    /// the subscribe commands again.
    /// </summary>
    public class TcpSocketConnection : IDisposable
    {
        readonly string m_host;
        readonly int m_port;
        readonly OnData m_on_data;
        readonly OnDataByID m_on_data_by_id;
        readonly int m_id;
        readonly OnConnectionLoss m_on_loss;
        readonly List<string> m_commands = new List<string>();
        readonly object m_lock = new object();

        TcpClient m_client;
        NetworkStream m_stream;
        Thread m_reader;
        volatile bool m_report_loss = true;
        volatile bool m_stopped;
        volatile bool m_disposed;

        public TcpSocketConnection(string host, int port, OnData onData, OnConnectionLoss onLoss)
        {
            m_host = host;
            m_port = port;
            m_on_data = onData;
            m_on_loss = onLoss;
        }

        public TcpSocketConnection(string host, int port, OnDataByID onData, int id, OnConnectionLoss onLoss)
            : this(host, port, (OnData)null, onLoss)
        {
            m_on_data_by_id = onData;
            m_id = id;
        }

        /// <summary>True when the gateway accepts a connection.</summary>
        public bool CheckConnect()
        {
            lock (m_lock)
            {
                return open();
            }
        }

        /// <summary>Sends a command, connecting first if needed; a failed connection or write is reported as a loss.</summary>
        public void Send(string command)
        {
            bool lost = false;
            lock (m_lock)
            {
                if (m_disposed) return;
                if (command.StartsWith("function=subscribe")) m_commands.Add(command);
                if (m_stopped) return;
                try
                {
                    if (m_stream == null && !open())
                        lost = true;
                    else
                    {
                        byte[] bytes = Encoding.ASCII.GetBytes(command + "\r\n");
                        m_stream.Write(bytes, 0, bytes.Length);
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning("TcpSocketConnection.Send: {0}", ex.Message);
                    lost = true;
                }
            }
            if (lost) report_loss();
        }

        /// <summary>The owner is going to close this connection: its end is no connection loss.</summary>
        public void connect_loss_inactivate()
        {
            m_report_loss = false;
        }

        /// <summary>Closes the connection while the gateway is lost; the subscribe commands are kept.</summary>
        public void StopService()
        {
            lock (m_lock)
            {
                m_stopped = true;
                close();
            }
        }

        /// <summary>Connects again and repeats the subscribe commands.</summary>
        public void RestartService()
        {
            string[] commands;
            lock (m_lock)
            {
                if (m_disposed) return;
                m_stopped = false;
                close();
                commands = m_commands.ToArray();
                m_commands.Clear();
            }
            foreach (string command in commands) Send(command);
        }

        public void Dispose()
        {
            lock (m_lock)
            {
                m_disposed = true;
                close();
            }
        }

        bool open()
        {
            try
            {
                var client = new TcpClient();
                client.Connect(m_host, m_port);
                m_client = client;
                m_stream = client.GetStream();
                if (m_on_data != null || m_on_data_by_id != null)
                {
                    TcpClient own = client;
                    m_reader = new Thread(() => read_loop(own)) { IsBackground = true, Name = "T3 OPEN " + m_port };
                    m_reader.Start();
                }
                return true;
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("TcpSocketConnection: cannot connect to {0}:{1}: {2}", m_host, m_port, ex.Message);
                close();
                return false;
            }
        }

        void close()
        {
            try
            {
                if (m_client != null) m_client.Close();
            }
            catch (Exception) { }
            m_client = null;
            m_stream = null;
        }

        void read_loop(TcpClient client)
        {
            var pending = new StringBuilder();
            byte[] buffer = new byte[8192];
            try
            {
                NetworkStream stream = client.GetStream();
                int n;
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    pending.Append(Encoding.ASCII.GetString(buffer, 0, n));
                    string text = pending.ToString();
                    int end = text.LastIndexOf("\r\n", StringComparison.Ordinal);
                    if (end < 0) continue;
                    pending.Remove(0, end + 2);
                    deliver(text.Substring(0, end + 2));
                }
            }
            catch (Exception) { }
            lock (m_lock)
            {
                if (client != m_client) return; // closed by the owner (stop, restart, dispose)
                close();
            }
            report_loss();
        }

        void deliver(string records)
        {
            try
            {
                if (m_on_data != null) m_on_data(records);
                else m_on_data_by_id(m_id, records);
            }
            catch (Exception ex)
            {
                Trace.TraceError("TcpSocketConnection callback: {0}", ex.Message);
            }
        }

        void report_loss()
        {
            if (m_report_loss && !m_stopped && !m_disposed && m_on_loss != null)
                m_on_loss();
        }
    }
}
