using System.Globalization;
using System.Resources;

namespace TaskSchedulerLib.Properties
{
    /// <summary>Strongly typed access to Properties/Resources.resx (the month names MonthSelect shows).</summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("TaskSchedulerLib.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string January
        {
            get { return ResourceManager.GetString("January", resourceCulture); }
        }

        internal static string February
        {
            get { return ResourceManager.GetString("February", resourceCulture); }
        }

        internal static string March
        {
            get { return ResourceManager.GetString("March", resourceCulture); }
        }

        internal static string April
        {
            get { return ResourceManager.GetString("April", resourceCulture); }
        }

        internal static string May
        {
            get { return ResourceManager.GetString("May", resourceCulture); }
        }

        internal static string June
        {
            get { return ResourceManager.GetString("June", resourceCulture); }
        }

        internal static string July
        {
            get { return ResourceManager.GetString("July", resourceCulture); }
        }

        internal static string August
        {
            get { return ResourceManager.GetString("August", resourceCulture); }
        }

        internal static string September
        {
            get { return ResourceManager.GetString("September", resourceCulture); }
        }

        internal static string October
        {
            get { return ResourceManager.GetString("October", resourceCulture); }
        }

        internal static string November
        {
            get { return ResourceManager.GetString("November", resourceCulture); }
        }

        internal static string December
        {
            get { return ResourceManager.GetString("December", resourceCulture); }
        }
    }
}
