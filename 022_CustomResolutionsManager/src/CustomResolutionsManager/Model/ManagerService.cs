/*
 * Exposes the manager view model as a WCF service, passing each call on to it, with fallbacks when
 * no view model was given.
 */
using System.ServiceModel;
using CustomResolutionsManager.Interface;
using CustomResolutionsManager.ViewModel;

namespace CustomResolutionsManager.Model {
    /// <summary>
    /// One service object handles all calls, so every client reaches the same CRManagerVM.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class ManagerService : IManagerService {
        private CRManagerVM CRManager { get; set; }
        public ManagerService(CRManagerVM crManager) {
            this.CRManager = crManager;
        }

        public bool Ping() {
            return true;
        }

        public bool RegUpdatePlugin(string projectPath, string filePath, out string error) {
            if (CRManager != null) {
                return CRManager.ReplaceProject(projectPath, filePath, out error);
            }

            // Reached only when the service was built with a null view model.
            error = Properties.Resources.MsgNotInit;

            return false;
        }

        public void SaveAll() {
            if (CRManager != null)
                CRManager.CRManager.SaveAll();
        }

        public bool IsPluginContains(string projectPath) {
            return (CRManager != null) ? CRManager.IsPluginContains(projectPath) : false;
        }        
    }
}
