// Namespaces first-commit TTDataFeedImpl files only import and use nothing of (TTDataFeedImpl.cs, RTDand.cs, SymbolsData.cs,
// TTDataFeedImpl_DataFeed.cs); a namespace needs a type to exist in an assembly.
namespace IxteTo.ComInterop
{
    internal static class ComInteropNamespace
    {
    }
}

namespace IxteTo.Trading
{
    internal static class TradingNamespace
    {
    }
}

namespace IxteTo.WPFExtensions
{
    internal static class WPFExtensionsNamespace
    {
    }
}

namespace SimplesNET.Patterns
{
    internal static class PatternsNamespace
    {
    }
}

namespace SimplesNET.Diagnostics
{
    internal static class DiagnosticsNamespace
    {
    }
}

namespace SimplesNET.SFile.Export
{
    internal static class ExportNamespace
    {
    }
}

namespace SimplesNET.DateTimeExtension
{
    internal static class DateTimeExtensionNamespace
    {
    }
}

namespace SimplesNET.General
{
    internal static class GeneralNamespace
    {
    }
}

namespace SimplesNET.Collections
{
    internal static class CollectionsNamespace
    {
    }
}

namespace SimplesNET.IO
{
    internal static class IONamespace
    {
    }
}

namespace SimplesNET.Win32Ex
{
    internal static class Win32ExNamespace
    {
    }
}

namespace SimplesNET.Win32Ex.ApplicationExtension
{
    internal static class ApplicationExtensionNamespace
    {
    }
}

namespace SimplesNET.Extentions
{
    internal static class ExtentionsNamespace
    {
    }
}

namespace TTDataFeedImpl.FontExtension
{
    internal static class FontExtensionNamespace
    {
    }
}
