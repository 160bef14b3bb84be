/*
 * Logs a user in through a broker's HTTPS license service and, on success, stores connection
 * settings and encrypted credentials in the current user's registry. CheckLogin drives the flow:
 * it picks the server, reads and then empties the saved connection parameters, and calls
 * BrokerHttpAuth. BrokerHttpAuth runs HttpThreadBroker.Run on a worker thread and waits for it to
 * finish. CheckLogin then calls updataCheck to decide whether a helper process must be launched
 * and whether the version check passed. The componentInfos field links these steps: BrokerHttpAuth
 * appends to it and updataCheck parses it, so authentication must come first.
 */
namespace FENBEREL.Concord
{
    using System;
    using System.Windows.Forms;
    using System.Net;
    using System.Net.Security;
    using System.Text;
    using System.Security.Principal;
    using System.IO;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading;
    using Fenvivia;
    using Microsoft.Win32;
    using System.Diagnostics;
    using Ionic.Zip;

    internal class ConcordBrokerLogin : Fenvivia.BrokerLogin, IDisposable
    {
        /// <summary>
        /// Key that CheckLogin passes to get_SCode together with the login password after a
        /// successful login.
        /// </summary>
        private string cdmcKey = "";
        /// <summary>
        /// Built by BrokerHttpAuth as up to three "|"-joined component entries and parsed by
        /// updataCheck. It is only appended to, so a second successful authentication on the same
        /// instance adds to the earlier text.
        /// </summary>
        private string componentInfos = "";
        /// <summary>
        /// Overwritten in the constructor. updataCheck uses it both as a process name (without
        /// extension) and as the executable's file name under the startup directory.
        /// </summary>
        private string ComponentName = "ConcordComponent.exe";

        public ConcordBrokerLogin()
        {
            CommonRegKey = "Software\\IxteTo\\Concord BraraVex64\\TraderServer\\Concord64";
            ProgID = "DataFeed.kwConcord64V2.12";
            ComponentName = "ConcordComponent64.exe";

            Fenvivia.BrokerLogin.BrokerNo = "F029";
            // Loads the saved connection parameters before the log path is resolved. CheckLogin
            // later reads, empties and rewrites this list under the same key.
            this.connParams = Fenvivia.BrokerConnectionParams.Load(CommonRegKey);
            cdmcKey = "YOUR_CDMC_KEY";
            // 主機
            MainServerAddress = "tradeapi.broker.example";

            // 模擬主機
            SimServerAddress = " tradeapi.broker.example";

            try
            {
                // Each OpenSubKey returns null when a subkey is missing, so the chained call
                // throws and the catch applies the fallback path. GetValue returns the default
                // only when the keys exist but RootDirectory does not.
                string multichartdir = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE").OpenSubKey("IxteTo").OpenSubKey("Concord BraraVex64").GetValue("RootDirectory", "C:\\Concord\\Concord BraraVex64\\").ToString();
                // Concatenation assumes RootDirectory ends with a backslash, as the default value
                // does.
                this.logPath = multichartdir + "Log\\";
                Fenvivia.CommonSettings commonSettings = Fenvivia.CommonSettings.Load(CommonRegKey, this.logPath);
                commonSettings.LogPath = this.logPath;
                // Persists the resolved log path back under CommonRegKey.
                commonSettings.Save(CommonRegKey);
            }
            catch (Exception ex)
            {
                this.logPath = "C:\\Concord\\Concord BraraVex64\\" + "\\Log\\";
                WriteToLog("取得log路徑Exception:" + ex.Message);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                GC.Collect();
            }
        }

        /// <summary>
        /// Index 0 selects the main server and 1 the simulated one, with the same broker name and
        /// an empty extra parameter. Any other index leaves the previous address, name and
        /// parameter unchanged.
        /// </summary>
        private void SetServer(int serverIndex)
        {
            switch (serverIndex)
            {
                case 0: //實單
                    _serverAddress = MainServerAddress;
                    _brokerName = "示範期貨";
                    _otheParam1 = "";

                    break;

                case 1: //模擬單
                    _serverAddress = SimServerAddress;
                    _brokerName = "示範期貨";
                    _otheParam1 = "";
                    break;
            }
        }

