/*
 * Restarts the game in place by tearing down its long-lived objects and loading the boot scene
 * again. RebootGame can be called from anywhere: it halts Boot's coroutines, clears Neton's
 * pending talk queue and the server-push callback, exits the current game state and switches to
 * the reboot scene. When a Reboot component starts, it closes UI, destroys the main camera, tells
 * SDKBridge, then runs CleanAndThenBoot. That coroutine removes managers, pools and caches one
 * step per frame, unloads unused assets, logs the SDK out and waits for the logout before loading
 * the boot scene.
 */
using System.Collections;
using DG.Tweening;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Camera;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.GameState;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game.UI.Utils;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Notification;
using Telnenex.SailCraft.Sound;
using Telnenex.SailCraft.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using Telnenex.SailCraft.Game.SeaSurface;

namespace Telnenex.SailCraft.Game
{
    public class Reboot : MonoBehaviour
    {
        /// <summary>
        /// Both steps are guarded, so a missing UIMgr or main camera is skipped rather than
        /// throwing.
        /// </summary>
        void Start()
        {
            if (UIMgr.Instance != null)
            {
                UIMgr.Instance.PopAll();                
            }
            UnityEngine.Camera camera = UnityEngine.Camera.main;
            if (camera != null)
            {
                Destroy(camera.gameObject);
            }

            SDKBridge.Instance.OnEventRebootGame();

            StartCoroutine(CleanAndThenBoot());
        }

