namespace TTServiceLib
{
    /// <summary>The TT service's strings (Properties/TTResource.resx).</summary>
    internal static class TTResource
    {
        static readonly System.Resources.ResourceManager s_manager =
            new System.Resources.ResourceManager("TTServiceLib.Properties.TTResource", typeof(TTResource).Assembly);

        internal static string WeServiceHost_MHostOnFaulted_TODO__Faulted_State_
        {
            get { return s_manager.GetString("WeServiceHost_MHostOnFaulted_TODO__Faulted_State_"); }
        }
    }
}
