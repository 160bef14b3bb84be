/*
 * Keeps the registry of custom resolution plugins for a COM client: built-in plugin DLLs from the
 * product folder, plus user plugins and source projects read back through Serializator, all held
 * in m_plugins keyed by GUID. LoadAll must run first. It registers the built-ins, then restores
 * each saved plugin after ActualizePlugin has swapped in pending recompiled files and cleared
 * queued temporaries, and saves the list again when that changed anything. Register,
 * RegisterProject, ReplaceProject and Unregister change m_plugins and the plugin folders, and
 * SaveAll writes back every non-built-in entry. PluginInfoHolder exposes one Plugin to callers and
 * works out its compile status from the files on disk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CustomResolutionsTypes;
using System.ServiceModel;
using System.Windows.Forms;
using ProductPathInfo;
using System.IO;
using Microsoft.Win32;
using System.Windows.Interop;
using CustomResolutionsManager.View;
using BugSlayerClientNET;
using System.Diagnostics;
using System.Runtime.InteropServices;
using CustomResolutionsManager.Properties;

namespace CustomResolutionsManager
{
    /// <summary>
    /// Exposed to COM under a fixed CLSID. With ClassInterfaceType.None no class interface is
    /// generated, so COM callers reach it only through the interfaces it implements, here
    /// ICustomResolutionsManager.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("dc10dcff-bab7-4ac9-ae8c-a2a8faabbe05")]
    [ComVisible(true)]
    public class Manager : ICustomResolutionsManager
    {
        /// <summary>
        /// Only fills m_BuiltInPlugins with a display name mapped to an absolute DLL path under the
        /// product's cres folder. Nothing is registered until LoadAll calls LoadBuiltIn.
        /// Dictionary.Add throws on a repeated key, so each display name must stay unique.
        /// </summary>
        public Manager()
        {
            BSClientNET.Activate();
            string file = System.IO.Path.Combine(ProductPathInfo.ProductPathInfo.ProductPath, "cres", "Renko.dll");
            m_BuiltInPlugins.Add("Renko", file);
            file = System.IO.Path.Combine(ProductPathInfo.ProductPathInfo.ProductPath, "cres", "LineBreak.dll");
            m_BuiltInPlugins.Add("Line Break", file);
            file = System.IO.Path.Combine(ProductPathInfo.ProductPathInfo.ProductPath, "cres", "Kagi.dll");
            m_BuiltInPlugins.Add("Kagi", file);
            file = System.IO.Path.Combine(ProductPathInfo.ProductPathInfo.ProductPath, "cres", "HeikinAshi.dll");
            m_BuiltInPlugins.Add("Heikin-Ashi", file);
            file = System.IO.Path.Combine(ProductPathInfo.ProductPathInfo.ProductPath, "cres", "PointFigure.dll");
            m_BuiltInPlugins.Add("Point & Figure", file);
            file = System.IO.Path.Combine(ProductPathInfo.ProductPathInfo.ProductPath, "cres", "FlexRenko.dll");
            m_BuiltInPlugins.Add("FlexRenko", file);
            file = System.IO.Path.Combine(ProductPathInfo.ProductPathInfo.ProductPath, "cres", "ReversalBar.dll");
            m_BuiltInPlugins.Add("Reversal Bar", file);
            file = System.IO.Path.Combine(ProductPathInfo.ProductPathInfo.ProductPath, "cres", "KaseBar.dll");
            m_BuiltInPlugins.Add("Kase Bar", file);
        }

        public void LoadAll()
        {
            Installer.Clean();

            LoadBuiltIn();
            // When this returns null, only the built-ins stay loaded.
            List<PluginInfo> ls = Serializator.Deserialize();
            if (ls != null)
            {
                bool isChange = false;
                foreach (PluginInfo info in ls)
                {
                    bool _isChange = false;
                    // ActualizePlugin runs before addPlugin because it may copy a pending
                    // FileNameTemp over FileName and clear it, which changes the file that
                    // addPlugin hashes and registers.
                    ActualizePlugin(info, out _isChange);
                    if (_isChange)
                        isChange = true;
                    // addPlugin may reject an entry. A rejected entry is not in m_plugins, so the
                    // SaveAll below leaves it out of the saved list. A GUID that is already loaded
                    // makes Dictionary.Add throw here.
                    addPlugin(info);
                }

                // Writes the updated FileNameTemp, CheckSumEdit and FilesTempCompile values back
                // only when ActualizePlugin reported a change for at least one entry.
                if (isChange)
                    SaveAll();
            }
        }

        public void SaveAll()
        {
            List<PluginInfo> ls = new List<PluginInfo>();
            foreach (Plugin p in m_plugins.Values)
            {
                // Built-ins are left out by matching Name against the keys of m_BuiltInPlugins. A
                // built-in is skipped only when the name it reports equals its display key there,
                // for example "Line Break".
                if (!m_BuiltInPlugins.ContainsKey(p.m_Info.Name))
                    ls.Add(p.m_Info);
            }
            Serializator.Serialize(ls);
        }

        /// <summary>
        /// Registers each built-in DLL and adds it as active and BuiltIn, with FileName holding the
        /// absolute path. A DLL whose factory is null, or whose instance is not an
        /// ICustomResolutionPlugin, is skipped without error.
        /// </summary>
        void LoadBuiltIn()
        {
            foreach (string filename in m_BuiltInPlugins.Values)
            {
                ICOMFactory factory = Registrator.Register(filename);
                if (factory != null)
                {
                    CustomResolutionsTypes.ICustomResolutionPlugin plugin = factory.CreateInstance() as CustomResolutionsTypes.ICustomResolutionPlugin;
                    if (plugin != null)
                    {
                        PluginInfo info = new PluginInfo();
                        info.GUID = plugin.Guid;
                        info.Name = plugin.Name;
                        info.Vendor = plugin.Vendor;
                        info.Description = plugin.Description;
                        info.Activity = true;
                        info.BuiltIn = true;
                        info.FileName = filename;
                        m_plugins.Add(info.GUID, new Plugin(info, factory));
                    }
                }

            }
        }

        /// <summary>
        /// Adds one saved plugin only if the file it will run still matches. The DLL to register is
        /// FileNameTemp when set, otherwise FileName, both relative to the plugin folder under
        /// DefaultCustomResolutionsPath. It passes when the file's MD5 equals CheckSum, or when the
        /// hash is empty or whitespace and a source file exists, as for a project that has not been
        /// compiled.
        /// </summary>
        void addPlugin(PluginInfo info)
        {
            string DirectoryPath = System.IO.Path.Combine(ProductPathInfo.ProductPathInfo.DefaultCustomResolutionsPath, info.PluginFolder);            
            string FileToRegister = System.IO.Path.Combine(DirectoryPath, string.IsNullOrWhiteSpace(info.FileNameTemp) ? info.FileName : info.FileNameTemp);
            string FileInProject = System.IO.Path.Combine(DirectoryPath, info.FileName);
            // Candidate source files: the DLL name with dll turned into cs (MyBars.dll gives
            // MyBars.cs), then plugin.cs.
            string[] paths = new string[] { info.FileName.Replace("dll", "cs"), "plugin.cs" };
            string md5ToRegister = Installer.GetMD5HashFromFile(FileToRegister);

            if (info.CheckSum.Equals(md5ToRegister) || (string.IsNullOrWhiteSpace(md5ToRegister) && paths.Any(fe => File.Exists(System.IO.Path.Combine(DirectoryPath, fe)))))
            {

                ICOMFactory factory = Registrator.Register(FileToRegister);
                
                // A project that has sources is kept even when Register returns null, so its
                // Plugin can hold a null factory. GetInstanceByIndex and GetInstanceByGuid call
                // the factory only when Activity is true.
                if (factory != null || paths.Any(fe => File.Exists(System.IO.Path.Combine(DirectoryPath, fe))))
                {
                    m_plugins.Add(info.GUID, new Plugin(info, factory));
                }
            }
        }

        /// <summary>
        /// Brings one saved entry up to date before it is loaded, and sets isChange when info was
        /// altered or a queued file was deleted. Three steps run in order: swap a pending
        /// FileNameTemp into FileName, drop CheckSumEdit when no source file remains, then delete
        /// the files queued in FilesTempCompile.
        /// </summary>
        void ActualizePlugin(PluginInfo info, out bool isChange)
        {

            //если есть файл для замены, 
            //то проверить, можно ли файл выше перезаписать(закрыт?) 
            // старый файл удалить при след запуске
            string DirectoryPath = System.IO.Path.Combine(ProductPathInfo.ProductPathInfo.DefaultCustomResolutionsPath, info.PluginFolder);
            if (!string.IsNullOrWhiteSpace(info.FileNameTemp))
            {
                if (File.Exists(System.IO.Path.Combine(DirectoryPath, info.FileNameTemp)))
                {
                    // A value of true here means the swap cannot be done now. It stays pending,
                    // with FileNameTemp unchanged, for a later LoadAll.
                    bool isCanTransform = false;

                    if (File.Exists(System.IO.Path.Combine(DirectoryPath, info.FileName)))
                    {
                        try
                        {
                            // The old DLL is deleted first. If it is still locked, the delete
                            // throws and the swap waits.
                            File.Delete(System.IO.Path.Combine(DirectoryPath, info.FileName));
                        }
                        catch (Exception)
                        {
                            isCanTransform = true;
                        }
                    }

                    if (!isCanTransform)
                    {
                        try
                        {
                            // On success the temp file joins FilesTempCompile, so the cleanup loop
                            // below deletes it in this same call unless it is locked. FileNameTemp
                            // is cleared so that addPlugin registers FileName.
                            File.Copy(System.IO.Path.Combine(DirectoryPath, info.FileNameTemp),
                                      System.IO.Path.Combine(DirectoryPath, info.FileName));
                            if (info.FilesTempCompile == null)
                                info.FilesTempCompile = new List<string>();

                            info.FilesTempCompile.Add(info.FileNameTemp);
                            info.FileNameTemp = string.Empty;
                        }
                        catch (Exception)
                        { isCanTransform = true; }
                    }

                    // True only when the copy succeeded.
                    isChange = !isCanTransform;
                }
                else
                {
                    // A recorded temp file that no longer exists is forgotten.
                    info.FileNameTemp = string.Empty;
                    isChange = true;
                }
            }
            else
                isChange = false;

            if (!string.IsNullOrWhiteSpace(info.CheckSumEdit))
            {
                string[] paths = new string[] { info.FileName.Replace("dll", "cs"), "plugin.cs" };
                if (!paths.Any(fe => File.Exists(System.IO.Path.Combine(DirectoryPath, fe))))
                {
                    info.CheckSumEdit = string.Empty;
                    isChange = true;
                }
            }

            // Each listed file that exists and is neither FileName nor FileNameTemp is deleted,
            // and its entry is dropped unless the delete throws. Entries for missing files, or
            // equal to FileName or FileNameTemp, are dropped without deleting anything, and such
            // drops alone do not set isChange.
            if (info.FilesTempCompile != null && info.FilesTempCompile.Any())
            {
                for (int i = 0; i < info.FilesTempCompile.Count; i++)
                {
                    bool isRemove = true;
                    string fileName = info.FilesTempCompile[i];
                    // A rooted entry, such as the full path ReplaceProject queues after a failed
                    // delete, makes Path.Combine return it unchanged.
                    if (!string.IsNullOrWhiteSpace(fileName) && File.Exists(System.IO.Path.Combine(DirectoryPath, fileName)) && fileName != info.FileName && fileName != info.FileNameTemp)
                    {
                        try
                        {
                            File.Delete(System.IO.Path.Combine(DirectoryPath, fileName));
                            isChange = true;
                        }
                        catch (Exception)
                        { isRemove = false; }
                    }

                    if (isRemove)
                    {
                        // i-- keeps the index on the element that slid into slot i. Example: with
                        // [a.dll, b.dll], a is deleted and removed, i returns to 0 and the next
                        // pass reads b.dll; if b is locked it stays, and the list ends as [b.dll].
                        info.FilesTempCompile.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// GUID is checked before name, so an entry that clashes on both reports
        /// Reg_AlreadyRegistered. The name comparison is exact and case-sensitive.
        /// </summary>
        RegistrationResult canAdd(PluginInfo info)
        {
            if (m_plugins.ContainsKey(info.GUID))
                return RegistrationResult.Reg_AlreadyRegistered;
            foreach (Plugin p in m_plugins.Values)
                if (p.m_Info.Name == info.Name)
                    return RegistrationResult.Reg_NameAlreadyExists;
            return RegistrationResult.Reg_OK;
        }
        /// <summary>
        /// Installs a plugin package, registers its DLL and adds it as active. Every failure after
        /// Installer.Install succeeds uninstalls the created folder, and any exception is traced
        /// and returned as Reg_FAIL. Name is passed in and out: an empty value is replaced by the
        /// plugin's own name.
        /// </summary>
        public RegistrationResult Register(string FilePath, ref string Name)
        {
            try
            {
                System.Diagnostics.Trace.TraceInformation(
                string.Format("Register: {0} - {1}", FilePath, Name));
                // The DLL name is the source file name with its extension swapped for .dll
                // (C:\in\Bars.zip gives Bars.dll). It is looked for inside the installed plugin
                // folder.
                string _FilePath = Path.GetFileName(FilePath.Replace(Path.GetExtension(FilePath), ".dll"));

                string pluginFolder = null;
                string md5 = null;
                string md5_e = null;
                if (!Installer.Install(FilePath, out pluginFolder, out md5, out md5_e))
                {
                    System.Diagnostics.Trace.TraceInformation(
                    string.Format("Install failed"));
                    return RegistrationResult.Reg_FAIL;
                }

                string finalFilePath = Path.Combine(ProductPathInfo.ProductPathInfo.DefaultCustomResolutionsPath, pluginFolder, _FilePath);

                ICOMFactory factory = Registrator.Register(finalFilePath);
                if (factory == null)
                {
                    System.Diagnostics.Trace.TraceInformation(
                    string.Format("Cannot Register {0}", finalFilePath));
                    Installer.Uninstall(pluginFolder);
                    return RegistrationResult.Reg_FAIL;
                }

                CustomResolutionsTypes.ICustomResolutionPlugin plugin = factory.CreateInstance() as CustomResolutionsTypes.ICustomResolutionPlugin;
                if (plugin == null)
                {
                    System.Diagnostics.Trace.TraceInformation(
                    string.Format("Cannot CreateInstance of ICustomResolutionPlugin"));
                    Installer.Uninstall(pluginFolder);
                    return RegistrationResult.Reg_FAIL;
                }

                if (Name.Length == 0)
                    Name = plugin.Name;

                PluginInfo info = new PluginInfo();
                info.GUID = plugin.Guid;
                info.Name = Name;
                info.Vendor = plugin.Vendor;
                info.Description = plugin.Description;
                info.PluginFolder = pluginFolder;
                info.FileName = _FilePath;
                info.CheckSum = md5;
                info.CheckSumEdit = md5_e;
                info.Activity = true;
                // This check comes only after creating an instance, because the GUID and default
                // name come from the plugin itself.
                RegistrationResult result = canAdd(info);
                if (result != RegistrationResult.Reg_OK)
                {
                    System.Diagnostics.Trace.TraceInformation(
                    string.Format("Cannot add"));
                    Installer.Uninstall(pluginFolder);
                    return result;
                }
                m_plugins.Add(info.GUID, new Plugin(info, factory));

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.ToString());
                return RegistrationResult.Reg_FAIL;
            }
            return RegistrationResult.Reg_OK;
        }

        /// <summary>
        /// An unknown GUID is ignored. Otherwise the folder is uninstalled before the entry leaves
        /// m_plugins, and nothing is written until SaveAll runs.
        /// </summary>
        public void Unregister(String guid)
        {
            Plugin p = null;
            if (m_plugins.TryGetValue(guid, out p))
            {
                Installer.Uninstall(p.m_Info.PluginFolder);
                m_plugins.Remove(guid);
            }
        }

        /// <summary>
        /// Idx is a position in m_plugins.Values, the same sequence that Count and
        /// GetInstanceByIndex use. ElementAt throws for an index outside 0 to Count-1. The holder
        /// wraps the live Plugin, so edits made through it change the registry entry.
        /// </summary>
        public void GetPluginInfo(int Idx, out ICustomPluginInfo info)
        {
            Plugin p = m_plugins.Values.ElementAt(Idx);
            if (p != null)
            {
                info = new PluginInfoHolder(p);
            }
            else
                info = null;
        }
        /// <summary>
        /// Returns a fresh instance only for an active plugin; an inactive one gives null.
        /// </summary>
        public void GetInstanceByIndex(int Idx, out object obj)
        {
            obj = null;
            Plugin p = m_plugins.Values.ElementAt(Idx);
            if (p != null && p.m_Info.Activity)
            {
                obj = p.m_Factory.CreateInstance();
            }
        }
        /// <summary>
        /// Same as the index form but looked up by GUID; an unknown GUID also gives null.
        /// </summary>
        public void GetInstanceByGuid(string guid, out object obj)
        {
            obj = null;
            Plugin p = null;
            if (m_plugins.TryGetValue(guid, out p) && p.m_Info.Activity)
            {
                obj = p.m_Factory.CreateInstance();
            }
        }
        public int Count
        {
            get { return m_plugins.Count; }
        }

        /// <summary>
        /// Registered plugins keyed by GUID. ReplaceProject re-keys an entry when its GUID changes.
        /// </summary>
        Dictionary<string, Plugin> m_plugins = new Dictionary<string, Plugin>();
        /// <summary>
        /// Built-in display name mapped to its absolute DLL path, filled by the constructor.
        /// SaveAll uses its keys to skip built-ins.
        /// </summary>
        Dictionary<string, string> m_BuiltInPlugins = new Dictionary<string, string>();


        /// <summary>
        /// Shows the manager window modally. A non-zero hwnd becomes the native owner through
        /// WindowInteropHelper, so the dialog stays above that window and is kept off the taskbar.
        /// Exceptions are only traced, so the caller never sees a failure.
        /// </summary>
        public void ShowManager(IntPtr hwnd)
        {
            try
            {
                System.Diagnostics.Trace.TraceInformation(string.Format("Init CRManagerView, hwnd: \"{0}\"", hwnd.ToString()));
                CRManagerView view = new CRManagerView(this);

                System.Diagnostics.Trace.TraceInformation("CRManagerView Initializing Successfully");
                if (hwnd != IntPtr.Zero)
                {
                    view.ShowInTaskbar = false;
                    WindowInteropHelper owner = new WindowInteropHelper(view);
                    owner.Owner = hwnd;
                }
                view.ShowDialog();

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(string.Format("{0}\r{1}\r{2}", ex.Message, ex.InnerException, ex.StackTrace));
            }
        }

        /// <summary>
        /// Creates a source-only project: Installer.Create may rewrite filePath and returns
        /// projectPath. The entry starts inactive, with an empty CheckSum and a null factory, until
        /// ReplaceProject supplies a compiled DLL.
        /// </summary>
        public RegistrationResult RegisterProject(ref string filePath, string name, string vendor, string description, string guid, out string projectPath)
        {
            System.Diagnostics.Trace.TraceInformation(String.Format("Register Project: {0}", name));
            string md5_e = String.Empty;
            if (!Installer.Create(ref filePath, name, out projectPath, out md5_e))
            {
                System.Diagnostics.Trace.TraceInformation(String.Format("Install failed"));
                return RegistrationResult.Reg_FAIL;
            }

            PluginInfo info = new PluginInfo();
            info.GUID = guid;
            info.Name = name;
            info.Vendor = vendor;
            info.Description = description;
            info.PluginFolder = projectPath;
            // The DLL name keeps only the letters and digits of name, so "My Bars-2" gives
            // MyBars2.dll.
            info.FileName = string.Format("{0}.dll", new string(name.Where(l => Char.IsLetterOrDigit(l)).ToArray()));
            info.CheckSum = String.Empty;
            info.CheckSumEdit = md5_e;
            info.Activity = false;
            RegistrationResult result = canAdd(info);
            if (result != RegistrationResult.Reg_OK)
            {
                System.Diagnostics.Trace.TraceInformation(
                String.Format("Cannot add"));
                Installer.Uninstall(projectPath);
                return result;
            }
            m_plugins.Add(info.GUID, new Plugin(info, null));

            return RegistrationResult.Reg_OK;
        }

        /// <summary>
        /// Attaches a freshly compiled DLL at filePath to the project whose PluginFolder equals
        /// projectPath. The DLL must register and yield an ICustomResolutionPlugin. It must also
        /// report a non-empty GUID and a non-empty name, neither used by another plugin, and a
        /// non-empty vendor; the first failed check sets error. On failure filePath is deleted or,
        /// if that throws, queued in FilesTempCompile.
        /// </summary>
        public RegistrationResult ReplaceProject(string projectPath, string filePath, out string error)
        {
            RegistrationResult result = RegistrationResult.Reg_OK;
            error = string.Empty;

            // SingleOrDefault throws if two plugins share the folder.
            Plugin plugin = m_plugins.Values.SingleOrDefault(p => p.m_Info.PluginFolder == projectPath);
            if (plugin == null)
            {
                error = Resources.MsgNotFoundRegisteredProject;
                result = RegistrationResult.Reg_FAIL;
            }


            if (result == RegistrationResult.Reg_OK)
            {
                ICOMFactory factory = Registrator.Register(filePath);
                if (factory == null)
                {
                    error = string.Format(Resources.MsgCannotReg, filePath);
                    System.Diagnostics.Trace.TraceInformation(error);
                    result = RegistrationResult.Reg_FAIL;
                }
                else
                {
                    CustomResolutionsTypes.ICustomResolutionPlugin pluginInstance = factory.CreateInstance() as CustomResolutionsTypes.ICustomResolutionPlugin;
                    if (pluginInstance == null)
                    {
                        error = string.Format(Resources.MsgCannotCreateInstance);
                        System.Diagnostics.Trace.TraceInformation(error);
                        result = RegistrationResult.Reg_FAIL;
                    }
                    else
                    {
                        var otherPlugins = m_plugins.Values.Where(p => p != plugin);
                        if (string.IsNullOrWhiteSpace(pluginInstance.Guid))
                        {
                            error = String.Format(Resources.MsgGuideCannotEmpty);
                            System.Diagnostics.Trace.TraceInformation(error);
                            result = RegistrationResult.Reg_FAIL;
                        }
                        else if (otherPlugins.Any(p => p.m_Info.GUID == pluginInstance.Guid))
                        {
                            error = String.Format(Resources.MsgGuideAlreadyUse);
                            System.Diagnostics.Trace.TraceInformation(error);
                            result = RegistrationResult.Reg_FAIL;
                        }
                        else if (string.IsNullOrWhiteSpace(pluginInstance.Name))
                        {
                            error = String.Format(Resources.MsgNameCannotEmpty);
                            System.Diagnostics.Trace.TraceInformation(error);
                            result = RegistrationResult.Reg_FAIL;
                        }
                        else if (otherPlugins.Any(p => p.m_Info.Name == pluginInstance.Name))
                        {
                            error = String.Format(Resources.MsgNameAlreadyUse);
                            System.Diagnostics.Trace.TraceInformation(error);
                            result = RegistrationResult.Reg_FAIL;
                        }
                        else if (string.IsNullOrWhiteSpace(pluginInstance.Vendor))
                        {
                            error = String.Format(Resources.MsgVendorCannotEmpty);
                            System.Diagnostics.Trace.TraceInformation(error);
                            result = RegistrationResult.Reg_FAIL;
                        }

                        if (result == RegistrationResult.Reg_OK)
                        {
                            plugin.m_Factory = factory;
                            plugin.m_Info.Name = pluginInstance.Name;
                            // The entry is removed under its old GUID before GUID is reassigned
                            // and added back, because the plugin may report a new GUID. Reversing
                            // these lines would leave the old key in m_plugins.
                            m_plugins.Remove(plugin.m_Info.GUID);
                            plugin.m_Info.GUID = pluginInstance.Guid;
                            m_plugins.Add(plugin.m_Info.GUID, plugin);
                            plugin.m_Info.Vendor = pluginInstance.Vendor;
                            plugin.m_Info.Description = pluginInstance.Description;
                            // CheckSum now holds the MD5 of the new DLL and CheckSumEdit that of
                            // the current source. A later addPlugin that hashes the same file then
                            // finds a match, and PluginStatus does not report Modified while the
                            // source is unchanged.
                            plugin.m_Info.CheckSum = Installer.GetMD5HashFromFile(filePath);
                            string DirectoryPath = System.IO.Path.Combine(ProductPathInfo.ProductPathInfo.DefaultCustomResolutionsPath, plugin.m_Info.PluginFolder);

                            string[] paths = new string[] { plugin.m_Info.FileName.Replace("dll", "cs"), "plugin.cs" };
                            string pathFile = paths.Where(fe => File.Exists(System.IO.Path.Combine(DirectoryPath, fe))).FirstOrDefault();
                            if (!string.IsNullOrWhiteSpace(pathFile))
                            {
                                plugin.m_Info.CheckSumEdit = Installer.GetMD5HashFromFile(System.IO.Path.Combine(DirectoryPath, pathFile));
                            }

                            // A DLL under another name is recorded as FileNameTemp rather than
                            // copied, so PluginStatus reports Pending, and ActualizePlugin copies
                            // it over FileName on a later LoadAll. Any earlier pending name is
                            // queued for deletion.
                            if (Path.GetFileName(filePath) != plugin.m_Info.FileName)
                            {
                                if (plugin.m_Info.FilesTempCompile == null)
                                    plugin.m_Info.FilesTempCompile = new List<string>();

                                if (!string.IsNullOrWhiteSpace(plugin.m_Info.FileNameTemp))
                                {
                                    plugin.m_Info.FilesTempCompile.Add(plugin.m_Info.FileNameTemp);
                                }
                                plugin.m_Info.FileNameTemp = Path.GetFileName(filePath);
                            }
                        }
                        else if (Path.GetFileName(filePath) != plugin.m_Info.FileName)
                        {
                            if (plugin.m_Info.FilesTempCompile == null)
                                plugin.m_Info.FilesTempCompile = new List<string>();
                            plugin.m_Info.FilesTempCompile.Add(Path.GetFileName(filePath));
                        }
                    }
                }
            }

            if (result == RegistrationResult.Reg_FAIL)
            {
                try
                {
                    File.Delete(filePath);
                }
                catch (Exception)
                {
                    // The full path is queued. Path.Combine in ActualizePlugin returns a rooted
                    // path unchanged, so the file is found there.
                    if (plugin.m_Info.FilesTempCompile == null)
                        plugin.m_Info.FilesTempCompile = new List<string>();
                    plugin.m_Info.FilesTempCompile.Add(filePath);
                }
            }

            return result;
        }
    }

    /// <summary>
    /// View of one Plugin for COM callers. Every property reads the shared m_Info, so it shows the
    /// current registry state, and the PluginActivity setter writes to it.
    /// </summary>
    class PluginInfoHolder : ICustomPluginInfo
    {
        public PluginInfoHolder(Plugin plugin)
        {
            m_plugin = plugin;
        }

        #region ICustomResolutionInfo Members

        Plugin m_plugin;
        public string PluginName
        {
            get { return m_plugin.m_Info.Name; }
        }

        public string PluginVendor
        {
            get { return m_plugin.m_Info.Vendor; }
        }

        /// <summary>
        /// Reading this has a side effect. When PluginStatus is None or Uncompiled, it writes
        /// Activity = false into the shared info, which SaveAll then stores.
        /// </summary>
        public bool PluginActivity
        {
            get
            {
                if (PluginStatus == StatusPlugin.None || PluginStatus == StatusPlugin.Uncompiled)
                    m_plugin.m_Info.Activity = false;
                return m_plugin.m_Info.Activity;
            }
            set { m_plugin.m_Info.Activity = value; }
        }

        public bool BuiltIn
        {
            get
            {
                return m_plugin.m_Info.BuiltIn;
            }
        }

        public string PluginGuid
        {
            get { return m_plugin.m_Info.GUID; }
        }

        public string PluginDescription
        {
            get { return m_plugin.m_Info.Description; }
        }

        /// <summary>
        /// A built-in whose absolute FileName exists is ReadOnly. Otherwise file is the DLL in use
        /// (FileNameTemp when pending), plofile is the FileName DLL, and pathFile is the first
        /// existing source; with neither file nor source the status is None. For other plugins the
        /// checks run in order: no DLL gives Uncompiled, no source gives ReadOnly, a source MD5
        /// differing from CheckSumEdit gives Modified, a pending temp (plofile != file) gives
        /// Pending, else Compiled.
        /// </summary>
        public StatusPlugin PluginStatus
        {
            get 
            {
                if (BuiltIn && File.Exists(m_plugin.m_Info.FileName))
                    return StatusPlugin.ReadOnly;
                StatusPlugin statusPlugin = StatusPlugin.None;
                
                try
                {
                    string DirectoryPath = System.IO.Path.Combine(ProductPathInfo.ProductPathInfo.DefaultCustomResolutionsPath, m_plugin.m_Info.PluginFolder);
                    string file = System.IO.Path.Combine(DirectoryPath, ActualFileName);
                    string plofile = System.IO.Path.Combine(DirectoryPath, m_plugin.m_Info.FileName);
                    string[] paths = new string[] { m_plugin.m_Info.FileName.Replace("dll", "cs"), "plugin.cs" };
                    string pathFile = paths.Where(fe => File.Exists(System.IO.Path.Combine(DirectoryPath, fe))).FirstOrDefault();
                    if (File.Exists(file) || !string.IsNullOrWhiteSpace(pathFile))
                    {
                        if (!BuiltIn)
                        {
                            if (!File.Exists(file))
                                statusPlugin = StatusPlugin.Uncompiled;
                            else if (string.IsNullOrWhiteSpace(pathFile))
                                statusPlugin = StatusPlugin.ReadOnly;
                            else if (m_plugin.m_Info.CheckSumEdit != Installer.GetMD5HashFromFile(System.IO.Path.Combine(DirectoryPath, pathFile)))
                                statusPlugin = StatusPlugin.Modified;
                            else if (plofile != file)
                                statusPlugin = StatusPlugin.Pending;
                            else
                                statusPlugin = StatusPlugin.Compiled;
                        }
                        else
                        {
                            // For a built-in, FileName is absolute, so Path.Combine returns it
                            // unchanged and this repeats the first check.
                            if (File.Exists(plofile))
                                statusPlugin = StatusPlugin.ReadOnly;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, such as a failing hash or path combine, yields None.
                    Trace.TraceError("Get Status PluginInfoHolder: {0}\r{1}", ex.Message, ex.StackTrace);
                    statusPlugin = StatusPlugin.None;
                }

                return statusPlugin;
            }
        }

        /// <summary>
        /// Creates an instance even when Activity is false, unlike the manager's GetInstance
        /// methods.
        /// </summary>
        public void GetInstance(out object obj)
        {
            obj = m_plugin.m_Factory.CreateInstance();
        }


        public string PluginFolder
        {
            get { return m_plugin.m_Info.PluginFolder; }
        }

        public string FileName
        {
            get { return m_plugin.m_Info.FileName; }
        }

        /// <summary>
        /// The pending FileNameTemp when set, else FileName. PluginStatus compares it with FileName
        /// to detect Pending.
        /// </summary>
        public string ActualFileName
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(m_plugin.m_Info.FileNameTemp))
                    return m_plugin.m_Info.FileNameTemp;
                return m_plugin.m_Info.FileName;
            }
        }

        #endregion
    }
}
