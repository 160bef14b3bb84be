using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using BeldeRia.DataServerMode.ViewModel;
using BeldeRia.Preferences_Directories;
using BeldeRia.PreferencesTrading.ViewModel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BeldeRia.Tests
{
    /// <summary>
    /// The core's data-server preferences object (what COMPreferenceOnlineDlg gets in SetObjects(0)): a property bag
    /// behind BeldeRia's own (NoPIA) IMCPrefOnline, which another assembly cannot name.
    /// </summary>
    class CorePrefOnline : RealProxy
    {
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public CorePrefOnline(Type prefOnline) : base(prefOnline) { }

        /// <summary>
        /// Every interface member arrives here as a method call: property reads as get_X, writes as
        /// set_X.
        /// </summary>
        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            // "get_" and "set_" are both four characters, so the property name is the same for
            // either.
            string name = call.MethodName.Substring(4);
            if (call.MethodName.StartsWith("set_"))
            {
                Values[name] = call.InArgs[0];
                return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
            }
            object value;
            // A property that was never set reads as 0.
            return new ReturnMessage(Values.TryGetValue(name, out value) ? value : 0, null, 0, call.LogicalCallContext, call);
        }
    }

    public class SettingsPagesTests
    {
        [Fact]
        public void DataServerMode_MapsCoreModeBothWays()
        {
            // The interface is looked up by name in DataServerModeVM's assembly, because it is
            // embedded there and cannot be named from here.
            var core = new CorePrefOnline(typeof(DataServerModeVM).Assembly.GetType("torlelio.interop.IMCPrefOnline"));
            core.Values["Mode"] = (int)EOnlineMode.EOM_OnDemand;
            core.Values["ShowDialog"] = 1;
            object[] prefs = { core.GetTransparentProxy() };
            var vm = new DataServerModeVM();
            // Initialize is called through reflection because its parameter type is that same
            // unnameable interface.
            typeof(DataServerModeVM).GetMethod("Initialize").Invoke(vm, prefs);
            Assert.True(vm.IsOnline && vm.IsDemand && vm.IsShowDlg);

            vm.IsDemand = false;
            vm.IsShowDlg = false;
            vm.SaveSettings();
            // Online with on-demand off is stored as EOM_Real.
            Assert.Equal((int)EOnlineMode.EOM_Real, core.Values["Mode"]);
            Assert.Equal(0, core.Values["ShowDialog"]);

            vm.IsOnline = false;
            vm.SaveSettings();
            // Offline is stored as EOM_Offline whatever the other flags say.
            Assert.Equal((int)EOnlineMode.EOM_Offline, core.Values["Mode"]);

            typeof(DataServerModeVM).GetMethod("Initialize").Invoke(vm, prefs);
            Assert.False(vm.IsOnline || vm.IsDemand);
        }

        [Fact]
        public void Directories_ChangeIsKeptAndCancelRestores()
        {
            string before = new StudiesLocation().DirPath;
            string chosen = Path.Combine(Path.GetTempPath(), "BeldeRiaTests", Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            var vm = new PreferencesDirectoriesVM();
            vm.PathStudies = chosen;
            // Setting PathStudies writes through to StudiesLocation at once, not on save. That is
            // why OnCancel has to restore the earlier path.
            Assert.Equal(chosen, new StudiesLocation().DirPath);

            vm.OnCancel();
            Assert.Equal(before, new StudiesLocation().DirPath);
        }

        [Fact]
        public void DirectoriesChecker_CreatesMissingFolderAndReportsOneItCannotWrite()
        {
            var studies = new StudiesLocation();
            string before = studies.DirPath;
            string missing = Path.Combine(Path.GetTempPath(), "BeldeRiaTests", Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            try
            {
                studies.DirPath = missing;
                var checker = new MCDirectoriesChecker();
                checker.AddLocation(new StudiesLocation());
                int problemIdx = -1;
                string problemPath = null;
                Assert.True(checker.CheckRights(ref problemIdx, ref problemPath));
                Assert.True(Directory.Exists(missing));

                // /proc cannot be written, so the check fails.
                studies.DirPath = "/proc/BeldeRiaTests/";
                checker = new MCDirectoriesChecker();
                checker.AddLocation(new TempFilesLocation());
                checker.AddLocation(new StudiesLocation());
                Assert.False(checker.CheckRights(ref problemIdx, ref problemPath));
                // problemIdx counts locations in the order they were added: TempFilesLocation is 0
                // and StudiesLocation is 1.
                Assert.Equal(1, problemIdx);
                Assert.Equal("/proc/BeldeRiaTests/", problemPath);
            }
            finally
            {
                // The path outlives this StudiesLocation instance, so it is restored even if an
                // assertion fails.
                studies.DirPath = before;
            }
        }

        [Fact]
        public void TradingPreferences_ShowAlertsIsSavedForTheAutoTradingPage()
        {
            var page = new TradingSettingsVM(true);
            bool before = page.IsShowAlerts;
            try
            {
                page.IsShowAlerts = !before;
                page.SaveSettings();
                // A fresh view-model reads the saved value, which shows it was persisted and not
                // only kept in memory.
                Assert.Equal(!before, new TradingSettingsVM(true).IsShowAlerts);
            }
            finally
            {
                // The setting persists beyond the test, so the earlier value is written back.
                page.IsShowAlerts = before;
                page.SaveSettings();
            }
        }
    }
}
