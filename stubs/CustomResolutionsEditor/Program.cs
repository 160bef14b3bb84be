// Stand-in for the product's custom-resolution plug-in editor, CustomResolutionsEditor.exe (not in this repo), which the
// Custom Resolutions Manager starts with /service:<predicate> (CRPluginClient). It hosts the editor's duplex service
// ICRPluginService for one session at <predicate><user> (net.pipe, or net.tcp on 127.0.0.1 when
// CUSTOMRESOLUTIONSEDITOR_TCP_PORT is set; a second instance that finds the address taken exits quietly) and does the
// editor's work through the manager's callback: a new project is written from a plug-in template under a name the
// manager accepts and registered; on save the project's source is compiled against CustomResolutionsTypes into its
// folder and handed back (ReplaceProject, SaveProject). Its console is the editor's window: the line "save" saves and
// closes it, any other line closes it. Work that calls the manager back is done during the manager's keep-alive (Ping).
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using CustomResolutionsManager.Interface;
using CustomResolutionsManager.Model;
using CustomResolutionsTypes;
using Microsoft.CSharp;

namespace CustomResolutionsEditor
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // the manager starts <ProductPath>\CustomResolutionsEditor.exe: on Linux the '\' stays in the folder the runtime probes
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                string file = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location.Replace('\\', '/')), new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };
            return Serve(args);
        }

        static int Serve(string[] args)
        {
            string predicate = null;
            foreach (string arg in args)
                if (arg.StartsWith("/service:", StringComparison.OrdinalIgnoreCase))
                    predicate = arg.Substring("/service:".Length);
            if (string.IsNullOrEmpty(predicate))
            {
                Console.WriteLine("Usage: CustomResolutionsEditor /service:<predicate>");
                return 2;
            }

            string name = predicate + Regex.Replace(WindowsIdentity.GetCurrent().Name, "[^\\p{L}0-9]", "");
            Uri address = ServiceAddress.Get(name, ServiceAddress.EditorTcpPortVariable);
            var binding = ServiceAddress.For(address, new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
            {
                CloseTimeout = TimeSpan.MaxValue, OpenTimeout = TimeSpan.MaxValue, ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue
            });
            var editor = new Editor();
            var host = new ServiceHost(editor, address);
            host.AddServiceEndpoint(typeof(ICRPluginService), binding, address);
            try
            {
                host.Open();
            }
            catch (Exception)
            {
                // the manager started this editor once more while another one took the session's address
                return 0;
            }

            // the manager's sign that this session's editor runs
            using (new EventWaitHandle(false, EventResetMode.ManualReset, string.Format(@"Global\{0}", name)))
            {
                Console.WriteLine("Editor: serving {0}", address);
                editor.Run();
            }
            // ends the session at the manager too, once the call that closed the editor has its answer
            try
            {
                host.Close(TimeSpan.FromSeconds(5));
            }
            catch (Exception)
            {
                host.Abort();
            }
            return 0;
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    class Editor : ICRPluginService
    {
        const string Template =
@"using System.Runtime.InteropServices;
using CustomResolutionsTypes;

[ComVisible(true), Guid(""{0}"")]
public class {1} : ICustomResolutionPlugin
{{
    public string Guid {{ get {{ return ""{0}""; }} }}
    public string Name {{ get {{ return ""{2}""; }} }}
    public string Vendor {{ get {{ return ""{3}""; }} }}
    public string Description {{ get {{ return ""{4}""; }} }}

    public void Reset() {{ }}

    public void Init(IBaseOptions baseOptions, IParams parameters) {{ }}

    // one bar per tick
    public void OnData(ICustomBar bar, long timeTicks, int tickId, double open, double high, double low, double close,
        long volumeAdded, long upVolumeAdded, long downVolumeAdded, ECustomBarTrendType trend, bool isBarClose)
    {{
        bar.UpdateBar(timeTicks, tickId, open, high, low, close, volumeAdded, upVolumeAdded, downVolumeAdded, trend);
        bar.CloseBar();
    }}
}}
";

        readonly ManualResetEvent m_closed = new ManualResetEvent(false);
        readonly object m_sync = new object();
        readonly Queue<Action> m_work = new Queue<Action>();
        ICRPluginCallBack m_callBack;
        bool m_window;
        bool m_closing;
        DateTime m_lastCall = DateTime.Now;

        // the open project: its folder in the manager's store, its source and identity
        string m_projectPath;
        string m_filePath;
        string m_name;

        /// <summary>Works until the editor is closed (by the manager or its console) or the session ends.</summary>
        public void Run()
        {
            // Mono reports no end of session when the manager goes away: its keep-alive stops
            while (!m_closed.WaitOne(1000))
                if (DateTime.Now - m_lastCall > TimeSpan.FromSeconds(30))
                    break;
            Console.WriteLine("Editor: closed");
        }

        public void InitCallBackService()
        {
            m_lastCall = DateTime.Now;
            m_callBack = OperationContext.Current.GetCallbackChannel<ICRPluginCallBack>();
            OperationContext.Current.Channel.Faulted += (s, e) => m_closed.Set();
            OperationContext.Current.Channel.Closed += (s, e) => m_closed.Set();
        }

        /// <summary>
        /// The manager's keep-alive (every second while the editor is open). The editor's window does its work that
        /// calls the manager back here, while the manager waits: Mono's WCF hands a callback's reply to the service's
        /// dispatcher, and a request of the manager to the callback, when the two cross.
        /// A closed editor answers false, so that the manager lets it go (Mono's channel never fails on its own), and exits.
        /// </summary>
        public bool Ping()
        {
            m_lastCall = DateTime.Now;
            while (true)
            {
                Action work;
                lock (m_work)
                {
                    if (m_work.Count == 0)
                        break;
                    work = m_work.Dequeue();
                }
                work();
            }
            if (m_closing)
                m_closed.Set();
            return !m_closing;
        }

        public void OpenProject(string projectPath, string filePath, string name, string vendor, string description)
        {
            Open(projectPath, filePath, name);
        }

        public void NewProject()
        {
            Post(CreateProject);
        }

        public bool VerifierByDocument(string projectPath)
        {
            lock (m_sync)
                return m_projectPath != null && m_projectPath == projectPath;
        }

        public void Flash()
        {
            Console.WriteLine("Editor: {0} is open here", m_name);
        }

        public void Close(bool isSave)
        {
            if (isSave)
                Save();
            m_closing = true;
        }

        void Post(Action work)
        {
            lock (m_work)
                m_work.Enqueue(work);
        }

        /// <summary>Writes a new plug-in from the template under a name the manager accepts and registers it.</summary>
        void CreateProject()
        {
            try
            {
                string name = "NewResolution";
                for (int i = 1; !m_callBack.CheckValid(name); i++)
                    name = "NewResolution" + i;
                string guid = Guid.NewGuid().ToString().ToUpperInvariant();
                string vendor = Environment.UserName;
                string description = "New custom resolution";
                string filePath = Path.Combine(Path.GetTempPath(), guid + ".cs");
                File.WriteAllText(filePath, string.Format(Template, guid, name, name, vendor, description));
                string temp = filePath, projectPath;
                bool registered = m_callBack.RegisterProject(ref filePath, name, vendor, description, guid, out projectPath);
                File.Delete(temp);
                if (!registered)
                {
                    Console.WriteLine("Editor: the manager did not register {0}", name);
                    return;
                }
                Open(projectPath, filePath, name);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Editor: " + ex.Message);
            }
        }

        void Open(string projectPath, string filePath, string name)
        {
            lock (m_sync)
            {
                m_projectPath = projectPath;
                m_filePath = filePath;
                m_name = name;
            }
            Console.WriteLine("Editor: project {0} open, source {1}", name, filePath);
            if (m_window)
                return;
            m_window = true;
            // the user's input: "save" saves and closes, anything else (or the console's end) closes
            new Thread(() =>
            {
                string line = Console.ReadLine();
                bool save = line != null && line.Trim() == "save";
                Post(() => Close(save));
            }) { IsBackground = true }.Start();
        }

        /// <summary>Compiles the project's source into its folder and hands the assembly to the manager.</summary>
        void Save()
        {
            string projectPath, filePath;
            lock (m_sync)
            {
                projectPath = m_projectPath;
                filePath = m_filePath;
            }
            if (projectPath == null)
                return;
            try
            {
                // a new file for each build: the platform may hold the previous one loaded
                string dll = Path.Combine(Path.GetDirectoryName(filePath), string.Format("{0}{1}.dll", Regex.Replace(m_name, "[^\\p{L}0-9]", ""), DateTime.Now.Ticks));
                var parameters = new CompilerParameters(new[] { "System.dll", typeof(ICustomResolutionPlugin).Assembly.Location }, dll);
                CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromFile(parameters, filePath);
                foreach (CompilerError error in results.Errors)
                    Console.WriteLine("Editor: {0}", error);
                if (results.Errors.HasErrors)
                    return;
                Console.WriteLine("Editor: built {0}", dll);

                string message;
                if (!m_callBack.ReplaceProject(projectPath, dll, out message))
                    Console.WriteLine("Editor: the manager did not take the build: {0}", message);
                m_callBack.SaveProject(projectPath);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Editor: " + ex.Message);
            }
        }
    }
}
