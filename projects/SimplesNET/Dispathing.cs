namespace SimplesNet.Dispathing
{
    // Callers only import this namespace (024 CRTestVM: using SimplesNet.Dispathing) and use none of its members;
    // a namespace needs a type to exist in an assembly.
    internal static class DispathingNamespace
    {
    }
}
