// Namespaces of this library that callers import while the types they use stand in other libraries (ColorHelper and its
// enums: BrineLia). A namespace needs a type to exist in an assembly.
namespace VisualLibrary.Utils
{
	internal static class UtilsNamespace { }
}

namespace VisualLibrary.Enum
{
	internal static class EnumNamespace { }
}

namespace VisualLibrary.Common
{
	internal static class CommonNamespace { }
}
