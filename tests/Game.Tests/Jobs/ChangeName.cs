/*
 * Exercises the rename dialog against the test server and the sensitive-word filter behind it. A
 * valid name is trimmed and sent as a uifa rename; the server charges the price and sends
 * user_info_changed, which updates the local player's name, gems and next price. Names that are
 * unchanged, sensitive, hold an emoji or break the length limits are refused in the dialog, so
 * nothing reaches the server. The last test reaches into the filter's private library to add a
 * word, then checks matching and masking.
 */
using System.Collections;
using System.Reflection;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
    public class ChangeNameTests
    {
        /// <summary>
        /// The rename dialog as its prefab would give it: an input field, the gem/notice parts and the continue button.
        /// </summary>
        static UIChangePlayerName OpenDialog()
        {
            var go = new GameObject("UIChangePlayerName");
            // As in Unity, a component added to an inactive object does not run Awake or OnEnable
            // until the object is activated, so the dialog starts up with its fields already set.
            go.SetActive(false);
            UIChangePlayerName dialog = go.AddComponent<UIChangePlayerName>();
            dialog.inputName = go.AddComponent<UIInput>();
            dialog.transformNotice = new GameObject("notice").transform;
            dialog.transformGem = new GameObject("gem").transform;
            dialog.labelGem = new GameObject("labelGem").AddComponent<UILabel>();
            dialog.transformButtonContinue = new GameObject("continue").transform;
            go.SetActive(true);
            return dialog;
        }

        [Fact]
        public void OnButtonContinueClick_SendsRename_ServerChargesThePrice_NameAndNextPriceApplied()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                server.Host.State.Info["change_name_price"] = 50;
                UIChangePlayerName dialog = OpenDialog();
                // The spaces around the name must be trimmed, since the server has to end up with
                // plain Seawolf.
                dialog.inputName.value = "  Seawolf ";
                dialog.OnButtonContinueClick();

                Assert.True(TestEngine.RunUntil(() => (string)server.Host.State.Info["user_name"] == "Seawolf"), "uifa rename answered");
                Assert.True(TestEngine.RunUntil(() => ShareData.Instance.LocalPlayer.Name == "Seawolf"), "user_info_changed applied");
                // The gems drop from the 300 the player starts with to 250, which is the 50 set as
                // the price on the server above.
                Assert.Equal(250, ShareData.Instance.LocalPlayer.Gem);
                Assert.Equal(50, ShareData.Instance.LocalPlayer.ChangeNamePrice);
            }
        }

        [Fact]
        public void OnButtonContinueClick_SameOrSensitiveOrEmojiOrTooLongNameSendsNothing()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                UIChangePlayerName dialog = OpenDialog();
                // Captain is the current name, so it counts as no change. The others are refused
                // for content or length, which includes a one-letter name, a 17-letter name and a
                // nine-character name.
                foreach (string name in new[] { "Captain", "MyBadWord", "Sea\U0001F600", "A", "Abcdefghijklmnopq", "船长船长船长船长船" })
                {
                    dialog.inputName.value = name;
                    // Each refusal shows a hint through UIBlackBoard, which has no scene object here: the refusal branch is
                    // the one that reaches showPromptText.
                    System.Exception e = Record.Exception(() => dialog.OnButtonContinueClick());
                    Assert.True(e == null || e.StackTrace.Contains("showPromptText"), name + ": " + e);
                }
                // Steps the engine with a limit of 1 and a condition that never holds, so that any
                // request sent by mistake would be handled before the server state is checked.
                TestEngine.RunUntil(() => false, 1);
                Assert.Equal("Captain", server.Host.State.Info["user_name"]);
                Assert.Equal(300, server.Host.State.Get("gem"));
            }
        }

        [Fact]
        public void SensitiveWordMatchAnywhereIgnoringCase_ReplaceMasksTheLongestWordKeepingTheRest()
        {
            TestEngine.Init();
            TestStaticData.Load();
            // The shipped lists hold "badword" and "forbiddenword"; "bad" is added so that "badword" splits its node.
            var libraries = (IDictionary)typeof(SensitiveWordMgr).GetField("mSensitiveWordLibarayDic", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(SensitiveWordMgr.Instance);
            SensitiveWordFilter precision = (SensitiveWordFilter)libraries[SensitiveWordMgr.SensitiveWordLibraryType.Precision];
            // AddWord is private, so it is found by name with a single string parameter and
            // invoked on the Precision library only.
            typeof(SensitiveWordFilter).GetMethod("AddWord", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(string) }, null).Invoke(precision, new object[] { "Bad" });

            SensitiveWordMgr words = SensitiveWordMgr.Instance;
            Assert.True(words.Match("TheBADWORDfleet"));
            // badge matches only because of the added Bad, while the space in forbidden word
            // breaks the stored word, so that text does not match.
            Assert.True(words.Match("badge"));
            Assert.False(words.Match("forbidden word"));
            Assert.False(words.Match(""));
            // BadWord is masked with 7 stars, its full length, rather than 3 for the shorter Bad;
            // the trailing ba only starts a word and is kept.
            Assert.Equal("The*******Fleet ba", words.Replace("TheBadWordFleet ba", '*'));
            // In Badly only Bad matches, giving 3 stars, and ForbiddenWord gives 13.
            Assert.Equal("***ly *************!", words.Replace("Badly ForbiddenWord!", '*'));
            // The General library was not given Bad, so the same text does not match there.
            Assert.False(words.Match("bad", SensitiveWordMgr.SensitiveWordLibraryType.General));
        }
    }
}
