// Stand-in for the ddfplus API's connection to Barchart's streaming servers: the process-wide static Connection
// (credentials, server or automatic server choice, status and its changes) and the ddfplus.Net status types. The
// session opens when a listener attaches to StatusChange (a listener attached to a session open with the same
// credentials is told it is connected; other credentials log in again); a login other than the one account the
// simulated server knows (user demo, password secret) fails with Status.Error. While connected, a pump thread carries
// the simulated market's trades to every client's symbols once a second (Client.cs).
using System;
using System.Threading;

namespace ddfplus.Net
{
    public enum Status { Disconnected, Connecting, Connected, Backoff, Error }

    public class StatusChangeEventArgs : EventArgs
    {
        public StatusChangeEventArgs(Status oldStatus, Status newStatus)
        {
            OldStatus = oldStatus;
            NewStatus = newStatus;
        }

        public Status OldStatus { get; private set; }
        public Status NewStatus { get; private set; }
    }
}

namespace ddfplus
{
    public enum ConnectionMode { Auto, Specified }

    public static class Connection
    {
        public delegate void StatusChangeEventHandler(object sender, ddfplus.Net.StatusChangeEventArgs e);

        static readonly object s_lock = new object();
        static StatusChangeEventHandler s_statusChange;
        static ddfplus.Net.Status s_status = ddfplus.Net.Status.Disconnected;
        static Thread s_pump;
        static string s_sessionUser, s_sessionPassword;
        const string ACCOUNT_USER = "demo", ACCOUNT_PASSWORD = "secret";

        public static string Username { get; set; }
        public static string Password { get; set; }
        public static string Server { get; set; }
        public static int Port { get; set; }
        public static ConnectionMode Mode { get; set; }

        public static ddfplus.Net.Status Status { get { return s_status; } }

        /// <summary>The user whose credentials the historical requests use by default (set by RefreshUserInfo).</summary>
        internal static string UserInfoName, UserInfoPassword, UserInfoHistoricalServer;

        public static event StatusChangeEventHandler StatusChange
        {
            add
            {
                lock (s_lock)
                    s_statusChange += value;
                if (s_status == ddfplus.Net.Status.Connected && Username == s_sessionUser && Password == s_sessionPassword)
                    ThreadPool.QueueUserWorkItem(delegate { value(null, new ddfplus.Net.StatusChangeEventArgs(s_status, s_status)); });
                else if (s_status != ddfplus.Net.Status.Connecting)
                    Open();
            }
            remove
            {
                lock (s_lock)
                    s_statusChange -= value;
            }
        }

        /// <summary>Whether the server knows this user with this password.</summary>
        internal static bool Known(string user, string password)
        {
            return user == ACCOUNT_USER && password == ACCOUNT_PASSWORD;
        }

        /// <summary>Fetches the user's account information (the historical server among it) with the current credentials.</summary>
        public static void RefreshUserInfo()
        {
            UserInfoName = Username;
            UserInfoPassword = Password;
            UserInfoHistoricalServer = string.IsNullOrEmpty(Username) ? null : "ds01.ddfplus.com";
        }

        static void Open()
        {
            SetStatus(ddfplus.Net.Status.Connecting);
            new Thread(delegate ()
            {
                Thread.Sleep(100);
                s_sessionUser = Username;
                s_sessionPassword = Password;
                if (!Known(Username, Password))
                {
                    SetStatus(ddfplus.Net.Status.Error);
                    return;
                }
                RefreshUserInfo();
                SetStatus(ddfplus.Net.Status.Connected);
                lock (s_lock)
                {
                    if (s_pump == null)
                    {
                        s_pump = new Thread(Client.Pump) { IsBackground = true, Name = "ddfplus quotes" };
                        s_pump.Start();
                    }
                }
            }) { IsBackground = true }.Start();
        }

        static void SetStatus(ddfplus.Net.Status status)
        {
            ddfplus.Net.Status old = s_status;
            s_status = status;
            StatusChangeEventHandler handler = s_statusChange;
            if (handler != null)
                handler(null, new ddfplus.Net.StatusChangeEventArgs(old, status));
        }
    }
}
