/*
 * Configures the base login for one broker: registry key, COM ProgID, server addresses, keys and
 * log path. CheckLogin drives the flow. It reads the saved connection parameters, then
 * authenticates through BrokerHttpAuth, an HTTPS GET on a joined thread whose reply is decoded
 * with the user name as key. On success it runs the component version check, saves new connection
 * parameters, writes the encrypted account and licence to the registry and requests strategy data.
 * On failure it clears the credentials and writes empty values instead. componentInfos is filled
 * by BrokerHttpAuth and read by updataCheck.
 */
using System;
using System.Linq;
using System.Text;
using Fenvivia;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;
using FENBEREL.President.Properties;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace FENBEREL.President
{
    /// <summary>
    /// Broker-specific subclass; callers should Dispose it.
    /// </summary>
    class PresidentBrokerLogin : BrokerLogin,IDisposable
    {
        /// <summary>
        /// Used in registry paths, log and message text, so changing it moves the registry keys
        /// read and written.
        /// </summary>
        public static string ProcdutName = "President Braravex";

        /// <summary>
        /// Carries one authentication request and its outcome; ErrorMessage is set only when the
        /// request throws.
        /// </summary>
        public class HttpThreadBroker
        {
            private static RemoteCertificateValidationCallback myCertCheck;

            public HttpThreadBroker(int code, string name, string password)
                : this(name, password)
            {
            }
            private string ver = "ver=MC12x64";
            /// <summary>
            /// Template with empty idno, key and ver parameters that the constructor fills by
            /// string replacement.
            /// </summary>
            private string httpReq = Fenvivia.LicenceUrl.Get("https://auth.futures-broker.example/PS_MCCheck/DRMCheck.aspx?idno=&key=&ver=");
            public string HttpResponse = "";
            public string ErrorMessage = "";

            /// <summary>
            /// idno is the name XOR-encoded with a fixed key; the password is encoded with that key
            /// plus the name appended, so the same password encodes differently for each user. The
            /// Base64 values are inserted without URL escaping.
            /// </summary>
            public HttpThreadBroker(string name, string password)
            {
                string key = "AUTH_KEY_PLACEHOLDER";

                string idno = "idno=" + get_SCode(key, name);
                string _key = "key=" + get_SCode(key + name, password);

                httpReq = httpReq.Replace("idno=", idno);
                httpReq = httpReq.Replace("key=", _key);
                httpReq = httpReq.Replace("ver=", ver);

                this.HttpResponse = string.Empty;
            }

            /// <summary>
            /// Local copy of the base encoding, needed because the base get_SCode is an instance
            /// member and this nested class has no base instance.
            /// </summary>
            private string get_SCode(string key, string value)
            {
                string results = "";
                byte[] keyBytes = System.Text.Encoding.UTF8.GetBytes(key);
                byte[] valueBytes = System.Text.Encoding.UTF8.GetBytes(value);

                byte[] xorResults = Fenvivia.BrokerLogin.XorEncrypt(keyBytes, valueBytes);
                results = Convert.ToBase64String(xorResults);
                return results;
            }

            /// <summary>
            /// The certificate callback and TLS 1.1/1.2 setting go on ServicePointManager, so they
            /// apply process-wide to later requests too. The callback accepts a certificate only
            /// when there are no policy errors. If the response's ContentEncoding is empty, UTF-8
            /// is used. On failure HttpResponse becomes null and ErrorMessage is set, which
            /// BrokerHttpAuth checks.
            /// </summary>
            public void Run()
            {
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback((sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None);
                WebPermission permission = new WebPermission();
                permission.AddPermission(NetworkAccess.Accept, "http://auth.futures-broker.example/");
                permission.AddPermission(NetworkAccess.Connect, "http://auth.futures-broker.example/");
                permission.Demand();
                try
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                    HttpWebRequest request2 = (HttpWebRequest)WebRequest.Create(httpReq);
                    using (HttpWebResponse response = (HttpWebResponse)request2.GetResponse())
                    {
                        string charSet = response.ContentEncoding;
                        if (charSet == null || charSet.Length < 1)
                        {
                            charSet = "utf-8";
                        }
                        StreamReader reader = new StreamReader(response.GetResponseStream(), System.Text.Encoding.GetEncoding(charSet));

                        string text = reader.ReadToEnd();

                        this.HttpResponse = text;
                        reader.Close();

                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(string.Format("{0} http查詢錯誤!\n{1}", ProcdutName,e.Message.ToString()), "Error Message", MessageBoxButtons.OKCancel, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    ErrorMessage = string.Format("{0} http查詢錯誤Exception:{1}", ProcdutName, e.Message.ToString());
                    this.HttpResponse = null;
                }
            }
        
        }


        /// <summary>
        /// Key used only to encode the typed password in CheckLogin.
        /// </summary>
        string cdmcKey = "";
        /// <summary>
        /// Accumulates the component fields from the auth reply, separated by '|', for updataCheck.
        /// </summary>
        string componentInfos = "";
        string ComponentName = "ComponentPresident.exe";
        /// <summary>
        /// CommonRegKey must be set before BrokerConnectionParams.Load reads it; checkDomain has
        /// already run in the base constructor.
        /// </summary>
        public PresidentBrokerLogin()
        {
            this.CommonRegKey = string.Format("Software\\IxteTo\\{0}64\\TraderServer\\President64", ProcdutName);

            this.ProgID = "DataFeed.kwPresident64V2.12";
            // Replaces the field initializer, so updataCheck looks for and starts this 64-bit
            // executable.
            this.ComponentName = "ComponentPresident64.exe";

            BrokerNo = "F008";
            this.BrokerName = "示範期貨Sors";
            connParams = BrokerConnectionParams.Load(CommonRegKey);


            cdmcKey = "CDMC_KEY_PLACEHOLDER";
            DFKey = "DF_KEY_PLACEHOLDER";


            MainServerAddress = "orders.futures-broker.example:7003";
            SimServerAddress = "orders-test.futures-broker.example:80";
            this._otheParam1 = "PSCNET";
            
            //log
            try
            {
                // Reads RootDirectory, with a default path if the value is absent. If a key is
                // missing, OpenSubKey returns null, and the resulting exception sends control to
                // the fixed fallback log path. In that case CommonSettings is not updated.
                string propath = Registry.CurrentUser.OpenSubKey("SOFTWARE").OpenSubKey("IxteTo").OpenSubKey(string.Format("{0}64",ProcdutName))
                    .GetValue("RootDirectory", string.Format("C:\\PS\\PS BraraVex64\\"))
                    .ToString();
                logPath = propath + "Log\\";
                CommonSettings cmSetting = CommonSettings.Load(CommonRegKey, logPath);
                cmSetting.LogPath = logPath;
                cmSetting.Save(CommonRegKey);
            }
            catch (Exception e)
            {
                logPath = "C:\\President\\President BraraVex64\\Log\\";
                WriteToLog("取得log路徑Exception:" + e.Message);
            }
           
        }
        #region IDisposable 成員

        /// <summary>
        /// Standard dispose pattern; there are no unmanaged resources, and Dispose(true) only
        /// forces a garbage collection.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose(bool disposing)
        {
            if (disposing)
            {
                //CleanUp managed resources, if any.
                GC.Collect();
            }
        }

        #endregion

        /// <summary>
        /// Index 0 selects the main server and index 1 the simulation server; any other index
        /// leaves _serverAddress and _brokerName as they were, empty on first use.
        /// </summary>
        private void SetServer(int serverIndex)
        {
            switch (serverIndex)
            {
                case 0:
                    _serverAddress = MainServerAddress;
                    _brokerName = BrokerName;
                    _otheParam1 = "PSCNET";
                    break;
                case 1:
                    _serverAddress = SimServerAddress;
                    _brokerName = BrokerName;
                    _otheParam1 = "PSCNET";
                    break;
            }
        }
        /// <summary>
        /// Runs the request on a joined thread and decodes the reply's first line, using the passed
        /// name as XOR key. The decoded text is split on '|'. Field 0 "SUCCESS" means field 1 holds
        /// "authName@licence", and every field containing "MC,", "BK," or "DF," is appended to
        /// componentInfos. A separator follows only the first two matches, so three matches give
        /// "a|b|c". Field 1 without '@' throws here.
        /// </summary>
        internal override bool BrokerHttpAuth(int code, string name, string password)
        {
            bool result = false;

            PresidentBrokerLogin.HttpThreadBroker http = new HttpThreadBroker(code, name, password);

            Thread thread = new Thread(new ThreadStart(http.Run));

            thread.Start();//啟動執行緒
            thread.Join();//等待執行緒關閉 
            if (!string.IsNullOrEmpty(http.HttpResponse))
            {
                string myRecieveData = http.HttpResponse;
                string[] split = myRecieveData.Split('\r');

                string Value = get_DCode(name, split[0]);
                string[] vArray = Value.Split('|');
                if (vArray[0].CompareTo("SUCCESS") == 0)
                {
                    string[] acque = vArray[1].Split('@');
                    BrokerAuthName = acque[0];
                    LicenseCode = acque[1];
                    
                    int j = 0;                    
                    foreach (string current in vArray)
                    {
                        if (current.Contains("MC,") || current.Contains("BK,")||current.Contains("DF,"))
                        {
                            j++;
                            componentInfos += current;
                            if(j<3)
                                componentInfos += "|";
                        }
                    }
                    j = 0;
                    result = true;
                }
                else
                {
                    // BrokerAuthName is cleared, so any later httpAuth or strategy query carries
                    // an empty name.
                    BrokerAuthName = string.Empty;
                    string message = string.Format("{0}登入驗證失敗:\n{1}", ProcdutName, vArray[1]);
                    MessageBox.Show(message, ProcdutName, MessageBoxButtons.OKCancel, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    WriteToLog(message);
                    result = false;
                }
            }
            else
            {
                BrokerAuthName = string.Empty;
                string message = string.Format("{0}登入失敗:\n{1}", ProcdutName, http.ErrorMessage);
                MessageBox.Show(message, ProcdutName, MessageBoxButtons.OKCancel, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                WriteToLog(message);
            }

            return result;
        }
        /// <summary>
        /// true：通過檢查
        /// </summary>
        /// <returns></returns>
        private bool updataCheck()
        {
            // Parses componentInfos. When a dialog is required, it launches ComponentName from the
            // startup folder, but only if no process with that name is running, and the result
            // follows VerCheckIsPass. When no dialog is needed, the check passes. Exceptions such
            // as a missing executable fail the check. checkUpdata mirrors the result.
            bool result = false;
            ComponentInfos componentsInfos = new ComponentInfos();
            componentsInfos.setComponetInfo(componentInfos);
            if (componentsInfos.IsShowDialog)
            {
                try
                {
                    Process[] processs = System.Diagnostics.Process.GetProcessesByName(Path.GetFileNameWithoutExtension(ComponentName));
                    if (processs.Count() <= 0)
                    {
                        string path = Application.StartupPath;
                        ProcessStartInfo start = new ProcessStartInfo();
                        start.FileName = Path.Combine(path, ComponentName);
                        // Spaces are removed from the arguments, so "a b" is passed as "ab".
                        start.Arguments = componentsInfos.CallArgs.Replace(" ", "");
                        Process component = new Process();
                        component.StartInfo = start;
                        // 設定不要啟動殼層 (Shell)
                        component.StartInfo.UseShellExecute = false;
                        component.Start();
                    }

                  
                    if (!componentsInfos.VerCheckIsPass)
                    {
                        result = false;
                        checkUpdata = false;
                    }
                    else
                    {
                        result = true;
                        checkUpdata = true;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, ProcdutName, MessageBoxButtons.OKCancel, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    WriteToLog("版本檢查Exception:" + ex.Message);
                    result = false;
                }
            }
            else
            {
                result = true;
                checkUpdata = true;
            }
            return result;
        }
        /// <summary>
        /// Entry point. The name is upper-cased and anything after the first '-' is a suffix, e.g.
        /// "A123-2" saves the account "A123". Saved parameters are read and cleared in memory, and
        /// they are saved again only after auth and the version check both pass. Every path assigns
        /// the out values; the return value is the Result field, true only on full success.
        /// </summary>
        public override bool CheckLogin(int serverIndex, string txtName, string txtPW, out string mcname, out string mcpw)
        {
            bool result=false;
            _txtname = txtName.ToUpper();
            _password = txtPW;
            Settings.Default.SeverSelect = serverIndex;
            
            _txtname = _txtname.ToUpper();
            SetServer(serverIndex);

            string[] arr = _txtname.Split('-');
            string _newtxtName = arr[0];
            string reqBroker = string.Empty;
            //params 版本不同，為避免雙帳號登入時有問題，先不清別為哪種類型登入(DF or MC)
            bool isEnable = false;
            // Only timejob is carried from the saved first entry into the new entry written below.
            if (connParams.Count > 0)
            {
                if (!string.IsNullOrEmpty(connParams[0].UserID))
                {
                    reqBroker = connParams[0].UserID;
                }

                if (!string.IsNullOrEmpty(connParams[0].TimeJobsDesp))
                    timejob = connParams[0].TimeJobsDesp;

                if (connParams.Count > 1)
                    isEnable = connParams[1].IsEnabled;

                connParams.Clear();
            }

              
            // The full upper-cased name, suffix included, goes to authentication, and
            // BrokerHttpAuth then uses it as the reply's decode key.
            result = this.BrokerHttpAuth(serverIndex, this._txtname, txtPW);

            if (result)
            {

                if(updataCheck())
                {

                    Result = true;
                    Username = BrokerAuthName;
                    Password = LicenseCode;
                    mcname = BrokerAuthName;
                    mcpw = LicenseCode;
                    string password= get_SCode(cdmcKey, _password);
                    if (connParams.Count > 0)
                    {
                        connParams.Clear();
                    }
                    String strAccount = _newtxtName;
                    //加入輸入帳號後存檔
                    BrokerConnectionParam temp = new BrokerConnectionParam(Tools.Object2<bool>(true), Tools.Object2String((object)_brokerName), Tools.Object2String((object)_newtxtName), Tools.Object2String((object)txtPW), Tools.Object2String((object)_serverAddress), Tools.Object2String((object)_otheParam1), Tools.Object2String((object)""), Tools.Object2String((object)timejob));
                    connParams.Add(temp);
                    connParams.Save(CommonRegKey);

                    // Both branches write BrokerAuthName and LicenseCode, since Username and
                    // Password were just set to those values.
                    if (!(arr.Length < 2))
                    {
                        this.UpdateLoginInformation(this.BrokerAuthName, this.Password);
                    }
                    else
                    {
                         this.UpdateLoginInformation();
                    }
                    
                    // Needs BrokerAuthName from BrokerHttpAuth; failures are logged inside and do
                    // not change the login result.
                    RequestStrategyFromHttp();
                    WriteToLog(_txtname + "登入成功(" + mcname + ")");
                }
                //元件版本不對
                else
                {
                    WriteToLog( "程式元件版本過期，請更新");
                    mcname = "";
                    mcpw = "";
                    Username = "";
                    Password = "";
                    this.Result = false;
                    // Overwrites the stored account and licence with empty strings after a failed
                    // version check.
                    this.UpdateLoginInformation();
                }
            
            }
            //登入失敗
            else
            {
                mcname = "";
                mcpw = "";
                Username = "";
                Password = "";
                this.Result = false;
                this.UpdateLoginInformation();
                WriteToLog(_txtname + "登入失敗");
            }           
            return Result;
        }
        
        /// <summary>
        /// Writes the current Username and Password fields.
        /// </summary>
        internal override void UpdateLoginInformation()
        {
            this.UpdateLoginInformation(this.Username,this.Password);
        }

        /// <summary>
        /// Converts with the system default code page, encrypts with DFKey through encrypt, and
        /// stores the bytes as binary Account and Password values. Empty strings still produce one
        /// 16-byte padded block. Errors appear in a message box and are not rethrown.
        /// </summary>
        protected override void UpdateLoginInformation(string name, string password)
        {
            try
            {
                String conKey = this.DFKey;

                byte[] accountbyte = System.Text.Encoding.Default.GetBytes(name);
                byte[] passwordbyte = System.Text.Encoding.Default.GetBytes(password);
                string subKey = string.Format( "IxteTo\\{0}64\\DataFeeds\\FENVIVIA\\",ProcdutName);
                RegistryKey myReg = Registry.CurrentUser;
                RegistryKey tSupport = myReg.OpenSubKey("SOFTWARE", true);
                RegistryKey MRegKey = tSupport.CreateSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
                MRegKey.SetValue("Account", encrypt(accountbyte, conKey), RegistryValueKind.Binary);
                MRegKey.SetValue("Password", encrypt(passwordbyte, conKey), RegistryValueKind.Binary);
             }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), ProcdutName, MessageBoxButtons.OKCancel, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            }

        }
    }
}
