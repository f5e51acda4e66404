/*
 * Tracks three checklists of asset bundle files: the one bundled in streamingAssets, the one kept
 * beside downloaded bundles in persistentDataPath, and the one fetched from the update server.
 * Each is held both as a CheckListInfo and as a dictionary keyed by file name, and one shared JSON
 * loader fills both. The expected order is: load the server list, purge persistent files that
 * bundled copies supersede, ask for each server item whether a download is needed, record each
 * finished download, then store the server base info. Every change to the persistent list is
 * written straight back to its checklist.txt, and write failures are deferred to a message box
 * through GameStateMachine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using System.IO;

using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.GameState;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Game.UI;


namespace Telnenex.SailCraft.AssetBundle
{
    /// <summary>
    /// 多版本资源更新管理
    /// </summary>
    public class CheckListMgr
    {
        /// <summary>
        /// Created lazily by Instance; the constructor loads the persistent list before the bundled
        /// one, and both loads are synchronous.
        /// </summary>
        private static CheckListMgr mInstance;

        private CheckListInfo mStreamingAssetsCheckListInfo;
        private CheckListInfo mPersistentDataCheckListInfo;
        private CheckListInfo mServerCheckListInfo;
        
        /// <summary>
        /// Keyed by the fileName of each entry; the loader clears a dictionary before refilling it,
        /// so each dictionary reflects only the last checklist read into it.
        /// </summary>
        private Dictionary<string, CheckListItemInfo> mStreamingAssetsCheckListItemDict = new Dictionary<string, CheckListItemInfo>();
        private Dictionary<string, CheckListItemInfo> mPersistentDataCheckListItemDict = new Dictionary<string, CheckListItemInfo>();
        private Dictionary<string, CheckListItemInfo> mServerCheckListItemDict = new Dictionary<string, CheckListItemInfo>();

        /// <summary>
        /// If reading the persistent checklist throws, the exception leaves this constructor,
        /// mInstance stays null, and the next Instance access tries again.
        /// </summary>
        private CheckListMgr()
        {
            this.LoadPersistentDataCheckList();
            this.LoadStreamingAssetsCheckList();
        }

        public string PersistentDataCheckListTextFilePath
        {
            get
            {
                // The downloaded list sits at the root of persistentDataPath, the same folder
                // GetPersistentDataFilePath resolves bundle file names against.
                return Path.Combine(UnityEngine.Application.persistentDataPath, "checklist.txt");
            }
        }

        public static CheckListMgr Instance
        {
            get{
                if (mInstance == null)
                {
                    mInstance = new CheckListMgr();
                }
                return mInstance;
            }
        }

        public CheckListInfo ServerCheckListInfo
        {
            get
            {
                return mServerCheckListInfo;
            }
        }

        public string ResourceVersion
        {
            get
            {
                if (this.mPersistentDataCheckListInfo != null && this.mPersistentDataCheckListInfo.baseInfo != null)
                {
                    return string.Format(
                        "{0}.{1}",
                        this.mPersistentDataCheckListInfo.baseInfo.baseVersion,
                        this.mPersistentDataCheckListInfo.baseInfo.latestPatchVersion
                    );
                }
                else if (this.mStreamingAssetsCheckListInfo != null && this.mStreamingAssetsCheckListInfo.baseInfo != null)
                {
                    return string.Format(
                        "{0}.{1}",
                        this.mStreamingAssetsCheckListInfo.baseInfo.baseVersion,
                        this.mStreamingAssetsCheckListInfo.baseInfo.latestPatchVersion
                    );
                }
                else
                {
                    return string.Format(
                        "{0}.{1}",
                        BundleVersionChecker.BundleVersion,
                        0
                    );
                }
            }
        }

        /// <summary>
        /// 获取persistentData目录下的文件完整路径，文件名解析到该目录之外时返回null
        /// </summary>
        private static string GetPersistentDataFilePath(string fileName)
        {
            // Callers treat null as "no file to touch" and check for it before any File call.
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }

            // Both paths are resolved with GetFullPath so ".." segments collapse before the
            // comparison; "../other.dat" resolves outside the folder and yields null.
            string basePath = Path.GetFullPath(UnityEngine.Application.persistentDataPath);
            string fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            // The trailing separator makes a sibling folder whose name only begins with the same
            // text fail the prefix test, and it also rejects a name that resolves to the folder
            // itself.
            string basePrefix = basePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

            if (!fullPath.StartsWith(basePrefix, StringComparison.Ordinal))
            {
                return null;
            }

            return fullPath;
        }

        private void LoadCheckListInfoFromJsonString(string checkListJsonStr, ref Dictionary<string, CheckListItemInfo> checkListItemDict, ref CheckListInfo checkListInfo)
        {
            // The dictionary is emptied first, even when the JSON turns out empty or invalid, so a
            // failed read leaves no stale entries.
            checkListItemDict.Clear();

            if (string.IsNullOrEmpty(checkListJsonStr))
            {
                return;
            }

            Hashtable checkListHashtable = UtilsJson.JsonDecode(checkListJsonStr) as Hashtable;

            if (checkListHashtable != null)
            {
                ArrayList arrayList = Utils.Utils.LoadArrayList(checkListHashtable, CheckListInfo.KEY_FILE_LIST);
                if (arrayList != null && arrayList.Count > 0)
                {
                    // checkListInfo is replaced only when file_list has entries; with an empty
                    // list or non-object JSON, the previous info is kept while the dictionary is
                    // empty.
                    checkListInfo = new CheckListInfo(checkListHashtable);

                    // Each entry is cast to Hashtable, and Dictionary.Add throws if two entries
                    // share a fileName.
                    foreach (Hashtable item in arrayList)
                    {
                        CheckListItemInfo checkListItemInfo = new CheckListItemInfo(item);
                        checkListItemDict.Add(checkListItemInfo.fileName, checkListItemInfo);
                    }
                }
            }
        }
        
        public void LoadPersistentDataCheckList()
        {
            try
            {
                // A missing file returns early without clearing the dictionary or the info, so
                // whatever was loaded before stays in memory.
                if (!File.Exists(PersistentDataCheckListTextFilePath))
                {
                    LoggerSingleton<AppLogger>.Info("LoadPersistentDataPathCheckList: checklist does not exists at persistentDataPath: {0}", PersistentDataCheckListTextFilePath);
                    return;
                }

                string jsonStr = File.ReadAllText(this.PersistentDataCheckListTextFilePath).Trim();

                this.LoadCheckListInfoFromJsonString(jsonStr, ref this.mPersistentDataCheckListItemDict, ref this.mPersistentDataCheckListInfo);
            }
            catch (Exception)
            {
                // Any read or parse error shows the file alert and is then rethrown to the caller.
                UIMessageBox.Instance.ShowOnlyOK(UIMessageBox.Title_Alert, UIMessageBox.Showtip_WriteFileFail, UIMessageBox.Btn_Sure, null);
                throw;
            }
        }

        public IEnumerator LoadStreamingAssetsCheckListAsync()
        {
            // Same parsing as LoadStreamingAssetsCheckList, but the bytes arrive through a
            // callback from ReadAssetFromStreamingAssetsSync; the caller must yield on this
            // enumerator before relying on the bundled dictionary.
            yield return CoroutineUtil.Instance.StartCoroutine(AssetBundleMgr.ReadAssetFromStreamingAssetsSync(
                "AssetBundles/checklist.txt",
                (bytes) =>
                {
                    if (bytes != null)
                    {
                        string jsonStr = Encoding.UTF8.GetString(bytes).Trim();

                        this.LoadCheckListInfoFromJsonString(jsonStr, ref this.mStreamingAssetsCheckListItemDict, ref this.mStreamingAssetsCheckListInfo);
                    }
                    else
                    {
                        // Without bytes, only the dictionary is cleared;
                        // mStreamingAssetsCheckListInfo keeps its previous value.
                        this.mStreamingAssetsCheckListItemDict.Clear();
                    }
                }
            ));
        }

        public void LoadStreamingAssetsCheckList()
        {
            byte[] bytes = AssetBundleMgr.ReadAssetFromStreamingAssets("AssetBundles/checklist.txt");

            if (bytes != null)
            {
                string jsonStr = Encoding.UTF8.GetString(bytes).Trim();

                this.LoadCheckListInfoFromJsonString(jsonStr, ref this.mStreamingAssetsCheckListItemDict, ref this.mStreamingAssetsCheckListInfo);
            }
            else
            {
                this.mStreamingAssetsCheckListItemDict.Clear();
            }
        }

        public void LoadServerCheckList(string checkListJsonStr)
        {
            // A non-empty string goes through the shared loader; an empty one clears both the info
            // and the dictionary, so ServerCheckListInfo then returns null.
            if (!string.IsNullOrEmpty(checkListJsonStr))
            {
                this.LoadCheckListInfoFromJsonString(checkListJsonStr, ref this.mServerCheckListItemDict, ref this.mServerCheckListInfo);
            }
            else
            {
                this.mServerCheckListInfo = null;
                this.mServerCheckListItemDict.Clear();
            }
        }

        /// <summary>
        /// 处理persistentData目录下已经过时的AssetBundle，可能来源于程序更新后带来streamingAssets目录下资源更新和persistentData目录下旧资源的冲突
        /// </summary>
        public void ProcessOutOfDatePersistentDataAssetBundlesWithStreamingAssets()
        {
            // A bundled file at least as new as the downloaded copy makes that copy redundant, so
            // the copy is deleted and dropped from the persistent list. Removing entries from the
            // persistent dictionary is allowed here because the loop enumerates the bundled
            // dictionary.
            if (this.mPersistentDataCheckListItemDict != null && this.mStreamingAssetsCheckListItemDict != null)
            {
                foreach (KeyValuePair<string, CheckListItemInfo> kvp in this.mStreamingAssetsCheckListItemDict)
                {
                    string streamingAssetsCheckListFileName = kvp.Key;

                    string curFileName = streamingAssetsCheckListFileName;

                    CheckListItemInfo streamingAssetsCheckListItemInfo = this.mStreamingAssetsCheckListItemDict[streamingAssetsCheckListFileName];

                    CheckListItemInfo persistentDataCheckListItemInfo = null;
                    if (this.mPersistentDataCheckListItemDict.ContainsKey(streamingAssetsCheckListFileName))
                    {
                        persistentDataCheckListItemInfo = this.mPersistentDataCheckListItemDict[streamingAssetsCheckListFileName];
                    }
                    else
                    {
                        // When the bundled name has no persistent record, the same base name with
                        // a .dat extension is tried: bundled "ui.unity3d" is matched against
                        // persistent "ui.dat", and curFileName follows the name looked up.
                        string streamingAssetsCheckListFileNameWithoutExt = Path.GetFileNameWithoutExtension(streamingAssetsCheckListFileName);
                        var newDat = string.Format("{0}.dat", streamingAssetsCheckListFileNameWithoutExt);
                        curFileName = newDat;
                        if (this.mPersistentDataCheckListItemDict.ContainsKey(newDat))
                        {
                            persistentDataCheckListItemInfo = this.mPersistentDataCheckListItemDict[newDat];
                        }
                    }
                    
                    //根据checklist.txt中记录的文件生成日期进行对比处理，新的文件不能被旧的文件覆盖，
                    //当发生相同的文件（checklist.txt中记录的文件名相同）更新，要先删除persistentData目录下的文件，
                    if (persistentDataCheckListItemInfo != null && streamingAssetsCheckListItemInfo.datCreatedDateTime >= persistentDataCheckListItemInfo.datCreatedDateTime)
                    {
                        // Equal dates also count as outdated, so a file that is both bundled and
                        // downloaded with the same date loses its downloaded copy; a failed delete
                        // is ignored.
                        string assetBundlePathInPersistent = GetPersistentDataFilePath(curFileName);
                        if (assetBundlePathInPersistent != null && File.Exists(assetBundlePathInPersistent))
                        {
                            try
                            {
                                File.Delete(assetBundlePathInPersistent);
                            }
                            catch (Exception)
                            {
                            }
                        }

                        // Removed from the in-memory dictionary here and from the saved list by
                        // RemovePersistentDataCheckListItem, which also rewrites or deletes
                        // checklist.txt.
                        this.mPersistentDataCheckListItemDict.Remove(curFileName);
                        this.RemovePersistentDataCheckListItem(curFileName);
                    }
                }
            }
        }

        /// <summary>
        /// 检查指定的AssetBundle是否过时
        /// </summary>
        public bool CheckAssetBundleIsOutOfDate(CheckListItemInfo serverCheckListItemInfo, out long md5HashFileSize)
        {
            // Returns true when the server item needs downloading; md5HashFileSize gets the
            // on-disk length only when the file's hash is actually computed, and is 0 on every
            // other path.
            md5HashFileSize = 0;

            string fileName = serverCheckListItemInfo.fileName;
            string md5Hash = serverCheckListItemInfo.fileMd5;

            string assetBundlePathInPersistent = GetPersistentDataFilePath(fileName);
            // A name that escapes persistentDataPath is logged and reported as not outdated.
            if (assetBundlePathInPersistent == null)
            {
                LoggerSingleton<AppLogger>.Warn(string.Format("Invalid file name: {0}", fileName));
                return false;
            }

            // Checks run cheapest first: the persistent record, then its recorded md5 against the
            // server, then file existence, and only then a full hash of the file. With no record
            // or no file, the bundled copy decides.
            if (!this.mPersistentDataCheckListItemDict.ContainsKey(fileName))
            {
                LoggerSingleton<AppLogger>.Debug("PersistentDataCheckListItemDict does not contains {0}", fileName);
                return CheckStreamingAssetBundleOutOfDate(serverCheckListItemInfo);
            }

            // Equals is an ordinal, case-sensitive comparison, so the checklists and
            // GetMD5HashFromFile must write hashes in the same letter case.
            if (!md5Hash.Equals(this.mPersistentDataCheckListItemDict[fileName].fileMd5))
            {
                LoggerSingleton<AppLogger>.Debug("The md5 of {0} is {1}, not equals the server md5: {2}", 
                    fileName, this.mPersistentDataCheckListItemDict[fileName].fileMd5, md5Hash);
                return true;
            }

            // check if .dat file exists
            if (!AssetBundleMgr.Instance.CheckAssetBundleExistsInPersistentDataPath(fileName))
            {
                LoggerSingleton<AppLogger>.Warn(string.Format("File: {0} does not exist", fileName));
                return CheckStreamingAssetBundleOutOfDate(serverCheckListItemInfo);
            }

            // check MD5
            string md5HashPersistent = Utils.Utils.GetMD5HashFromFile(assetBundlePathInPersistent);

            md5HashFileSize = new FileInfo(assetBundlePathInPersistent).Length;

            // A record can match while the file on disk has been altered or cut short; hashing the
            // bytes catches that.
            if (!md5HashPersistent.Equals(md5Hash))
            {
                return true;
            }

            return false;
        }

        private bool CheckStreamingAssetBundleOutOfDate(CheckListItemInfo serverCheckListItemInfo)
        {
            string fileName = serverCheckListItemInfo.fileName;
            string md5Hash = serverCheckListItemInfo.fileMd5;

            // Returns true (download needed) when the file is not bundled, and false when the
            // bundled md5 matches the server's.
            if (!this.mStreamingAssetsCheckListItemDict.ContainsKey(fileName))
            {
                LoggerSingleton<AppLogger>.Debug("StreamingAssetsCheckListItemDict does not contains {0}", fileName);
                // not found in streaming assets
                return true;
            }

            // 内置资源的md5与服务器的不同
            if (!md5Hash.Equals(this.mStreamingAssetsCheckListItemDict[fileName].fileMd5))
            {
                // On an md5 mismatch, the bundled copy is still kept if it was created strictly
                // later than the server's copy; an equal or earlier date means a download.
                CheckListItemInfo info = this.mStreamingAssetsCheckListItemDict[fileName];
                DateTime streamingAssetsBundleCreateDate = info.datCreatedDateTime;
                DateTime serverCheckListItemCreateDate = serverCheckListItemInfo.datCreatedDateTime;

                // 而且内置的更新，说明内置的资源被手动更新了
                if (streamingAssetsBundleCreateDate > serverCheckListItemCreateDate)
                {
                    LoggerSingleton<AppLogger>.Debug("The create date of streamAssets bundle {0} is {1} newer than server bundle's create date {2}", fileName, streamingAssetsBundleCreateDate, serverCheckListItemCreateDate);

                    return false;
                }

                return true;
            }

            return false;
        }

        public void SaveCheckListBaseInfoToPersistentDataCheckList()
        {
            // Needs both a loaded server list and an existing persistent list; after the
            // persistent list was deleted for having no items left, this returns without writing.
            if (this.mServerCheckListInfo == null || this.mServerCheckListInfo.itemList == null)
            {
                return;
            }

            if (this.mPersistentDataCheckListInfo == null)
            {
                return;
            }

            // The server's CheckListBaseInfo object is shared, not copied, so later changes made
            // through either list are seen by both.
            this.mPersistentDataCheckListInfo.baseInfo = this.mServerCheckListInfo.baseInfo;

            string jsonStr = UtilsJson.JsonEncode(this.mPersistentDataCheckListInfo.ToHashtable());

            string formatedJsonStr = new JsonFormatter(jsonStr).Format();

            try
            {
                File.WriteAllText(this.PersistentDataCheckListTextFilePath, formatedJsonStr);
            }
            catch (Exception)
            {
                GameStateMachine.AppendAction(HandleWirteFileException);
            }

            // Reloading rebuilds the persistent dictionary from disk; if the write failed, it
            // reads back the older file.
            this.LoadPersistentDataCheckList();
        }

        /// <summary>
        /// 同步更新磁盘和内存数据，通过服务器的checklist和本地的checklist对比，发现但是差异就需要将文件下载到本地，
        /// 比较简单的方式就是重新生成checklist并将它替换在本地
        /// </summary>
        public void SaveDownloadedCheckListItemToPersistentDataCheckList(string fileName)
        {
            if (this.mServerCheckListInfo == null || this.mServerCheckListInfo.itemList == null)
            {
                return;
            }

            if (this.mPersistentDataCheckListInfo == null)
            {
                this.mPersistentDataCheckListInfo = new CheckListInfo();
            }

            if (this.mPersistentDataCheckListInfo.itemList == null)
            {
                this.mPersistentDataCheckListInfo.itemList = new List<CheckListItemInfo>();
            }

            // The indexer throws KeyNotFoundException when fileName is not in the server list, so
            // this must follow LoadServerCheckList with that same list.
            CheckListItemInfo checkListItemInfo = this.mServerCheckListItemDict[fileName];

            // The server's entry object is appended as is, and the whole list is rewritten to
            // checklist.txt after each download, so completed downloads stay recorded if the
            // update stops midway.
            this.mPersistentDataCheckListInfo.itemList.Add(checkListItemInfo);

            string jsonStr = UtilsJson.JsonEncode(this.mPersistentDataCheckListInfo.ToHashtable());

            string formatedJsonStr = new JsonFormatter(jsonStr).Format();

            try
            {
                File.WriteAllText(this.PersistentDataCheckListTextFilePath, formatedJsonStr);
            }
            catch (Exception)
            {
                GameStateMachine.AppendAction(HandleWirteFileException);
            }
        }

        /// <summary>
        /// A failed delete is ignored; the record is dropped from the dictionary and from the saved
        /// list regardless.
        /// </summary>
        public void DeleteDatFileInPersistentDataPath(string fileName)
        {
            string assetBundlePathInPersistent = GetPersistentDataFilePath(fileName);
            if (assetBundlePathInPersistent != null && File.Exists(assetBundlePathInPersistent))
            {
                try
                {
                    File.Delete(assetBundlePathInPersistent);
                }
                catch (Exception)
                {

                }
            }

            this.mPersistentDataCheckListItemDict.Remove(fileName);
            this.RemovePersistentDataCheckListItem(fileName);
        }
        
        public void RemovePersistentDataCheckListItem(string datFileName)
        {
            if (this.mPersistentDataCheckListInfo == null || this.mPersistentDataCheckListInfo.itemList == null)
            {
                return;
            }

            // Only the first entry with a matching name is removed.
            for (int i = 0; i < this.mPersistentDataCheckListInfo.itemList.Count; ++i)
            {
                CheckListItemInfo item = this.mPersistentDataCheckListInfo.itemList[i];
                string fileName = item.fileName;
                if (fileName.Equals(datFileName))
                {
                    this.mPersistentDataCheckListInfo.itemList.RemoveAt(i);
                    break;
                }
            }

            // With entries left, the list is rewritten; with none, the info is set to null and
            // checklist.txt is deleted, so the next LoadPersistentDataCheckList finds no file.
            if (this.mPersistentDataCheckListInfo.itemList.Count > 0)
            {
                string jsonStr = UtilsJson.JsonEncode(this.mPersistentDataCheckListInfo.ToHashtable());

                string formatedJsonStr = new JsonFormatter(jsonStr).Format();

                try
                {
                    File.WriteAllText(this.PersistentDataCheckListTextFilePath, formatedJsonStr);
                }
                catch (Exception)
                {
                    GameStateMachine.AppendAction(HandleWirteFileException);
                }
            }
            else
            {
                this.mPersistentDataCheckListInfo = null;

                try
                {
                    File.Delete(this.PersistentDataCheckListTextFilePath);
                }
                catch (Exception)
                {
                    LoggerSingleton<AppLogger>.Error("Failed to delete checklist: {0}", this.PersistentDataCheckListTextFilePath);
                }
            }
        }

        private void HandleWirteFileException()
        {
            // The alert is shown only when UIMgr.Instance exists; otherwise the failure passes
            // without notice.
            if (UIMgr.Instance != null)
            {
                UIMessageBox.Instance.ShowOnlyOK(UIMessageBox.Title_Alert, UIMessageBox.Showtip_WriteFileFail, UIMessageBox.Btn_Sure, null);
            }
        }
    }
}
