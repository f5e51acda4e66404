using System.Collections;
using MELVITIA.Neton;
using Telnenex.SailCraft.Game.Camera;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.UI;
using UnityEngine;
using Xunit;
using Dots = Telnenex.SailCraft.Game.MessageDot.MessageDot;
using static Game.Tests.TestData;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The home port's resources and red dots, from the login answer and the puic / pdot pushes; the town camera's drag.
    /// </summary>
    public class HomePortTests
    {
        [Fact]
        public void LoginAndPushes_FillResourcesAndRedDots()
        {
            TestEngine.Init();
            using (TestServer server = new TestServer())
            {
                TestSession.Login();
                var player = ShareData.Instance.LocalPlayer;
                Assert.Equal(5000, player.Gold);
                Assert.Equal(300, player.Gem);
                // The stand-in's state holds one reward mail to claim and one friend application.
                Assert.Equal(1, player.MyMessageDot.GetDotStatus("mail"));
                Assert.Equal(1, player.MyMessageDot.GetDotStatus("friend.apply"));
                Assert.Equal(0, player.MyMessageDot.GetDotStatus("task"));

                // puic: only the keys sent change.
                ServerPush.Instance.OnUserInfoChangedPushMsgReceived(new NetonMsgUserInfoChangedPush(
                    Table("ret", 0, "data", Table("user_info_changed", Table("gold", 4200)))));
                Assert.Equal(4200, player.Gold);
                Assert.Equal(300, player.Gem);
                Assert.Equal("Captain", player.Name);

                // pdot: the mail dot goes out, the friend dot (absent) stays lit.
                UIUtils.ConvertMessageDotPush(new NetonMsgMessageDotPush(
                    Table("ret", 0, "data", Table("message_dot", Table("mail", Table("inbox", 0))))));
                Assert.Equal(0, player.MyMessageDot.GetDotStatus("mail"));
                Assert.Equal(1, player.MyMessageDot.GetDotStatus("friend.apply"));
            }
        }

        [Fact]
        public void LoadMessageDot_ChangesOnlyPresentKeysAndOnlyValueOneLights()
        {
            TestEngine.Init();
            Dots dots = new Dots();
            dots.LoadMessageDot(Table("amdot", 1, "dtdot", 1, "frienddot", 1, "mail", Table("inbox", 3)));
            Assert.Equal(1, dots.GetDotStatus("task.achievement"));
            Assert.Equal(1, dots.GetDotStatus("task.mission"));
            Assert.Equal(1, dots.GetDotStatus("friend.apply"));
            // A mail count of one or more lights the inbox.
            Assert.Equal(1, dots.GetDotStatus("mail.inbox"));

            // 2 is not 1: the achievement dot goes out; the absent keys keep their state.
            dots.LoadMessageDot(Table("amdot", 2));
            Assert.Equal(0, dots.GetDotStatus("task.achievement"));
            Assert.Equal(1, dots.GetDotStatus("task.mission"));
            Assert.Equal(1, dots.GetDotStatus("friend.apply"));
            Assert.Equal(1, dots.GetDotStatus("mail.inbox"));
        }

        [Fact]
        public void DotStatus_ParentIsLitWhileAnyChildIs()
        {
            TestEngine.Init();
            Dots dots = new Dots();
            dots.EnableDotStatus("task.achievement");
            dots.EnableDotStatus("task.mission");
            dots.DisableDotStatus("task.achievement");
            Assert.Equal(1, dots.GetDotStatus("task"));
            Assert.Equal(0, dots.GetDotStatus("task.achievement"));

            dots.DisableDotStatus("task.mission");
            Assert.Equal(0, dots.GetDotStatus("task"));

            // A bare parent lights the children it knows, and stays dark with none.
            dots.EnableDotStatus("task");
            Assert.Equal(1, dots.GetDotStatus("task.achievement"));
            Assert.Equal(1, dots.GetDotStatus("task.mission"));
            dots.EnableDotStatus("guild");
            Assert.Equal(0, dots.GetDotStatus("guild"));
        }

        [Fact]
        public void DragFromShipToShip_MovesTheTownCameraByTheirDistanceOnTheSea()
        {
            TestEngine.Init();
            // The town as HomeTown.Start takes it: the main camera given prefab_zion's preset, the ships at its dummies.
            GameObject main = new GameObject("Main Camera");
            main.tag = "MainCamera";
            main.AddComponent<Camera>();
            main.AddComponent<MainCamera>();
            Transform town = AssetBundle.LoadFromFile(Application.streamingAssetsPath + "/AssetBundles/zion.assetbundle").LoadAsset<GameObject>("prefab_zion").transform;
            UIUtils.CopyPresetCameraParams(Camera.main, town.Find("main_ship_position/Camera").GetComponent<Camera>());
            Vector3 from = town.Find("main_ship_position/dummy_merchantship").position;
            Vector3 to = town.Find("main_ship_position/dummy_energyship").position;
            Vector3 lookAt = Telnenex.SailCraft.Utils.Utils.GetMainCameraLookAtPointOnSeaSurface();

            // The sea point under the finger stays under it: the camera's look-at moves back by the ships' distance.
            Commander.Instance.DragToStartMoveCamera(Camera.main.WorldToScreenPoint(from));
            Commander.Instance.DraggingToMoveCamera(Camera.main.WorldToScreenPoint(to));
            Vector3 moved = Telnenex.SailCraft.Utils.Utils.GetMainCameraLookAtPointOnSeaSurface() - lookAt;
            Assert.True(moved.magnitude > 1f && Vector3.Distance(from - to, moved) < 0.01f);
        }
    }
}
