namespace SimplesNet.Heplers
{
    // Callers only import this namespace (030 RestoreMainWindowVM: using SimplesNet.Heplers) and use none of its members;
    // a namespace needs a type to exist in an assembly.
    internal static class HeplersNamespace
    {
    }
}
