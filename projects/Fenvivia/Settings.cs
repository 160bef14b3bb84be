using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace Fenvivia
{
    /// <summary>Conversions and serialization helpers.</summary>
    public static class Tools
    {
        public static T Object2<T>(object o)
        {
            if (o == null) return default(T);
            if (o is T) return (T)o;
            return (T)Convert.ChangeType(o, typeof(T), CultureInfo.InvariantCulture);
        }

        public static string Object2String(object o) { return o == null ? string.Empty : Convert.ToString(o, CultureInfo.InvariantCulture); }

        /// <summary>Splits a price into its whole part (price1) and its fraction in 1/denominator units (price2) for
        /// fractional quotes (e.g. 1/32 bonds); pricePoint is the separator. Prices with denominator 1 are passed as they are.</summary>
        public static void AssignPrice123(string strPrice, double dPrice, ref string price1, ref string price2, ref string pricePoint, int denominator, double jump)
        {
            if (denominator <= 1)
            {
                price1 = string.IsNullOrEmpty(strPrice) ? dPrice.ToString(CultureInfo.InvariantCulture) : strPrice;
                price2 = "0";
                pricePoint = ".";
                return;
            }
            double whole = Math.Floor(dPrice);
            price1 = whole.ToString(CultureInfo.InvariantCulture);
            price2 = Math.Round((dPrice - whole) * denominator, 4).ToString(CultureInfo.InvariantCulture);
            pricePoint = "'";
        }

        public static int GetDateYYYYMMDD(DateTime dt) { return dt.Year * 10000 + dt.Month * 100 + dt.Day; }

        public static byte[] SerializeImpl<T>(T val)
        {
            using (var ms = new MemoryStream())
            {
                new XmlSerializer(typeof(T)).Serialize(ms, val);
                return ms.ToArray();
            }
        }

        public static T DeSerializeImpl<T>(byte[] stream)
        {
            if (stream == null || stream.Length == 0) return default(T);
            using (var ms = new MemoryStream(stream))
                return (T)new XmlSerializer(typeof(T)).Deserialize(ms);
        }
    }

    /// <summary>Where registry-backed settings go: HKCU\&lt;regKey&gt; (the Mono registry under ~/.mono when not on Windows).</summary>
    static class Reg
    {
        public static RegistryKey Open(string regKey) { return Registry.CurrentUser.CreateSubKey(regKey); }
    }

    /// <summary>One broker connection's parameters.</summary>
    [Serializable]
    public class BrokerConnectionParam
    {
        public bool IsEnabled;
        public string BrokerName;
        public string UserID;
        public string PassWD;
        public string HostParam;
        public string OtherParam1;
        public string OtherParam2;
        public string TimeJobsDesp;

        public BrokerConnectionParam() { }

        public BrokerConnectionParam(bool isEnabled, string brokerName, string userID, string passWD, string hostParam, string otherParam1, string otherParam2, string timeJobsDesp)
        {
            IsEnabled = isEnabled; BrokerName = brokerName; UserID = userID; PassWD = passWD; HostParam = hostParam;
            OtherParam1 = otherParam1; OtherParam2 = otherParam2; TimeJobsDesp = timeJobsDesp;
        }
    }

    /// <summary>The broker connections of a product, kept under its registry key (value ConnParams, XML).</summary>
    [Serializable]
    public class BrokerConnectionParams : List<BrokerConnectionParam>
    {
        public static BrokerConnectionParams Load(string regKey)
        {
            try
            {
                using (RegistryKey k = Reg.Open(regKey))
                {
                    string xml = k.GetValue("ConnParams") as string;
                    if (!string.IsNullOrEmpty(xml))
                        return Tools.DeSerializeImpl<BrokerConnectionParams>(System.Text.Encoding.UTF8.GetBytes(xml));
                }
            }
            catch (Exception) { }
            return new BrokerConnectionParams();
        }

        public void Save(string regKey)
        {
            using (RegistryKey k = Reg.Open(regKey))
                k.SetValue("ConnParams", System.Text.Encoding.UTF8.GetString(Tools.SerializeImpl(this)));
        }
    }

    /// <summary>The plug-in's common settings (registry value CommonSettings, XML).</summary>
    [Serializable]
    public class CommonSettings
    {
        public string LogPath = Path.Combine(Path.GetTempPath(), "Fenvivia") + Path.DirectorySeparatorChar;
        public PluginLogDetailFlag LogDetailFlag = PluginLogDetailFlag.No_RT_LOG;
        public double WashPriceRange = 0.05;
        public bool IsOnlyTradeT;
        public bool IsWashByOrderSymbol;
        public bool IsDisconnectDeny = true;
        public bool IsCheckCloseOrder;
        public bool IsOrderWaitDataFeed;
        public bool OrderReplacing = true;
        public bool IsSendAppMsg;
        public bool IsCheckWashPrice = true;
        public int ReconnectInterval = 30;
        public bool NeedReconn = true;

        public static CommonSettings Load(string regKey, string defaultLogPath)
        {
            CommonSettings s = null;
            try
            {
                using (RegistryKey k = Reg.Open(regKey))
                {
                    string xml = k.GetValue("CommonSettings") as string;
                    if (!string.IsNullOrEmpty(xml))
                        s = Tools.DeSerializeImpl<CommonSettings>(System.Text.Encoding.UTF8.GetBytes(xml));
                }
            }
            catch (Exception) { }
            if (s == null)
            {
                s = new CommonSettings();
                if (!string.IsNullOrEmpty(defaultLogPath)) s.LogPath = defaultLogPath;
            }
            return s;
        }

        public void Save(string regKey)
        {
            using (RegistryKey k = Reg.Open(regKey))
                k.SetValue("CommonSettings", System.Text.Encoding.UTF8.GetString(Tools.SerializeImpl(this)));
        }
    }

    /// <summary>Component versions the licence reply names ("MC,ver|BK,ver|DF,ver") against the installed ones; a newer
    /// version asks for the component updater (IsShowDialog, CallArgs) and fails the check (VerCheckIsPass).</summary>
    public class ComponentInfos
    {
        /// <summary>Installed version of each component (MC platform, BK broker plug-in, DF data feed).</summary>
        public static readonly Dictionary<string, Version> Installed = new Dictionary<string, Version>
        {
            { "MC", new Version(12, 0) }, { "BK", new Version(1, 0) }, { "DF", new Version(1, 0) },
        };

        readonly Dictionary<string, Version> required_ = new Dictionary<string, Version>();

        public void setComponetInfo(string infos)
        {
            required_.Clear();
            foreach (string part in (infos ?? "").Split('|'))
            {
                string[] kv = part.Split(',');
                Version v;
                if (kv.Length >= 2 && Version.TryParse(kv[1].Trim(), out v))
                    required_[kv[0].Trim()] = v;
            }
        }

        IEnumerable<string> Outdated()
        {
            foreach (var kv in required_)
            {
                Version have;
                if (!Installed.TryGetValue(kv.Key, out have) || have < kv.Value) yield return kv.Key;
            }
        }

        public bool IsShowDialog { get { foreach (string s in Outdated()) return true; return false; } }
        public bool VerCheckIsPass { get { return !IsShowDialog; } }

        public string CallArgs
        {
            get
            {
                var l = new List<string>();
                foreach (var kv in required_) l.Add(kv.Key + "=" + kv.Value);
                return string.Join(";", l);
            }
        }
    }

    /// <summary>The licence/DRM web base the logins use: the setting FENBEREL_LICENCE_URL (environment) replaces the fixed
    /// hosts with a stand-in on 127.0.0.1.</summary>
    public static class LicenceUrl
    {
        public const string SETTING = "FENBEREL_LICENCE_URL";

        /// <summary>fixedUrl, or the same path on the setting's server.</summary>
        public static string Get(string fixedUrl)
        {
            string s = Environment.GetEnvironmentVariable(SETTING);
            if (string.IsNullOrEmpty(s)) return fixedUrl;
            Uri u = new Uri(fixedUrl.Replace("idno=&key=&ver=", "")), b = new Uri(s);
            return b.GetLeftPart(UriPartial.Authority) + fixedUrl.Substring(u.GetLeftPart(UriPartial.Authority).Length);
        }

        /// <summary>fixedHost, or the setting's host:port.</summary>
        public static string Host(string fixedHost)
        {
            string s = Environment.GetEnvironmentVariable(SETTING);
            return string.IsNullOrEmpty(s) ? fixedHost : new Uri(s).Authority;
        }
    }
}
