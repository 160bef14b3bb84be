/*
 * Holds the per-plugin record stored by the XML serializer and pairs it with a COM factory at run
 * time.
 */
using System.Collections.Generic;

namespace CustomResolutionsManager {
    /// <summary>
    /// Public fields, so XmlSerializer writes each of them as an element.
    /// </summary>
    public class PluginInfo {
        public string PluginFolder;
        public string FileName;
        public string Vendor;
        public string Name;
        public string GUID;
        public string Description;
        public bool Activity;
        public bool BuiltIn;
        public string CheckSum;
        public string CheckSumEdit;
        public string FileNameTemp;
        public List<string> FilesTempCompile;
    }

    /// <summary>
    /// Couples a stored record with the factory used to create its COM object.
    /// </summary>
    class Plugin {
        public PluginInfo m_Info { get; set; }
        public ICOMFactory m_Factory { get; set; }

        public Plugin(PluginInfo Info, ICOMFactory Factory) {
            m_Info = Info;
            m_Factory = Factory;
        }
    }
}
