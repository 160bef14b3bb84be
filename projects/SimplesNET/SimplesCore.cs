namespace SimplesNet.SimplesCore
{
    // Callers only import this namespace (019 DataServerModeView: using SimplesNet.SimplesCore) and use none of its members;
    // a namespace needs a type to exist in an assembly.
    internal static class SimplesCoreNamespace
    {
    }
}
