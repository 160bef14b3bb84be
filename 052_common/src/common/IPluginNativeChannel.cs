/*
 * A COM dual interface through which a native host sets the connection parameters (write-only) and
 * gets a persistent-data proxy for a data ID.
 */
using System;
using System.Runtime.InteropServices;

namespace PaperTrading.Plugin
{

    [ComVisible(true)]
    [TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    [Guid("593FFB04-0FC0-46E4-98AF-B0BDEF6E5CEA")] 
    public interface IPluginNativeChannel
    {
        [DispId(1)]
        object PluginConnectionParams { set; }
        [DispId(2)]
        IPersistentDataProxy getPersistentData(string DataID);
    }
}
