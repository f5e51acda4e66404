/*
 * Tests the player-profile paths: fetching another player's details by uin, the push that changes
 * the local player's level and experience, and the experience-table arithmetic in DataBase. The
 * first two log in against TestServer and wait for the server's answers. The last needs only the
 * static data, with no server.
 */
using System.Collections;
using MELVITIA.Neton;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.ViewPlayer;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
    public class ProfileTests
    {
        [Fact]
        public void RequestPlayerInfo_BuildsTheVisitedPlayerAndRegistersIt_UnknownUinFails()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                // A RoomMgr object is created because the fetched player must end up registered in
                // RoomMgr.Instance, which Assert.Same checks by identity.
                new GameObject("RoomMgr").AddComponent<RoomMgr>();
                PlayerModel visited = null;
                // Uin 40004, name Corsair and level 2 come from the server's state; the success
                // callback fires once udtl answers.
                ViewPlayerMgr.Instance.RequestPlayerInfo(40004, player => visited = player, null);
                Assert.True(TestEngine.RunUntil(() => visited != null), "udtl answered");
                Assert.Equal(40004, visited.Uin);
                Assert.Equal("Corsair", visited.Name);
                Assert.Equal(2, visited.Level);
                Assert.Same(visited, RoomMgr.Instance.GetPlayer(40004));

                bool failed = false;
                // An unknown uin must reach the failure callback; a call to the success callback
                // fails the test through Assert.Fail.
                ViewPlayerMgr.Instance.RequestPlayerInfo(99999, player => Assert.Fail("no such player"), () => failed = true);
                Assert.True(TestEngine.RunUntil(() => failed), "udtl refused");
            }
        }

        [Fact]
        public void UserInfoChangedPush_RaisesTheLevelAndReportsTheLevelBefore()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                // The push callbacks are registered before the push is sent, as the test relies on
                // them to route puic to the local player.
                ServerPush.Instance.RegisterServerPushCallback();
                PlayerModel player = ShareData.Instance.LocalPlayer;
                int levelBefore = 0, expBefore = 0;
                // The event reports the level and exp held before the change, 2 and 150, while the
                // model already holds 3 and 320.
                player.OnPlayerLevelUp += (level, exp) => { levelBefore = level; expBefore = exp; };

                JobPush.Send(server, new NetonMsgUserInfoChangedPush(), new Hashtable
                {
                    { "user_info_changed", new Hashtable { { "level", 3 }, { "exp", 320 } } },
                });
                // levelBefore starts at 0, so the first call of the event ends the wait.
                Assert.True(TestEngine.RunUntil(() => levelBefore != 0), "puic handled");
                Assert.Equal(2, levelBefore);
                Assert.Equal(150, expBefore);
                Assert.Equal(3, player.Level);
                Assert.Equal(320, player.Exp);
                // A partial change keeps what it doesn't carry.
                Assert.Equal(5000, player.Gold);
            }
        }

        [Fact]
        public void GetExpDelta_IsTheDifferenceOfLevelSums_GetHighestLevelIsTheTopOfLevelExp()
        {
            TestEngine.Init();
            TestStaticData.Load();
            // Level_Exp sums: 1 → 0, 2 → 100, 3 → 300.
            Assert.Equal(3, DataBase.Instance.GetHighestLevel());
            // GetExpDelta(a, b) is the sum for b minus the sum for a: 2→3 gives 300 − 100 = 200,
            // 1→3 gives 300 − 0 = 300.
            Assert.Equal(100, DataBase.Instance.GetExpDelta(1, 2));
            Assert.Equal(200, DataBase.Instance.GetExpDelta(2, 3));
            Assert.Equal(300, DataBase.Instance.GetExpDelta(1, 3));
            // Past the top level the missing level counts as 0 (the HUD checks GetHighestLevel first).
            Assert.Equal(-300, DataBase.Instance.GetExpDelta(3, 4));
        }
    }
}
