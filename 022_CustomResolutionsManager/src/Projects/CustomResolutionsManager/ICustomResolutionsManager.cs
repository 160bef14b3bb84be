/*
 * Defines the dual COM interface of a plugin registry. Callers load or save the whole set,
 * register, replace or unregister entries, and reach each one by index or by GUID. StatusPlugin
 * and RegistrationResult are exported with it, so COM clients read statuses and outcomes as plain
 * numbers.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CustomResolutionsManager
{
    /// <summary>
    /// Interface of service plugin`s
    /// </summary>
    [Guid("6DC7FA50-EF61-448C-A12B-42EDB4C34C09")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface ICustomResolutionsManager
    {
        void LoadAll();
        void SaveAll();


        /// <summary>
        /// Name is passed by ref, so the call can hand back a changed name.
        /// </summary>
        RegistrationResult Register(String FilePath,ref String Name);


        /// <summary>
        /// filePath is ref and projectPath is out, so both can come back changed from the call.
        /// </summary>
        RegistrationResult RegisterProject(ref String filePath, String name, String vendor, String description, String guid, out String projectPath);
        RegistrationResult ReplaceProject(String projectPath, String filePath, out String error);
        
        void Unregister(String guid);

        void GetPluginInfo(Int32 Idx, out ICustomPluginInfo info);

        void GetInstanceByIndex(Int32 Idx, [MarshalAs(UnmanagedType.Interface)] out Object plugin);
        
        void GetInstanceByGuid(String guid, [MarshalAs(UnmanagedType.Interface)]out Object plugin);

        void ShowManager(IntPtr hwnd);
        Int32 Count { get; }
    }

    [ComVisible(true)]
    public enum StatusPlugin
    {
        /// <summary>
        /// Members have no explicit values, so they number from zero in order; reordering them
        /// changes the numbers COM clients see.
        /// </summary>
        None,
        ReadOnly,
        Uncompiled,
        Compiled,
        Modified,
        Pending
    }

    [ComVisible(true)]
    public enum RegistrationResult
    {
        /// <summary>
        /// Reg_OK is 0 because numbering starts at zero. Adding a member anywhere but the end
        /// shifts the numbers of the members after it.
        /// </summary>
        Reg_OK,
        Reg_NameAlreadyExists,
        Reg_AlreadyRegistered,
        Reg_FAIL
    }
}
