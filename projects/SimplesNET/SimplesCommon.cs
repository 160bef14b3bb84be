namespace SimplesNET.SimplesCommon
{
    // Callers only import this namespace (006 MonteCarloAnalysisWnd: using SimplesNET.SimplesCommon) and use none of its members;
    // a namespace needs a type to exist in an assembly.
    internal static class SimplesCommonNamespace
    {
    }
}
