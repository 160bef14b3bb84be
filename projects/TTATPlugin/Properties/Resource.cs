namespace TTATPlugin
{
    /// <summary>The plug-in's messages to the platform (Properties/Resource.resx).</summary>
    internal static class Resource
    {
        static readonly System.Resources.ResourceManager s_manager = new System.Resources.ResourceManager("TTATPlugin.Resource", typeof(Resource).Assembly);

        internal static string Connecting { get { return s_manager.GetString("Connecting"); } }
        internal static string ConnectionOK { get { return s_manager.GetString("ConnectionOK"); } }
        internal static string ConnectionFailed { get { return s_manager.GetString("ConnectionFailed"); } }
        internal static string ConnectionLost { get { return s_manager.GetString("ConnectionLost"); } }
        internal static string ConnectionRestored { get { return s_manager.GetString("ConnectionRestored"); } }
        internal static string Disconnect { get { return s_manager.GetString("Disconnect"); } }
    }
}
