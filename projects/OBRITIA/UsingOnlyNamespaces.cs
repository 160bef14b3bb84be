// Namespaces the first-commit OBRITIA files only import (SettingsManager.cs: PositionsProvider, SimplesNetWpf.Package;
// Settings_InstrumentDataBaseData.cs: OBRITIA.Restore) and use nothing of; a namespace needs a type to exist in an assembly.
namespace PositionsProvider
{
    internal static class PositionsProviderNamespace
    {
    }
}

namespace SimplesNetWpf.Package
{
    internal static class PackageNamespace
    {
    }
}

namespace OBRITIA.Restore
{
    internal static class RestoreNamespace
    {
    }
}
