// Declarations from the platform core's optimizer type library (OptManager, typelib 3CBD37ED-...): the results containers
// that save and load a report file (.MCReport). The core implements them; the report only calls them.
using System.Runtime.InteropServices;

namespace OptimizeManager.interop
{
    [ComImport]
    [Guid("621FE4C1-744F-41B1-8960-C773ACAC1FE1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IReportContainer
    {
        void SaveMCReport([In, MarshalAs(UnmanagedType.BStr)] string fileName);
        void LoadMCReport([In, MarshalAs(UnmanagedType.BStr)] string fileName);
    }

    /// <summary>Walk-forward results container (coclass CWFOptResultContainer).</summary>
    [ComImport]
    [Guid("621FE4C1-744F-41B1-8960-C773ACAC1FE1")]
    [CoClass(typeof(CWFOptimizationResultsClass))]
    public interface CWFOptimizationResults : IReportContainer
    {
    }

    [ComImport]
    [Guid("FCBA0E6A-D860-42F0-B7AA-B47DAB5B09F1")]
    [ClassInterface(ClassInterfaceType.None)]
    public class CWFOptimizationResultsClass
    {
    }

    /// <summary>Matrix (cluster WFO) results container (coclass CMOOptResultContainer).</summary>
    [ComImport]
    [Guid("621FE4C1-744F-41B1-8960-C773ACAC1FE1")]
    [CoClass(typeof(CMOOptimizationResultsClass))]
    public interface CMOOptimizationResults : IReportContainer
    {
    }

    [ComImport]
    [Guid("6CDA06B0-CC66-4AD7-87A4-FDF844C95812")]
    [ClassInterface(ClassInterfaceType.None)]
    public class CMOOptimizationResultsClass
    {
    }
}
