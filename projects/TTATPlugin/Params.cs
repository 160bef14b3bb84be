using System;
using System.Runtime.InteropServices;
using IxteTo.GuidsDefinitions;

namespace TTATPlugin
{
    /// <summary>The broker profile's connection parameters: the TT app key ("public:secret") and key type (environment).</summary>
    [Serializable]
    [ComVisible(true)]
    [Guid(GUIDS.CLSID_DEFINE_ConnectionParams)]
    public class SConnectionParams
    {
        public string m_AppKey = "";
        public ushort m_KeyType;
    }

    /// <summary>A trader's parameters: account, time in force (0-based: day, GTC, open, GTD, IOC...) and GTD days.</summary>
    [Serializable]
    [ComVisible(true)]
    [Guid(GUIDS.CLSID_DEFINE_AdditionalParams)]
    public class AdditionalParams
    {
        public string Account = "";
        public int TIF;
        public int TIFDateDays = 1;
    }

    public static class ConnParamsConverter
    {
        public static TTServiceRef.ConnectionParams ToServiceParams(SConnectionParams p)
        {
            return new TTServiceRef.ConnectionParams { AppKey = p.m_AppKey.Trim(), Type = p.m_KeyType };
        }
    }
}
