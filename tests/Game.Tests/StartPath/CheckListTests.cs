/*
 * Builds throwaway engine folders for CheckListMgr: a shipped checklist under
 * StreamingAssets/AssetBundles, an optional persistent checklist with persistent files, and the
 * manifest bundle that AssetBundleMgr needs. Checklists are JSON with base_info and file_list, and
 * each entry carries a name, md5, date, size and patch_version. Entries are compared by md5 and
 * date. The tests cover deleting stale persistent copies, deciding whether a server entry is out
 * of date, refusing names that climb out of the persistent folder, and the JSON round trip of
 * CheckListInfo.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests.StartPath
{
    /// <summary>
    /// CheckListMgr's comparisons of the server, shipped (streaming assets) and persistent checklists, and the
    /// checklist's JSON form.
    /// </summary>
    public class CheckListTests
    {
        /// <summary>
        /// Builds one file_list entry: the date is a day, expanded to midnight at offset zero, and
        /// size 4 matches the four bytes of "data" that Setup writes into every persistent file.
        /// </summary>
        static string Item(string name, string md5, string date)
        {
            return "{\"name\":\"" + name + "\",\"md5\":\"" + md5 + "\",\"date\":\"" + date + "T00:00:00+00:00\",\"size\":4,\"patch_version\":0}";
        }

        /// <summary>
        /// Wraps entries in a checklist whose base_info is the same for every list.
        /// </summary>
        static string List(params string[] items)
        {
            return "{\"base_info\":{\"base_version\":\"1.0.0\",\"latest_patch_version\":0,\"latest_modified_date\":\"2024-01-01T00:00:00+00:00\"},\"file_list\":[" + string.Join(",", items) + "]}";
        }

        static string Md5(string text)
        {
            // Lowercase hex MD5 of the UTF-8 text with BitConverter's dashes removed, the form the
            // md5 fields carry.
            return BitConverter.ToString(MD5.HashData(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
        }

        /// <summary>
        /// An engine on a temporary Assets folder whose shipped checklist is given, a persistent folder with the
        /// given checklist and files, and a fresh CheckListMgr reading them.
        /// </summary>
        static string Setup(string shipped, string persistentList, params string[] persistentFiles)
        {
            // A random temporary root per call keeps each test's folders apart.
            string root = Path.Combine(Path.GetTempPath(), "game-tests-cl-" + Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(root, "Assets", "StreamingAssets", "AssetBundles"));
            File.WriteAllText(Path.Combine(root, "Assets", "StreamingAssets", "AssetBundles", "checklist.txt"), shipped);
            // The manifest bundle, which AssetBundleMgr loads on waking.
            File.Copy(Path.Combine(TestEngine.RepositoryRoot, "Assets", "StreamingAssets", "AssetBundles", "android"), Path.Combine(root, "Assets", "StreamingAssets", "AssetBundles", "android"));
            string persistent = Path.Combine(root, "persistent");
            // Points the engine's Assets and persistent paths at the new folders; the persistent
            // checklist and files are written only after this call.
            EngineLoop.Init(Path.Combine(root, "Assets"), persistent);
            if (persistentList != null) File.WriteAllText(Path.Combine(persistent, "checklist.txt"), persistentList);
            foreach (string name in persistentFiles) File.WriteAllText(Path.Combine(persistent, name), "data");
            // Clears the private singleton field, so the next CheckListMgr.Instance does not reuse
            // a manager from an earlier test.
            BootScene.SetStatic(typeof(CheckListMgr), "mInstance", null);
            // AssetBundleMgr is created last, after the files it reads on waking are in place.
            new GameObject("AssetBundleMgr").AddComponent<AssetBundleMgr>();
            return persistent;
        }

        static CheckListItemInfo ServerItem(string name, string md5, string date)
        {
            // Server entries go through the same JSON form and CheckListItemInfo constructor as
            // the checklists.
            return new CheckListItemInfo((Hashtable)UtilsJson.JsonDecode(Item(name, md5, date)));
        }

        [Fact]
        public void ProcessOutOfDatePersistent_DeletesPersistentCopiesNotNewerThanTheShippedOnes()
        {
            // For old.assetbundle the shipped entry is dated after the persistent one, so the
            // persistent copy is removed. For new.assetbundle the persistent entry is dated after
            // the shipped one, so it stays.
            string persistent = Setup(
                List(Item("old.assetbundle", "s1", "2024-02-01"), Item("new.assetbundle", "s2", "2024-02-01")),
                List(Item("old.assetbundle", "p1", "2024-01-01"), Item("new.assetbundle", "p2", "2024-03-01")),
                "old.assetbundle", "new.assetbundle");

            CheckListMgr.Instance.ProcessOutOfDatePersistentDataAssetBundlesWithStreamingAssets();

            Assert.False(File.Exists(Path.Combine(persistent, "old.assetbundle")));
            Assert.True(File.Exists(Path.Combine(persistent, "new.assetbundle")));
            // The rewritten persistent checklist drops the removed entry and keeps the other.
            string list = File.ReadAllText(Path.Combine(persistent, "checklist.txt"));
            Assert.DoesNotContain("old.assetbundle", list);
            Assert.Contains("new.assetbundle", list);
        }

        [Theory]
        [InlineData("missing.assetbundle", "m0", "2024-02-01", true)]          // neither persistent nor shipped
        [InlineData("persist.assetbundle", "other", "2024-02-01", true)]      // persistent md5 differs from the server's
        [InlineData("persist.assetbundle", "FILE", "2024-02-01", false)]      // persistent copy matches
        public void CheckAssetBundleIsOutOfDate_ComparesThePersistentCopy(string name, string md5, string date, bool outOfDate)
        {
            // The md5 of "data", the contents of every persistent file, so the "FILE" row yields a
            // server md5 equal to the persistent copy's.
            string fileMd5 = Md5("data");
            Setup(List(Item("shipped.assetbundle", "s1", "2024-02-01")), List(Item("persist.assetbundle", fileMd5, "2024-01-01")), "persist.assetbundle");
            long hashed;
            // hashed is a required out argument that these tests do not check.
            Assert.Equal(outOfDate, CheckListMgr.Instance.CheckAssetBundleIsOutOfDate(ServerItem(name, md5 == "FILE" ? fileMd5 : md5, date), out hashed));
        }

        [Theory]
        [InlineData("s1", "2024-02-01", false)]   // shipped copy is the server's
        [InlineData("s0", "2024-01-01", false)]   // shipped copy differs but is newer: kept
        [InlineData("s9", "2024-03-01", true)]    // shipped copy differs and is older
        public void CheckAssetBundleIsOutOfDate_KeepsAShippedCopyThatIsTheServersOrNewer(string md5, string date, bool outOfDate)
        {
            // With no persistent checklist only the shipped entry s1 decides: a server entry with
            // the same md5 is current, and one with a different md5 is out of date only when it is
            // dated after the shipped entry.
            Setup(List(Item("shipped.assetbundle", "s1", "2024-02-01")), null);
            long hashed;
            Assert.Equal(outOfDate, CheckListMgr.Instance.CheckAssetBundleIsOutOfDate(ServerItem("shipped.assetbundle", md5, date), out hashed));
        }

        [Fact]
        public void PersistentFilePaths_RejectNamesThatLeaveTheFolder()
        {
            string persistent = Setup(List(Item("shipped.assetbundle", "s1", "2024-02-01")), null);
            // A file beside the persistent folder, reachable only through a name starting with
            // "../".
            string outside = Path.Combine(Path.GetDirectoryName(persistent), "victim.assetbundle");
            File.WriteAllText(outside, "keep");

            long hashed;
            // A name that leaves the folder is reported as not out of date, and the delete call
            // leaves the outside file in place.
            Assert.False(CheckListMgr.Instance.CheckAssetBundleIsOutOfDate(ServerItem("../victim.assetbundle", "x", "2024-02-01"), out hashed));
            CheckListMgr.Instance.DeleteDatFileInPersistentDataPath("../victim.assetbundle");
            Assert.True(File.Exists(outside));
        }

        [Fact]
        public void CheckListInfo_ToHashtableGivesBackWhatTheCtorRead()
        {
            Hashtable source = (Hashtable)UtilsJson.JsonDecode(List(Item("a.assetbundle", "m1", "2024-02-01"), Item("b.assetbundle", "m2", "2024-03-01")));
            // ToHashtable must give back what the constructor read; dates are compared as parsed
            // DateTime values because their string form may change.
            Hashtable back = new CheckListInfo(source).ToHashtable();

            Hashtable baseInfo = (Hashtable)back["base_info"];
            Assert.Equal("1.0.0", baseInfo["base_version"]);
            Assert.Equal(0, Convert.ToInt32(baseInfo["latest_patch_version"]));
            Assert.Equal(DateTime.Parse("2024-01-01T00:00:00+00:00"), DateTime.Parse((string)baseInfo["latest_modified_date"]));
            ArrayList files = (ArrayList)back["file_list"];
            Assert.Equal(2, files.Count);
            Hashtable second = (Hashtable)files[1];
            Assert.Equal("b.assetbundle", second["name"]);
            Assert.Equal("m2", second["md5"]);
            // Number fields go through Convert, since their boxed integer type can differ from the
            // literal's.
            Assert.Equal(4L, Convert.ToInt64(second["size"]));
            Assert.Equal(0, Convert.ToInt32(second["patch_version"]));
            Assert.Equal(DateTime.Parse("2024-03-01T00:00:00+00:00"), DateTime.Parse((string)second["date"]));
        }
    }
}
