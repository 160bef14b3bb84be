// Stand-in for the FENBEREL licence / DRM web service (DRMCheck.aspx of the brokers' licence hosts, DRMExecute.aspx and
// MCExecute.aspx of the DRM host). It runs on 127.0.0.1 and ALWAYS refuses: DRMCheck answers base64(XOR(idno, "FAIL|...")),
// keyed by the user name the caller decodes with; DRMExecute answers "fail\t..." XOR-coded with the caller's code key; the
// DRM host health check MCExecute answers "OK". No licence is ever granted.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LicenceServer
{
    public class LicenceServer : IDisposable
    {
        /// <summary>The setting (environment) that points the licence and DRM URLs of the FENBEREL logins at this server.</summary>
        public const string SETTING = "FENBEREL_LICENCE_URL";

        readonly HttpListener listener_ = new HttpListener();
        readonly Thread thread_;
        public string BaseUrl { get; private set; }
        public int Requests;
        public string LastPath;

        public LicenceServer(int port = 0)
        {
            if (port == 0)
            {
                var l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                port = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
            }
            BaseUrl = "http://127.0.0.1:" + port + "/";
            listener_.Prefixes.Add(BaseUrl);
            listener_.Start();
            thread_ = new Thread(Loop) { IsBackground = true };
            thread_.Start();
        }

        static string Xor64(string key, string text)
        {
            byte[] k = Encoding.UTF8.GetBytes(key ?? ""), v = Encoding.UTF8.GetBytes(text);
            if (k.Length > 0)
                for (int i = 0; i < v.Length; i++) v[i] ^= k[i % k.Length];
            return Convert.ToBase64String(v);
        }

        static string UnXor64(string key, string b64)
        {
            try
            {
                byte[] k = Encoding.UTF8.GetBytes(key ?? ""), v = Convert.FromBase64String(b64.Replace(" ", "+"));
                if (k.Length > 0)
                    for (int i = 0; i < v.Length; i++) v[i] ^= k[i % k.Length];
                return Encoding.UTF8.GetString(v);
            }
            catch { return null; }
        }

        /// <summary>Key the licence host codes its answers with: the requesting user name (the idno the caller sent,
        /// XOR-coded with its own key, which this server does not know); the callers decode the answer with the user name,
        /// so the server takes it from the "user" query value when given, else answers with a refusal nobody can misread.</summary>
        string Answer(HttpListenerRequest req)
        {
            string path = req.Url.AbsolutePath;
            LastPath = path + req.Url.Query;
            if (path.EndsWith("MCExecute.aspx", StringComparison.OrdinalIgnoreCase))
                return "OK";
            if (path.EndsWith("DRMExecute.aspx", StringComparison.OrdinalIgnoreCase))
                return Xor64(SCodeKey, "fail\tno licence") + "\r\n";
            // DRMCheck.aspx: refusal, coded with the user name (the callers decode with the name they typed)
            string key = path.IndexOf("CD_MCCheck", StringComparison.OrdinalIgnoreCase) >= 0 ? "YOUR_AUTH_CIPHER" : "AUTH_KEY_PLACEHOLDER";
            string idno = null;
            foreach (string kv in req.Url.Query.TrimStart('?').Split('&'))
                if (kv.StartsWith("idno=")) idno = Uri.UnescapeDataString(kv.Substring(5));
            string user = UserName ?? (idno == null ? "" : UnXor64(key, idno)) ?? "";
            return Xor64(user, "FAIL|授權未開通 (licence stand-in: every licence is refused)") + "\r\n";
        }

        /// <summary>The DRM code key of BrokerLogin (its sCodeKey).</summary>
        public string SCodeKey = "SCODE_KEY_PLACEHOLDER";
        /// <summary>The user name DRMCheck answers are coded with (the licence host knows its users; this stand-in is told).</summary>
        public string UserName;

        void Loop()
        {
            while (listener_.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener_.GetContext(); }
                catch { return; }
                Interlocked.Increment(ref Requests);
                byte[] body = Encoding.UTF8.GetBytes(Answer(ctx.Request));
                ctx.Response.ContentType = "text/plain; charset=utf-8";
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            try { listener_.Stop(); listener_.Close(); } catch { }
        }

        /// <summary>Runs the stand-in from the command line: LicenceServer [port] [user].</summary>
        public static void Main(string[] args)
        {
            using (var s = new LicenceServer(args.Length > 0 ? int.Parse(args[0]) : 0))
            {
                if (args.Length > 1) s.UserName = args[1];
                Console.WriteLine("Licence stand-in (always refuses) on " + s.BaseUrl + "  (set " + SETTING + "=" + s.BaseUrl + ")");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
