// The core's manager dialog (ICustomResolutionsManager.ShowManager -> CRManagerView -> CRManagerVM(manager, true)) as the
// user works it: New... starts the plug-in editor (CustomResolutionsEditor.exe beside this program), which writes and
// registers a new plug-in; the user saves it in the editor, which compiles it and hands the build back; the dialog
// closes once no editor runs. The dialog's thread keeps a dispatcher, played by the WinForms synchronization context.
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CustomResolutionsManager;
using CustomResolutionsManager.ViewModel;

namespace PlatformHost
{
    public static class CustomResolutionsEditing
    {
        /// <summary>cres-new: the manager dialog's New... with the plug-in editor; prints the plug-ins before and after.</summary>
        public static int New(string[] args)
        {
            CustomResolutions.List(args);
            var manager = (ICustomResolutionsManager)Program.CreateComObject(CustomResolutions.ManagerClsid);
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var vm = new CRManagerVM(manager, true);
            try
            {
                string openScript = vm.TitleShowEditor;
                int count = vm.Plugins.Count;
                vm.NewCommand.Execute(null);
                if (!Wait(() => vm.Plugins.Count > count, 90))
                {
                    Console.WriteLine("No project was registered by the editor");
                    return 1;
                }
                vm.PluginSelected = vm.Plugins.Last();
                Wait(() => vm.TitleShowEditor != openScript, 10);
                Console.WriteLine("Registered {0}: status={1} active={2}; button \"{3}\"", vm.PluginSelected.PluginName, vm.PluginSelected.PluginStatus, vm.PluginSelected.PluginActivity, vm.TitleShowEditor);
                Console.WriteLine("{0} is open in the editor: type save there to compile it and close the editor", vm.PluginSelected.PluginName);
                Wait(() => !vm.IsJobEditors, int.MaxValue);
                Console.WriteLine("Editor closed; {0}: status={1} active={2}", vm.PluginSelected.PluginName, vm.PluginSelected.PluginStatus, vm.PluginSelected.PluginActivity);
            }
            finally
            {
                vm.Dispose();
            }
            return CustomResolutions.List(args);
        }

        static bool Wait(Func<bool> done, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(Math.Min(seconds, 86400));
            while (!done())
            {
                if (DateTime.Now > end)
                    return false;
                Application.DoEvents();
                Thread.Sleep(100);
            }
            return true;
        }
    }
}
