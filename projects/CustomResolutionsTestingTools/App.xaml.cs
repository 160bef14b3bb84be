using System;
using System.Linq;
using System.Windows;
using CustomResolutionsTestingTools.ViewModel;

namespace CustomResolutionsTestingTools
{
    /// <summary>
    /// Test bench of custom resolution plug-ins; the Custom Resolutions Manager starts it with /path:"&lt;plug-in dll&gt;".
    /// </summary>
    public partial class App : Application
    {
        private const string PathKey = "/path:";

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var window = new MainWindow();
            var vm = new CRTestVM { Window = window };
            window.DataContext = vm;
            window.Closed += (s, a) => vm.Dispose();
            MainWindow = window;
            window.Show();

            string path = GetPluginPath(e.Args);
            if (path != null)
                vm.initPlugin(path);
        }

        /// <summary>The plug-in file of the /path:"..." argument, null without it.</summary>
        internal static string GetPluginPath(string[] args)
        {
            string arg = args.FirstOrDefault(a => a.StartsWith(PathKey, StringComparison.OrdinalIgnoreCase));
            if (arg == null)
                return null;
            string path = arg.Substring(PathKey.Length).Trim().Trim('"');
            return path.Length == 0 ? null : path;
        }
    }
}
