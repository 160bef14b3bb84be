using PrireVio.BridaRoServiceRef;

namespace PrireVio
{
    /// <summary>The core's connection parameters (SConnectionParams) as the BridaRo service takes them.</summary>
    internal static class ConnParamsConverter
    {
        public static ConnectionParams ToServiceParams(SConnectionParams p)
        {
            return new ConnectionParams { IP = p.m_IP, Port = p.m_port, HttpIP = p.m_http_IP, HttpPort = p.m_http_port };
        }
    }
}
