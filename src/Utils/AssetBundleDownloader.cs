/*
 * Downloads one file from a URL into a save directory and accepts it only if its size equals the
 * expected content length and its lowercase hex MD5 equals the given checksum. Download runs
 * synchronously: it fires OnDownloadStarted, reuses a local file that already passes both checks,
 * and otherwise fetches the file with WebClient. On the first size mismatch, checksum mismatch or
 * exception it calls RetryDownload, which sets mBeRetry and runs Download again recursively. A
 * second failure deletes the file and reports through OnDownloadFailed, while success sets
 * DownloadedLength and calls OnDownloadSucceed.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using UnityEngine;

namespace Telnenex.SailCraft.Utils {
    public class AssetBundleDownloader {
        public Action<AssetBundleDownloader> OnDownloadStarted;
        public Action<AssetBundleDownloader> OnDownloadProgress;
        public Action<AssetBundleDownloader> OnDownloadSucceed;
        public Action<AssetBundleDownloader, Exception> OnDownloadFailed; 

        private const int TIME_OUT = 15000;
        private const int BUFFER_SIZE = 1024;
        private string mDownloadUrl;
        private string mCheckSum;
        private long mContentLength;
        private string mSaveDirectory;
        private string mSaveFilePath;
        private string mDownloadFileName;
        /// <summary>
        /// Stays 0 until a file passes the size and checksum checks, then jumps to the full file
        /// size.
        /// </summary>
        private long mDownloadedLength;

        /// <summary>
        /// Set by RetryDownload and never cleared, so each instance gets at most one retry.
        /// </summary>
        private bool mBeRetry = false;
        public AssetBundleDownloader(string downloadUrl, string checkSum, long contentLength, string saveDirectory) {
            mDownloadUrl = downloadUrl;
            mCheckSum = checkSum;
            mContentLength = contentLength;
            mSaveDirectory = saveDirectory;
            mDownloadFileName = ExtractDownloadFileName(mDownloadUrl);
        }

        public string DownloadUrl {
            get { return mDownloadUrl; }
        }

        public string Checksum {
            get { return mCheckSum; }
        }

        public string DownloadFileSavePath {
            get { return mSaveFilePath; }
        }

        public string DownloadFileName {
            get { return mDownloadFileName; }
        }

        public long ContentLength {
            get { return mContentLength; }
        }

        public long DownloadedLength {
            get { return mDownloadedLength; }
        }

        public float DownloadedProgress {
            get {
                // With ContentLength 0 the float division yields NaN or infinity rather than
                // throwing.
                return (float)mDownloadedLength / mContentLength;
            }
        }
     
        private string ExtractDownloadFileName(string downloadUrl) {
            // Keeps the text after the last '/', e.g. "a/b/ships.bundle" gives "ships.bundle"; a
            // string with no slash is returned whole.
            int seperatorIndex = downloadUrl.LastIndexOf("/");
            if (seperatorIndex != -1) {
                return downloadUrl.Substring(seperatorIndex + 1);
            }
            return downloadUrl;
        }

        /// <summary>
        /// Returns an empty string when the file is missing, which never equals a non-empty
        /// checksum; any I/O or hashing error is rethrown as a plain Exception carrying the path
        /// and the message.
        /// </summary>
        public string GetMD5HashFromFile(string fileName) {
            try {
                if (!File.Exists(fileName))
                {
                    return string.Empty;
                }
                
                using (var file = new FileStream(fileName, FileMode.Open)) {
                    MD5 md5 = new MD5CryptoServiceProvider();
                    byte[] retVal = md5.ComputeHash(file);
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < retVal.Length; i++) {
                        // Each byte becomes two lowercase hex digits, so a 16-byte MD5 gives 32
                        // characters; the later Equals comparison is case-sensitive, so mCheckSum
                        // must be lowercase to match.
                        sb.Append(retVal[i].ToString("x2"));
                    }
                    return sb.ToString();
                }
            } 
            catch (Exception ex) {
                throw new Exception(string.Format("GetMD5HashFromFile {0} failed with exception: {1}", fileName, ex.Message));
            }
        }

        public void Download() {
            bool downloadSuccess = false;
            Exception downloadError = null;
            string dwnloadFileName = mDownloadFileName;
            // The save path is recomputed on every call, including the recursive retry.
            mSaveFilePath = Path.Combine(mSaveDirectory, dwnloadFileName);
            try {
                if (OnDownloadStarted != null) {
                    // Fires on each attempt, so a retried download reports its start twice.
                    OnDownloadStarted(this);
                }

                // A local file larger than expected is deleted. One of exactly the expected size
                // is kept if its MD5 matches, which skips the network entirely. A smaller file is
                // left in place for DownloadFile to replace.
                if (File.Exists(mSaveFilePath)) {
                    long localFileSize = new System.IO.FileInfo(mSaveFilePath).Length;
                    if (localFileSize > mContentLength) {
                        File.Delete(mSaveFilePath);
                    }
                    else if(localFileSize == mContentLength) {
                        string localMd5 = GetMD5HashFromFile(mSaveFilePath);
                        if (localMd5.Equals(mCheckSum)) {
                            mDownloadedLength = localFileSize;
                            downloadSuccess = true; 
                            if (OnDownloadSucceed != null) {
                                OnDownloadSucceed(this);
                            }
                            return;
                        }
                        else {
                            File.Delete(mSaveFilePath);
                        }
                    }
                } 

                WebClient client = new WebClient();
                // Blocks until the whole response is written to mSaveFilePath; the size check
                // below reads the file on disk, not a length reported by the server.
                client.DownloadFile(mDownloadUrl, mSaveFilePath);
                long downloadFileSize = new System.IO.FileInfo(mSaveFilePath).Length;
                if (downloadFileSize == mContentLength) {
                    string downloadFileMd5 = GetMD5HashFromFile(mSaveFilePath);
                    if (downloadFileMd5.Equals(mCheckSum)) {
                        mDownloadedLength = downloadFileSize;
                        downloadSuccess = true; 
                        if (OnDownloadSucceed != null) {
                            OnDownloadSucceed(this);
                        }
                    }
                    else {
                        AppLogger.Warn("[Downloader] Downloaded file {0} md5:{1} not equals the Checksum: {2}", mDownloadFileName, downloadFileMd5, mCheckSum);
                        // The first mismatch triggers a retry; only on the retry attempt is the
                        // file deleted and an error recorded.
                        if (mBeRetry) {
                            downloadSuccess = false; 
                            if (File.Exists(mSaveFilePath))
                            {
                                File.Delete(mSaveFilePath);
                            }
                            downloadError = new Exception(string.Format("Downloaded file {0} md5: {1} not equals the Checksum: {2}", mDownloadFileName, downloadFileMd5, mCheckSum));
                        }
                        else {
                            // The recursive call reports its own success or failure; back in this
                            // call downloadError stays null, so the final check does not report a
                            // second failure.
                            RetryDownload();
                        }
                    }
                }
                else {
                    AppLogger.Warn("[Downloader] Downloaded file {0} DownloadedLength: {1} not equals the ContentLength: {2}", mDownloadFileName, downloadFileSize, mContentLength);
                    if (mBeRetry) {
                        downloadSuccess = false;  
                        if (File.Exists(mSaveFilePath))
                        {
                            File.Delete(mSaveFilePath);
                        }
                        downloadError = new Exception(string.Format("Downloaded file {0} DownloadedLength: {1} not equals the ContentLength: {2}", mDownloadFileName, downloadFileSize, mContentLength));
                    }
                    else {
                        RetryDownload();
                    }
                }
            } 
            catch (WebException ex) {
                AppLogger.Warn("[Downloader] Download {0} failed with WebException: {1}", dwnloadFileName, ex.Message);
                if (mBeRetry) {
                    downloadSuccess = false; 
                    if (File.Exists(mSaveFilePath))
                    {
                        File.Delete(mSaveFilePath);
                    }
                    downloadError = ex;
                }
                else {
                    RetryDownload();
                }
            }
            catch (Exception ex) {
                if (mBeRetry) {
                    AppLogger.Warn("[Downloader] Download {0} failed with Exception: {1}", dwnloadFileName, ex.Message);
                    downloadSuccess = false; 
                    if (File.Exists(mSaveFilePath))
                    {
                        File.Delete(mSaveFilePath);
                    }
                    downloadError = ex;
                }
                else {
                    RetryDownload();
                }
            }

            // Requires a recorded error, so only the innermost failing attempt calls
            // OnDownloadFailed; an outer attempt that handed off to RetryDownload falls through
            // without calling it.
            if (mBeRetry && !downloadSuccess && OnDownloadFailed != null && downloadError != null) {
                OnDownloadFailed(this, downloadError);
            }
        }

        private void RetryDownload()
        {
            AppLogger.Debug("[Downloader] Retry Download {0}", mDownloadFileName);
            mBeRetry = true;
            Download();
        }

    }
}
