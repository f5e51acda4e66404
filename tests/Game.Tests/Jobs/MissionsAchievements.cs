/*
 * Checks missions and achievements. The request and claim flows for both run against a local test
 * server. MissionData's private loaders are called by reflection with hand-built server tables.
 * The last test covers how achievements sort and how an achievement's status is counted.
 * MissionData and AchievementData are singletons, so each test calls TestEngine.Init before use.
 * The reflection test also sets the private id of the mission whose prize is being claimed, as a
 * pending claim would.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Telnenex.SailCraft.Game.Achieve;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Mission;
using Xunit;

namespace Game.Tests.Jobs
{
    public class MissionsAchievementsTests
    {
        /// <summary>
        /// Runs one of MissionData's private steps (LoadData / LoadMissionDataChanged) on a table as the server sends it.
        /// </summary>
        static void CallMissionData(string method, Hashtable data)
        {
            // Looks up a private instance method by name and calls it on the singleton with the
            // table as its one argument; if the name is not found, GetMethod gives null and the
            // call throws.
            typeof(MissionData).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(MissionData.Instance, new object[] { data });
        }

        /// <summary>
        /// Builds a mission row in the server's shape, always with a 100-gold award; a countdown of
        /// 0 means the mission is not waiting for a refresh.
        /// </summary>
        static Hashtable Mission(int id, int target, int progress, int countdown)
        {
            return new Hashtable
            {
                { "dt_id", id }, { "dt_target", target }, { "dt_currentpg", progress }, { "dt_countdown", countdown },
                { "dt_award", new Hashtable { { "dt_awardtype", "gold" }, { "award", 100 } } },
            };
        }

        /// <summary>
        /// statusAndGet is read in (status, get) pairs, one per section, numbered from 1. For
        /// example, (1, 1, 0, 0) gives section 1 status 1, get 1 and section 2 status 0, get 0, and
        /// a trailing odd value is ignored by the i + 1 &lt; Length test.
        /// </summary>
        static AchievementItem Achievement(int id, int amount, params int[] statusAndGet)
        {
            var sections = new ArrayList();
            for (int i = 0; i + 1 < statusAndGet.Length; i += 2)
            {
                sections.Add(new Hashtable { { "id", i / 2 + 1 }, { "status", statusAndGet[i] }, { "get", statusAndGet[i + 1] } });
            }
            var item = new AchievementItem();
            item.Load(new Hashtable { { "id", id }, { "amount", amount }, { "subachievementlist", sections } });
            return item;
        }

        [Fact]
        public void RequestMissionData_FillsTheList_RequestMissionPrizePaysTheAward()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                bool listed = false;
                MissionData.Instance.RequestMissionData(() => listed = true);
                Assert.True(TestEngine.RunUntil(() => listed), "dtls answered");

                List<MissionItem> missions = MissionData.Instance.GetMissionList();
                // The default state has missions 1 and 2, and only the first is complete.
                Assert.Equal(new[] { 1, 2 }, missions.Select(m => m.id).ToArray());
                Assert.True(missions[0].Completed);
                Assert.False(missions[1].Completed);
                Assert.Equal(MissionAwardType.Gold, missions[0].Award.AwardType);
                Assert.Equal(100, missions[0].Award.Count);
                Assert.True(MissionData.Instance.AnyMissionCompleted());

                bool claimed = false;
                MissionData.Instance.RequestMissionPrize(missions[0], () => claimed = true, null);
                Assert.True(TestEngine.RunUntil(() => claimed), "dthb answered");
                // The 100-gold award brings gold to 5100 on both the server and the client.
                Assert.Equal(5100, server.Host.State.Get("gold"));
                Assert.Equal(5100, ShareData.Instance.LocalPlayer.Gold);
                // A gold award leaves no chest result.
                Assert.Null(MissionData.Instance.ChestResult);
                int[] ids = MissionData.Instance.GetMissionList().Select(m => m.id).ToArray();
                // The refreshed list holds no duplicate ids after the claimed slot is replaced.
                Assert.Equal(ids.Distinct().Count(), ids.Length);
                // The claimed slot waits for its refresh instead of offering the claim again.
                Assert.True(MissionData.Instance.GetMissionItem(1).countdown > 0);
                Assert.False(MissionData.Instance.AnyMissionCompleted());
            }
        }

        [Fact]
        public void LoadMissionDataChanged_FirstEntryReloadsTheClaimedMission_RestAppended_FirstNewToCompleteSkipsCountdown()
        {
            TestEngine.Init();
            // Loads mission 1 complete at 1/1 and mission 2 at 1/3, then marks mission 1 as the
            // one whose prize is being claimed.
            CallMissionData("LoadData", new Hashtable { { "missionlist", new ArrayList { Mission(1, 1, 1, 0), Mission(2, 3, 1, 0) } } });
            typeof(MissionData).GetField("mCurrentRequestPrizeItemId", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(MissionData.Instance, 1);

            // A partial table: the claimed mission keeps its id and target, restarts with a countdown.
            var changed = new ArrayList { new Hashtable { { "dt_currentpg", 0 }, { "dt_countdown", 3600 } }, Mission(3, 2, 2, 0) };
            // The first entry has no dt_id, so it is merged into the claimed mission 1, and
            // mission 3 is appended.
            CallMissionData("LoadMissionDataChanged", new Hashtable { { "missionlist", changed } });

            List<MissionItem> missions = MissionData.Instance.GetMissionList();
            Assert.Equal(new[] { 1, 2, 3 }, missions.Select(m => m.id).ToArray());
            Assert.Equal(1, missions[0].target);
            Assert.Equal(0, missions[0].currentpg);
            Assert.False(missions[0].Completed);
            // Mission 3 arrived at 2/2, so some mission is complete even though mission 1 was
            // reset to 0.
            Assert.True(MissionData.Instance.AnyMissionCompleted());
            // Mission 1 is still counting down, so the first new one to complete is mission 2.
            Assert.Same(missions[1], MissionData.Instance.GetFirstNewMissionToComplete());

            // Without a list nothing changes; with the claimed id gone, the first entry is appended too.
            CallMissionData("LoadMissionDataChanged", new Hashtable());
            // missions is the list fetched earlier, so its count reflects the live list, and the
            // later append shows up in it too.
            Assert.Equal(3, missions.Count);
            // Id 9 matches no mission, so the first entry, mission 4, is appended instead of being
            // merged.
            typeof(MissionData).GetField("mCurrentRequestPrizeItemId", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(MissionData.Instance, 9);
            CallMissionData("LoadMissionDataChanged", new Hashtable { { "missionlist", new ArrayList { Mission(4, 1, 0, 0) } } });
            Assert.Equal(new[] { 1, 2, 3, 4 }, missions.Select(m => m.id).ToArray());
        }

        [Fact]
        public void RequestAchievementAward_MarksTheSectionClaimedAndPaysTheTablesGem()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                bool listed = false;
                AchievementData.Instance.RequestAchievementData(() => listed = true);
                // The default state holds two achievements, and the first has a section whose
                // award can be taken.
                Assert.True(TestEngine.RunUntil(() => listed), "lach answered");
                AchievementItem first = AchievementData.Instance.GetAchievementItem(1);
                Assert.Equal(2, AchievementData.Instance.AchievementList.Count);
                Assert.True(first.CurrentSubAchievement.WaitForReceivedAward);
                Assert.True(AchievementData.Instance.AnyArchieveWaitForReceiveAward());

                SubAchievement awarded = null;
                AchievementData.Instance.RequestAchievementAward(first, (item, section) => awarded = section);
                // The callback receives the achievement and the claimed section; the wait ends
                // once the section is stored.
                Assert.True(TestEngine.RunUntil(() => awarded != null), "achb answered");
                Assert.Equal(1, awarded.sectionId);
                Assert.True(awarded.AwardReceived);
                // Section 1 of achievement 1 gives 5 gems in the Achievement table.
                Assert.Equal(305, ShareData.Instance.LocalPlayer.Gem);
                Assert.False(AchievementData.Instance.AnyArchieveWaitForReceiveAward());
                // After section 1 is claimed, the current index moves on to the next section.
                Assert.Equal(1, first.CurrentIndex);
            }
        }

        [Fact]
        public void AchievementCompareTo_UnclaimedThenFinishedThenHigherSectionThenProgress_ItemStatusCountsFirstThree()
        {
            TestEngine.Init();
            // Section targets come from static data: 1 for achievement 1's first section and 3 for
            // achievement 2's, as the progress notes below use.
            TestStaticData.Load();
            AchievementItem open = Achievement(1, 0, 0, 0, 0, 0);          // section 1 open, progress 0/1
            AchievementItem waiting = Achievement(1, 10, 1, 1, 1, 0);      // section 2 reached, not taken
            AchievementItem finished = Achievement(2, 3, 1, 1);            // every section taken
            AchievementItem secondSection = Achievement(1, 2, 1, 1, 0, 0); // section 2 open
            AchievementItem halfway = Achievement(2, 2, 0, 0);             // section 1 open, progress 2/3

            var list = new List<AchievementItem> { open, finished, secondSection, halfway, waiting };
            list.Sort();
            // Trace: waiting has an untaken award and sorts first, then finished, then
            // secondSection on its higher section, then halfway at 2/3 before open at 0/1.
            Assert.Equal(new[] { waiting, finished, secondSection, halfway, open }, list.ToArray());

            AchievementData data = AchievementData.Instance;
            Assert.Equal(0, data.GetAchieveItemStatus(finished));
            // Sections taken, open, then reached but not taken give a status of 2, while an
            // achievement with every section taken gives 0.
            Assert.Equal(2, data.GetAchieveItemStatus(Achievement(1, 0, 1, 1, 0, 0, 1, 0)));
        }
    }
}
