// 043 OrderUtils.cs imports this namespace and uses none of its members; a namespace needs a type to exist.
namespace LMAX.TradingPlugin.Interfaces
{
    internal static class UsingOnly { }
}
