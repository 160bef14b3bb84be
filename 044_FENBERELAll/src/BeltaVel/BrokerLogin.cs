/*
 * Handles broker login against a licence server. At construction it picks a reachable licence
 * host, trying the primary host first and then the mirror, and builds request URLs from that host.
 * Query strings are XOR-encoded with a fixed key, then Base64-encoded, and sent on a worker thread
 * that the caller joins; the reply's first line is decoded and split on tabs. Subclasses supply
 * broker-specific authentication and registry writes through the abstract members. httpAuth and
 * RequestStrategyFromHttp put BrokerAuthName into their queries, and in the shown subclass
 * BrokerHttpAuth sets that value first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using System.IO;
using System.Security.Permissions;
using System.Security.Cryptography;
using System.Management;
using System.Threading;


namespace Fenvivia
{
    /// <summary>
    /// Abstract base for one broker's login flow; state set by the subclass constructor
    /// (CommonRegKey, ProgID, logPath, keys) is read by the helpers here.
    /// </summary>
    public abstract class BrokerLogin
    {
        protected static string caption = string.Empty;
        /// <summary>
        /// In httpAuth the placeholder A000000000 is replaced by BrokerAuthName before encoding;
        /// the userinfo field list is sent as written.
        /// </summary>
        protected const string queryReq2 = "ctype=S,regname=A000000000,userinfo=regname|regcode|sdate|edate|qty|status|daystats|monthstats1|monthstats2|premonthstats1|premonthstats2";
        /// <summary>
        /// Template for RequestStrategyFromHttp, with the same placeholder replacement as
        /// queryReq2.
        /// </summary>
        protected const string queryReq3 = "ctype=TS,regname=A000000000";
        /// <summary>
        /// XOR key used both to encode outgoing queries and to decode replies in httpAuth and
        /// RequestStrategyFromHttp, so the server must use the same key.
        /// </summary>
        protected const string sCodeKey = "SCODE_KEY_PLACEHOLDER";
        protected string logPath;
        /// <summary>
        /// Static, so it is shared by every instance; a subclass constructor overwrites it.
        /// </summary>
        protected static String  BrokerNo="";
        /// <summary>
        /// Starting host; checkDomain, which the constructor runs, may replace it with the mirror,
        /// and httpReq/httpTest are built from whichever value is current.
        /// </summary>
        protected string DomainName = LicenceUrl.Host("www.drmhost.example");
        protected bool Result = false;
        protected string ProgID = "";
        protected string MCNanme = "";
        protected string DefProPath = "";
        protected string CommonRegKey = "";
        protected string Username = "";
        protected string Password = "";
        protected string LicenseCode = "";
        protected string _txtname = "";
        protected string _password = "";
        protected string _brokerName = "";
        protected string _serverAddress = "";
        protected string _otheParam1 = "";
        protected string _ClientKey = "";
        protected string MainServerAddress = "";
        protected string SimServerAddress = "";
        protected string TestServerAddress = "";
        protected string DFKey = string.Empty;
        protected string timejob = string.Empty;
        protected string strCapition  = string.Empty;
        public bool checkUpdata = true;
        protected BrokerConnectionParams connParams;
        protected string BrokerAuthName;

        internal abstract bool BrokerHttpAuth(int core, string name, string pwd);
        public abstract bool CheckLogin(int severIndex, string txtName, string txtPW, out string mcname, out string mcpw);
        internal abstract void UpdateLoginInformation();
        protected abstract void UpdateLoginInformation(string name, string password);

        /// <summary>
        /// checkDomain runs here, before any subclass constructor body, so the host is settled
        /// before subclass setup; its return value is ignored.
        /// </summary>
        public BrokerLogin()
        {
            checkDomain();

        }
      
        /// <summary>
        /// Base request URL ending in an open query parameter; callers append the Base64 code
        /// directly with no URL escaping, which is why get_DCode maps spaces back to '+'.
        /// </summary>
        protected string httpReq
        {
            get
            {
                return string.Format("http://{0}/DRMManager/http/DRMExecute.aspx?Username=robot1@", DomainName);
            }
        }

        protected string httpTest
        {
            get
            {
                return string.Format("http://{0}/DRMManager/http/MCExecute.aspx?akvr=ACCESS_KEY_PLACEHOLDER", DomainName);
            }
        }
        public string ServerAddress
        {
            get { return _serverAddress; }
        }
        private string brokerName;
        public string BrokerName
        {
            get { return brokerName; }
            set { brokerName = value; }
        }
        /// <summary>
        /// First a TCP connect to port 80 decides whether to switch to the mirror. Then it GETs
        /// httpTest: a body of "OK" (after trimming, case-insensitive) returns true. Otherwise, or
        /// on an exception while still on the primary host, it switches to the mirror and calls
        /// itself once more. If the mirror also fails, it returns false.
        /// </summary>
        public bool checkDomain()
        {
            try
            {
                TcpClient client = new TcpClient(DomainName, 80);
                client.Close();
            }
            catch
            {
                DomainName = LicenceUrl.Host("mirror.drmhost.example");
            }
            try
            {
                HttpWebRequest httpReq = (HttpWebRequest)System.Net.WebRequest.Create(httpTest);
                HttpWebResponse httpResp = (HttpWebResponse)httpReq.GetResponse();
                Stream stream = httpResp.GetResponseStream();
                System.Text.Encoding encode = System.Text.Encoding.GetEncoding("utf-8");
                StreamReader sReader = new StreamReader(stream, encode);
                string result = sReader.ReadToEnd();
                sReader.Close();
                if (result.Trim().ToUpper() == "OK")
                    return true;
                // The second comparison stops endless recursion if LicenceUrl.Host maps both names
                // to the same host.
                if (DomainName == LicenceUrl.Host("www.drmhost.example") && DomainName != LicenceUrl.Host("mirror.drmhost.example"))
                {
                    DomainName = LicenceUrl.Host("mirror.drmhost.example");
                    return checkDomain();
                }
                return false;
            }
            catch
            {
                if (DomainName == LicenceUrl.Host("www.drmhost.example") && DomainName != LicenceUrl.Host("mirror.drmhost.example"))
                {
                    DomainName = LicenceUrl.Host("mirror.drmhost.example");
                    return checkDomain();
                }
                return false;
            }
        }

        /// <summary>
        /// Appends one line to a daily file under logPath\Login\, named "login" plus the year and a
        /// two-digit month and day (month 3 becomes "03"). logPath is concatenated directly, so it
        /// must end with a backslash; a null logPath yields a relative "Login\" folder. Failures
        /// show a message box instead of throwing.
        /// </summary>
        public void WriteToLog(string message)
        {
            try
            {
                string tlogPath = logPath + "Login\\";
                if (!Directory.Exists(tlogPath))
                {
                    Directory.CreateDirectory(tlogPath);
                }
                string tlogfile = string.Format("{0}login{1}{2:00}{3:00}.log", tlogPath, DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                DateTime td = DateTime.Now;
                string log = string.Format("{0} {1} 訊息:{2}", td.ToShortDateString(), td.TimeOfDay, message);

                using (StreamWriter sw = new StreamWriter(tlogfile, true))
                {
                    sw.WriteLine(log);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());

            }
        }

        /// <summary>
        /// Late-binds the COM class named by ProgID and calls its ShowProperties with one null
        /// argument. The call runs on a new thread that is joined, so the caller blocks until it
        /// returns; an unknown ProgID is only logged.
        /// </summary>
        public void PropertySetting()
        {
            MethodInvoker invoker = new MethodInvoker(() =>
            {
                Type type;
                object[] args = new object[1];
                try
                {
                    type = Type.GetTypeFromProgID(ProgID);
                    if (type != null)
                    {
                        object instance = Activator.CreateInstance(type);
                        instance.GetType().GetMethod("ShowProperties").Invoke(instance, args);
                    }
                    else
                    {
                        WriteToLog("開啟行情設定失敗");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            });

            Thread thread = new Thread(new ThreadStart(invoker.Invoke));

            thread.Start();//啟動執行緒
            thread.Join();//等待執行緒關閉 
        }

        /// <summary>
        /// Public wrapper that encodes with the fixed sCodeKey; see get_SCode.
        /// </summary>
        public string Get_SCode(string encstr)
        {
            return get_SCode(sCodeKey, encstr);
        }

        /// <summary>
        /// Public wrapper that decodes with the fixed sCodeKey; see get_DCode.
        /// </summary>
        public string Get_DCode(string encstr)
        {
            return get_DCode(sCodeKey, encstr);
        }

        /// <summary>
        /// Builds the queryReq2 query for BrokerAuthName, encodes it and fetches it on a joined
        /// worker thread. It decodes the reply's first line and splits it on tabs: field 1 goes to
        /// outsb, and field 0 equal to "success" returns true. An empty reply decodes to "", so
        /// reading array[1] throws, and nothing is caught here.
        /// </summary>
        protected bool httpAuth(string regname,out string outsb)
        {
            string httpstr = queryReq2;
            httpstr = httpstr.Replace("A000000000", this.BrokerAuthName);

            string scode = get_SCode(sCodeKey, httpstr);

            string httpReqstr = this.httpReq + scode;

            HttpThreadBraravex httpst = new HttpThreadBraravex(httpReqstr, this.DomainName);

            Thread thread = new Thread(new ThreadStart(httpst.Run));

            thread.Start();//啟動執行緒
            thread.Join();//等待執行緒關閉 

            string myRecieveData = httpst.HttpResponse;
            // Only the text before the first carriage return is decoded; anything after it is
            // ignored.
            string[] split = myRecieveData.Split('\r');
            string Value = get_DCode(sCodeKey, split[0]);
            string[] array = Value.Split('\t');

            outsb = array[1];

            if (array[0] == "success")
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Same request and decode steps as httpAuth, using queryReq3. Any exception, including WMI
        /// or registry errors, is logged rather than thrown.
        /// </summary>
        protected void RequestStrategyFromHttp()
        {
            try
            {
                string httpstr = queryReq3;
                httpstr = httpstr.Replace("A000000000", this.BrokerAuthName);

                string scode = get_SCode(sCodeKey, httpstr);

                string httpReqstr = this.httpReq + scode;

                HttpThreadBraravex httpst = new HttpThreadBraravex(httpReqstr, this.DomainName);

                Thread thread = new Thread(new ThreadStart(httpst.Run));

                thread.Start();//啟動執行緒
                thread.Join();//等待執行緒關閉 

                string myRecieveData = httpst.HttpResponse;
                string[] split = myRecieveData.Split('\r');
                string Value = get_DCode(sCodeKey, split[0]);
                string[] array = Value.Split('\t');

                RegistryKey regkey = Registry.CurrentUser;
                regkey = regkey.CreateSubKey(CommonRegKey);
                string lpValueName = "strategyProfile";
                string lpValueName1 = "strategyNumber";
                // strategyNumber is written before the reply is checked, so it is stored even when
                // the query fails.
                string lpData1 = get_SCode(sCodeKey, getVolumeSerialNumber());
                regkey.SetValue(lpValueName1, (object)lpData1);

                if ((array[0]).CompareTo("success") == 0)
                {
                    // Keeps everything after the first tab, including any later tabs, unlike the
                    // single array[1] field in httpAuth.
                    string lpData = Value.Substring(Value.IndexOf("\t") + 1);

                    regkey.SetValue(lpValueName, (object)lpData);
                }
                else
                {
                    // An empty string overwrites any earlier profile when the reply is not
                    // "success".
                    regkey.SetValue(lpValueName, (object)"");
                }
            }
            catch (Exception ex)
            {
                WriteToLog(string.Format("查詢策略異常[{0}]", ex.Message));
            }
        }

        /// <summary>
        /// Accepts only ten characters: an upper-case letter, then '1' or '2', then digits. The
        /// letter's two-digit table value is split into tens and units, the tens digit gets weight
        /// 1, and the following digits get weights 9 down to 1; the last digit must bring the sum
        /// to a multiple of 10. Example "A123456789": A→10 gives 1 and 0;
        /// 1+0·9+1·8+2·7+3·6+4·5+5·4+6·3+7·2+8·1=121, and (1+9)%10=0, so it passes.
        /// </summary>
        protected bool checkID(string ID)
        {
            bool Result = false;
            if (ID.Length == 10)
            {
                if (ID[0] >= 'A' && ID[0] <= 'Z' && (ID[1] == '1' || ID[1] == '2'))
                {

                    int[] id = { 10, 11, 12, 13, 14, 15, 16, 17, 34, 18, 19, 20, 21, 22, 35, 23, 24, 25, 26, 27, 28, 29, 32, 30, 31, 33 };
                    int[] newid = new int[11];
                    newid[1] = id[(int)ID[0] - (int)'A'] % 10;
                    newid[0] = id[(int)ID[0] - (int)'A'] / 10;
                    int hz = newid[0];
                    for (int j = 1; j < 10; j++)
                    {
                        // Each digit is stored one slot ahead, so newid[j] read in this iteration
                        // was filled in the previous one; non-digit characters give values outside
                        // 0–9 and are not rejected.
                        newid[j + 1] = (int)ID[j] - (int)'0';
                        hz = hz + (newid[j] * (10 - j));
                    }
                    if (((hz % 10) + newid[10]) % 10 == 0)
                    {
                        Result = true;
                    }
                }
            }

            return Result;
        }
        /// <summary>
        /// Reads the C: volume serial number through WMI; this throws if there is no C: drive, and
        /// RequestStrategyFromHttp catches it.
        /// </summary>
        private string getVolumeSerialNumber()
        {
            String strClass = "Win32_LogicalDisk";
            string DriveLetter = "C:";
            ManagementObject disk = new ManagementObject(strClass + ".DeviceID=\"" + DriveLetter + "\"");
            string hdVolumeSerialNumber = disk.GetPropertyValue("VolumeSerialNumber").ToString().Trim();
            return hdVolumeSerialNumber;
        }

        private void setLoginInfo(string loginID, string mcSN)
        {
        }

        #region 與原始碼無關的副程式
        /// <summary>
        /// The key is the 16-byte MD5 hash of the UTF-8 password, used as both the Rijndael key and
        /// the IV with the default 128-bit block, CBC mode and PKCS7 padding. Output is the input
        /// rounded up to the next 16 bytes: 5 bytes give 16, and 16 give 32.
        /// </summary>
        internal static byte[] encrypt(byte[] _secretContent, string _pwd)
        {

            byte[] toEncrypt = _secretContent;
            byte[] pwdBytes = System.Text.Encoding.UTF8.GetBytes(_pwd);
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] keyBytes = md5.ComputeHash(pwdBytes);

            RijndaelManaged rDel = new RijndaelManaged();
            ICryptoTransform cTransform = rDel.CreateEncryptor(keyBytes, keyBytes);
            byte[] resultArray = cTransform.TransformFinalBlock(toEncrypt, 0, toEncrypt.Length);

            return resultArray;
        }

        /// <summary>
        /// Repeats the key cyclically: with a 3-byte key, content byte 4 uses key[1]. A null key or
        /// null content returns content unchanged; an empty key with non-empty content throws
        /// DivideByZeroException.
        /// </summary>
        internal static byte[] XorEncrypt(byte[] key, byte[] content)
        {
            List<byte> results = new List<byte>();
            if (key!= null && content!=null)
            {
                int keyIndex;
                byte resultByte;
                for (int i = 0; i < content.Length; i++)
                {
                    keyIndex = i % key.Length;
                    resultByte = (byte)(content[i] ^ key[keyIndex]);
                    results.Add(resultByte);
                }
                return results.ToArray();
            }
            else
            {
                return  content;
            }
        }

        /// <summary>
        /// XOR is its own inverse, so decoding is the same operation as encoding.
        /// </summary>
        public static byte[] XorDecrypt(byte[] key, byte[] content)
        {
            return XorEncrypt(key, content);
        }

        /// <summary>
        /// UTF-8 bytes are XORed with the UTF-8 key, then Base64-encoded; n bytes become
        /// 4·ceil(n/3) characters.
        /// </summary>
        internal string get_SCode(string key, string value)
        {
            string results = "";
            byte[] keyBytes = System.Text.Encoding.UTF8.GetBytes(key);
            byte[] valueBytes = System.Text.Encoding.UTF8.GetBytes(value);

            byte[] xorResults = XorEncrypt(keyBytes, valueBytes);
            results = Convert.ToBase64String(xorResults);
            return results;
        }

        /// <summary>
        /// Spaces and "%20" become '+' before Base64 decoding, because a '+' in a query string can
        /// arrive as a space. Malformed Base64 throws FormatException.
        /// </summary>
        internal string get_DCode(string key, string value)
        {
            string results = "";
            byte[] keyBytes = System.Text.Encoding.UTF8.GetBytes(key);
            byte[] valueBytes = Convert.FromBase64String(value.Replace(" ", "+").Replace("%20","+"));

            byte[] xorResults = XorDecrypt(keyBytes, valueBytes);
            results = System.Text.Encoding.UTF8.GetString(xorResults);

            return results;
        }
        #endregion

        /// <summary>
        /// Holds the URL and the reply so Run can serve as a ThreadStart; callers read HttpResponse
        /// after Join.
        /// </summary>
        protected class HttpThreadBraravex
        {
            private string httpReq;
            public string HttpResponse;
            private string DomainName;

            public HttpThreadBraravex(string s,string domainName)
            {
                this.httpReq = s;
                this.HttpResponse = string.Empty;
                this.DomainName = domainName;
            }

            public HttpThreadBraravex(string s)
            {
                this.httpReq = s;
                this.HttpResponse = string.Empty;

            }
            #region HttpThread Members

            /// <summary>
            /// Demands connect and accept permission for DomainName, then reads the whole body as
            /// UTF-8. Any failure shows a message box on the default desktop and is swallowed, so
            /// HttpResponse stays empty.
            /// </summary>
            public void Run()
            {
                WebPermission permission = new WebPermission();
                permission.AddPermission(NetworkAccess.Accept, DomainName);
                permission.AddPermission(NetworkAccess.Connect, DomainName);
                permission.Demand();
                try
                {
                    HttpWebRequest httpReq = (HttpWebRequest)System.Net.WebRequest.Create(this.httpReq);
                    HttpWebResponse httpResp = (HttpWebResponse)httpReq.GetResponse();
                    Stream stream = httpResp.GetResponseStream();
                    System.Text.Encoding encode = System.Text.Encoding.GetEncoding("utf-8");
                    StreamReader sReader = new StreamReader(stream, encode);

                    this.HttpResponse = sReader.ReadToEnd();
                    sReader.Close();
                }
                catch
                {
                    MessageBox.Show("網路連線錯誤!", BrokerLogin.caption, MessageBoxButtons.OKCancel, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                }
            }

            #endregion
        }

        private interface HttpThreadBroker
        {
            void Run();
        }
    }
}
