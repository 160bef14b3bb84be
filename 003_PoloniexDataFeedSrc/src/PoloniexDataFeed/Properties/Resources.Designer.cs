using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.CodeDom.Compiler;

namespace PoloniexDataFeed.Properties
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), DebuggerNonUserCode]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager resources;
                    resources = new global::System.Resources.ResourceManager("PoloniexDataFeed.Properties.Resources", typeof(Resources).Assembly);
                    Resources.resourceMan = resources;
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string RegMain
        {
            get
            {
                return ResourceManager.GetString("RegMain", resourceCulture);
            }
        }

        internal static string urlVolume_Multiplier
        {
            get
            {
                return ResourceManager.GetString("urlVolume_Multiplier", resourceCulture);
            }
        }
    }
}
