/*
 * Tests what NetonMgr does when its link drops. Reflection reads and writes NetonMgr's private
 * retry counter and UINetworkError's static view mode. The theory seeds the counter, closes the
 * scripted gateway's client, and checks whether a reconnect starts or the network error view is
 * set. The boot test stops the server during login and checks that the dialog leads only to
 * loading the reboot scene.
 */
using System.Reflection;
using Game.Tests.StartPath;
using MELVITIA.Neton;
using Telnenex.SailCraft.Game.UI;
using UnityEngine;
using Xunit;

namespace Game.Tests.Neton
{
    /// <summary>
    /// NetonMgr.OnDisconnected: a lost link is reconnected automatically until more than 3 tries, then the
    /// network error dialog; during boot the game reboots instead.
    /// </summary>
    public class ReconnectTests
    {
        /// <summary>
        /// Lets the theory seed the retry counter before the drop and read it afterwards.
        /// </summary>
        static FieldInfo Tries
        {
            get { return typeof(NetonMgr).GetField("mAutoReconnectTimes", BindingFlags.NonPublic | BindingFlags.Instance); }
        }

        static object ErrorViewMode()
        {
            // The field is static, so GetValue is passed a null target.
            return typeof(UINetworkError).GetField("mViewMode", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        [Theory]
        [InlineData(3, true)]
        [InlineData(4, false)]
        public void ServerDisconnect_ReconnectsUntilMoreThanThreeTriesThenShowsTheNetworkError(int triesBefore, bool reconnects)
        {
            TestEngine.Init();
            TestSession.DropLastConnection();
            BootScene.UIRoot();
            new GameObject("SDKBridge").AddComponent<Telnenex.SailCraft.Bridge.SDKBridge>();
            new GameObject("GameStateMachine").AddComponent<Telnenex.SailCraft.Game.GameState.GameStateMachine>();
            // Reset so that a view mode left over from an earlier test cannot end the wait below
            // early.
            BootScene.SetStatic(typeof(UINetworkError), "mViewMode", UINetworkError.ViewMode.None);
            using (var gateway = new ScriptedGateway())
            {
                NetonMgr mgr = new GameObject("NetonMgr").AddComponent<NetonMgr>();
                bool connected = false;
                mgr.StartConnection(() => connected = true, null);
                Assert.True(TestEngine.RunUntil(() => connected, 5));
                // Seeded only after connecting. With 3 a reconnect starts and the counter becomes
                // 4; with 4 no reconnect starts, the counter stays 4 and the view becomes
                // NetworkDisconnect.
                Tries.SetValue(mgr, triesBefore);

                gateway.CloseClient();
                // The condition accepts either outcome, so both cases of the theory finish
                // waiting.
                Assert.True(TestEngine.RunUntil(() => mgr.BeReconnecting || !UINetworkError.ViewMode.None.Equals(ErrorViewMode()), 5));

                Assert.Equal(reconnects, mgr.BeReconnecting);
                Assert.Equal(reconnects ? triesBefore + 1 : triesBefore, (int)Tries.GetValue(mgr));
                Assert.Equal(reconnects ? UINetworkError.ViewMode.None : UINetworkError.ViewMode.NetworkDisconnect, ErrorViewMode());
            }
        }

        [Fact]
        public void ServerDisconnect_DuringBoot_OffersOnlyAReboot()
        {
            TestEngine.Init();
            BootScene.Reset();
            string loaded = null;
            System.Action<string> onLoad = name => loaded = name;
            // Records the name of the scene being loaded; the handler is removed in finally so
            // that later tests do not record into it.
            EngineLoop.SceneLoading += onLoad;
            try
            {
                using (TestServer server = new TestServer())
                {
                    BootScene.Build(true);
                    UIMessageBox box = UIMessageBox.Instance;
                    Assert.True(TestEngine.RunUntil(() => NetonClient.Instance.IsConnected, 20), "connected");
                    server.Host.Stop();
                    Assert.True(TestEngine.RunUntil(() => box.gameObject.activeSelf, 10), "dialog");
                    Assert.Contains("Game server disconnect in login.", box.labelContent.text);
                    Assert.False(mgrReconnecting());

                    // Tapping the box's centre and running one frame must be enough to trigger the
                    // reboot load.
                    BootScene.TapCenter(box);
                    EngineLoop.Frame();
                    Assert.Equal("reboot", loaded);
                }
            }
            finally
            {
                EngineLoop.SceneLoading -= onLoad;
            }
        }

        static bool mgrReconnecting()
        {
            return NetonMgr.Instance.BeReconnecting;
        }
    }
}
