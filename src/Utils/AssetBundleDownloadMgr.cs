/*
 * Runs queued asset bundle downloads on a background thread and reports what happens as
 * DownloaderAction messages that another thread polls. Callers queue work with AddDownloadTask and
 * then call StartDownload, which totals the expected bytes and starts ProcessDownloadTask on a new
 * thread. That loop dequeues one AssetBundleDownloader at a time and runs it synchronously. The
 * downloader's callbacks run on the download thread and push started, completed and failed actions
 * into mDownloaderActionQueue, which the caller drains with DequeueAction. A failure clears the
 * pending queue, so the loop ends without posting AllTaskCompleted, and Cancel empties every queue
 * and aborts the thread.
 */
using System;
using BrainTechLLC.ThreadSafeObjects;
using System.Threading;
using UnityEngine;

namespace Telnenex.SailCraft.Utils {
    public class AssetBundleDownloadMgr {
        private const long MB = 1048576;
        private const long KB = 1024;

        /// <summary>
        /// Caps how many downloaders ProcessDownloadTask may have running at once, counted from
        /// start until their success or failure callback; with 1, files download strictly one after
        /// another.
        /// </summary>
        private const int DOWNLOAD_MISSION_MAX_COUNT = 1;
        private Thread mDownloadThread;

        private long mTotalDownloadTaskDataLength;

        private bool mAllDownloadTaskHasCompleted;

        private bool mDownloadFailedOnce;

        private DateTime mStartDownloadDateTime;

        /// <summary>
        /// Raised when a downloader is started and lowered by its success or failure callback;
        /// ProcessDownloadTask only dequeues while this is below DOWNLOAD_MISSION_MAX_COUNT.
        /// </summary>
        private int mCurrentMissionCount;
        private ThreadSafeQueue<AssetBundleDownloader> mDownloadQueue = new ThreadSafeQueue<AssetBundleDownloader>();
        private ThreadSafeList<AssetBundleDownloader> mStartedDownloaderList = new ThreadSafeList<AssetBundleDownloader>();
        private ThreadSafeQueue<DownloaderAction> mDownloaderActionQueue = new ThreadSafeQueue<DownloaderAction>();

        public AssetBundleDownloadMgr() {
        }

        public long TotalDownloadTaskDataLength {
            get {
                return mTotalDownloadTaskDataLength;
            }
        }

        public long DownloadedDataLength {
            get {
                long totalDowned = 0;
                // A downloader sets DownloadedLength only once its file is verified, so this total
                // grows in whole-file steps rather than byte by byte.
                for (int i = 0; i < mStartedDownloaderList.Count; ++i) {
                    var downloader = mStartedDownloaderList.GetItem(i);
                    if (downloader != null) {
                        totalDowned += downloader.DownloadedLength;
                    }
                }
                return totalDowned;
            }
        }

        public bool AllDownloadTaskHasCompleted {
            get { return mAllDownloadTaskHasCompleted; }
        }


        public long DownloadBytesInSecond {
            get {
                if (DownloadedDataLength > 0) {
                    // Elapsed time is truncated to whole seconds, so during the first second this
                    // returns 0; e.g. 3,000,000 bytes after 2.7 s gives 3,000,000 / 2 = 1,500,000
                    // B/s.
                    long elapsed = (long)(DateTime.Now - mStartDownloadDateTime).TotalSeconds;
                    if (elapsed > 0) {
                        return (long)((float)DownloadedDataLength / elapsed);
                    }
                }
                return 0;
            }
        }

        public string DownloadSpeedString {
            get {
                long downloadSpeed = DownloadBytesInSecond;
                // The thresholds are strict: 1,500,000 B/s prints about 1.43MB/S, while exactly
                // 1,048,576 B/s falls to the KB branch and prints 1024KB/S.
                if (downloadSpeed > MB) {
                    return string.Format("{0}MB/S", downloadSpeed / 1048576.0f);
                }
                else if (DownloadBytesInSecond > KB) {
                    return string.Format("{0}KB/S", downloadSpeed / 1024.0f);
                }
                else if (downloadSpeed > 0) {
                    return string.Format("{0}B/S", downloadSpeed);
                }
                else {
                    return "0B/S";
                }
            }
        }
 

        public ThreadSafeQueue<DownloaderAction> DownloaderActionQueue {
            get { return mDownloaderActionQueue; }
        }

        /// <summary>
        /// Only queues the downloader; nothing runs until StartDownload, which then counts its
        /// contentLength into the total.
        /// </summary>
        public void AddDownloadTask(string downloadUrl, string checkSum, long contentLength, string saveDirectory) {
            var downloader = new AssetBundleDownloader(downloadUrl, checkSum, contentLength, saveDirectory);
            mDownloadQueue.Enqueue(downloader);
        }

