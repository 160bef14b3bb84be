// Stand-in for the platform core's structured-storage interfaces (NetStgInterfaces): a storage file of nested named
// contexts holding named properties, as the report files (.MCReport) are read.
namespace NetStgInterfaces
{
    /// <summary>A position in the storage: the path of contexts entered so far.</summary>
    public interface IContext
    {
        void EnterContext(string name);

        /// <summary>A copy of this context with the named child context entered.</summary>
        IContext Clone(string name);
    }

    public interface IFileStorage
    {
        void OpenFile(string path);
        void CloseFile();
        IContext CreateContext();
    }

    public interface IStorage
    {
        /// <summary>The property's value at the context, or null when it is not there.</summary>
        void LoadProperty(IContext context, string name, out object value);
    }
}