        /// <summary>
        /// 使用Http方式作驗證，驗證帳號密碼是否正確
        /// </summary>
        /// <param name="code"></param>
        /// <param name="name"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        internal override bool BrokerHttpAuth(int code, string name, string password)
        {
            bool ret = false;
            // The code argument is ignored by the three-argument constructor, which forwards only
            // the name and password.
            HttpThreadBroker httpBroker = new HttpThreadBroker(code, name, password);
            // Create the thread object, passing in the HttpThreadBroker.Run method
            // via a ThreadStart delegate. This does not start the thread.
            Thread t = new Thread(httpBroker.Run);

            // Start the thread executing HttpThreadBroker.Run
            t.Start();

            // Join blocks the caller until Run returns, so the request is effectively synchronous
            // and HttpResponse and ErrorMessage are complete when read below.
            t.Join();

            // Run leaves HttpResponse empty or sets it to null on failure, and both cases go to
            // the transport-failure branch.
            if (!string.IsNullOrEmpty(httpBroker.HttpResponse))
            {
                // Only the text before the first carriage return is decoded, using the login name
                // with the base class's get_DCode.
                string[] substrs = httpBroker.HttpResponse.Split('\r');
                string dvalue = get_DCode(name, substrs[0]);

                // The decoded value is "|"-separated. The first field is the status. On success
                // the second field is "account@key"; on failure it is the message. For example,
                // "SUCCESS|A@K|MC,x|BK,y|DF,z" gives account A, key K and componentInfos
                // "MC,x|BK,y|DF,z".
                string[] actions = dvalue.Split('|');

                if (actions[0].CompareTo("SUCCESS") == 0)
                {
                    // A second field without "@" makes tmp[1] throw IndexOutOfRangeException,
                    // which is not caught here.
                    String[] tmp = actions[1].Split('@');
                    BrokerAuthName = tmp[0];//帳號
                    LicenseCode = tmp[1];//Key
                    int brokercnt = 0;
                    foreach (string w in actions)
                    {
                        // Every field is tested, including the status and account fields, so any
                        // field containing one of the three markers is collected.
                        if (w.Contains("MC,") || w.Contains("BK,") || w.Contains("DF,"))
                        {
                            brokercnt++;
                            this.componentInfos += w;
                            // A separator follows only the first two matches. Three entries join
                            // as a|b|c, and a fourth would be appended directly after c.
                            if (brokercnt < 3)
                            {
                                this.componentInfos += "|";
                            }
                        }
                    }
                    brokercnt = 0;
                    ret = true;
                }
                else
                {
                    BrokerAuthName = string.Empty;
                    string message = "示範登入驗證失敗:\n" + actions[1];
                    MessageBox.Show(message,
                                 "示範Braravex",
                                             MessageBoxButtons.OKCancel,
                                             MessageBoxIcon.Asterisk,
                                             MessageBoxDefaultButton.Button1,
                                             MessageBoxOptions.DefaultDesktopOnly);
                    WriteToLog(message);
                    ret = false;
                }
            }
            else
            {
                BrokerAuthName = string.Empty;
                string message = "示範登入失敗:\n" + httpBroker.ErrorMessage;
                // Transport failure: ret keeps its initial false and the worker's ErrorMessage is
                // shown and logged.
                MessageBox.Show(message,
                                 "示範Braravex",
                                             MessageBoxButtons.OKCancel,
                                             MessageBoxIcon.Asterisk,
                                             MessageBoxDefaultButton.Button1,
                                             MessageBoxOptions.DefaultDesktopOnly);
                WriteToLog(message);
            }
            return ret;
        }

