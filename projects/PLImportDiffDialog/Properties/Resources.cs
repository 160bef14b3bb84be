namespace PLImportDiffDialog.Properties
{
    /// <summary>Strongly typed access to Properties/Resources.resx (the pane headers).</summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("PLImportDiffDialog.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static string DifferenceViewModel_CURRENT
        {
            get { return ResourceManager.GetString("DifferenceViewModel_CURRENT"); }
        }

        internal static string DifferenceViewModel_NEW_VERSION
        {
            get { return ResourceManager.GetString("DifferenceViewModel_NEW_VERSION"); }
        }
    }
}
