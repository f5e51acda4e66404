/*
 * Event posted into AssetBundleDownloadMgr's action queue, naming the downloader, the event type
 * and, for TaskFailed, the exception. AllTaskCompleted carries a null downloader.
 */
using UnityEngine;
using System;

namespace Telnenex.SailCraft.Utils {
    public class DownloaderAction {
        public AssetBundleDownloader downloader;

        public DownloaderActionType actionType;

        public Exception failedException;

        /// <summary>
        /// The two-argument form leaves failedException null.
        /// </summary>
        public DownloaderAction(AssetBundleDownloader downloader, DownloaderActionType actionType) {
          this.downloader = downloader;
          this.actionType = actionType;
        }

        public DownloaderAction(AssetBundleDownloader downloader, DownloaderActionType actionType, Exception failedException) {
            this.downloader = downloader;
            this.actionType = actionType;
            this.failedException = failedException;
        }

    } 
} 
