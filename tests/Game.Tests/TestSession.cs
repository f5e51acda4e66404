using System.Collections;
using System.Reflection;
using MELVITIA.Neton;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.GameState;
using Telnenex.SailCraft.Skill;
using Telnenex.SailCraft.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Reads the static data as Boot.PrepareData does, from the shipped staticdata bundle.
    /// </summary>
    public static class TestStaticData
    {
        public static void Load()
        {
            new GameObject("AssetBundleMgr").AddComponent<AssetBundleMgr>();
            bool done = false;
            CoroutineUtil.StartMonoCoroutine(Load(() => done = true));
            Assert.True(TestEngine.RunUntil(() => done, 20), "static data loaded");
        }

        static System.Collections.IEnumerator Load(System.Action onDone)
        {
            yield return CoroutineUtil.StartMonoCoroutine(SensitiveWordMgr.Instance.LoadSensitiveWordLibrary());
            yield return CoroutineUtil.StartMonoCoroutine(DataBase.Instance.LoadAllStaticData());
            SpellSkillUpgradeConfigUtils.Instance.LoadConfig();
            SailCraftGlobalConfig.Instance.LoadConfig();
            onDone();
        }
    }

    /// <summary>
    /// Connects and logs in over Neton to a TestServer as Boot does (StartConnection, then Login), with the
    /// scene singletons that the login path reads.
    /// </summary>
    public static class TestSession
    {
        public static void Login()
        {
            TestStaticData.Load();
            DropLastConnection();
            new GameObject("GameStateMachine").AddComponent<GameStateMachine>();
            new GameObject("SDKBridge").AddComponent<SDKBridge>();
            new GameObject("NetonMgr").AddComponent<NetonMgr>();
            bool connected = false;
            bool loggedIn = false;
            NetonMgr.Instance.StartConnection(() => connected = true, null);
            Assert.True(TestEngine.RunUntil(() => connected, 30), "connected");
            NetonMgr.Instance.Login(() => loggedIn = true);
            Assert.True(TestEngine.RunUntil(() => loggedIn, 20), "logged in");
        }

        /// <summary>
        /// The last test's connection may still hold its connect result or its disconnect: they are handed out here, to
        /// no listener, so that they start no reconnect and show no dialog in this test. Its talks still waiting for an
        /// answer are dropped too: their timeouts would open the timeout dialog in this test.
        /// </summary>
        public static void DropLastConnection()
        {
            NetonClient.Instance.OnConnected = null;
            NetonClient.Instance.OnDisconnected = null;
            FieldInfo waiting = typeof(NetonClient).GetField("waitingTimeouts", BindingFlags.NonPublic | BindingFlags.Instance);
            ((IDictionary)waiting.GetValue(NetonClient.Instance)).Clear();
            NetonClient.Instance.Disconnect();
            NetonClient.Instance.Think();
        }
    }
}