        /// <summary>
        /// Parses componentInfos. When no dialog is required, the check passes at once. Otherwise
        /// the helper is started only if no process with its name is running, and it is not waited
        /// for. The result is VerCheckIsPass, which is mirrored in checkUpdata. Any exception, such
        /// as a missing executable, shows a dialog, is logged and returns false.
        /// </summary>
        private bool updataCheck()
        {
            bool ret = false;
            ComponentInfos comInfoTemp = new ComponentInfos();
            comInfoTemp.setComponetInfo(this.componentInfos);
            if (comInfoTemp.IsShowDialog)
            {
                try
                {
                    // GetProcessesByName expects the name without ".exe", hence the extension is
                    // stripped.
                    Process[] myProcess = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(ComponentName));

                    if (myProcess.Length <= 0)
                    {
                        //load 元件
                        string apppath = Application.StartupPath;
                        ProcessStartInfo processStartInfo = new ProcessStartInfo();
                        processStartInfo.FileName = Path.Combine(apppath, ComponentName);
                        // All spaces are removed from the argument string before launch.
                        processStartInfo.Arguments = comInfoTemp.CallArgs.Replace(" ", "");
                        Process comChecker = new Process();
                        comChecker.StartInfo = processStartInfo;
                        // Without the shell, FileName must point directly at the executable file.
                        comChecker.StartInfo.UseShellExecute = false;
                        comChecker.Start();
                    }

                    if (!comInfoTemp.VerCheckIsPass)
                    {
                        ret = false;
                        checkUpdata = false;
                    }
                    else
                    {
                        ret = true;
                        checkUpdata = true;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message,
                                         "示範Braravex",
                                                 MessageBoxButtons.OKCancel,
                                                 MessageBoxIcon.Asterisk,
                                                 MessageBoxDefaultButton.Button1,
                                                 MessageBoxOptions.DefaultDesktopOnly);
                    WriteToLog("版本檢查Exception:" + ex.Message);
                    ret = false;
                }
            }
            else
            {
                ret = true;
                checkUpdata = true;
            }
            return ret;
        }

        public override bool CheckLogin(int serverIndex, string txtName, string txtPW, out string mcname, out string mcpw)
        {
            bool ret = false;
            _txtname = txtName.ToUpper();
            _password = txtPW;

            // The chosen server index is set in application settings; it is not saved here.
            FENBEREL.Concord.Properties.Settings.Default.SeverSelect = serverIndex;

            _txtname = _txtname.ToUpper();
            SetServer((int)serverIndex);
            // A name such as "ABC-1" splits into "ABC" and "1". Only the part before the first "-"
            // is stored in the saved parameter, while authentication uses the full uppercased
            // name.
            string[] nametmp = _txtname.Split('-');
            string name = nametmp[0];
            string compid = string.Empty;

            // Reads the first saved parameter so its time-job description carries into the
            // parameter rewritten after login. The list is then emptied in memory, and the
            // registry copy is only replaced on success.
            if (connParams.Count > 0)
            {
                if (!string.IsNullOrEmpty(connParams[0].UserID))
                {
                    compid = connParams[0].UserID;
                }

                if (!string.IsNullOrEmpty(connParams[0].TimeJobsDesp))
                {
                    timejob = connParams[0].TimeJobsDesp;
                }

                if (connParams.Count > 1)
                {
                    bool boolTemp = connParams[1].IsEnabled;
                }
                connParams.RemoveRange(0, connParams.Count);
            }

            // A failed login takes the else branch below, which clears the credentials.
            ret = BrokerHttpAuth(serverIndex, _txtname, txtPW);
            if (ret)
            {
                if (updataCheck())
                {
                    Result = true;
                    this.Username = BrokerAuthName;
                    this.Password = LicenseCode;

                    mcname = BrokerAuthName;
                    mcpw = LicenseCode;

                    get_SCode(cdmcKey, _password);

                    #region 儲存連線資訊
                    // Ensures exactly one parameter is written.
                    if (connParams.Count > 0)
                    {
                        connParams.RemoveRange(0, connParams.Count);
                    }
                    // The new parameter is enabled and records the broker name, the name prefix,
                    // the raw password, the server address, the extra parameter, an empty field
                    // and the carried-over time job.
                    Fenvivia.BrokerConnectionParam param0 = new Fenvivia.BrokerConnectionParam(Tools.Object2<bool>(true), Tools.Object2String(_brokerName), Tools.Object2String(name), Tools.Object2String(txtPW), Tools.Object2String(_serverAddress), Tools.Object2String(_otheParam1), Tools.Object2String(""), Tools.Object2String(timejob));
                    connParams.Add(param0);
                    connParams.Save(CommonRegKey);


                    #endregion

                    if (nametmp.Length >= 2)
                    {
                        UpdateLoginInformation(this.BrokerAuthName, this.Password);
                    }
                    else
                    {
                        UpdateLoginInformation();
                    }

                    RequestStrategyFromHttp();
                    WriteToLog(_txtname + "登入成功(" + mcname + ")");
                }
                else
                {
                    // A failed version check clears the out values and properties, and
                    // UpdateLoginInformation overwrites the registry credentials with encrypted
                    // empty strings.
                    WriteToLog("程式元件版本過期，請更新");
                    mcname = "";
                    mcpw = "";
                    this.Username = "";
                    this.Password = "";
                    Result = false;
                    UpdateLoginInformation();
                }
            }
            else
            {
                // Authentication failure likewise overwrites the stored credentials with empty
                // values.
                mcname = "";
                mcpw = "";
                this.Username = "";
                this.Password = "";
                Result = false;
                UpdateLoginInformation();
                WriteToLog(_txtname + "登入失敗");
            }

            return Result;
        }

