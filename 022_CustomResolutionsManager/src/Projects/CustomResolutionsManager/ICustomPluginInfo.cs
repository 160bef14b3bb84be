/*
 * Exposes descriptive data about one plugin to COM clients under a fixed interface GUID, plus a
 * method that hands out the plugin's instance.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace CustomResolutionsManager
{
    /// <summary>
    /// information about loaded plugin
    /// </summary>
    [Guid("7DAA9BEE-D3AB-487E-8CF4-3674FC9C768B")]
    [ComVisible(true)]
    public interface ICustomPluginInfo
    {
        String PluginName { get; }
        String PluginGuid { get; }
        String PluginVendor { get; }
        String PluginDescription { get; }
        /// <summary>
        /// This is the only property with a setter, so callers can switch a plugin's activity on or
        /// off.
        /// </summary>
        Boolean PluginActivity { get; set; }
        Boolean BuiltIn { get; }
        StatusPlugin PluginStatus { get; }
        String PluginFolder { get; }
        String FileName { get; }
        String ActualFileName { get; }

        /// <summary>
        /// The instance comes back through an out parameter marshaled as a COM interface pointer.
        /// </summary>
        void GetInstance([MarshalAs(UnmanagedType.Interface)]out Object obj);
    }
}
