namespace BridaRoServiceLib
{
    /// <summary>Strings of BridaRoResource.resx.</summary>
    internal class BridaRoResource
    {
        static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("BridaRoServiceLib.BridaRoResource", typeof(BridaRoResource).Assembly);
                return resourceMan;
            }
        }

        /// <summary>Looks up "The BridaRo service stopped working (faulted state) and is being restarted.".</summary>
        internal static string WeServiceHost_MHostOnFaulted_TODO__Faulted_State_
        {
            get { return ResourceManager.GetString("WeServiceHost_MHostOnFaulted_TODO__Faulted_State_"); }
        }
    }
}
