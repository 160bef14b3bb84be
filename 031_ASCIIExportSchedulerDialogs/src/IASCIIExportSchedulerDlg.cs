/*
 * Holds the GUID strings for the COM class and interface, and declares the dual, dispatchable COM
 * interface through which native callers open the scheduler dialog, passing an owner window handle
 * as an int.
 */
using System;
using System.Runtime.InteropServices;

namespace IxteTo.GuidsDefinitions
{
    public static class GUIDS
    {
        public const string CLSID_DEFINE_CASCIIExportSchedulerDlg = "5efe4715-d6e5-4431-9932-8bd89542a3fb";
        public const string UUID_DEFINE_IASCIIExportSchedulerDlg = "daf0a089-9a0e-46e8-99e2-7338246e719b";
    }
}

[ComVisible(true)]
[Guid(IxteTo.GuidsDefinitions.GUIDS.UUID_DEFINE_IASCIIExportSchedulerDlg)]
[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
public interface IASCIIExportSchedulerDlg
{
    void Show(int parent);

}
