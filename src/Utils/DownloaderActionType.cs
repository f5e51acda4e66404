namespace Telnenex.SailCraft.Utils
{
    /// <summary>
    /// What an AssetBundleDownloadMgr action reports.
    /// </summary>
    public enum DownloaderActionType
    {
        TaskDownloadStarted,
        TaskCompleted,
        TaskFailed,
        AllTaskCompleted
    }
}
