namespace SimplesNET.DevTools
{
    // Callers only import this namespace (029 WFOReportVM, MatrixWFOReportView: using SimplesNET.DevTools) and use none
    // of its members; a namespace needs a type to exist in an assembly.
    internal static class DevToolsNamespace
    {
    }
}
