/*
 * Checks the two ways out of the settlement screen's review prompt. The not-tips button sends
 * btmp, and once the server answers, the player counts as having reviewed and the server's stored
 * bit map holds user_eappraise as 1. The say-later button needs no server and stores a TipTime one
 * day ahead in PlayerPrefs. Both leave the comment popup inactive.
 */
using System.Collections;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.UI;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The settlement screen's app-review prompt: btmp and the TipTime postponement.
    /// </summary>
    public class BattleSettlementTests
    {
        /// <summary>
        /// Wires only the two popup objects the handlers act on; nothing else of the prefab is
        /// built.
        /// </summary>
        static UIBattleSettlementCtrl Settlement()
        {
            UIBattleSettlementCtrl settlement = new GameObject("UIBattleSettlement").AddComponent<UIBattleSettlementCtrl>();
            settlement.gameObjectPopLikeOurGame = new GameObject("PopLikeOurGame");
            settlement.gameObjectPopCommentGame = new GameObject("PopCommentGame");
            return settlement;
        }

        [Fact]
        public void NotTipsButton_SendsBtmpAndMarksTheReviewDone()
        {
            TestEngine.Init();
            using (TestServer server = new TestServer())
            {
                TestSession.Login();
                PlayerModel player = ShareData.Instance.LocalPlayer;
                Assert.False(player.HasDoneAppReviewAction);
                UIBattleSettlementCtrl settlement = Settlement();

                settlement.OnButtonNotTipsClick();
                // The flag is expected to change only after the btmp reply is handled, so the
                // engine is stepped until it does.
                Assert.True(TestEngine.RunUntil(() => player.HasDoneAppReviewAction), "btmp answered");

                Assert.False(settlement.gameObjectPopCommentGame.activeSelf);
                Hashtable stored = (Hashtable)server.Host.State.Root["userbittermap"];
                Assert.Equal(1, System.Convert.ToInt32(stored["user_eappraise"]));
            }
        }

        [Fact]
        public void SayLaterButton_PostponesThePromptByADay()
        {
            TestEngine.Init();
            UIBattleSettlementCtrl settlement = Settlement();
            long now = TimeUtils.GetTimeStamp();

            settlement.OnButtonSayLaterClick();

            Assert.False(settlement.gameObjectPopCommentGame.activeSelf);
            // The timestamp is read before the click, so a second boundary crossed in between puts
            // the stored value one past now plus 86400; the range allows for that.
            Assert.InRange(long.Parse(PlayerPrefs.GetString("TipTime", "0")), now + 86400, now + 86401);
        }
    }
}