        /// <summary>
        /// Most teardown steps are followed by yield return null because Unity's Destroy takes
        /// effect at the end of the frame. Waiting a frame lets that object's OnDestroy run before
        /// the next step touches other managers; for example, SeaSurfaceManager resets its cached
        /// instance there. Steps whose singleton is null are skipped without spending a frame.
        /// </summary>
        IEnumerator CleanAndThenBoot()
        {

            //清除通知
            NotificationCenter.GetInstance().RemoveAllObserver();
            //关闭信息弹出框
            UIPopMessage.Close();
            UIPopMenu_Personal.Close();
            UIMessageBox.Instance.OnButtonCloseClick();
            //停止Tween动画
            DOTween.Clear(true);
            // Notification observers, pop-ups and all tweens are cleared together in one frame,
            // before any manager is destroyed.
            yield return null;

            if (PreviewShipControlMgr.Instance != null)
            {
                PreviewShipControlMgr.Instance.CloseAllPreview();
                yield return null;
            }

            //清除海面
            if (SeaSurfaceManager.Instance != null)
            {
                Destroy(SeaSurfaceManager.Instance.gameObject);
                yield return null;
            }

            //清除场景特效
            if (SceneFXMgr.Instance != null)
            {
                SceneFXMgr.Instance.Clear();
                yield return null;
            }

            //清除飘字特效池
            if (PathologicalGames.PoolManager.Pools.ContainsKey("FloatLabel"))
            {
                PathologicalGames.PoolManager.Pools.Destroy("FloatLabel");
            }
            yield return null;

            if (PathologicalGames.PoolManager.Pools.ContainsKey("BattleFX"))
            {
                PathologicalGames.PoolManager.Pools.Destroy("BattleFX");
            }
            yield return null;

            if (PathologicalGames.PoolManager.Pools.ContainsKey("UIFX"))
            {
                PathologicalGames.PoolManager.Pools.Destroy("UIFX");
            }
            yield return null;

            if (PathologicalGames.PoolManager.Pools.ContainsKey("FX"))
            {
                PathologicalGames.PoolManager.Pools.Destroy("FX");
            }
            yield return null;

            //清除战船池
            if (PathologicalGames.PoolManager.Pools.ContainsKey("Ship"))
            {
                PathologicalGames.PoolManager.Pools.Destroy("Ship");
                // Ship-related leftovers are cleared only together with the Ship pool, so nothing
                // is cleared here when that pool was never created.
                SpawnPoolUtils.ClearAllShipStuff();
            }
            yield return null;
            //清除船道具池
            if (PathologicalGames.PoolManager.Pools.ContainsKey("Chess"))
            {
                PathologicalGames.PoolManager.Pools.Destroy("Chess");
            }
            yield return null;

            //清除UI管理器
            if (UIMgr.Instance != null)
            {
                Destroy(UIMgr.Instance.gameObject);
                yield return null;
            }

            //清除网络管理器
            if (MELVITIA.Neton.NetonMgr.Instance != null)
            {
                Destroy(MELVITIA.Neton.NetonMgr.Instance.gameObject);
                yield return null;
            }

            //清除其它输入系统
            GameObject userInput = GameObject.Find("UserInput");
            if (userInput != null)
            {
                Destroy(userInput);
                yield return null;
            }

            //清除手势输入系统
            GameObject fingerGestures = GameObject.Find("FingerGestures");
            if (fingerGestures != null)
            {
                Destroy(fingerGestures);
                yield return null;
            }

            //清除音乐管理器
            if (SoundManager.Instance != null)
            {
                Destroy(SoundManager.Instance.gameObject);
                yield return null;
            }

            //清除游戏状态机管理器
            if (GameStateMachine.Instance != null)
            {
                Destroy(GameStateMachine.Instance.gameObject);
                yield return null;
            }

            //清除岛屿池
            if (IslandPool.Instance != null)
            {
                Destroy(IslandPool.Instance.gameObject);
                yield return null;
            }
            //清除3D界面
            if (VOBase.It != null)
            {
                // Only the children of VOBase.It are destroyed; the root object itself stays.
                VOBase.It.transform.DestroyChildren();
                yield return null;
            }
            //清除房间管理器
            if (RoomMgr.Instance != null)
            {
                // RoomMgr and AssetBundleMgr are cleared or unloaded before their objects are
                // destroyed, while ShareData and DataBase below are only cleared and keep their
                // objects.
                RoomMgr.Instance.Clear();
                Destroy(RoomMgr.Instance.gameObject);
                yield return null;
            }
            //清除共享数据管理器
            if (ShareData.Instance != null)
            {
                ShareData.Instance.Clear();
                yield return null;
            }
            //清除资源包索引
            if (AssetBundleMgr.Instance != null)
            {
                AssetBundleMgr.Instance.UnloadAll(false);
                Destroy(AssetBundleMgr.Instance.gameObject);
                yield return null;
            }
            //清除资源下载
            if (DialogManager.Instance != null)
            {
                Destroy(DialogManager.Instance.gameObject);
                yield return null;
            }
            //清除图集管理器
            if (MyAtlasManager.Instance != null)
            {
                Destroy(MyAtlasManager.Instance.gameObject);
                yield return null;
            }

            //清除本地数据库
            if (DataBase.Instance != null)
            {
                // DataBase, screen recording, graphics quality and localization are cleared in the
                // same frame, with no yield between them.
                DataBase.Instance.Clear();
            }

            //清除视频管理器
            if (ScreenRecordManager.Instance != null)
            {
                Destroy(ScreenRecordManager.Instance.gameObject);
                // The camera named EveryplayHudCamera is looked up by name and removed along with
                // the recorder if it exists.
                var temp = GameObject.Find("EveryplayHudCamera");
                if (temp != null)
                {
                    Destroy(temp);
                }
            }

            //清除图形管理器
            if (GraphicQualityManager.GetInstance() != null)
            {
                Destroy(GraphicQualityManager.GetInstance().gameObject);
            }

            //清除语言包
            MyLocalization.ClearAll();

            // A 0.1-second wait spans at least one frame, so the destroys issued since the last
            // yield finish before UnloadUnusedAssets runs, and assets those objects held can be
            // freed.
            yield return new WaitForSeconds(0.1f);

            //清理资源
            Resources.UnloadUnusedAssets();

            //clean step over, but need to wait for Logout..
            SDKBridge.Instance.Logout(null, null);
            // Logout is started with null callbacks, so completion is detected only by polling
            // IsSDKLogin each frame; the boot scene loads only after it reads false.
            while (SDKBridge.Instance.IsSDKLogin)
                yield return null;

            SceneManager.LoadScene(SceneInfoManager.SCENE_NAME_BOOT);
        }

        /// <summary>
        /// Static entry point for a restart. It stops Boot's coroutines before anything else, then
        /// clears Neton's pending talk queue and unregisters the server-push callback, calls Exit
        /// on the active game state, and loads the reboot scene.
        /// </summary>
        public static void RebootGame()
        {
            if (Boot.Instance != null)
            {
                Boot.Instance.StopAllCoroutines();
            }

            MELVITIA.Neton.Neton.Instance.ClearPendingTalkQueue();
            ServerPush.Instance.UnRegisterServerPushCallback();
            // Exit runs only when a state is current, so a reboot before any state is entered
            // still reaches the scene load.
            if (GameStateMachine.Instance.Current != null)
            {
                GameStateMachine.Instance.Current.Exit();
            }

            SceneManager.LoadScene(SceneInfoManager.SCENE_NAME_REBOOT);
        }
    }
}
