using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Forms;

namespace SaxoTests
{
    // The SAXO stand-in for the tests (one per test process, on a free loopback port) and the platform's UI thread:
    // the SAXO code marshals its callbacks to the thread that created its hidden control, which must run a message loop.
    static class SaxoSession
    {
        public static readonly SaxoOpenApiServer.Server Server;
        static readonly Control s_ui;

        static SaxoSession()
        {
            // Created in the static constructor, so there is one server and one UI thread per test
            // process.
            Server = new SaxoOpenApiServer.Server(SaxoOpenApiServer.Server.FreePort(), "simuser", "simpass");
            Server.Start();
            Environment.SetEnvironmentVariable("SAXO_OPENAPI_URL", Server.Url);
            Environment.SetEnvironmentVariable("SAXO_USER", "simuser");
            Environment.SetEnvironmentVariable("SAXO_PASSWORD", "simpass");
            var ready = new ManualResetEvent(false);
            Control ui = null;
            // The control is created on the new thread so that its handle belongs there.
            // Application.Run keeps the message loop that Control.Invoke needs, and IsBackground
            // lets the process exit while the loop still runs.
            var thread = new Thread(() => { ui = new Control(); ui.CreateControl(); ready.Set(); Application.Run(); }) { IsBackground = true };
            // WinForms controls need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Blocks until the handle exists, so s_ui is never used before CreateControl.
            ready.WaitOne();
            s_ui = ui;
        }

        /// <summary>
        /// Runs call on the UI thread and blocks until it returns. Control.Invoke returns object,
        /// hence the cast.
        /// </summary>
        public static T Invoke<T>(Func<T> call) { return (T)s_ui.Invoke(call); }

        /// <summary>
        /// Polls every 50 ms and returns false on timeout rather than throwing.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int seconds = 15)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>An access token as the OAuth sign-in gives it to the user the stand-in knows.</summary>
        public static string Token()
        {
            var login = (HttpWebRequest)WebRequest.Create(Server.Url + "/authorize");
            login.Method = "POST";
            // Redirects are off so that the Location header of the answer, which holds the code,
            // can be read.
            login.AllowAutoRedirect = false;
            login.ContentType = "application/x-www-form-urlencoded";
            using (var w = new StreamWriter(login.GetRequestStream()))
                w.Write("response_type=code&client_id=t&redirect_uri=http%3A%2F%2F127.0.0.1%2Fr&state=s&UserId=simuser&Password=simpass");
            string code;
            using (var r = login.GetResponse())
                code = HttpUtility.ParseQueryString(new Uri(r.Headers["Location"]).Query)["code"];
            using (var web = new WebClient())
            {
                web.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                // Trades the authorization code for the token.
                string json = web.UploadString(Server.Url + "/token", "grant_type=authorization_code&code=" + code);
                return (string)new System.Web.Script.Serialization.JavaScriptSerializer().Deserialize<System.Collections.Generic.Dictionary<string, object>>(json)["access_token"];
            }
        }
    }
}

namespace SaxoTests
{
    // The SAXO client reads its server setting once, when its class is first used: the stand-in starts with the module.
    static class StartWithModule
    {
        /// <summary>
        /// The compiler recognises this attribute by its full name, so the local declaration below
        /// is enough. The static constructor then runs before any test touches the client.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SaxoSession).TypeHandle); }
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    sealed class ModuleInitializerAttribute : Attribute { }
}