        public void StartDownload() {
            mDownloadFailedOnce = false;
            // Resets the per-run state and totals ContentLength over everything queued at this
            // moment; tasks added after this call are not part of TotalDownloadTaskDataLength.
            mTotalDownloadTaskDataLength = 0;
            mDownloaderActionQueue.Clear();
            mStartedDownloaderList.Clear();
            foreach (var downloader in mDownloadQueue.ArrayOfItems) {
                if (downloader != null) {
                    mTotalDownloadTaskDataLength += downloader.ContentLength;
                }
            }

            mCurrentMissionCount = 0;
            mStartDownloadDateTime = System.DateTime.Now;
            // The thread runs ProcessDownloadTask, so every downloader callback below executes on
            // it, not on the caller's thread.
            mDownloadThread = new Thread(new ThreadStart(ProcessDownloadTask));
            mDownloadThread.Start();
        }

        /// <summary>
        /// Drops queued and started downloaders and any pending actions, then aborts the download
        /// thread if it is running; exceptions from Abort are swallowed.
        /// </summary>
        public void Cancel() {
            mDownloadQueue.Clear();
            mStartedDownloaderList.Clear();
            mDownloaderActionQueue.Clear();
            try {
                if (mDownloadThread != null && mDownloadThread.IsAlive) {
                    mDownloadThread.Abort();
                }
            }
            catch (Exception) {
                
            }
        }

        public void ProcessDownloadTask() {
            while (mDownloadQueue.Count > 0) {
                AssetBundleDownloader downloader = null;
                // Download() blocks until the file has finished or failed, and its callbacks lower
                // mCurrentMissionCount before it returns, so each pass of the loop starts the next
                // queued file.
                if (mCurrentMissionCount < DOWNLOAD_MISSION_MAX_COUNT) {
                    if (mDownloadQueue.Dequeue(out downloader)) {
                        mStartedDownloaderList.Add(downloader);
                        mCurrentMissionCount++;
                        downloader.OnDownloadStarted = OnDownloadTaskStarted;
                        downloader.OnDownloadSucceed = OnDownloadTaskCompleted;
                        downloader.OnDownloadFailed = OnDownloadTaskFailed;
                        downloader.OnDownloadProgress = OnDownloadTaskProgress;
                        downloader.Download();
                    }
                } 
            } 
            // Reached once the queue is empty; a failure sets mDownloadFailedOnce and clears the
            // queue, and in that case no AllTaskCompleted action is posted.
            if (!mDownloadFailedOnce) {
                mAllDownloadTaskHasCompleted = true;
                EnqueueAction(new DownloaderAction(null, DownloaderActionType.AllTaskCompleted));     
            } 
        } 

        private void OnDownloadTaskStarted(AssetBundleDownloader downloader) {
            EnqueueAction(new DownloaderAction(downloader, DownloaderActionType.TaskDownloadStarted));     
        }

        /// <summary>
        /// Progress callbacks post no action, so consumers only see start, completion and failure
        /// events.
        /// </summary>
        private void OnDownloadTaskProgress(AssetBundleDownloader downloader) {
        } 

        private void OnDownloadTaskCompleted(AssetBundleDownloader downloader) {
            AppLogger.Debug(string.Format("OnDownloadTaskCompleted {0}", downloader.DownloadFileName));
            mCurrentMissionCount--;
            EnqueueAction(new DownloaderAction(downloader, DownloaderActionType.TaskCompleted));
        }

        private void OnDownloadTaskFailed(AssetBundleDownloader downloader, System.Exception ex) {
            mDownloadFailedOnce = true;
            // Clearing the queue stops ProcessDownloadTask from starting any more files after the
            // first failure.
            mDownloadQueue.Clear();
            mCurrentMissionCount--;
            EnqueueAction(new DownloaderAction(downloader, DownloaderActionType.TaskFailed, ex));
            try {
                // This callback runs on the download thread, so the abort targets the thread that
                // is executing it.
                if (mDownloadThread != null && mDownloadThread.IsAlive) {
                    mDownloadThread.Abort();
                }
            }
            catch (Exception) {
            }
        }

        private void EnqueueAction(DownloaderAction action) {
            mDownloaderActionQueue.Enqueue(action);
        }

        /// <summary>
        /// Meant to be polled repeatedly; returns null when no action is waiting or the dequeue
        /// does not succeed.
        /// </summary>
        public DownloaderAction DequeueAction() {
            DownloaderAction action;
            if (mDownloaderActionQueue.Count > 0) {
                if (mDownloaderActionQueue.Dequeue(out action))
                    return action;
            }

            return null;
        }

    } 

} 
