using System.Security.Permissions;




using BrineLia;
using SimplesNET.Patterns;

using SimplesNET.Diagnostics;
using SimplesNET.SFile.Export;
using SimplesNET.DateTimeExtension;
using SimplesNET.General;
using SimplesNET.Collections;
using SimplesNET.IO;
using SimplesNET.Win32Ex;
using SimplesNET.Win32Ex.ApplicationExtension;
using SimplesNET.Extentions;
using IxteTo.GuidsDefinitions;

using TTDataFeedImpl.FontExtension;
using WPFControls;

namespace TTDataFeedImpl
{
    // Asks to show symbols that matches with pattern
    public delegate void search_symbols(string pattern);
    // X-thread proceduring delegate
    public delegate void action();
}
