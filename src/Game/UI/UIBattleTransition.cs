/*
 * Runs the full-screen loading overlay shown while entering a battle or guide and while returning
 * to the lobby. EnterBattle and BackToHometown both dismiss popups, show the overlay at full alpha
 * and start a coroutine. The coroutine reports progress to the slider, then pushes a new game
 * state. The overlay subscribes to that state's sub-state switch, and the first switch
 * unsubscribes it and fades the overlay out and hides it. While it is visible, Update rotates
 * level-based tips every 8 seconds.
 */
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.GameState;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.SeaSurface;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Sound;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIBattleTransition : MonoBehaviour 
    {


        //单例
        public static UIBattleTransition mInstance;
        public static UIBattleTransition Instance
        {
            get
            {
                // Created lazily from a prefab under the UI root and left inactive; it only
                // appears once EnterBattle or BackToHometown activates it.
                if (mInstance == null) 
                {
                    GameObject prefab =  Resources.Load<GameObject>("UIPrefabs/menu/UIBattleTransition");
                    GameObject obj = NGUITools.AddChild(UIMgr.Instance.root.gameObject,prefab);

                    mInstance = obj.GetComponent<UIBattleTransition>();
                    obj.SetActive(false);
                }

                return mInstance;
            }
        }
        //是否激活装态
        public static bool IsActive
        {
            get
            {
                // Unlike Instance, this never creates the overlay, so it is false before the first
                // use.
                return mInstance != null && mInstance.gameObject.activeInHierarchy;
            }
        }

        #region InspectorProperty
        public UILabel labelTitle;
        // 各种加载进度
        public UISlider sliderProgress;
        public UILabel labelProgress;

        public UILabel labelTips;

        #endregion

        /// <summary>
        /// Seconds the panel alpha takes to go from 1 to 0 in FadeOut.
        /// </summary>
        public const float FADE_OUT_DURATION = 0.4f;

        #region BasicMonoBehaviour
        void Awake()
        {
            mPanel = GetComponent<UIPanel>();
        }
	
        // Update is called once per frame
        void Update () 
        {
            
            mRefreshTipsDuration += Time.deltaTime;
            if(mRefreshTipsDuration > 8.0f)
            {
                // Subtracting keeps the overshoot instead of discarding it; a frame that brings
                // the total to 8.03 leaves 0.03 toward the next tip.
                mRefreshTipsDuration -= 8.0f;
                ShowTips();
            }

        }
        #endregion
        #region 内部成员

        /// <summary>
        /// Index of the tip last shown, restored from SettingsData on enable so the rotation
        /// continues across loading screens.
        /// </summary>
        private int mTipIndex;

        private string[] mTipsArrayForPlayerLevel;

        private float mRefreshTipsDuration;
        /// <summary>
        /// Its alpha is what FadeOut animates and what EnterBattle and BackToHometown reset to 1.
        /// </summary>
        private UIPanel mPanel;

        private void ShowTips()
        {
            // Incremented before indexing, so the first tip on enable is the one after the stored
            // index; with 3 tips, index 2 becomes 3 and wraps to 0.
            ++mTipIndex;
            if (mTipsArrayForPlayerLevel.Length > 0)
            {
                mTipIndex = mTipIndex % mTipsArrayForPlayerLevel.Length;
                labelTips.text = mTipsArrayForPlayerLevel[mTipIndex];
                SettingsData.Instance.LastTipIndex = mTipIndex;

            }
            else
            {
                // With no tips the index is left unwrapped and only the label is cleared.
                labelTips.text = string.Empty;
            }
        }
        #endregion



        #region 两种不同的加载策略
        public enum PreloadGameState
        {
            Battle,
            Guide
        }


        /// <summary>
        /// Set by EnterBattle and read by OnPreloadFinished to choose between BattleState and
        /// GuideState.
        /// </summary>
        private PreloadGameState mPreloadGameState;
        public void EnterBattle(PreloadGameState preloadGameState)
        {
            labelTitle.text = MyLocalization.GetString("text_battle_initializing", true);

            mPreloadGameState = preloadGameState;
            UINetworkError.ForceDismiss();
            UIMessageBox.ForceDismiss();
            UIGemExchangeToResource.ForceDismiss();
            
            sliderProgress.value = 0;
            mPanel.alpha = 1.0f;
            // Activating here runs OnEnable, which raises the layer and loads the tips, and it
            // must come before StartCoroutine because Unity cannot start coroutines on an inactive
            // object.
            gameObject.SetActive(true);
            UIMgr.Instance.PopAll();

            SoundManager.Instance.StopBGM(1.0f);
            // surface中可能含有loop的声效(例如birthplace)
            SoundManager.Instance.StopSoundEffect("bgm_wave_loop");
            SoundManager.Instance.PlaySoundEffect("sfx_load_battle_once");
            
            StartCoroutine(PreloadAllAssetsInBattle(OnPreloadForBattleProgress,
                                                                          OnPreloadFinished));
        }

        public void BackToHometown(LobbyState lobbyState)
        {
            labelTitle.text = MyLocalization.GetString("text_loading", true);
            // Kept until the cleanup coroutine finishes, when OnCleanupExitBattleFinished pushes
            // it.
            mBackToLobbyState = lobbyState;
            UINetworkError.ForceDismiss();
            UIMessageBox.ForceDismiss();
            UIGemExchangeToResource.ForceDismiss();
            
            sliderProgress.value = 0;
            mPanel.alpha = 1.0f;
            // Must be active before the cleanup coroutine is started below.
            gameObject.SetActive(true);
            UIMgr.Instance.PopAll();

            StartCoroutine(CleanupExitBattle(OnCleanupExitBattleProgress, OnCleanupExitBattleFinished));
        }

        void OnEnable()
        {
            // Moved to the topmost UI layer so the overlay draws above every other UI.
            NGUITools.SetLayer(gameObject, LayerUtils.LayerUIToppest);

            int playerLevel = ShareData.Instance.LocalPlayer.Level;

            mTipsArrayForPlayerLevel = UIUtils.LoadTipsForPlayerLevel(playerLevel);
            mTipIndex = SettingsData.Instance.LastTipIndex;

            ShowTips();  
        }

        #region 加载Battle场景所需资源
        void OnPreloadForBattleProgress(float progress)
        {
            // 更新进度条
            sliderProgress.value = progress;
            // The cast truncates; 0.456 shows as "45%".
            labelProgress.text = string.Format("{0}%", (int)(progress * 100.0f));
        }
        void OnPreloadFinished()
        {
            if (mPreloadGameState == PreloadGameState.Battle)
            {
                BattleState battleState = new BattleState();
                // 设置监听事件，以便跳转到Battle状态的下级状态时候执行Fade-out & Destroy
                battleState.OnSubStateSwitched += this.OnGameStateSubStateSwitched;

                GameStateMachine.Instance.Push(battleState);
            }
            else if (mPreloadGameState == PreloadGameState.Guide)
            {
                GuideState guideState = new GuideState();
                // 设置监听事件，以便跳转到Battle状态的下级状态时候执行Fade-out & Destroy
                guideState.OnSubStateSwitched += this.OnGameStateSubStateSwitched;

                GameStateMachine.Instance.Push(guideState);
            }
        }

        /// <summary>
        /// 当Battle子状态跳转时候执行Fade-out
        /// </summary>
        /// <param name="subState"></param>
        void OnGameStateSubStateSwitched(GameState.GameState.SubState subState)
        {
            // Unsubscribes from whichever of the three state types is current, so the fade runs
            // once; the handler assumes the current state is the one it subscribed to, and with no
            // current state nothing fades.
            if (GameStateMachine.Instance.Current != null)
            {
                if (GameStateMachine.Instance.Current is BattleState)
                {
                    BattleState battleState = (BattleState)GameStateMachine.Instance.Current;
                    battleState.OnSubStateSwitched -= this.OnGameStateSubStateSwitched;
                }
                else if (GameStateMachine.Instance.Current is GuideState)
                {
                    GuideState guideState = (GuideState)GameStateMachine.Instance.Current;
                    guideState.OnSubStateSwitched -= this.OnGameStateSubStateSwitched;
                }
                else if (GameStateMachine.Instance.Current is LobbyState)
                {
                    LobbyState lobbyState = (LobbyState)GameStateMachine.Instance.Current;
                    lobbyState.OnSubStateSwitched -= this.OnGameStateSubStateSwitched;
                }

                FadeOut();
            }
        }

        void FadeOut()
        {
            // Tweens the panel alpha from 1 to 0 over FADE_OUT_DURATION, then deactivates the
            // overlay.
            DOTween.To(OnFadingOut, 1f, 0, FADE_OUT_DURATION)
            .OnComplete(OnFadeOutCompleted);
        }

        void OnFadingOut(float alpha)
        {
            mPanel.alpha = alpha;
        }

        void OnFadeOutCompleted()
        {
            // 隐藏
            gameObject.SetActive(false);

            // 恢复状态
            sliderProgress.value = 0;
            // Resetting slider and alpha here lets the next show start from an empty bar at full
            // opacity; deactivation also stops the tip timer in Update.
            mPanel.alpha = 1.0f;
        }

        #endregion

        #endregion

        #region 载入所需的资源
        /// <summary>
        /// Loads in a fixed order: the default battle bundle (10%), the sea surface (20%), every
        /// ship not yet spawned (20% to 100%), then the settlement UI; the finished callback runs
        /// one frame after 100% is reported.
        /// </summary>
        IEnumerator PreloadAllAssetsInBattle(Action<float> preloadProgressCallback, Action preloadFinishedCallback)
        {
            // 第一步.根据站位确定加载顺序
            PlayerModel localPlayer = BattleProcess.Instance.LocalPlayer;
            PlayerModel rivalPlayer = BattleProcess.Instance.RivalPlayer;

            // 第二步. 下载默认战斗AssetBundle,在static类中缓存
            yield return StartCoroutine(Telnenex.SailCraft.AssetBundle.AssetBundleMgr.Instance.GetAssetBundleAsync("battledefault.assetbundle", 
                                                                                                                                       (UnityEngine.AssetBundle succeed) => 
            {
                
                if (preloadProgressCallback != null)
                {
                    // Reported from inside the bundle callback, so this 10% only appears if the
                    // manager invokes it.
                    preloadProgressCallback(0.1f);
                }
            }));

            // 2.2 下载战斗海面的AssetBundle
            String battleSeaSurfaceName = GameUtils.GetPlayBattleSeaSurfaceName(localPlayer, rivalPlayer);
            // The surface is read from the default battle bundle fetched just above, which is why
            // that bundle is awaited first.
            yield return StartCoroutine(SeaSurfaceManager.Instance.PreLoadSurfaceFromAssetBundle(battleSeaSurfaceName, 
                "battledefault.assetbundle"));

            if (preloadProgressCallback != null)
            {
                preloadProgressCallback(0.2f);
            }

            // 第三步.根位置加载所用的船的AssetBundle
            FleetView localPlayerFleetView = RoomMgr.Instance.GetFleetView(localPlayer);
            FleetView rivalPlayerFleetView = RoomMgr.Instance.GetFleetView(rivalPlayer);

            // Counted in a separate pass before loading so the progress denominator is known
            // before the first ship finishes.
            int totalAsyncGenerateShipsCount = 0;

            // 获取所有需要异步生成的船的数量
            List<ShipFormationItem> localPlayerBattleShipFormations = localPlayer.CurrentBattleFormation.ShipFormationList;
            for (int i = 0; i < localPlayerBattleShipFormations.Count; i++)
            {
                ShipFormationItem shipFormationItem = localPlayerBattleShipFormations[i];

                ShipView inFormationBattleShipView = localPlayerFleetView.GetBattleShipView(shipFormationItem.shipId);
                if(inFormationBattleShipView.ShipGameObjectSpawned == false)
                {
                    // we want total async generated ships' count
                    ++ totalAsyncGenerateShipsCount;
                }
            }

            List<ShipFormationItem> rivalPlayerBattleShipFormations = rivalPlayer.CurrentBattleFormation.ShipFormationList;
            for (int i = 0; i < rivalPlayerBattleShipFormations.Count; i++)
            {
                ShipFormationItem shipFormationItem = rivalPlayerBattleShipFormations[i];

                ShipView inFormationBattleShipView = rivalPlayerFleetView.GetBattleShipView(shipFormationItem.shipId);
                if (inFormationBattleShipView.ShipGameObjectSpawned == false)
                {
                    // we want total async generated ships' count
                    ++totalAsyncGenerateShipsCount;
                }
            }

            // 异步生成船
            int asyncGeneratedShipsCount = 0;
            for (int i = 0; i < localPlayerBattleShipFormations.Count; ++i)
            {
                ShipFormationItem shipFormationItem = localPlayerBattleShipFormations[i];

                ShipView inFormationBattleShipView = localPlayerFleetView.GetBattleShipView(shipFormationItem.shipId);
                if (inFormationBattleShipView.ShipGameObjectSpawned == false)
                {
                    // Ships load one after another; each waits for the previous coroutine to
                    // finish.
                    yield return StartCoroutine(inFormationBattleShipView.PreLoadShipAssetBundleAsync());

                    // after was generated
                    ++asyncGeneratedShipsCount;
                    if (preloadProgressCallback != null)
                    {
                        float progress = (float)asyncGeneratedShipsCount / totalAsyncGenerateShipsCount;
                        // With 4 unspawned ships in total, the first finished ship gives 1/4 =
                        // 0.25 and reports 0.2 + 0.8 * 0.25 = 0.4. The division only runs for a
                        // ship that was counted above.
                        preloadProgressCallback(0.2f + 0.8f * progress); // 这里是20%到100%
                    }
                }
            }


            for (int i = 0; i < rivalPlayerBattleShipFormations.Count; ++i)
            {
                ShipFormationItem shipFormationItem = rivalPlayerBattleShipFormations[i];

                ShipView inFormationBattleShipView = rivalPlayerFleetView.GetBattleShipView(shipFormationItem.shipId);
                if (inFormationBattleShipView.ShipGameObjectSpawned == false)
                {
                    yield return StartCoroutine(inFormationBattleShipView.PreLoadShipAssetBundleAsync());

                    // after was generated
                    ++asyncGeneratedShipsCount;
                    if (preloadProgressCallback != null)
                    {
                        float progress = (float)asyncGeneratedShipsCount / totalAsyncGenerateShipsCount;
                        // Rival ships are scaled by 0.7 instead of 0.8; the explicit 1.0 below
                        // still closes the bar.
                        preloadProgressCallback(0.2f + 0.7f * progress);
                    }
                }
            }

            // 预加载战斗结果
            UIMgr.Instance.LoadUISync("UIBattleSettlement");

            if(preloadProgressCallback != null)
            {
                preloadProgressCallback(1.0f);
            }

            // Gives one frame with the bar at 100% before the finished callback switches state.
            yield return null;

            if(preloadFinishedCallback != null)
            {
                preloadFinishedCallback();
            }
        }

        #endregion



        #region 离开战斗，回到Lobby

        LobbyState mBackToLobbyState;
        /// <summary>
        /// Each step is followed by yield null, so the HUD destroy, the settlement destroy, the
        /// asset unload and the collection each fall on their own frame and the bar updates between
        /// them (30%, 60%, 80%, 100%).
        /// </summary>
        IEnumerator CleanupExitBattle(Action<float> cleanupProgressCallback, Action cleanupFinishedCallback)
        {
            if (UIBattleHud.Instance != null)
            {
                Destroy(UIBattleHud.Instance.gameObject);
            }
            // Unity performs Destroy at the end of the frame, so waiting one frame lets the HUD
            // actually go before the next step.
            yield return null;

            if (cleanupProgressCallback != null)
            {
                cleanupProgressCallback(0.3f);
            }

            if (UIBattleSettlementCtrl.Instance != null)
            {
                Destroy(UIBattleSettlementCtrl.Instance.gameObject);

            }
            yield return null;

            if (cleanupProgressCallback != null)
            {
                cleanupProgressCallback(0.6f);
            }

            // Runs after both battle UIs are destroyed so their assets are no longer referenced
            // when unused ones are released.
            Resources.UnloadUnusedAssets();
            yield return null;

            if (cleanupProgressCallback != null)
            {
                cleanupProgressCallback(0.8f);
            }

            System.GC.Collect();
            yield return null;

            if (cleanupProgressCallback != null)
            {
                cleanupProgressCallback(1.0f);
            }

            if (cleanupFinishedCallback != null)
            {
                cleanupFinishedCallback();
            }
        }

        void OnCleanupExitBattleProgress(float progress)
        {
            // 更新进度条
            sliderProgress.value = progress;
            labelProgress.text = string.Format("{0}%", (int)(progress * 100.0f));
        }

        void OnCleanupExitBattleFinished()
        {
            // With no stored lobby state nothing is pushed and the overlay stays up.
            if (mBackToLobbyState != null)
            {
                // 设置监听事件，以便跳转到lobby状态的下级状态时候执行Fade-out & Destroy
                mBackToLobbyState.OnSubStateSwitched += this.OnGameStateSubStateSwitched;
                // 切换到LobbyState
               GameStateMachine.Instance.Push(mBackToLobbyState);
            }
        }

        #endregion

    }
}
