using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using CustomResolutionsManager;
using CustomResolutionsTypes;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CustomResolutionsManager.Tests
{
    /// <summary>A third-party plug-in as a user would register it.</summary>
    [ComVisible(true), Guid("0F6E2A4B-1C3D-4E5F-8A9B-7C6D5E4F3A21")]
    public class SamplePlugin : ICustomResolutionPlugin
    {
        public string Guid { get { return "0F6E2A4B-1C3D-4E5F-8A9B-7C6D5E4F3A21"; } }
        public string Name { get { return "Sample"; } }
        public string Vendor { get { return "Tests"; } }
        public string Description { get { return "registered by the tests"; } }
        public void Reset() { }
        public void Init(IBaseOptions baseOptions, IParams parameters) { }
        public void OnData(ICustomBar bar, long timeTicks, int tickId, double open, double high, double low, double close, long volumeAdded, long upVolumeAdded, long downVolumeAdded, ECustomBarTrendType trend, bool isBarClose) { }
    }

    public class ManagerTests : IDisposable
    {
        static readonly string Store = ProductPathInfo.ProductPathInfo.DefaultCustomResolutionsPath;
        static readonly string PluginDll = typeof(SamplePlugin).Assembly.Location;
        readonly string m_work = Path.Combine(Path.GetTempPath(), "cres-tests-" + Guid.NewGuid().ToString("N"));

        public ManagerTests()
        {
            Clean();
            Directory.CreateDirectory(Store);
            Directory.CreateDirectory(m_work);
        }

        public void Dispose()
        {
            Clean();
            Directory.Delete(m_work, true);
        }

        static void Clean()
        {
            if (Directory.Exists(Store))
                Directory.Delete(Store, true);
        }

        static ICustomPluginInfo Find(Manager manager, string name)
        {
            for (int i = 0; i < manager.Count; i++)
            {
                ICustomPluginInfo info;
                manager.GetPluginInfo(i, out info);
                if (info.PluginName == name)
                    return info;
            }
            return null;
        }

        [Fact]
        public void RegisteredDllIsSavedLoadedAgainAndCreatable()
        {
            var manager = new Manager();
            string name = "";
            Assert.Equal(RegistrationResult.Reg_OK, manager.Register(PluginDll, ref name));
            Assert.Equal("Sample", name);
            manager.SaveAll();

            var reloaded = new Manager();
            reloaded.LoadAll();
            ICustomPluginInfo info = Find(reloaded, "Sample");
            Assert.NotNull(info);
            Assert.False(info.BuiltIn);
            Assert.Equal(StatusPlugin.ReadOnly, info.PluginStatus);
            object instance;
            reloaded.GetInstanceByGuid(info.PluginGuid, out instance);
            Assert.Equal("Tests", ((ICustomResolutionPlugin)instance).Vendor);
        }

        [Fact]
        public void SecondRegistrationOfTheSamePluginIsRefusedAndItsCopyRemoved()
        {
            var manager = new Manager();
            string name = "One";
            manager.Register(PluginDll, ref name);
            int folders = Directory.GetDirectories(Store).Length;
            name = "Two";
            Assert.Equal(RegistrationResult.Reg_AlreadyRegistered, manager.Register(PluginDll, ref name));
            Assert.Equal(folders, Directory.GetDirectories(Store).Length);
        }

        [Fact]
        public void NonPluginFilesAreRefused()
        {
            string text = Path.Combine(m_work, "readme.txt");
            File.WriteAllText(text, "not a plug-in");
            string name = "";
            Assert.Equal(RegistrationResult.Reg_FAIL, new Manager().Register(text, ref name));
            string notNet = Path.Combine(m_work, "native.dll");
            File.WriteAllText(notNet, "MZ but not an assembly");
            Assert.Equal(RegistrationResult.Reg_FAIL, new Manager().Register(notNet, ref name));
        }

        [Fact]
        public void ZipIsUnpackedAndItsPluginRegistered()
        {
            string folder = Path.Combine(m_work, "zip");
            Directory.CreateDirectory(folder);
            File.Copy(PluginDll, Path.Combine(folder, "Sample.dll"));
            string zip = Path.Combine(m_work, "Sample.zip");
            ZipFile.CreateFromDirectory(folder, zip);

            var manager = new Manager();
            string name = "Zipped";
            Assert.Equal(RegistrationResult.Reg_OK, manager.Register(zip, ref name));
            Assert.True(File.Exists(Path.Combine(Store, Find(manager, "Zipped").PluginFolder, "Sample.dll")));
        }

        [Fact]
        public void UnregisterRemovesThePluginFolderAndEntry()
        {
            var manager = new Manager();
            string name = "";
            manager.Register(PluginDll, ref name);
            ICustomPluginInfo info = Find(manager, "Sample");
            manager.Unregister(info.PluginGuid);
            manager.SaveAll();

            Assert.False(Directory.Exists(Path.Combine(Store, info.PluginFolder)));
            var reloaded = new Manager();
            reloaded.LoadAll();
            Assert.Null(Find(reloaded, "Sample"));
        }

        [Fact]
        public void TamperedPluginIsNotLoaded()
        {
            var manager = new Manager();
            string name = "";
            manager.Register(PluginDll, ref name);
            manager.SaveAll();
            string copy = Path.Combine(Store, Find(manager, "Sample").PluginFolder, Find(manager, "Sample").FileName);
            File.AppendAllText(copy, "changed");

            var reloaded = new Manager();
            reloaded.LoadAll();
            Assert.Null(Find(reloaded, "Sample"));
        }

        [Fact]
        public void CompiledProjectIsFoundByTheGuidItWasCompiledWith()
        {
            var manager = new Manager();
            string source = Path.Combine(m_work, "plugin.cs");
            File.WriteAllText(source, "// written in the editor");
            string projectPath, error;
            Assert.Equal(RegistrationResult.Reg_OK, manager.RegisterProject(ref source, "Draft", "Tests", "draft", Guid.NewGuid().ToString(), out projectPath));
            Assert.Equal(RegistrationResult.Reg_OK, manager.ReplaceProject(projectPath, PluginDll, out error));

            manager.Unregister(Find(manager, "Sample").PluginGuid);
            Assert.Null(Find(manager, "Sample"));
        }

        [Fact]
        public void ManagerDialogListsPluginsAndServesTheEditor()
        {
            // Mono's WCF has no sessions over net.pipe: the service's setting puts it on loopback TCP
            Environment.SetEnvironmentVariable("CUSTOMRESOLUTIONSMANAGER_TCP_PORT", "47651");
            var manager = new Manager();
            string name = "";
            manager.Register(PluginDll, ref name);
            manager.SaveAll();
            var vm = new ViewModel.CRManagerVM(new Manager(), true);
            try
            {
                ICustomPluginInfo plugin = vm.Plugins.Single(p => p.PluginName == "Sample");
                Assert.Equal("Read-only", ((Model.NotifyPluginInfoHolder)plugin).PluginStatusView);

                var client = new Model.ManagerServiceClient();
                for (int i = 0; i < 20 && !client.InitConfig(); i++)
                    System.Threading.Thread.Sleep(250);
                Assert.True(client.IsInit);
                Assert.True(client.IsPluginContains(Path.Combine(Store, plugin.PluginFolder)));
                Assert.False(client.IsPluginContains(Path.Combine(Store, "nothing")));
            }
            finally
            {
                vm.Dispose();
            }
        }

        [Fact]
        public void RegistratorRegistersAndUnregistersFromTheCommandLine()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CustomResolutionsRegistrator.exe");
            Assert.Contains("Usage: /r <FilePath>[ <Name>]", Run(exe, ""));
            Assert.Contains("result = Reg_OK", Run(exe, "/r \"" + PluginDll + "\" Cli"));
            var manager = new Manager();
            manager.LoadAll();
            ICustomPluginInfo info = Find(manager, "Cli");
            Assert.NotNull(info);
            Assert.Contains("Unregister " + info.PluginGuid, Run(exe, "/u " + info.PluginGuid));
            manager = new Manager();
            manager.LoadAll();
            Assert.Null(Find(manager, "Cli"));
        }

        [Fact]
        public void NewCommandHasTheEditorWriteRegisterAndCompileAPlugin()
        {
            string host = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PlatformHost.exe");
            var start = new ProcessStartInfo("mono", "\"" + host + "\" cres-new") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            start.EnvironmentVariables[Model.ServiceAddress.EditorTcpPortVariable] = FreePort().ToString();
            start.EnvironmentVariables[Model.ServiceAddress.TcpPortVariable] = FreePort().ToString();
            string output = "", line;
            using (var process = Process.Start(start))
            {
                while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains("is open in the editor"))
                    output += line + "\n";
                process.StandardInput.WriteLine("save"); // the user saves in the editor's window
                output += process.StandardOutput.ReadToEnd();
                process.WaitForExit();
            }
            Assert.Contains("Registered NewResolution: status=Uncompiled active=False", output);
            Assert.Contains("NewResolution: status=Pending active=True", output);

            var manager = new Manager();
            manager.LoadAll();
            ICustomPluginInfo info = Find(manager, "NewResolution");
            Assert.Equal(StatusPlugin.Compiled, info.PluginStatus);
            object instance;
            manager.GetInstanceByGuid(info.PluginGuid, out instance);
            Assert.Equal("NewResolution", ((ICustomResolutionPlugin)instance).Name);
        }

        static int FreePort()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static string Run(string exe, string arguments)
        {
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
