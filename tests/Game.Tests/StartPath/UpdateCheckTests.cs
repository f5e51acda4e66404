/*
 * Exercises the boot update check end to end. Each test builds a temporary folder holding a
 * checklist that lists one unshipped bundle with the MD5 and size of Content, serves it through
 * TestServer, builds the boot scene, and pumps the engine until a result shows. With matching
 * bytes the bundle must land in persistent storage and the checklist be saved there. With altered
 * bytes the download must fail its MD5 check three times, raise the failure dialog and leave the
 * bundle out of the saved checklist.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Telnenex.SailCraft.Game;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests.StartPath
{
    /// <summary>
    /// Boot.CheckUpdate and HandleDownloadAssetBundle against the update host, serving a folder the test fills.
    /// </summary>
    public class UpdateCheckTests
    {
        const string Bundle = "extra.assetbundle";
        const string Content = "#asset Extra\nnew content\n";

        static string Md5(byte[] bytes)
        {
            // MD5.HashData gives 16 bytes, and BitConverter prints them as dash-separated hex
            // pairs, so removing the dashes and lowering the case yields the 32-character
            // lowercase form written into the checklist.
            return BitConverter.ToString(MD5.HashData(bytes)).Replace("-", "").ToLowerInvariant();
        }

        /// <summary>
        /// A served folder with a checklist naming one bundle (not shipped, so out of date) with the MD5 and
        /// size of Content, and the given bytes as the served file.
        /// </summary>
        static string ServedFolder(byte[] served)
        {
            string folder = Path.Combine(Path.GetTempPath(), "game-tests-served-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            byte[] content = Encoding.UTF8.GetBytes(Content);
            // The listed size is content.Length, the UTF-8 byte count of Content, not the length
            // of the served bytes.
            File.WriteAllText(Path.Combine(folder, "checklist.txt"),
                "{\"base_info\":{\"base_version\":\"1.0.0\",\"latest_patch_version\":3,\"latest_modified_date\":\"2024-02-01T00:00:00+00:00\"}," +
                "\"file_list\":[{\"name\":\"" + Bundle + "\",\"md5\":\"" + Md5(content) + "\",\"date\":\"2024-02-01T00:00:00+00:00\",\"size\":" + content.Length + ",\"patch_version\":0}]}");
            File.WriteAllBytes(Path.Combine(folder, Bundle), served);
            // The staticdata bundle is copied from StreamingAssets so the served folder offers it
            // alongside the test bundle.
            File.Copy(Path.Combine(TestEngine.RepositoryRoot, "Assets", "StreamingAssets", "AssetBundles", "staticdata.assetbundle"), Path.Combine(folder, "staticdata.assetbundle"));
            return folder;
        }

        [Fact]
        public void CheckUpdate_DownloadsAnOutOfDateBundleAndRecordsItInThePersistentChecklist()
        {
            string persistent = TestEngine.Init();
            BootScene.Reset();
            string folder = ServedFolder(Encoding.UTF8.GetBytes(Content));
            using (new TestServer(s => s.AssetsFolder = folder))
            {
                BootScene.Build(false);
                string checklist = Path.Combine(persistent, "checklist.txt");
                // The checklist is only checked for completion once it contains
                // latest_patch_version, so waiting for that text means the update run has
                // finished.
                Assert.True(TestEngine.RunUntil(() => File.Exists(checklist) && File.ReadAllText(checklist).Contains("latest_patch_version"), 20), "checklist saved");

                Assert.Equal(Content, File.ReadAllText(Path.Combine(persistent, Bundle)));
                var saved = (System.Collections.Hashtable)UtilsJson.JsonDecode(File.ReadAllText(checklist));
                var item = (System.Collections.Hashtable)((System.Collections.ArrayList)saved["file_list"])[0];
                Assert.Equal(Bundle, item["name"]);
                Assert.Equal(Md5(Encoding.UTF8.GetBytes(Content)), item["md5"]);
                // The saved checklist takes over the served patch version, 3.
                Assert.Equal(3, Convert.ToInt32(((System.Collections.Hashtable)saved["base_info"])["latest_patch_version"]));
            }
        }

        [Fact]
        public void HandleDownloadAssetBundle_RejectsAWrongMd5AfterThreeTries()
        {
            string persistent = TestEngine.Init();
            BootScene.Reset();
            // Replacing "new" with "bad" keeps the byte length, so the listed size still matches
            // and only the MD5 check can reject the file.
            string tampered = Content.Replace("new", "bad");
            string folder = ServedFolder(Encoding.UTF8.GetBytes(tampered));
            using (new TestServer(s => s.AssetsFolder = folder))
            {
                BootScene.Build(false);
                UIMessageBox box = UIMessageBox.Instance;
                Assert.True(TestEngine.RunUntil(() => box.gameObject.activeSelf, 20), "failure dialog");

                // Exactly three MD5 log lines show the download was retried three times before the
                // dialog appeared.
                Assert.Equal(3, BootScene.Logs.FindAll(l => l.Contains("The md5 of downloaded file " + Bundle)).Count);
                string checklist = Path.Combine(persistent, "checklist.txt");
                Assert.False(File.Exists(checklist) && File.ReadAllText(checklist).Contains(Bundle));
            }
        }
    }
}
