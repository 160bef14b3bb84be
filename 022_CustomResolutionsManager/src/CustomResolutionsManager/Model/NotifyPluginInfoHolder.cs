/*
 * Wraps an ICustomPluginInfo and mirrors its members so WPF bindings get change notifications.
 * Reads go straight to the wrapped object, with nothing cached. Only the PluginActivity setter
 * writes through and raises an event by itself. When the wrapped object changes in some other way,
 * OnNotifyChangedAll must be called so views refresh.
 */
using System.Linq.Expressions;
using CustomResolutionsManager.Interface;
using BrineLia;

namespace CustomResolutionsManager.Model {
    public class NotifyPluginInfoHolder : Notify, ICustomPluginInfo {
        /// <summary>
        /// Set once in the constructor. Every member dereferences it, so a null holder makes them
        /// throw.
        /// </summary>
        private ICustomPluginInfo PluginInfoHolder { get; set; }

        public NotifyPluginInfoHolder(ICustomPluginInfo pluginInfoHolder) {
            this.PluginInfoHolder = pluginInfoHolder;
        }

        public string PluginName {
            get { return this.PluginInfoHolder.PluginName; }
        }

        public string PluginGuid {
            get { return this.PluginInfoHolder.PluginGuid; }
        }

        /// <summary>
        /// Display form of the GUID, upper-cased with invariant rules so the result does not depend
        /// on the UI culture.
        /// </summary>
        public string PluginGuidView {
            get { return this.PluginInfoHolder.PluginGuid.ToUpperInvariant(); }
        }

        public string PluginVendor {
            get { return this.PluginInfoHolder.PluginVendor; }
        }

        public string PluginDescription {
            get { return this.PluginInfoHolder.PluginDescription; }
        }

        public bool PluginActivity {
            get { return this.PluginInfoHolder.PluginActivity; }
            set {
                this.PluginInfoHolder.PluginActivity = value;
                // The property is named by a lambda rather than a string.
                OnPropertyChanged<bool>(() => this.PluginActivity);
            }
        }

        public bool BuiltIn {
            get { return this.PluginInfoHolder.BuiltIn; }
        }

        public StatusPlugin PluginStatus {
            get { return this.PluginInfoHolder.PluginStatus; }
        }

        public string PluginStatusView {
            get {
                // Maps each status to a localized resource text. Unknown values fall back to the
                // None text.
                switch (this.PluginStatus) {
                    case StatusPlugin.None:
                        return Properties.Resources.StatusPluginNone;
                    case StatusPlugin.ReadOnly:
                        return Properties.Resources.StatusPluginReadOnly;
                    case StatusPlugin.Uncompiled:
                        return Properties.Resources.StatusPluginUncompiled;
                    case StatusPlugin.Compiled:
                        return Properties.Resources.StatusPluginCompiled;
                    case StatusPlugin.Modified:
                        return Properties.Resources.StatusPluginModified;
                    case StatusPlugin.Pending:
                        return Properties.Resources.StatusPluginPending;
                    default:
                        return Properties.Resources.StatusPluginNone;
                }
            }
        }

        public void GetInstance(out object obj) {
            this.PluginInfoHolder.GetInstance(out obj);
        }

        public string PluginFolder {
            get { return this.PluginInfoHolder.PluginFolder; }
        }

        public string FileName {
            get { return this.PluginInfoHolder.FileName; }
        }

        public string ActualFileName {
            get { return this.PluginInfoHolder.ActualFileName; }
        }

        /// <summary>
        /// Raises changes for seven properties: name, GUID, vendor, description, activity, status
        /// and status text. PluginGuidView, BuiltIn, PluginFolder, FileName and ActualFileName are
        /// not announced here.
        /// </summary>
        public void OnNotifyChangedAll() {
            OnPropertyChanged<string>(() => this.PluginName);
            OnPropertyChanged<string>(() => this.PluginGuid);
            OnPropertyChanged<string>(() => this.PluginVendor);
            OnPropertyChanged<string>(() => this.PluginDescription);
            OnPropertyChanged<bool>(() => this.PluginActivity);
            OnPropertyChanged<StatusPlugin>(() => this.PluginStatus);
            OnPropertyChanged<string>(() => this.PluginStatusView);
        }
    }
}
