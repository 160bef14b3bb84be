// The server's resources (Resources.resx): registry key, remoting server configuration, warning texts (039 has no designer file).
namespace BitfinexServer.Properties
{
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("BitfinexServer.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        /// <summary>Registry key of the server's settings (under the product key in HKEY_CURRENT_USER).</summary>
        internal static string RegMain { get { return ResourceManager.GetString("RegMain"); } }

        /// <summary>Remoting server configuration; {0} = host id (GUID).</summary>
        internal static string BitfinexServer_dll { get { return ResourceManager.GetString("BitfinexServer_dll"); } }

        /// <summary>{0} resolution, {1} volume multiplier, {2} symbol.</summary>
        internal static string MsgVolumeExceeded { get { return ResourceManager.GetString("MsgVolumeExceeded"); } }

        /// <summary>{0} resolution, {1} volume multiplier, {2} symbol.</summary>
        internal static string MsgVolumeDeficiencyed { get { return ResourceManager.GetString("MsgVolumeDeficiencyed"); } }

        internal static string DatafeedName { get { return ResourceManager.GetString("DatafeedName"); } }
    }
}
