// Namespaces the first-commit files of LMAXCommon only import (038 ConnectionInfo.cs: ATExplorerInterface;
// Utils.cs: LMAX.Position; Packer.cs, Utils.cs: StingrayTradingPlatformPluginConfigDtoInterface) and use none of their
// members; a namespace needs a type to exist in an assembly.
namespace ATExplorerInterface
{
    internal static class UsingOnly { }
}

namespace LMAX.Position
{
    internal static class UsingOnly { }
}

namespace StingrayTradingPlatformPluginConfigDtoInterface
{
    internal static class UsingOnly { }
}
