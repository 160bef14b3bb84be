using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using RestApi20;

namespace SAXO_API
{
    public delegate void AccessTokenDelegate(string token, long expires_in, long refresh_token_expires_in);
    public delegate void AuthErrorDelegate(string error);

    /// <summary>SAXO OpenAPI sign-in (OAuth 2 authorization code flow, SIM or LIVE) and token refresh. The user signs in
    /// at SAXO's login page (the credentials of the settings SAXO_USER / SAXO_PASSWORD are posted to its form), SAXO
    /// redirects with a code, the code is exchanged for an access token and a refresh token. The events come on the
    /// thread that called doOAuth/DoRefreshToken when it has a message loop.</summary>
    public class SAXOAuth
    {
        const string APP_KEY = "SAXO_API";
        const string REDIRECT_URI = "http://127.0.0.1/saxo_api/redirect";
        static readonly string s_authServer = ServerUrl.Get("https://sim.logonvalidation.net/");
        static readonly string s_authRealServer = ServerUrl.Get("https://live.logonvalidation.net/");

        public event AccessTokenDelegate OnAccessTokenReceived;
        public event AccessTokenDelegate OnAccessTokenRefreshed;
        public event AuthErrorDelegate OnAuthError;

        string m_AccessToken = "";
        string m_RefreshToken = "";
        long m_ExpiresIn;
        long m_RefreshTokenExpiresIn;
        volatile bool m_Stopped;

        class TokenResponse
        {
            public string access_token { get; set; }
            public string token_type { get; set; }
            public long expires_in { get; set; }
            public string refresh_token { get; set; }
            public long refresh_token_expires_in { get; set; }
        }

        public string GetAccessToken() { return m_AccessToken; }
        public string GetRefreshToken() { return m_RefreshToken; }
        public long GetExpiresIn() { return m_ExpiresIn; }
        public long GetRefreshTokenExpiresIn() { return m_RefreshTokenExpiresIn; }

        public void Stop()
        {
            m_Stopped = true;
        }

        public void doOAuth(bool bDemo)
        {
            m_Stopped = false;
            Run(delegate
            {
                string code = SignIn(bDemo);
                TokenResponse tokens = RequestTokens(bDemo, "grant_type=authorization_code&code=" + HttpUtility.UrlEncode(code)
                    + "&redirect_uri=" + HttpUtility.UrlEncode(REDIRECT_URI));
                return tokens;
            }, delegate { return OnAccessTokenReceived; });
        }

        public void DoRefreshToken(bool bDemo)
        {
            string refreshToken = m_RefreshToken;
            Run(delegate
            {
                return RequestTokens(bDemo, "grant_type=refresh_token&refresh_token=" + HttpUtility.UrlEncode(refreshToken)
                    + "&redirect_uri=" + HttpUtility.UrlEncode(REDIRECT_URI));
            }, delegate { return OnAccessTokenRefreshed; });
        }

        void Run(Func<TokenResponse> request, Func<AccessTokenDelegate> done)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            new Thread(delegate ()
            {
                Action raise;
                try
                {
                    TokenResponse tokens = request();
                    m_AccessToken = tokens.access_token;
                    m_RefreshToken = tokens.refresh_token ?? "";
                    m_ExpiresIn = tokens.expires_in;
                    m_RefreshTokenExpiresIn = tokens.refresh_token_expires_in;
                    raise = delegate
                    {
                        AccessTokenDelegate handler = done();
                        if (!m_Stopped && handler != null)
                            handler(m_AccessToken, m_ExpiresIn, m_RefreshTokenExpiresIn);
                    };
                }
                catch (Exception ex)
                {
                    string error = "AUTH ERROR: " + ex.Message;
                    raise = delegate
                    {
                        if (!m_Stopped && OnAuthError != null)
                            OnAuthError(error);
                    };
                }
                if (context != null)
                    context.Post(delegate { raise(); }, null);
                else
                    raise();
            }) { IsBackground = true, Name = "SAXOAuth" }.Start();
        }

        // The login page: its form posts the user's credentials; SAXO answers with a redirect carrying the code.
        string SignIn(bool bDemo)
        {
            string user = Environment.GetEnvironmentVariable("SAXO_USER");
            string password = Environment.GetEnvironmentVariable("SAXO_PASSWORD");
            if (string.IsNullOrEmpty(user))
                throw new InvalidOperationException("no SAXO user to sign in");
            string state = Guid.NewGuid().ToString("N");
            string form = "response_type=code&client_id=" + APP_KEY + "&redirect_uri=" + HttpUtility.UrlEncode(REDIRECT_URI)
                + "&state=" + state + "&UserId=" + HttpUtility.UrlEncode(user) + "&Password=" + HttpUtility.UrlEncode(password ?? "");
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create((bDemo ? s_authServer : s_authRealServer) + "authorize");
            request.Method = "POST";
            request.AllowAutoRedirect = false;
            request.ContentType = "application/x-www-form-urlencoded";
            Write(request, form);
            string location;
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                location = response.Headers["Location"];
            if (location == null)
                throw new InvalidOperationException("the login page did not sign in");
            var query = HttpUtility.ParseQueryString(new Uri(location).Query);
            if (query["state"] != state)
                throw new InvalidOperationException("sign-in answered another request");
            if (query["error"] != null)
                throw new InvalidOperationException(query["error"]);
            return query["code"];
        }

        TokenResponse RequestTokens(bool bDemo, string grant)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create((bDemo ? s_authServer : s_authRealServer) + "token");
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(APP_KEY + ":"));
            Write(request, grant);
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                TokenResponse tokens = new JavaScriptSerializer().Deserialize<TokenResponse>(reader.ReadToEnd());
                if (tokens == null || string.IsNullOrEmpty(tokens.access_token))
                    throw new InvalidOperationException("no access token");
                return tokens;
            }
        }

        static void Write(HttpWebRequest request, string body)
        {
            byte[] data = Encoding.UTF8.GetBytes(body);
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
                stream.Write(data, 0, data.Length);
        }
    }
}
