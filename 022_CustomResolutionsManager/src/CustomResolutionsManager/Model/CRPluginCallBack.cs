/*
 * Implements the plugin callback with fixed answers. Ping reports true, while the check, register
 * and replace calls report false and set their out strings to empty. SaveProject does nothing.
 */
using CustomResolutionsManager.Interface;

namespace CustomResolutionsManager.Model {
    public class CRPluginCallBack : ICRPluginCallBack {
        public bool CheckValid(string name) {
            return false;
        }

        public bool RegisterProject(ref string filePath, string name, string vendor, string description, string guid, out string projectPath) {
            projectPath = string.Empty;
            return false;
        }

        public bool ReplaceProject(string projectPath, string filePath, out string error) {
            error = string.Empty;
            return false;
        }

        public void SaveProject(string projectPath) { }

        public bool Ping() {
            return true;
        }

        public void GetInfoProject(string projectPath, out string name, out string vendor, out string description) {
            name = string.Empty;
            vendor = string.Empty;
            description = string.Empty;
        }
    }
}
