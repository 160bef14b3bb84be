// Namespaces first-commit UserDataBackup files only import and use nothing of (BackupMainWindowViewModel.cs: BugSlayerNet;
// BackupProgressWindowViewModel.cs: BrineLia.SyraRia.JobView);
// a namespace needs a type to exist in an assembly.
namespace BugSlayerNet
{
    internal static class BugSlayerNetNamespace
    {
    }
}

namespace BrineLia.SyraRia.JobView
{
    internal static class JobViewNamespace
    {
    }
}
