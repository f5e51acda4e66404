/*
 * Data model of the checklist JSON: an optional base_info block holds the resource base version,
 * the latest patch number and the modification time, and a file_list holds per-file records with
 * name, md5, creation date, size and patch version. Each class builds itself from a decoded
 * Hashtable and turns back into one with the same keys, so CheckListMgr can read a checklist, edit
 * its list and write it back out.
 */
using System.Collections;
using System.Collections.Generic;
using System;

using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.AssetBundle
{
    public class CheckListBaseInfo
    {
        public DateTime latestModifiedDate;    // 最近一次修改研究
        public string baseVersion;             // 资源基准版本: 1.2.0
        public int latestPatchVersion;         // 增量补丁包最新版本: 0/1/2/...

        public CheckListBaseInfo()
        {

        }

        /// <summary>
        /// DateTime.Parse throws if the stored date is not a parseable date string, so a malformed
        /// base_info makes the CheckListInfo constructor throw.
        /// </summary>
        public CheckListBaseInfo(Hashtable baseInfoHashtable)
        {
            this.baseVersion = Utils.Utils.LoadString(baseInfoHashtable, "base_version");
            this.latestPatchVersion = Utils.Utils.LoadInt(baseInfoHashtable, "latest_patch_version");
            this.latestModifiedDate = DateTime.Parse(Utils.Utils.LoadString(baseInfoHashtable, "latest_modified_date"));
        }

        public Hashtable ToHashtable()
        {
            Hashtable hashtable = new Hashtable();

            hashtable.Add("base_version", this.baseVersion);
            hashtable.Add("latest_patch_version", this.latestPatchVersion);
            // The format keeps the offset, so DateTime.Parse in the constructor reads the value
            // back as the same instant.
            hashtable.Add("latest_modified_date", this.latestModifiedDate.ToString("yyyy-MM-ddTHH:mm:sszzz")); // like 2016-11-02T07:34:27+08:00

            return hashtable;
        }
    }

    public class CheckListInfo
    {
        public const string KEY_BASE_INFO = "base_info";
        public const string KEY_FILE_LIST = "file_list";

        public CheckListBaseInfo baseInfo;
        public List<CheckListItemInfo> itemList;
        
        public CheckListInfo()
        {

        }

        public CheckListInfo(Hashtable hashtable)
        {
            Hashtable baseInfoHashtable = Utils.Utils.LoadHashtable(hashtable, KEY_BASE_INFO);
            // Without a base_info key, baseInfo stays null and ToHashtable then leaves the key
            // out, so such a checklist round-trips without one.
            if (baseInfoHashtable != null)
            {
                this.baseInfo = new CheckListBaseInfo(baseInfoHashtable);
            }

            this.itemList = new List<CheckListItemInfo>();

            ArrayList fileListArrayList = Utils.Utils.LoadArrayList(hashtable, KEY_FILE_LIST);
            if (fileListArrayList != null && fileListArrayList.Count > 0)
            {
                for (int i = 0; i < fileListArrayList.Count; ++i)
                {
                    // Entries that are not JSON objects are skipped instead of failing the load.
                    Hashtable fileInfoHashtable = fileListArrayList[i] as Hashtable;
                    if (fileInfoHashtable != null)
                    {
                        this.itemList.Add(new CheckListItemInfo(fileInfoHashtable));
                    }
                }
            }
        }

        public Hashtable ToHashtable()
        {
            Hashtable hashtable = new Hashtable();

            if (this.baseInfo != null)
            {
                hashtable.Add(KEY_BASE_INFO, this.baseInfo.ToHashtable());
            }

            // file_list is always written, as an empty array when itemList is null or empty.
            hashtable.Add(KEY_FILE_LIST, this.CheckListItemsToArrayList());

            return hashtable;
        }

        private ArrayList CheckListItemsToArrayList()
        {
            ArrayList arrayList = new ArrayList();

            if (this.itemList != null && this.itemList.Count > 0)
            {
                for (int i = 0; i < this.itemList.Count; ++i)
                {
                    CheckListItemInfo item = this.itemList[i];
                    // Null entries are dropped from the output.
                    if (item != null)
                    {
                        arrayList.Add(item.ToHashtable());
                    }
                }
            }

            return arrayList;
        }
    }

    public class CheckListItemInfo
    {
        public const string DATE_TIME_STRING_FORMAT = "yyyy-MM-ddTHH:mm:sszzz";

        public string fileName;
        public string fileMd5;
        /// <summary>
        /// Creation time of the file as recorded in the checklist; CheckListMgr compares these
        /// across bundled, downloaded and server entries to decide which copy is newer.
        /// </summary>
        public DateTime datCreatedDateTime;
        public long size;
        /// <summary>
        /// Zero means the file lives in the base version folder; a higher number names the patch
        /// folder that AssetConfig.GetFileDownloadUrl downloads it from.
        /// </summary>
        public int patchVersion;

        public CheckListItemInfo()
        {

        }

        public CheckListItemInfo(Hashtable infoHashtable)
        {

            this.fileName = Utils.Utils.LoadString(infoHashtable, "name");
            this.fileMd5 = Utils.Utils.LoadString(infoHashtable, "md5");
            this.datCreatedDateTime = DateTime.Parse(Utils.Utils.LoadString(infoHashtable, "date"));
            this.size = Utils.Utils.LoadLong(infoHashtable, "size");
            this.patchVersion = Utils.Utils.LoadInt(infoHashtable, "patch_version");
        }

        public Hashtable ToHashtable()
        {
            Hashtable hashtable = new Hashtable();

            hashtable.Add("name", this.fileName);
            hashtable.Add("md5", this.fileMd5);
            hashtable.Add("date", this.datCreatedDateTime.ToString(DATE_TIME_STRING_FORMAT));
            hashtable.Add("size", this.size);
            hashtable.Add("patch_version", patchVersion);

            return hashtable;
        }
    }
}
