using System;
using System.Globalization;

namespace IxteTo
{
    /// <summary>
    /// The TT settings window's model (SettingsWnd): the app key and key type the feed connects with and the price-log
    /// switch, read from and saved to the TT settings (Utils.ReadSettings/WriteSettings).
    /// </summary>
    public class SettingsVM
    {
        public SettingsVM(bool isDataFeed, string caption)
        {
            IsDataFeed = isDataFeed;
            Caption = caption;
            string[] values = null;
            if (Utils.ReadSettings(new[] { Utils.PropName_AppKey, Utils.PropName_KeyType }, ref values))
            {
                AppKey = values[0];
                KeyType = ushort.Parse(values[1], CultureInfo.InvariantCulture);
            }
            else
                AppKey = "";
            string[] log = null;
            LogPrices = Utils.ReadSettings(new[] { Utils.PropName_LogBrokerPrices }, ref log) && log[0].ToLower() == "yes";
        }

        public bool IsDataFeed { get; private set; }
        public string Caption { get; private set; }
        public string AppKey { get; set; }
        public ushort KeyType { get; set; }
        public bool LogPrices { get; set; }

        /// <summary>A TT app key is "public key:secret key".</summary>
        public bool CanSave
        {
            get { return !string.IsNullOrEmpty(AppKey) && AppKey.Trim().IndexOf(':') == Utils.TTPublicKeyPartLength; }
        }

        public void Save()
        {
            if (!CanSave)
                throw new ArgumentException("The app key must have the form <public key>:<secret key>.");
            Utils.WriteSettings(new[] { Utils.PropName_AppKey, Utils.PropName_KeyType, Utils.PropName_LogBrokerPrices },
                new[] { AppKey.Trim(), KeyType.ToString(CultureInfo.InvariantCulture), LogPrices ? "yes" : "no" });
        }
    }
}
