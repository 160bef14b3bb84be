namespace ASCIIExportScheduler
{
    /// <summary>Where the ASCII export scheduler keeps its tasks in the Task Scheduler (\&lt;Product&gt;\ASCIIExportScheduler).</summary>
    public static class SchedulerFolder
    {
        public const string ModuleName = "ASCIIExportScheduler";
    }
}
