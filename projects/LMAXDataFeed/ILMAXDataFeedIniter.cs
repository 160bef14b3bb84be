namespace LMAX.DataFeed
{
    /// <summary>The data feed's start-up and shut-down as the host calls them (049 LMAXDataFeedImpl: Initialize with the
    /// host's log writer, UnInitialize).</summary>
    public interface ILMAXDataFeedIniter
    {
        void Initialize(object _host);
        void UnInitialize();
    }
}

namespace LMAX.DataFeed.DataTypes
{
    // 049 LMAXDataFeed.cs imports this namespace and uses none of its members; a namespace needs a type to exist.
    internal static class UsingOnly { }
}
