/*
 * Streams a downloaded AssetBundle straight to disk as a UnityWebRequest download handler. The
 * constructor deletes any file already at the target path. Each ReceiveData call appends its chunk
 * to that file and adds the chunk length to a running total, and GetProgress divides that total by
 * the expected size. An optional callback is told after every chunk, and reaching the expected
 * size ends the transfer.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace Telnenex.SailCraft.Utils
{
    public class AssetBundleDownloadHandler : DownloadHandlerScript
    {
        //该字段保存着下载过程中的部分AssetBundle的存储目录
        private string mAssetBundleSavePath;
        //该字段表示要下载的AssetBundle文件的文件名
        private string mAssetBundleFileName;
        //该字段是要下载的AssetBundle的大小
        private long mAssetBundleFileSize = 0;
        /// <summary>
        /// Save directory and file name joined with Path.Combine; every chunk is appended to this
        /// path.
        /// </summary>
        private string mAssetBundleFullPath;

        //该字段表示下载长度
        private long mReceivedDataLength = 0;
        //该委托回调表示接收完数据后，返回接收数据大小
        private Action<long, long> mReceivedDataCallback = null;

        /// <summary>
        /// preallocatedBuffer is given to DownloadHandlerScript, which reuses it for the data
        /// arrays passed to ReceiveData instead of allocating one per chunk.
        /// </summary>
        public AssetBundleDownloadHandler(string assetBundleSavePath, string assetBundleFileName, long assetBundleFileSize, byte[] preallocatedBuffer,
                                          Action<long,long> receivedDataCallback=null) : base(preallocatedBuffer)
        {
            mAssetBundleSavePath = assetBundleSavePath;
            mAssetBundleFileName = assetBundleFileName;
            mAssetBundleFileSize = assetBundleFileSize;
            mAssetBundleFullPath = Path.Combine(assetBundleSavePath, assetBundleFileName);

            mReceivedDataCallback = receivedDataCallback;

            try
            {
                // ReceiveData opens the file in Append mode, so a leftover file would stay in
                // front of the new data; a failed delete is only logged.
                if (File.Exists(mAssetBundleFullPath))
                {
                    LoggerSingleton<AppLogger>.Debug("Delete existed partial assetbundle {0}", mAssetBundleFullPath);
                    File.Delete(mAssetBundleFullPath);
                }
            }
            catch (Exception e)
            {
                Debug.LogFormat("Delete existed partial assetbundle {0} occurs excption: {1}", mAssetBundleFullPath, e.Message);
            }
        }

        /// <summary>
        /// AssetBundle的数据被分批下载的，每下载一次就会回调一次GetProgress()
        /// AssetBundle进度条
        /// </summary>
        protected override float GetProgress()
        {
            if (mAssetBundleFileSize > 0)
            {
                // For example, 512 bytes received of 2048 expected gives 0.25.
                float downLoadProgress = (float)mReceivedDataLength / (float)mAssetBundleFileSize;
                return downLoadProgress;
            }

            // When the expected size is zero or less, progress is reported as complete.
            return 1.0f;
        }

        //ReceiveData(byte[] data, int dataLength)方法在下载过程中会被**循环回调**
        //可以认为每分割一次AssetBundle就会回调一次
        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            // The file is opened and closed for each chunk, so every received chunk is on disk
            // when the call returns.
            using (FileStream fs = new FileStream(mAssetBundleFullPath, FileMode.Append))
            {
                try
                {
                    // Only the first dataLength bytes are valid, since the reused buffer can be
                    // longer than the chunk.
                    fs.Write(data, 0, dataLength);
                    mReceivedDataLength += dataLength;

                    if (mReceivedDataCallback != null)
                    {
                        // Arguments are the running total, then this chunk's size; chunks of 1000
                        // and 500 bytes give (1000, 1000), then (1500, 500).
                        mReceivedDataCallback(mReceivedDataLength, dataLength);
                    }

                    // Returning false tells UnityWebRequest to stop receiving; reaching the
                    // expected size ends the transfer, and with a size of zero or less it runs
                    // until the server ends it.
                    if (mAssetBundleFileSize > 0 && mReceivedDataLength >= mAssetBundleFileSize)
                    {
                        return false;
                    }

                    return true;
                }
                catch(Exception e)
                {
                    Debug.LogFormat("Write download data to assetbundle {0} occurs excption: {1}", mAssetBundleFullPath, e.Message);
                    // Returning false after a write error also stops the download.
                    return false;
                }
            }
        }
    }
}
