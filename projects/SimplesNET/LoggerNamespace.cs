namespace SimplesNet.Logger
{
    // Callers only import this namespace (047 BittrexDataFeed.cs: using SimplesNet.Logger) and use none of its members;
    // a namespace needs a type to exist in an assembly.
    internal static class LoggerNamespace
    {
    }
}
