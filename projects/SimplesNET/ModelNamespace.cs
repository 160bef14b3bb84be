namespace SimplesNet.Model
{
    // Callers only import this namespace (010 OptimizeStepVM: using SimplesNet.Model) and use none of its members;
    // a namespace needs a type to exist in an assembly.
    internal static class ModelNamespace
    {
    }
}