        /// <summary>
        /// Writes the current Username and Password, which are empty after a failed login.
        /// </summary>
        internal override void UpdateLoginInformation()
        {
            UpdateLoginInformation(this.Username, this.Password);
        }

        protected override void UpdateLoginInformation(string name, string password)
        {
            try
            {

                // Encoding.Default is the system ANSI code page, so the stored bytes depend on the
                // machine's locale.
                byte[] userid = Encoding.Default.GetBytes(name);
                byte[] pd = Encoding.Default.GetBytes(password);

                string cipher = "YOUR_REGISTRY_CIPHER";

                string sSharedPath = "IxteTo\\Concord BraraVex64\\DataFeeds\\FENVIVIA\\";
                RegistryKey HKCU = Microsoft.Win32.Registry.CurrentUser;
                RegistryKey software = HKCU.OpenSubKey("SOFTWARE", true);
                // CreateSubKey opens the key if it exists and creates it otherwise, with write
                // access to the subtree.
                RegistryKey DataKey = software.CreateSubKey(sSharedPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
                // Both values are encrypted with the base class's encrypt and the same cipher,
                // then stored as binary.
                DataKey.SetValue("Account", Fenvivia.BrokerLogin.encrypt(userid, cipher), RegistryValueKind.Binary);
                DataKey.SetValue("Password", Fenvivia.BrokerLogin.encrypt(pd, cipher), RegistryValueKind.Binary);
            }
            catch (Exception ex)
            {
                // Failures are only shown in a dialog and not rethrown, so CheckLogin cannot tell
                // that the write failed.
                MessageBox.Show(ex.ToString(),
             "示範Braravex",
                         MessageBoxButtons.OKCancel,
                         MessageBoxIcon.Asterisk,
                         MessageBoxDefaultButton.Button1,
                         MessageBoxOptions.DefaultDesktopOnly);
            }
        }
        //一個線程可以用一個如下的對象來執行，在一個新的線程中，使用http的方式查詢驗證
        public class HttpThreadBroker
        {
            /// <summary>
            /// Substituted for the "ver=" marker in the request URL.
            /// </summary>
            private string ver = "ver=MC12x64";//版本號
            private string httpReq = Fenvivia.LicenceUrl.Get("https://drmweb.license.example/CD_MCCheck/DRMCheck.aspx?idno=&key=&ver=");

            /// <summary>
            /// Stays empty until Run reads a full response, and becomes null if Run fails.
            /// </summary>
            public string HttpResponse = "";
            public string ErrorMessage = "";

            public HttpThreadBroker(int code, string name, string password)
                : this(name, password)
            {
            }

            /// <summary>
            /// Fills in the query. The name is XORed with the cipher, and the password with the
            /// cipher followed by the name; each result is Base64 encoded. Replace keeps each
            /// marker, because s0 and s2 begin with it.
            /// </summary>
            public HttpThreadBroker(string name, string password)
            {
                string cipher = "YOUR_AUTH_CIPHER";
                String s0 = "idno=" + get_SCode(cipher, name);               
                String s2 = "key=" + get_SCode(cipher + name, password);

                httpReq = httpReq.Replace("idno=", s0);
                httpReq = httpReq.Replace("key=", s2);
                httpReq = httpReq.Replace("ver=", ver);
                HttpResponse = string.Empty;
            }

            private string get_SCode(string key, string value)
            {
                string svalue = "";
                // Both strings become UTF-8 bytes before the base class's XorEncrypt; the result
                // is then Base64 encoded.
                byte[] _key = Encoding.UTF8.GetBytes(key);
                byte[] _value = Encoding.UTF8.GetBytes(value);

                byte[] _svalue = Fenvivia.BrokerLogin.XorEncrypt(_key, _value);
                svalue = Convert.ToBase64String(_svalue);
                return svalue;
            }

            public void Run()
            {

                // This callback is process-wide. It accepts a certificate only when there are no
                // SSL policy errors, and it stays in force for later requests in the process.
                ServicePointManager.ServerCertificateValidationCallback = delegate(object s, X509Certificate certificate, X509Chain chain, SslPolicyErrors Errors)
                {
                    return Errors == SslPolicyErrors.None;
                };
                // The Demand sits outside the try, so a SecurityException here is not turned into
                // ErrorMessage.
                WebPermission wp = new WebPermission();
                wp.AddPermission(NetworkAccess.Accept, "https://drmweb.license.example/");
                wp.AddPermission(NetworkAccess.Connect, "https://drmweb.license.example/");
                wp.Demand();
                // Also process-wide; it limits later connections to TLS 1.2 and 1.1.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11; 
                try
                {
                    HttpWebRequest myReq = (HttpWebRequest)WebRequest.Create(httpReq);

                    using (HttpWebResponse myResp = (HttpWebResponse)myReq.GetResponse())
                    {
                        string myResponseEncoding = myResp.ContentEncoding;

                        //If no content-encoding was specified, assume UTF-8.
                        if (myResponseEncoding == null || myResponseEncoding.Length < 1)
                            myResponseEncoding = "utf-8";

                        // Open the response stream in the specified encoding
                        StreamReader myResponseReader = new StreamReader(myResp.GetResponseStream(), Encoding.GetEncoding(myResponseEncoding));

                        // Read the response
                        string myResponse = myResponseReader.ReadToEnd();
                        // Assigned only after the whole body is read, so BrokerHttpAuth sees
                        // either a full response or none.
                        HttpResponse = myResponse;
                        myResponseReader.Close();
                    }
                }
                catch (Exception ex)
                {
                    // The dialog is shown from the worker thread. BrokerHttpAuth then sees a null
                    // response and uses ErrorMessage.
                    MessageBox.Show("示範http查詢錯誤!\n" + ex.Message.ToString(), "Error Message",
                                         MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);

                    ErrorMessage = "示範http查詢錯誤Exception:" + ex.Message.ToString();
                    HttpResponse = null;
                }
            }

            /// <summary>
            /// Appends a timestamped line to a daily file under a fixed folder. Month 3 and day 5
            /// give "0305" after the year in the file name.
            /// </summary>
            public void WriteToLog(string message)
            {
                try
                {
                    string logPath = "C:\\Concord\\Concord BraraVex64\\logs\\Login\\";
                    DateTime currTime = DateTime.Now;
                    string file = String.Format("{0}{1}{2}{3:00}{4:00}.log", logPath, "HttpThreadBroker", currTime.Year, currTime.Month, currTime.Day);
                    string content = String.Format("{0} {1} 訊息:{2}", currTime.ToShortDateString(), currTime.TimeOfDay, message);

                    if (!Directory.Exists(logPath))
                    {
                        Directory.CreateDirectory(logPath);
                    }

                    // Opening in append mode creates the file if needed, and the using block
                    // closes it after each message.
                    using (StreamWriter sw = new StreamWriter(file, true))
                    {
                        sw.WriteLine(content);
                    }
                }
                catch (Exception ex)
                {
                    // Any logging failure, such as a denied folder, is shown in a dialog instead
                    // of being thrown.
                    MessageBox.Show(ex.ToString());
                }
            }
        }
    }
}
