/*
 * Holds the parameters of one asset bundle download as read-only properties: URL, file name,
 * checksum, expected length, target directory and index. It also carries a failure flag and reason
 * that only HandleDownloadFailed can set.
 */
using UnityEngine;
using Telnenex.SailCraft.Common;

namespace Telnenex.SailCraft.Utils {
    public class AssetBundleDownloadTask {

        public AssetBundleDownloadTask(string downloadUrl, string fileName, string checkSum, long contentLength, string saveDirectory, int taskIndex) {
            DownloadUrl = downloadUrl;
            DownloadFileName = fileName;
            CheckSum = checkSum;
            ContentLength = contentLength;
            SaveDirectory = saveDirectory;
            TaskIndex = taskIndex;
        }

        public string DownloadUrl { get; private set; }
        public string CheckSum { get; private set; }
        public long ContentLength { get; private set; }
        public string SaveDirectory { get; private set; }
        public string DownloadFileName { get; private set; }
        public int TaskIndex { get; private set; }

        public bool DownloadFailed { get; private set; }

        public string DownloadFailedReason { get; private set; }

        /// <summary>
        /// Once set, DownloadFailed stays true, because no member of this class clears it.
        /// </summary>
        public void HandleDownloadFailed(string failedReason) {
            DownloadFailed = true;
            DownloadFailedReason = failedReason;
        }
    }
}
