/*
 * Saves and loads the list of PluginInfo records as XML at the product's default
 * custom-resolutions path. Both methods swallow every exception, so failures reach callers only as
 * a null list on load.
 */
using ProductPathInfo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using BrineLia;

namespace CustomResolutionsManager {
    class Serializator {
        public static void Serialize(List<PluginInfo> list) {
            try {
                var serializer = new XmlSerializer(typeof(List<PluginInfo>));

                using (TextWriter writer = new StreamWriter(ProductPathInfo.ProductPathInfo.DefaultCustomResolutionsFilePath)) {
                    serializer.Serialize(writer, list);
                }

                // Runs after the writer is disposed, so the file is closed before its access
                // rights change.
                FileHelper.GrantAccess(ProductPathInfo.ProductPathInfo.DefaultCustomResolutionsFilePath, true);
            }
            catch (Exception) {
            }
        }

        public static List<PluginInfo> Deserialize() {
            List<PluginInfo> list = null;
            try {
                var serializer = new XmlSerializer(typeof(List<PluginInfo>));

                using (TextReader reader = new StreamReader(ProductPathInfo.ProductPathInfo.DefaultCustomResolutionsFilePath)) {
                    var obj = serializer.Deserialize(reader);
                    list = obj as List<PluginInfo>;
                }
            }
            catch (Exception) {
            }
            // Null when the file cannot be read, cannot be parsed, or does not hold a
            // List<PluginInfo>.
            return list;
        }
    }
}
