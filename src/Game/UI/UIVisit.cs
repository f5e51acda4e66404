/*
 * Shows another player's fleet on the hometown sea surface. OpenUIVisit pushes the node with a
 * uin, and OnInit requests that player's data unless it is already held, covering the scene with a
 * loading texture. On success a FleetView is built and a coroutine generates its ships while
 * driving the progress bar. When generation ends, the loading texture fades out, ships are placed
 * on the hometown spawn points and the camera zooms in; float titles then appear and loadingEnd
 * lets the back key work. OnCloseNode hides titles, despawns the ships and destroys the fleet
 * view, and a loading tip changes every 8 seconds.
 */
using DG.Tweening;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game.UI.Utils;
using Telnenex.SailCraft.Game.ViewPlayer;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.Utils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIVisit : UINode
    {
        /// <summary>
        /// Single live instance, set by the first Awake and cleared in OnDestroy only by that same
        /// instance.
        /// </summary>
        private static UIVisit mInstance;
        public static UIVisit Instance { get { return mInstance; } }

        /// <summary>
        /// True only when the instance exists and its GameObject is active in the hierarchy, so an
        /// inactive parent also makes it false.
        /// </summary>
        public static bool IsOpen
        {
            get
            {
                if (Instance != null && Instance.gameObject.activeInHierarchy) return true;
                return false;
            }
        }

        private static string LoadingText { get { return MyLocalization.GetString("text_loading"); } }

        public UILabel labelTitle;
        public UISlider sliderProgress;
        public UILabel labelProgress;
        public UILabel labelTips;

        /// <summary>
        /// Index into mTipsArrayForPlayerLevel; ShowTips increments it before use, so after a call
        /// it is the index of the tip on screen.
        /// </summary>
        private int mTipIndex = 0;
        private string[] mTipsArrayForPlayerLevel;
        /// <summary>
        /// Seconds accumulated by Update toward the next tip change.
        /// </summary>
        private float mRefreshTipsDuration = 0;

        [SerializeField]
        private UIUserInfo userInfo;
        [SerializeField]
        private UITexture textureLoading;
        [SerializeField]
        private UISprite spriteLevel;
        [SerializeField]
        private UILabel labelName;

        public UIGrid gridBattleShipSkill;
        public GameObject prefabSkillItem;

        public UISprite textureActiveEnergyShipSkillIcon;

        /// <summary>
        /// Player being viewed; OnInit sets it to null while a request is in flight, and
        /// OnRequestPlayerInfoSucceed fills it.
        /// </summary>
        private PlayerModel mCurrentViewPlayer;
        public PlayerModel CurrentViewPlayer { get { return mCurrentViewPlayer; } }
        /// <summary>
        /// FleetView built for that player on its own GameObject named after the player;
        /// OnCloseNode despawns its ships and destroys that object.
        /// </summary>
        private FleetView mCurrentViewPlayerFleetView;
        public FleetView CurrentViewPlayerFleetView { get { return mCurrentViewPlayerFleetView; } }

        /// <summary>
        /// Set by ShowShipsFloatTitle once ships and titles are up; OnBackPressed ignores the back
        /// key until then, and OnInit resets it.
        /// </summary>
        private bool loadingEnd = false;

        void Awake()
        {
            if (mInstance == null)
            {
                mInstance = this;
            }
            else
            {
                // DestroyImmediate(this) removes only this duplicate component, not its
                // GameObject, and leaves the first instance registered.
                DestroyImmediate(this);
            }
        }

        protected override void Update()
        {
            mRefreshTipsDuration += Time.deltaTime;
            if (mRefreshTipsDuration > 8f)
            {
                // Subtracting keeps the overshoot: 8.03 s accumulated leaves 0.03 s toward the
                // next tip, so the period does not drift.
                mRefreshTipsDuration -= 8f;
                ShowTips();
            }
        }

        /// <summary>
        /// Advances to the next tip before showing it, wraps with modulo and saves the shown index
        /// in SettingsData, so a later OnEnable resumes after it.
        /// </summary>
        private void ShowTips()
        {
            ++mTipIndex;
            if (mTipsArrayForPlayerLevel.Length > 0)
            {
                // Example: with 5 tips and a stored index of 4, the increment gives 5, and 5 % 5
                // shows tip 0.
                mTipIndex = mTipIndex % mTipsArrayForPlayerLevel.Length;
                labelTips.text = mTipsArrayForPlayerLevel[mTipIndex];
                SettingsData.Instance.LastTipIndex = mTipIndex;
            }
            else
            {
                // With no tips for this level the label is cleared and the index is neither
                // wrapped nor saved.
                labelTips.text = string.Empty;
            }
        }

        /// <summary>
        /// Tips are reloaded for the local player's current level on every enable; restoring
        /// LastTipIndex and then calling ShowTips shows the tip after the one last seen.
        /// </summary>
        protected override void OnEnable()
        {
            mTipsArrayForPlayerLevel = UIUtils.LoadTipsForPlayerLevel(ShareData.Instance.LocalPlayer.Level);
            mTipIndex = SettingsData.Instance.LastTipIndex;
            ShowTips();

            base.OnEnable();
        }

        /// <summary>
        /// Resets the loading title and progress bar; OnInit calls it only when it re-activates a
        /// hidden loading texture.
        /// </summary>
        public void RefreshLoadingInfo()
        {
            labelTitle.text = LoadingText;
            sliderProgress.value = 0f;
        }

        void OnDestroy()
        {
            // Only the registered instance clears the static, so destroying a duplicate leaves
            // Instance intact.
            if (mInstance == this)
            {
                mInstance = null;
            }
        }

        /// <summary>
        /// With a uin parameter it starts loading that player unless the same one is already held,
        /// and returns true. With no parameters it returns true only if a player is already held.
        /// </summary>
        public override bool OnInit(params object[] param)
        {
            if (param != null && param.Length > 0)
            {
                loadingEnd = false;
                // The uin arrives boxed in param[0], as OpenUIVisit passes it, and the cast
                // requires a boxed int.
                int uin = (int)param[0];

                // A request is made only for a different or missing player; reopening for the same
                // uin reuses mCurrentViewPlayer without a new RequestPlayerInfo call.
                if (mCurrentViewPlayer == null || mCurrentViewPlayer.Uin != uin)
                {
                    if (!textureLoading.gameObject.activeSelf)
                    {
                        textureLoading.gameObject.SetActive(true);
                        RefreshLoadingInfo();
                    }

                    // Alpha is forced back to 1 even when the texture was already active, so a
                    // partly faded loading screen becomes opaque again.
                    textureLoading.alpha = 1f;

                    // Clearing the player first means OnOpenNode and a repeated OnInit treat the
                    // view as unloaded until the reply arrives; a second OnInit for the same uin
                    // in that window requests again.
                    mCurrentViewPlayer = null;
                    ViewPlayerMgr.Instance.RequestPlayerInfo(uin, OnRequestPlayerInfoSucceed, OnRequestPlayerInfoFailed);
                }
                return true;
            }

            loadingEnd = false;
            if (mCurrentViewPlayer != null) return true;
            return false;
        }

        /// <summary>
        /// When the player is already held, this rebuilds the fleet view and places the ships at
        /// once without the zoom-in. For a new player that work is left to
        /// OnRequestPlayerInfoSucceed.
        /// </summary>
        public override void OnOpenNode()
        {
            base.OnOpenNode();

            HomeTown.Instance.SetHomeTownSeaSurfaceActive(true);
            if (mCurrentViewPlayer != null)
            {
                GameObject fleetViewObj = new GameObject(mCurrentViewPlayer.Name);
                mCurrentViewPlayerFleetView = fleetViewObj.AddComponent<FleetView>();
                mCurrentViewPlayerFleetView.Init(mCurrentViewPlayer.FleetModel);

                userInfo.ViewPlayerInfo(mCurrentViewPlayer);
                ShowAllShipsInHomeTownSeaSurface(false);
            }
        }

        /// <summary>
        /// Titles are hidden before the ships are despawned, and only then is the fleet view's
        /// GameObject destroyed.
        /// </summary>
        public override void OnCloseNode()
        {
            if (mCurrentViewPlayerFleetView != null)
            {
                HideShipsFloatTitle(mCurrentViewPlayerFleetView);

                mCurrentViewPlayerFleetView.DespawnFunctionShips();
                mCurrentViewPlayerFleetView.DespawnInFormationBattleShips();

                Destroy(mCurrentViewPlayerFleetView.gameObject);

                // Unity defers Destroy to the end of the frame, so the fleet view can still be
                // used here to hide the guild ship status icon.
                mCurrentViewPlayerFleetView.GuildShipView.HideGuildShipStatusIconInfo();
            }

            base.OnCloseNode();
        }

        /// <summary>
        /// Ignored unless the node is fully opened and loadingEnd is set, so the back key does
        /// nothing during loading or the zoom-in.
        /// </summary>
        protected override void OnBackPressed()
        {
            if (cycle != UICycle.Openned) return;

            if (loadingEnd)
            {
                OnBackButtonClick();
            }
        }

        public override void OnSceneObjectPicked(GameObject obj)
        {
            // Objects with no ShipComponent on themselves or a parent are ignored; otherwise the
            // owning ship view handles the selection.
            if (obj == null || (obj.GetComponentInParent<ShipComponent>() == null)) return;

            ShipComponent shipComp = obj.GetComponentInParent<ShipComponent>();
            shipComp.ShipView.OnShipSelected();
        }

        /// <summary>
        /// Builds the fleet view for the received player and runs its async ship generation,
        /// passing a completion callback and a progress callback.
        /// </summary>
        private void OnRequestPlayerInfoSucceed(PlayerModel viewedPlayer)
        {
            mCurrentViewPlayer = viewedPlayer;

            GameObject fleetViewObj = new GameObject(mCurrentViewPlayer.Name);
            mCurrentViewPlayerFleetView = fleetViewObj.AddComponent<FleetView>();
            mCurrentViewPlayerFleetView.Init(mCurrentViewPlayer.FleetModel);

            // The coroutine is owned by the fleet view component, so it stops if that GameObject
            // is destroyed or deactivated first.
            mCurrentViewPlayerFleetView.StartCoroutine(mCurrentViewPlayerFleetView.AsyncGenerateAllShipsInHomeTownSeaSurface(
                delegate
                {
                    userInfo.ViewPlayerInfo(mCurrentViewPlayer);
                    // The loading texture fades to alpha 0 over 0.5 s. Only when the tween
                    // finishes is it deactivated and the slider reset, ready for the next OnInit.
                    TweenAlpha.Begin(textureLoading.gameObject, 0.5f, 0f).SetOnFinished(delegate
                    {
                        textureLoading.gameObject.SetActive(false);
                        textureLoading.alpha = 0f;
                        sliderProgress.value = 0f;
                    });

                    // Passing true zooms the camera in, so the float titles and loadingEnd wait
                    // for ZoomInCallback.
                    ShowAllShipsInHomeTownSeaSurface(true);

                }, delegate(float progress)
                {
                    AppLogger.Debug("Preload Progress {0}", progress);
                    sliderProgress.value = progress;
                    // The int cast truncates: a progress of 0.457 shows as 45%.
                    labelProgress.text = string.Format("{0}%", (int)(100 * progress));
                }));
        }

        /// <summary>
        /// Shows a red localized failure hint and closes the node.
        /// </summary>
        private void OnRequestPlayerInfoFailed()
        {
            UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_query_player_info_failed"), Vector3.zero,
                        ColorUtils.red, true, 50, UILabel.Effect.Shadow);
            Close();
        }

        /// <summary>
        /// Disables touch and distance checking during the animation, and ZoomInCallback restores
        /// both. The immediate Zoom and the eased SpringZoom use opposite amounts.
        /// </summary>
        private void ZoomInCamera()
        {
            EnableTouch(false);

            Game.Camera.MainCamera mainCamera = UnityEngine.Camera.main.GetComponent<Camera.MainCamera>();
            mainCamera.CameraParams.NeedCheckDistance = false;

            mainCamera.Zoom(-1000);
            mainCamera.SpringZoom(1000, 3, ZoomInCallback, Ease.InOutCubic);
        }

        /// <summary>
        /// Runs when the spring zoom ends; showing the titles here also sets loadingEnd, which
        /// enables the back key.
        /// </summary>
        private void ZoomInCallback()
        {
            EnableTouch(true);

            Game.Camera.MainCamera mainCamera = UnityEngine.Camera.main.GetComponent<Camera.MainCamera>();
            mainCamera.CameraParams.NeedCheckDistance = true;
            ShowShipsFloatTitle(mCurrentViewPlayerFleetView);
        }

        /// <summary>
        /// Mirror of ZoomInCamera with the zoom signs swapped; its callback restores touch and
        /// distance checking but shows no titles.
        /// </summary>
        private void ZoomOutCamera()
        {
            EnableTouch(false);

            Game.Camera.MainCamera mainCamera = UnityEngine.Camera.main.GetComponent<Camera.MainCamera>();
            mainCamera.CameraParams.NeedCheckDistance = false;

            mainCamera.Zoom(1000);
            mainCamera.SpringZoom(1000, 3, ZoomOutCallback, Ease.InOutCubic);
        }

        private void ZoomOutCallback()
        {
            Game.Camera.MainCamera mainCamera = UnityEngine.Camera.main.GetComponent<Camera.MainCamera>();
            mainCamera.CameraParams.NeedCheckDistance = true;

            EnableTouch(true);
        }

        /// <summary>
        /// Points the main camera at the hometown camera anchor, then spawns function ships before
        /// battle ships. Without zoom the titles appear at once; with zoom they wait for the
        /// animation.
        /// </summary>
        private void ShowAllShipsInHomeTownSeaSurface(bool zoomCamera)
        {
            UIUtils.LoadSceneCamera(UnityEngine.Camera.main, HomeTown.Instance.HomeTownSeaSurface, "main_ship_position/Camera");

            spriteLevel.GetComponent<BoxCollider>().enabled = true;
            labelName.GetComponent<BoxCollider>().enabled = true;

            SpawnAndPlaceAllFunctionShips(mCurrentViewPlayerFleetView);
            SpawnAndPlaceAllBattleShips(mCurrentViewPlayerFleetView);

            if (zoomCamera)
            {
                ZoomInCamera();
            }
            else
            {
                ShowShipsFloatTitle(mCurrentViewPlayerFleetView);
            }
        }

        /// <summary>
        /// The five single function ships go to their own fixed spawn points, and exploration ships
        /// are matched to spawn points by list index.
        /// </summary>
        private void SpawnAndPlaceAllFunctionShips(FleetView fleetView)
        {
            fleetView.SpawnFunctionShips();

            PlaceShipToSpawnPoint(fleetView.MotherShipView, HomeTown.Instance.MotherShipSpawnPoint);
            PlaceShipToSpawnPoint(fleetView.MerchantShipView, HomeTown.Instance.MerchantShipSpawnPoint);
            PlaceShipToSpawnPoint(fleetView.EnergyShipView, HomeTown.Instance.EnergyShipSpawnPoint);
            PlaceShipToSpawnPoint(fleetView.LabShipView, HomeTown.Instance.LabShipSpawnPoint);
            PlaceShipToSpawnPoint(fleetView.GuildShipView, HomeTown.Instance.GuildShipSpawnPoint);

            for (int i = 0; i < fleetView.ExplorationShipViewList.Count; i++)
            {
                ExplorationShipView exploreShipView = fleetView.ExplorationShipViewList[i];
                Transform spawnPoint = null;
                if (i < HomeTown.Instance.ExplorationShipSpawnPoints.Count)
                {
                    spawnPoint = HomeTown.Instance.ExplorationShipSpawnPoints[i];
                }

                // Example: with four exploration ships and three spawn points, index 3 gets no
                // point, so it is logged as an error and not moved.
                if (spawnPoint != null)
                {
                    PlaceShipToSpawnPoint(exploreShipView, spawnPoint);
                }
                else
                {
                    AppLogger.Error("Exploration ship:{0} spawn point is null.", exploreShipView.ShipModel.Id);
                }
            }
        }

        /// <summary>
        /// Battle ships in formation take spawn points by index; a ship beyond the point list, or
        /// meeting a null entry, is left unplaced without logging.
        /// </summary>
        private void SpawnAndPlaceAllBattleShips(FleetView fleetView)
        {
            fleetView.SpawnInFormationBattleShips();

            List<Transform> spawnPointList = HomeTown.Instance.BattleShipSpawnPointList;
            for (int i = 0; i < fleetView.InFormationBattleShipViewList.Count; ++i)
            {
                ShipView battleShipView = fleetView.InFormationBattleShipViewList[i];

                Transform spawnPoint = null;
                if (i < spawnPointList.Count)
                {
                    spawnPoint = spawnPointList[i];
                }

                if (spawnPoint != null)
                {
                    PlaceShipToSpawnPoint(battleShipView, spawnPoint);
                }
            }
        }

        /// <summary>
        /// Spawns the ship's GameObject if it is not visible, copies the spawn point's world
        /// position and rotation, resets local scale to 1 and then restores its hometown status.
        /// The spawn point must be non-null.
        /// </summary>
        private void PlaceShipToSpawnPoint(ShipView shipView, Transform spawnPoint)
        {
            if (!shipView.ShipGameObjectVisible)
            {
                shipView.SpawnShipGameObject();
            }

            shipView.ShipGameObject.transform.position = spawnPoint.position;
            shipView.ShipGameObject.transform.eulerAngles = spawnPoint.eulerAngles;
            shipView.ShipGameObject.transform.localScale = Vector3.one;

            shipView.ShipComponent.RestoreStatusInHomeTown();
        }

        /// <summary>
        /// Hides titles for the same set of ships that ShowShipsFloatTitle shows; the guild status
        /// icon is hidden separately in OnCloseNode.
        /// </summary>
        private void HideShipsFloatTitle(FleetView fleetView)
        {
            fleetView.MotherShipView.HideFloatTitle();
            fleetView.EnergyShipView.HideFloatTitle();
            fleetView.GuildShipView.HideFloatTitle();
            fleetView.LabShipView.HideFloatTitle();
            fleetView.MerchantShipView.HideFloatTitle();

            for (int i = 0; i < fleetView.InFormationBattleShipViewList.Count; ++i)
            {
                ShipView battleShipView = fleetView.InFormationBattleShipViewList[i];
                battleShipView.HideFloatTitle();
            }

            for (int i = 0; i < fleetView.ExplorationShipViewList.Count; ++i)
            {
                ExplorationShipView exploreShipView = fleetView.ExplorationShipViewList[i];
                exploreShipView.HideFloatTitle();
            }
        }

        /// <summary>
        /// Shows titles for the five function ships, every formation battle ship and every
        /// exploration ship, adds the guild ship status icon and then marks loading as finished.
        /// </summary>
        private void ShowShipsFloatTitle(FleetView fleetView)
        {
            ShowFloatTitle(fleetView.MotherShipView);
            ShowFloatTitle(fleetView.EnergyShipView);
            ShowFloatTitle(fleetView.GuildShipView);
            fleetView.GuildShipView.ShowGuildShipStatusIcon();
            ShowFloatTitle(fleetView.LabShipView);
            ShowFloatTitle(fleetView.MerchantShipView);

            for (int i = 0; i < fleetView.InFormationBattleShipViewList.Count; ++i)
            {
                ShipView battleShipView = fleetView.InFormationBattleShipViewList[i];
                ShowFloatTitle(battleShipView);
            }

            for (int i = 0; i < fleetView.ExplorationShipViewList.Count; ++i)
            {
                ExplorationShipView exploreShipView = fleetView.ExplorationShipViewList[i];
                ShowFloatTitle(exploreShipView);
            }

            loadingEnd = true;
        }

        /// <summary>
        /// Battle ships get the battle ship label, and every other ship gets a common label built
        /// from its prototype and level.
        /// </summary>
        private void ShowFloatTitle(ShipView shipView)
        {
            ShipModel shipModel = shipView.ShipModel;
            if (shipModel is BattleShipModel)
            {
                // offset.y is 1.5 minus the target's world height, so a target at y 0.4 gives 1.1.
                Vector3 offset = new Vector3(0, 1.5f - shipView.FloatInfoTarget.Target.position.y, 0);
                shipView.ShowBattleShipFloatTitle(offset, 1.0f, 1.2f, shipModel as BattleShipModel,
                    UIBattleShipFloatInfo.ViewMode.BattleShip, 0, false);
            }
            else
            {
                string title;
                string subTitle;
                Color color = Color.white;
                ShipUtils.GetShipTitleAndLevel(shipView.ShipModel.BaseProtype, shipView.ShipModel.Level, out title, out subTitle);

                // Exploration and guild ships show only the title, with the level subtitle
                // cleared.
                if (shipModel is ExplorationShipModel || shipModel is GuildShipModel)
                {
                    subTitle = string.Empty;
                }

                color = Color.white;

                Vector3 offset = new Vector3(0, 1.5f - shipView.FloatInfoTarget.Target.position.y, 0);
                shipView.ShowCommonFloatTitle(Vector3.zero, 1.0f, 1.2f, title, subTitle, color, Color.white, string.Empty, string.Empty);
            }
        }

        public void OnUserInfoButtonClick()
        {
            // Hands the viewed player to the personal file screen; mCurrentViewPlayer is null
            // while a request is pending.
            UIPersonalFile.ViewPlayer(mCurrentViewPlayer);
        }

        /// <summary>
        /// Resets the main camera to the hometown anchor before popping every UI node and opening
        /// UITownHud.
        /// </summary>
        public void OnBackButtonClick()
        {
            UIUtils.LoadSceneCamera(UnityEngine.Camera.main, HomeTown.Instance.HomeTownSeaSurface, "main_ship_position/Camera");
            UIMgr.Instance.PopAllAndOpen("UITownHud");
        }

        private void EnableTouch(bool enableTouch)
        {
            if (enableTouch) UIMgr.Instance.EnableTouch();
            else UIMgr.Instance.DisableTouch();
        }

        /// <summary>
        /// Pushes this node with the uin as its only parameter, which OnInit reads back from
        /// param[0].
        /// </summary>
        public static void OpenUIVisit(int uin)
        {
            UIMgr.Instance.Push("UIVisit", null, false, uin);
        }
    }
}
