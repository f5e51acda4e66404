/*
 * Runs the chest-opening scene: OnInit takes an OpenedChest, and OnOpenNode loads the sea surface,
 * clones its camera in place of the main camera, shows the ship and spawns the chest.
 * EnterAnimation moves that camera to the open point, then fills the header counts and enables the
 * open collider. Opening plays the chest Animator, and the ChestView events call StartShake and
 * then Shoot. Shoot launches one projectile per ship view, flies the camera up and down, and
 * finally restores touch and the close and repurchase buttons. Picking a ship starts a preview;
 * closing ends the preview or the node, and OnCloseNode restores the main camera and Commander
 * camera flags. The mIsCameraMoving flag gates camera moves, picks and closing, and LoadSeaSurface
 * must run before the other setup calls because it assigns the transforms they use.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.Tuition;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Sound;
using Telnenex.SailCraft.Game.SeaSurface;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.UI.Utils;
using Telnenex.SailCraft.Game.Chest;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Game.Shop;

namespace Telnenex.SailCraft.Game.UI
{
    using Camera = UnityEngine.Camera;
    /// <summary>
    /// 打开宝箱面板
    /// </summary>
    public class UIOpenChest : UINode
    {
        #region OpenChestPage

        /// <summary>
        /// Widgets of the preview panel. previewContent is the root that ShowPreviewUI and
        /// HidePreviewUI toggle, and whether buttonClose is active decides if OnBackPressed may
        /// close the node.
        /// </summary>
        public UIButton buttonClose;
        public GameObject previewContent;
        /// <summary>
        /// Drag surface: OnSpaceDrag rotates the camera only when the touch being dragged is this
        /// object.
        /// </summary>
        public GameObject space;
        /// <summary>
        /// Filled by RefreshProgress as the current card count divided by the count the next level
        /// needs.
        /// </summary>
        public UISlider sliderProgress;
        public UISprite spriteForeground;
        /// <summary>
        /// Its upgrade arrow tween is started by RefreshTips and stopped by StopPreview and
        /// OnCloseNode.
        /// </summary>
        public UISprite spriteArrow;
        public UILabel labelProgress;
        public UILabel labelShipName;
        public UILabel labelCartCount;
        public UILabel labelTips;
        public UISprite spriteChest;
        public UISprite spriteCost;
        public UILabel labelCost;
        /// <summary>
        /// Shown by ShowRepurchaseButton only for chests bought in the shop that can still be
        /// bought.
        /// </summary>
        public UIButton buttonRepurchase;

        #endregion

        #region ShipInfoContent

        public UILabel shipQuality;

        public UILabel shipRace;

        public UISprite shipShape;

        public UILabel shipSeaArea;

        public UILabel shipLucky;

        /// <summary>
        /// Its sprite name doubles as the open or closed state that OnSwitchAttrButtonClick
        /// toggles.
        /// </summary>
        public UISprite buttonSwitch;

        /// <summary>
        /// Parent of one skill item per skill; RefreshUIData adds or destroys children until the
        /// count matches.
        /// </summary>
        public GameObject skillGrid;

        public GameObject skillItemPrefab;

        public GameObject shipInfoContent;

        public UIShipAttrItemControl ShipProtypeOne;

        public UIShipAttrItemControl ShipProtypeTwo;

        private ShipAttrItem mShipAttrFirst, mShipAttrSecond;

        /// <summary>
        /// Refilled on every RefreshUIData call; entry i feeds the i-th child of skillGrid.
        /// </summary>
        private List<UIBattleShipSkillItemInfo> mBattleShipSkillList = new List<UIBattleShipSkillItemInfo>();

        [Space(10)]
        public GameObject leagueTitleContainer;
        public UISprite spriteLeagueIcon;
        public UILabel labelLeagueGrade;
        public UILabel labelCoinCount;
        public UILabel labelTotalShipCount;
        /// <summary>
        /// Row prefab cloned into gridShipTypeAndNum, one row per rarity that has cards.
        /// </summary>
        public GameObject battleshipTypeAndNumObj;
        public UIGrid gridShipTypeAndNum;
        /// <summary>
        /// Kept inactive until RefreshLeagueTitleInfo has filled the header, and switched off again
        /// by OnButtonOpenBoxClick, so the chest is opened through it at most once per open.
        /// </summary>
        public GameObject openBoxCollider;

        /// <summary>
        /// This and singleShipCountShowContent are never active together: the single count shows
        /// only when the chest has no rare, epic or legendary cards.
        /// </summary>
        public GameObject shipCountShowContent;
        public GameObject singleShipCountShowContent;
        public GameObject coinCountContent;
        public UILabel singleShipCount;

        public GameObject gameobjectLeagueTitleLeft;
        public GameObject gameobjectLeagueTitleRight;

        public UITable tableLeagueTitlel;

        /// <summary>
        /// 战舰信息
        /// </summary>
        private BattleShipModel mBattleShipModel;


        [Tooltip("为了方便理解，这里的角速度的单位的不是弧度，而是角度")]
        public float angularVelocity;

        /// <summary>
        /// Degrees of camera orbit per unit of horizontal drag delta, derived in Awake.
        /// </summary>
        private float mAngularVelocityInterval;


        #endregion


        #region private prop

        private PlayerModel localPlayer = ShareData.Instance.LocalPlayer;

        /// <summary>
        /// All of the transforms below are looked up by name under the sea-surface container in
        /// LoadSeaSurface.
        /// </summary>
        private Transform mExplorationShipTransform;
        private Transform mDummyStartPoint;
        private Transform mDummyOpenPoint;
        private Transform mDummyLookUpPoint;
        private Transform mDummyLookDownPoint;
        /// <summary>
        /// The two candidate look-down points; LoadSeaSurface copies one of them into
        /// mDummyLookDownPoint based on the device aspect.
        /// </summary>
        private Transform mDummyLookDownPoint_16_9;
        private Transform mDummyLokkDownPoint_4_3;
        private Transform mDummyShootPoint;
        private Transform mDummyBoxPoint;
        /// <summary>
        /// 随机生成的站位点位
        /// </summary>
        private List<Transform> mDummyShipPointList = new List<Transform>();

        private Transform mBox;
        private Transform mBoxDummyIdle;
        private Transform mBoxDummyOpening;
        private Transform mBoxDummyOpened;
        private Transform mCameraPreview;
        private Transform mPointPreview;
        /// <summary>
        /// First the camera found in the sea-surface prefab, then replaced in BackUpMainCamera by a
        /// detached clone, so every later tween and shake acts on the clone.
        /// </summary>
        private Transform mChestCamera;
        private Animator mBoxAnimator;
        /// <summary>
        /// Set while DoCameraMoving or Shoot is moving the camera; blocks scene picks, the close
        /// button and any new DoCameraMoving call.
        /// </summary>
        private bool mIsCameraMoving;
        /// <summary>
        /// Decides whether the close button ends the ship preview or closes the node.
        /// </summary>
        private bool mIsPreviewing;
        private ShipComponent currentShipComponent;
        private OpenChestShipView currentPreviewShipView;
        /// <summary>
        /// Assigned by OnInit and cleared in OnCloseNode, so reopening the node needs the chest
        /// passed again as the first argument.
        /// </summary>
        private OpenedChest mOpenedChest;

        /// <summary>
        /// One row of the header summary: the rarity sprite name and how many cards of that rarity
        /// the chest gives.
        /// </summary>
        private struct battleShipType
        {
            public string icon;
            public int num;
        }

        private List<battleShipType> battleShipTypeList = new List<battleShipType>();


        #endregion

        /// <summary>
        /// Set in Awake; backs the static Instance and IsActive accessors.
        /// </summary>
        static UIOpenChest mUIOpenChest;

        #region public prop

        /// <summary>
        /// Invoked after the tap bounce on the chest and before its open animation; tapping the
        /// open-box button skips it.
        /// </summary>
        public System.Action onChestSelected;
        /// <summary>
        /// Invoked by the last callback of Shoot, after the ships have landed and touch is enabled
        /// again.
        /// </summary>
        public System.Action onOpenChestCompleted;

        public OpenedChest OpenedChestInfo
        {
            get { return mOpenedChest; }
        }

        public Transform Box
        {
            get
            {
                return mBox;
            }
        }

        /// <summary>
        /// 船出水时的摇摆曲线
        /// </summary>
        public AnimationCurve sinkCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.4581827f, 1.043999f), new Keyframe(0.5874199f, 0.9729732f), new Keyframe(0.6739355f, 1.020304f), new Keyframe(0.794883f, 0.9878982f), new Keyframe(1f, 1f));
        #endregion
        
        /// <summary>
        /// Example: with angularVelocity 360 and a StandardWidth of 1280, each unit of drag delta
        /// turns the camera 0.28125 degrees, so a drag as wide as StandardWidth turns it one full
        /// circle.
        /// </summary>
        void Awake()
        {
            mAngularVelocityInterval = angularVelocity / BaseAspect.Instance.StandardWidth;
            mUIOpenChest = this;
        }

        /// <summary>
        /// 主相机
        /// </summary>
        private GameObject mMainCamera;
        /// <summary>
        /// 是否允许相机平移
        /// </summary>
        private bool mEnableMoveCamera;
        /// <summary>
        /// 是否允许相机旋转
        /// </summary>
        private bool mEnableRotCamera;
        /// <summary>
        /// 是否允许相机缩放
        /// </summary>
        private bool mEnableZoomCamera;

        /// <summary>
        /// 相机移动速度
        /// </summary>
        public const float CameraMoveSpeed = 5f;
        /// <summary>
        /// 作为宝箱显示专用FloatInfoTarget，上面有个宝箱名字：（x3）什么宝箱的显示
        /// </summary>
        private FloatInfoTarget mChestFloatInfoTarget;
        /// <summary>
        /// Created in StartShake and killed in Shoot; mOriginalRotation is the camera rotation
        /// saved before the shake so Shoot can put it back.
        /// </summary>
        private Tweener mShakeTweener;
        private Quaternion mOriginalRotation;
        /// <summary>
        /// Strength of the shake while the chest opens; mShakeStrength is the stronger shake played
        /// once when the first ship lands.
        /// </summary>
        private Vector3 mOpeningRotationStrength = new Vector3(1, 1, 3);
        private Vector3 mShakeStrength = new Vector3(2, 2, 5);

        //用于y轴上升，然后自由落地
        private float mRiseTime;
        /// <summary>
        /// Shoot accumulates the longest rise and the shortest fall over all projectiles here, then
        /// uses them to time the camera's rise and descent.
        /// </summary>
        private float mFallTime;

        public static UIOpenChest Instance
        {
            get
            {
                if (mUIOpenChest != null)
                {
                    return mUIOpenChest;
                }

                return null;
            }
        }

        /// <summary>
        /// True only while the panel exists and its GameObject is active in the hierarchy.
        /// </summary>
        public static bool IsActive
        {
            get
            {
                return mUIOpenChest != null && mUIOpenChest.gameObject.activeInHierarchy;
            }
        }

        void OnDestory()
        {
            if (mUIOpenChest != null)
            {
                mUIOpenChest = null;
            }
        }

        /// <summary>
        /// Accepts either a new OpenedChest as the first argument or, with no arguments, the chest
        /// already held. A first argument that is not an OpenedChest fails even when a chest is
        /// held.
        /// </summary>
        public override bool OnInit(params object[] param)
        {
            if (mOpenedChest == null && param.Length <= 0)
            {
                return false;
            }

            if (param.Length > 0)
            {
                mOpenedChest = param[0] as OpenedChest;
                if (mOpenedChest == null)
                {
                    return false;
                }
            }
            return base.OnInit(param);
        }

        /// <summary>
        /// The call order matters: LoadSeaSurface assigns the camera, ship and box transforms that
        /// BackUpMainCamera, ShowExplorationShip and LoadChest read.
        /// </summary>
        public override void OnOpenNode()
        {
            base.OnOpenNode();

            // The main background music and the wave loop are stopped for the scene; OnCloseNode
            // starts both again.
            SoundManager.Instance.StopBGM(1f); 
            SoundManager.Instance.StopSoundEffect("bgm_wave_loop");

            //这个一开始设置不显示的，在开宝箱的tween播放完以后再显示。
            leagueTitleContainer.SetActive(false);
            openBoxCollider.SetActive(false);
            LoadSeaSurface();
            BackUpMainCamera();
            ShowExplorationShip();
            LoadChest();
            previewContent.SetActive(false);
            HideRepurchaseButton();
            HideCloseButton();
        }

        /// <summary>
        /// The base enter animation, and the onComplete it receives, are held back until the camera
        /// reaches the open point; the header counts are refreshed at that moment.
        /// </summary>
        public override void EnterAnimation(EventDelegate.Callback onComplete)
        {
            DoCameraMoving(mDummyOpenPoint.position, mDummyOpenPoint.rotation, () =>
            {
                RefreshLeagueTitleInfo();
                base.EnterAnimation(onComplete);
            });
        }

        /// <summary>
        /// Restores the main camera before the ship views and the chest are destroyed, and clears
        /// the held chest last.
        /// </summary>
        public override void OnCloseNode()
        {
            SoundManager.Instance.PlayBGM("bgm_main_loop", 2f);
            SoundManager.Instance.PlaySoundEffect("bgm_wave_loop", true);

            ShipUtils.StopDoTweenShipUpgradeArrowAnimation(spriteArrow.gameObject);
            RecoverMainCamera();
            // 这里隐藏船是为了，关闭UI界面的时候不会有那个宝箱开着时，旁边的船因为是在别的点位的，所以因为界面关闭的原因，相机移动到正常的点位上去了，就导致显示不到船
            mOpenedChest.DestroyShipView();
            DestroyChest();
            mOpenedChest = null;
            base.OnCloseNode();

        }

        /// <summary>
        /// 刷新联赛名，联赛图标，还有显示具体抽到的船的数量
        /// </summary>
        public void RefreshLeagueTitleInfo()
        {
            //统计在顶部UIToolbar下面显示的联赛称号，船的数量，币的数量
            int toolbarStackCount = 0;
            // Each visible header block adds to toolbarStackCount; the league title counts only
            // when the league level is above zero.
            if (mOpenedChest.leagueLevel > 0)
            {
                labelLeagueGrade.text = UIUtils.GetLeagueLevelLocalizedText(mOpenedChest.leagueLevel);
                spriteLeagueIcon.spriteName = UIUtils.GetLeagueModel(mOpenedChest.leagueLevel).Protype.IconSmallWithFill;
                gameobjectLeagueTitleLeft.SetActive(true);
                toolbarStackCount++;
            }
            else
            {
                gameobjectLeagueTitleLeft.SetActive(false);
            }

            battleShipTypeList.Clear();
            int totalCardCount, legendaryCardCount, epicCardCount, rareCardCount,coinCardCount,totalCoinCount;
            // Fills the total card count, the per-rarity counts and the coin range for this chest
            // type and league level.
            UIUtils.GetCardNum(mOpenedChest.ChestProtype.Id, mOpenedChest.leagueLevel, out totalCardCount, out legendaryCardCount, out epicCardCount, out rareCardCount, out coinCardCount, out totalCoinCount);
            {
                battleShipTypeList.Clear();
            }
            // Example: 20 coin cards and 50 total coins show "20-50", while equal values such as
            // 50 and 50 show just "50".
            if (totalCoinCount == coinCardCount)
            {
                labelCoinCount.text = string.Format("{0}", totalCoinCount);
            }
            else
            {
                labelCoinCount.text = string.Format("{0}-{1}", coinCardCount, totalCoinCount);
            }
            

            // Rows are added in legendary, epic, rare order, and a rarity with zero cards gets no
            // row.
            if (legendaryCardCount > 0)
            {
                battleShipType type;

                type.icon = "img_ship_legendary";
                type.num = legendaryCardCount;

                battleShipTypeList.Add(type);
            }

            if (epicCardCount > 0)
            {
                battleShipType type;

                type.icon = "img_ship_epic";
                type.num = epicCardCount;

                battleShipTypeList.Add(type);
            }

            if (rareCardCount > 0)
            {
                battleShipType type;

                type.icon = "img_ship_rare";
                type.num = rareCardCount;

                battleShipTypeList.Add(type);
            }

            //这里需要特殊处理一下，策划那边所说当开的宝箱中没有卡片（白，蓝，紫，橙）的时候需要特殊显示。
            //如果白，蓝，橙，卡都没有，那么就只显示抽到的船的张数
            if (battleShipTypeList == null || battleShipTypeList.Count == 0)
            {
                singleShipCountShowContent.SetActive(true);
                shipCountShowContent.SetActive(false);
                singleShipCount.text = totalCardCount.ToString();
                toolbarStackCount++;
            }
            else //其他情况要显示具体的白，蓝，紫，橙卡的数量，之所以设置成白，蓝，紫，橙卡的数量，是因为策划说如果是一张的话，前端需要展示一张，如果是两张的话，前端需要展示两张，而且是分别按，橙，紫，蓝，白的顺序排列下来。
            {
                singleShipCountShowContent.SetActive(false);
                shipCountShowContent.SetActive(true);
                labelTotalShipCount.text = totalCardCount.ToString();
                toolbarStackCount = toolbarStackCount + 2;
            }

            // The coin block is shown, and counted, only when the total coin count is above one.
            if (totalCoinCount <= 1)
            {
                coinCountContent.SetActive(false);
            }
            else
            {
                toolbarStackCount++;
                coinCountContent.SetActive(true);
            }


            int itemCount = battleShipTypeList.Count;

            // 初始化
            if (itemCount > gridShipTypeAndNum.transform.childCount)
            {
                // Clones the row prefab into the grid until it has one child per rarity row.
                while (itemCount > gridShipTypeAndNum.transform.childCount)
                {
                    NGUITools.AddChild(gridShipTypeAndNum.gameObject, battleshipTypeAndNumObj);
                }
            }

            // 销毁
            else
            {
                while (itemCount < gridShipTypeAndNum.transform.childCount)
                {
                    NGUITools.Destroy(gridShipTypeAndNum.transform.GetChild(0));
                }
            }

            // 刷新数据
            for (int i = 0; i < itemCount; i++)
            {
                // The UIGrid's child i receives list entry i, so the rows keep the legendary,
                // epic, rare order.
                UIBattleShipTypeAndNumCtrl ctrl = gridShipTypeAndNum.GetChild(i).GetComponent<UIBattleShipTypeAndNumCtrl>();

                battleShipType type = battleShipTypeList[i];
                ctrl.SetData(type.icon, type.num);
            }
            // Example: league level 0, no rarity rows and one coin give a count of 1, so the
            // header stays hidden; league level 3 with rarity rows gives 3 and shows it.
            if (toolbarStackCount > 1)
            {
                leagueTitleContainer.gameObject.SetActive(true);
            }
            else
            {
                leagueTitleContainer.gameObject.SetActive(false);
            }

            // After the grid layout is queued, the table is repositioned and its GameObject is
            // switched off and on, which runs its disable and enable handlers again.
            gridShipTypeAndNum.repositionNow = true;
            //刷新完战船卡的类型和具体的数量以后，才允许考宝箱。
            openBoxCollider.SetActive(true);
            tableLeagueTitlel.Reposition();
            tableLeagueTitlel.gameObject.SetActive(false);
            tableLeagueTitlel.gameObject.SetActive(true);
        }

        /// <summary>
        /// Picks are ignored while the camera is moving, so neither the chest nor a ship reacts in
        /// mid-flight.
        /// </summary>
        public override void OnSceneObjectPicked(GameObject go)
        {
            if (go != null
                && !mIsCameraMoving)
            {
                // 点击宝箱
                if (go.CompareTag("chest"))
                {
                    // 禁掉多次点击
                    go.tag = "Untagged";

                    // The chest grows to 1.05 and back in two 0.08 second yoyo loops, so the open
                    // starts about 0.16 seconds after the tap.
                    go.transform.DOScale(1.05f, 0.08f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.InOutSine).OnComplete(() =>
                    {
                        if(onChestSelected!=null)
                        {
                            onChestSelected();
                        }
                        
                        PlayOpenChestAnimation();
                    });
                }
                // 点击船
                else
                {
                    // The OpenChestShipView sits on the parent of the picked object. Gold ships
                    // play the merchant pickup sound and all other types play the battleship
                    // pickup sound.
                    if (go.transform.parent != null)
                    {
                        OpenChestShipView shipView = go.transform.parent.GetComponent<OpenChestShipView>();
                        if (shipView != null)
                        {
                            switch (shipView.Type)
                            {
                                case OpenChestShipView.ShipViewType.GoldenShip:
                                    SoundManager.Instance.PlaySoundEffect("sfx_merchant_pickup_once");                      
                                    break;
                                case OpenChestShipView.ShipViewType.NormalShip:
                                    SoundManager.Instance.PlaySoundEffect("sfx_battleship_pickup_once");
                                    break;
                                default:
                                    SoundManager.Instance.PlaySoundEffect("sfx_battleship_pickup_once");
                                    break;
                            }

                            DoPreview(shipView);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// android系统下，为了防止误操作关掉本界面，需要引导完并且战舰详情关闭了以后才能响应点返回按钮
        /// </summary>
        protected override void OnBackPressed()
        {
            // Works only after the node is fully open, all tutorials are done, none is running and
            // no character dialog is showing. It then closes the skill panel and presses close
            // only if that button is already visible, which is not the case until Shoot finishes.
            if (cycle != UICycle.Openned) return;
            if (TuitionMgr.Instance.IsAllTuitionDone() && TuitionMgr.Instance.IsInTuition == false && !UICharacterAndDialogCtrl.IsActive())
            {
                UIShipSkill.CloseUI();
                if (buttonClose.gameObject.activeSelf)
                {
                    OnButtonCloseClick();
                }
            }
        }

        /// <summary>
        /// A call made while another move is running is dropped, and so is its callback. The
        /// duration is the distance divided by CameraMoveSpeed: a target 10 units away takes 2
        /// seconds. Position and rotation run together, and the callback is appended after both
        /// finish.
        /// </summary>
        private void DoCameraMoving(Vector3 targetPosition, Quaternion targetRotation, TweenCallback onCompleted)
        {
            if (mIsCameraMoving)
            {
                return;
            }

            mIsCameraMoving = true;

            float distance = Vector3.Distance(targetPosition, mChestCamera.position);
            float playTime = distance / CameraMoveSpeed;

            Sequence sequence = DOTween.Sequence();
            sequence.Join(mChestCamera.DOMove(targetPosition, playTime));
            sequence.Join(mChestCamera.DORotate(targetRotation.eulerAngles, playTime));
            sequence.AppendCallback(() =>
            {
                mIsCameraMoving = false;

                if (onCompleted != null)
                {
                    onCompleted();
                }
            });
        }

        /// <summary>
        /// 备份主界面的相机图能，并且关闭主界面相机
        /// </summary>
        private void BackUpMainCamera()
        {
            // 复制宝箱相机并设为当前
            {
                // The prefab camera is deactivated and cloned, and the clone is moved to the scene
                // root, so it no longer follows the sea-surface container.
                mChestCamera.gameObject.SetActive(false);

                GameObject cloneGo = (GameObject)Object.Instantiate(mChestCamera.gameObject);
                mChestCamera = cloneGo.transform;
                mChestCamera.parent = null;
                mChestCamera.gameObject.SetActive(true);
            }

            // 禁用相机移动
            {
                // The current Commander camera permissions are saved so that RecoverMainCamera can
                // write the same values back.
                mEnableMoveCamera = Commander.Instance.EnableMoveCamera;
                mEnableRotCamera = Commander.Instance.EnableRotateCamera;
                mEnableZoomCamera = Commander.Instance.EnableZoomCamera;

                Commander.Instance.EnableMoveCamera = false;
                Commander.Instance.EnableRotateCamera = false;
                Commander.Instance.EnableZoomCamera = false;
            }
            
            // 关闭主相机
            {
                // Camera.main must exist at this point. Its GameObject is remembered and
                // deactivated, and the clone later takes its tag and culling mask, so Camera.main
                // resolves to the clone while the panel is open.
                mMainCamera = Camera.main.gameObject;
                mMainCamera.SetActive(false);

                // 把宝箱相机添加到raygast中
                {
                    // The clone is appended to the ScreenRaycaster camera list so that screen
                    // picks can also be cast through it.
                    ScreenRaycaster ray = UserInput.Instance.GetComponent<ScreenRaycaster>();
                    List<Camera> cameraList = new List<Camera>(ray.Cameras);
                    cameraList.Add(mChestCamera.GetComponent<Camera>());
                    ray.Cameras = cameraList.ToArray();

                    mChestCamera.tag = mMainCamera.tag;
                    mChestCamera.GetComponent<Camera>().cullingMask = mMainCamera.GetComponent<Camera>().cullingMask;
                }
            }
        }

        /// <summary>
        /// 恢复主界面的相机，销毁备份的相机
        /// </summary>
        private void RecoverMainCamera()
        {
            // The clone is removed from the raycaster and destroyed only when both UserInput and
            // the clone still exist; the steps after this block run in every case.
            if (UserInput.Instance != null
                && UserInput.Instance.transform != null
                && mChestCamera != null)
            {
                // 从RayCast中移除宝箱相机
                {
                    ScreenRaycaster ray = UserInput.Instance.GetComponent<ScreenRaycaster>();
                    List<Camera> cameraList = new List<Camera>(ray.Cameras);
                    cameraList.Remove(mChestCamera.GetComponent<Camera>());
                    ray.Cameras = cameraList.ToArray();
                }

                // 移除宝箱相机队形Tag为Untag，因为主相机的tag为mainCamera，所以这里要给个default标签，避免冲突
                {
                    mChestCamera.tag = "Untagged";
                }

                // 销毁宝箱相机
                {
                    GameObject.Destroy(mChestCamera.gameObject);
                }
            }

            // 还原设置
            {
                // The saved permissions and the main camera are restored even when the clone could
                // not be cleaned up.
                Commander.Instance.EnableMoveCamera = mEnableMoveCamera;
                Commander.Instance.EnableRotateCamera = mEnableRotCamera;
                Commander.Instance.EnableZoomCamera = mEnableZoomCamera;
            }

            // 相机
            {
                if (mMainCamera != null)
                {
                    mMainCamera.SetActive(true);
                }
            }
        }

        /// <summary>
        /// 显示探险船
        /// </summary>
        private void ShowExplorationShip()
        {
            mExplorationShipTransform.gameObject.SetActive(true);
        }

        /// <summary>
        /// 隐藏探险船
        /// </summary>
        private void HideExplorationShip()
        {
            mExplorationShipTransform.gameObject.SetActive(false);
        }

        /// <summary>
        /// 这里是点击船以后，展示战船详情UI：具体包含具体的几张战船卡，以及战船详情按钮。
        /// </summary>
        /// <param name="shipView"></param>
        private void DoPreview(OpenChestShipView shipView)
        {
            //这个是用于当船点击展示时，可以点击返回按钮隐去船的介绍页面
            currentPreviewShipView = shipView;
            // The view is recorded as current before the null check, so a ship without a model
            // becomes current but starts no preview.
            if (shipView.ShipGameObject == null)
            {
                return;
            }

            mIsPreviewing = true;

            // 预览点
            {
                // The ship model must contain children named show_camera_preview and
                // dummy_preview; the camera moves to the first and looks at the second.
                mCameraPreview = shipView.ShipGameObject.transform.Find("show_camera_preview");
                mPointPreview = shipView.ShipGameObject.transform.Find("dummy_preview");

                // Builds an up vector perpendicular to the view direction. Example: forward
                // (0,0,1) gives right (-1,0,0) and up (0,1,0), the same as world up for a level
                // view.
                Vector3 forward = mPointPreview.position - mCameraPreview.position;
                Vector3 right = Vector3.Cross(forward, Vector3.up);
                Vector3 up = Vector3.Cross(right, forward);
                Quaternion rotation = Quaternion.LookRotation(forward, up);

                // 其他船都隐掉
                {
                    // Every other ship model is hidden and loses its highlight; only the picked
                    // ship stays in view.
                    for (int i = 0; i < mOpenedChest.ShipViewList.Count; ++i)
                    {
                        if (mOpenedChest.ShipViewList[i].ShipGameObject != null
                            && mOpenedChest.ShipViewList[i] != shipView)
                        {
                            mOpenedChest.ShipViewList[i].ShipGameObject.SetActive(false);
                            mOpenedChest.ShipViewList[i].HideHighLight();
                        }
                    }
                }
                currentPreviewShipView.HideHighLight();
                currentPreviewShipView.HideFloatInfoTarget();
                HideRepurchaseButton();
                // The preview UI appears only after the camera arrives; if a move is already
                // running, this move and its callback are dropped.
                DoCameraMoving(mCameraPreview.position, rotation, ShowPreviewUI);
            }
        }

        /// <summary>
        /// 把传入的战船信息赋值给图表和属性
        /// </summary>
        /// <param name="battleShipData">战船对应的数据</param>
        private void RefreshUIData(BattleShipModel battleShipData)
        {
            //清空上一个战船的属性（排除第一种情况）
            mBattleShipSkillList.Clear();
            // The labels and the shape sprite come from the ship's prototype, and quality also
            // sets the label colour and outline.
            shipQuality.text = battleShipData.GetBattleShipQualityText();
            shipQuality.color = ShipUtils.GetBattleShipTitleTextNormalColor(battleShipData.Protype.Quality);
                //把不同品质文案的颜色赋给底纹颜色
            ShipUtils.SetBattleShipRarityTypeColorOutline8(shipQuality);
            shipRace.text = battleShipData.GetBattleShipRaceText();
            shipShape.spriteName = ShipUtils.GetBattleShipShapeSpriteName(battleShipData.Protype);
            shipShape.MakePixelPerfect();
            shipSeaArea.text = battleShipData.Protype.Seaarea.ToString();
            shipLucky.text = battleShipData.Protype.Lucky.ToString();

            mBattleShipSkillList.AddRange(ShipUtils.GetCurrentLevelBattleShipSkillInfos(battleShipData.Protype));




            // 数据刷新
            if (mBattleShipSkillList != null)
            {

                // Each pass destroys one extra child or adds one missing child, ending when the
                // child count equals the skill count.
                while (true)
                {
                    int itemCount = mBattleShipSkillList.Count;

                    // 销毁
                    if (skillGrid.transform.childCount > itemCount)
                    {
                        NGUITools.Destroy(skillGrid.transform.GetChild(0).gameObject);

                    }

                    // 初始化
                    else if (skillGrid.transform.childCount < itemCount)
                    {
                        GameObject newGo = NGUITools.AddChild(skillGrid.gameObject, skillItemPrefab);
                    }
                    else
                    {
                        break;
                    }
                }

                UIGrid grid4ShipAttr = skillGrid.GetComponent<UIGrid>();
                grid4ShipAttr.Reposition();
            }

            // 显示数据
            for (int i = 0; i < skillGrid.transform.childCount; ++i)
            {
                GameObject item = skillGrid.transform.GetChild(i).gameObject;

                UIBattleShipSkillItemControl battleShipAttrItemCtrl = item.GetComponent<UIBattleShipSkillItemControl>();

                if (battleShipAttrItemCtrl != null)
                {

                    battleShipAttrItemCtrl.SetData(mBattleShipSkillList[i], battleShipData, RelativePivot.Right);
                }
            }
        }

        /// <summary>
        /// 预览战船点击返回按钮。
        /// </summary>
        private void StopPreview()
        {
            // Every ship that has a model is shown again with its float title refreshed and its
            // highlight restored. The camera then returns to the look-down point, and the
            // repurchase button comes back only when it arrives.
            mIsPreviewing = false;

            // 其他船都显示
            {
                for (int i = 0; i < mOpenedChest.ShipViewList.Count; ++i)
                {
                    OpenChestShipView shipView = mOpenedChest.ShipViewList[i];
                    if (shipView.ShipGameObject != null)
                    {
                        shipView.ShipGameObject.SetActive(true);
                        shipView.ShowFloatInfoTarget();
                        if (shipView.FloatInfoTarget.FloatInfo is UIBattleShipFloatInfo)
                        {
                            (shipView.FloatInfoTarget.FloatInfo as UIBattleShipFloatInfo).RefreshBattleShipFloatInfo();
                        }
                        shipView.ShowHighLight();
                    }
                }
            }
            // UI 关闭
            {
                ShipUtils.StopDoTweenShipUpgradeArrowAnimation(spriteArrow.gameObject);
                HidePreviewUI();
                DoCameraMoving(mDummyLookDownPoint.position, mDummyLookDownPoint.rotation, () =>
                {
                    ShowRepurchaseButton();
                });
            }
        }

        /// <summary>
        /// 创建的出水以后，摇摆的那些效果
        /// </summary>
        /// <param name="shipView"></param>
        private void DoShowEffect(OpenChestShipView shipView)
        {
            // Ships without a model get no landing effect, no title and no rise.
            if (shipView == null || shipView.ShipGameObject == null)
            {
                return;
            }

            PlayFallAnimation(shipView.transform);

            GameObject shipMesh = shipView.ShipGameObject;
            shipMesh.SetActive(true);
            ShipMaterial shipMaterial = shipMesh.GetComponent<ShipMaterial>();
            if (shipMaterial != null)
            {
                // The material fades in over 0.75 × 1.5 = 1.125 seconds.
                shipMaterial.StartFadeIn(shipView.BattleShipProtype.Quality, 0.75f * 1.5f);
            }

            // Puts the float title at world height 1.5: a title target at y 0.4 gets an offset of
            // 1.1.
            Vector3 titleOffset = new Vector3(0f, 1.5f - shipView.FloatInfoTarget.Target.position.y, 0f);

            if (shipView.Type == OpenChestShipView.ShipViewType.NormalShip)
            {
                BattleShipModel battleShipModelMode = ShareData.Instance.LocalPlayer.FleetModel.GetBattleShipModeByProtypeId(shipView.BattleShipProtype.Id);
                //判断这张卡是否解锁
                var isUnlock = battleShipModelMode.Level == 1 && battleShipModelMode.CardNum == shipView.CardCount;
                shipView.ShowBattleShipFloatTitle(titleOffset, 1f, 1f, battleShipModelMode, UIBattleShipFloatInfo.ViewMode.OpenChest, shipView.CardCount, isUnlock);
            }
            else
            {
                // Gold ships show the coin amount as a common-quality title instead of a
                // battleship title.
                string prefixColor = "";
                string colorfulText = "";
                ShipUtils.GetColoredCardTitle(EnumShipQuality.Common, MyLocalization.GetString("text_resource_type_coin"), shipView.Gold, out prefixColor, out colorfulText);
                shipView.ShowCommonFloatTitle(titleOffset, 1f, 1f, colorfulText, prefixColor, Color.white, Color.white);
            }

            shipView.ShowHighLight();

            // The model starts 2 units below its point at scale zero. Over 1.2 seconds it grows
            // with OutExpo and rises along sinkCurve, whose peak of about 1.044 lifts it about
            // 0.088 units above the point before it settles.
            shipMesh.transform.position = shipView.transform.position - Vector3.up * 2;
            shipMesh.transform.localScale = Vector3.zero;
            shipMesh.transform.DOScale(1f, 1.2f).SetEase(Ease.OutExpo);
            shipMesh.transform.DOMove(shipView.transform.position, 1.2f).SetEase(sinkCurve);
        }

        /// <summary>
        /// 播放船从宝箱里掉出来的光效
        /// </summary>
        /// <param name="point"></param>
        private void PlayFallAnimation(Transform point)
        {
            VO<FXSpawnPool>.It.SpawnFXToPoint("effect_luochuan", point);
        }

        /// <summary>
        /// 加载海洋以及相关数据
        /// </summary>
        private void LoadSeaSurface()
        {
            // If the surface cannot be enabled, the method returns early and every dummy transform
            // stays unassigned.
            SeaSurface.SeaSurface seaSurface = SeaSurfaceManager.Instance.EnableSingleSurface("prefab_open_box");
            if (seaSurface == null)
            {
                return;
            }

            Transform container = seaSurface.gameObject.transform;

            mExplorationShipTransform = container.Find("prefab_explorationship_openbox");
            mDummyStartPoint = container.Find("dummy_start");
            mDummyOpenPoint = container.Find("dummy_open");
            mDummyLookUpPoint = container.Find("dummy_up");
            mDummyLookDownPoint_16_9 = container.Find("dummy_fall");
            //4：3的镜头。
            mDummyLokkDownPoint_4_3 = container.Find("dummy_fall_43");
            mDummyShootPoint = container.Find("dummy_shoot");

            mDummyBoxPoint= mExplorationShipTransform.Find("body/dummy_box");

            // Example: against a standard aspect of 16:9 (about 1.778), a 4:3 device (about 1.333)
            // is more than 0.01 narrower, so the 4:3 look-down point is used.
            mDummyLookDownPoint = mDummyLookDownPoint_16_9;

            // 长宽比发生了变化用4：3
            if (BaseAspect.Instance.DeviceAspect - BaseAspect.Instance.StandardAspect <= -0.01f)
            {
                mDummyLookDownPoint = mDummyLokkDownPoint_4_3;
            }

            mDummyShipPointList.Clear();

            Transform shipPositionPoint = null;
            // The slot count is the card count plus one for the gold ship. Three cards select
            // "ship_position_04"; no cards with gold select "ship_position_01"; no cards and no
            // gold select "ship_position_00".
            int count = mOpenedChest.ChestResult.cardList.Count + 1;
            // 玩家只获得金币时显示金币船
            if (count == 1 && mOpenedChest.ChestResult.gold == 0)
            {
                count--;
            }
            shipPositionPoint = container.Find(string.Format("ship_position_{0:D2}", count));

            // The gold ship point is always added first, at index 0; the numbered points follow
            // from 01 upward until a name is not found.
            Transform goldShipPositionPoint = shipPositionPoint.Find("dummy_ship_goldship");
            mDummyShipPointList.Add(goldShipPositionPoint);

            if (shipPositionPoint != null)
            {
                for (int i = 1; ; ++i)
                {
                    string pointName = string.Format("dummy_ship_position{0:D2}", i);

                    Transform point = shipPositionPoint.Find(pointName);

                    if (point == null)
                    {
                        break;
                    }

                    mDummyShipPointList.Add(point);
                }
            }

            // The prefab camera starts at the start point; BackUpMainCamera clones it from this
            // pose.
            mChestCamera = container.Find("Camera");
            mChestCamera.position = mDummyStartPoint.position;
            mChestCamera.rotation = mDummyStartPoint.rotation;
        }

        /// <summary>
        /// 显示UI预览
        /// </summary>
        private void ShowPreviewUI()
        {
            if (currentPreviewShipView == null)
            {
                return;
            }
            previewContent.SetActive(true);

            // Both branches reuse labelCartCount with the same format string: battleships show
            // their card count and gold ships show their gold amount.
            labelShipName.text = currentPreviewShipView.ColoredShipNameWithLevel;
            ShipUtils.SetBattleShipTitleTextGradientColor(labelShipName, currentPreviewShipView.Quality);

            if (currentPreviewShipView.Type == OpenChestShipView.ShipViewType.NormalShip)
            {
                // 显示战船属性
                shipInfoContent.SetActive(true);

                labelCartCount.text = string.Format(MyLocalization.GetString("text_cards_count"), currentPreviewShipView.CardCount);
                labelCartCount.color = ShipUtils.GetBattleShipTitleTextNormalColor(currentPreviewShipView.Quality);

                //把不同品质文案的颜色赋给底纹颜色
                ShipUtils.SetBattleShipRarityTypeColorOutline8(labelCartCount);

                // The fleet model is stored in mBattleShipModel because RefreshProgress and
                // RefreshTips read it next.
                mBattleShipModel = ShareData.Instance.LocalPlayer.FleetModel.GetBattleShipModeByProtypeId(currentPreviewShipView.BattleShipProtype.Id);

                RefreshUIData(mBattleShipModel);
            }
            else
            {
                // 不显示战船属性
                shipInfoContent.SetActive(false);

                labelCartCount.text = string.Format(MyLocalization.GetString("text_cards_count"), currentPreviewShipView.Gold);
                ShipUtils.SetBattleShipTitleTextGradientColor(labelCartCount, EnumShipQuality.None);
            }

            RefreshProgress();

            RefreshTips();
        }

        /// <summary>
        /// 刷新进度条
        /// </summary>
        private void RefreshProgress()
        {
            // Example: 4 cards with 10 needed for the next level give a slider value of 0.4 and
            // the text "4/10". With no next level, the per-quality cap from the global config is
            // used as the divisor.
            if (currentPreviewShipView.Type == OpenChestShipView.ShipViewType.NormalShip)
            {
                sliderProgress.gameObject.SetActive(true);

                BattleShipUpgradeProtype nextLevelUpgradeProtype = mBattleShipModel.GetNextLevelUpgradeProtype();
                if (nextLevelUpgradeProtype != null)
                {
                    int cardNumForNextLevelUp = nextLevelUpgradeProtype.Card;

                    sliderProgress.value = mBattleShipModel.CardNum * 1f / cardNumForNextLevelUp;

                    labelProgress.text = string.Format("{0}/{1}", mBattleShipModel.CardNum, cardNumForNextLevelUp);
                }
                else
                {
                    int maxLevel = SailCraftGlobalConfig.Instance.battleShipMaxLevelCanHoldCardCountLimitDict[mBattleShipModel.Protype.Quality];
                    sliderProgress.value = mBattleShipModel.CardNum * 1f / maxLevel;
                    labelProgress.text = string.Format("{0}/{1}", mBattleShipModel.CardNum, maxLevel);
                }

                spriteForeground.spriteName = mBattleShipModel.GetCardProgressForegroundSpriteName();

                spriteArrow.spriteName = mBattleShipModel.GetCardProgressArrowsSpriteName();
                // The arrow is hidden when the model gives no sprite name for it.
                spriteArrow.enabled = !string.IsNullOrEmpty(spriteArrow.spriteName);
            }
            else
            {
                sliderProgress.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// 刷新小船升级提示
        /// </summary>
        private void RefreshTips()
        {
            if (currentPreviewShipView.Type == OpenChestShipView.ShipViewType.NormalShip)
            {
                labelTips.gameObject.SetActive(true);

                // The callback receives the reason an upgrade is not possible, or None when it is;
                // other reasons leave the tip active as set above.
                mBattleShipModel.IsCanUpgrade((failedType) =>
                {
                    switch (failedType)
                    {
                        case EnumFaildType.CardNumNotEnough:
                            //这种情况下，等所有卡片详情都播放完了，判断战船的级别是否是1，并且判断在没有放弃卡片前的卡片数量与获得的数量一致
                            if (mBattleShipModel.Level == 1 && currentPreviewShipView.CardCount == mBattleShipModel.CardNum)
                            {
                                labelTips.gameObject.SetActive(true);
                                labelTips.text = MyLocalization.GetString("text_battleship_unlock");
                            }
                            else
                            {
                                labelTips.gameObject.SetActive(false);
                            }
                            break;
                        case EnumFaildType.None:
                            // There are enough cards for the next level: the arrow animates only
                            // if the upgrade cost can also be paid, but the upgrade tip shows
                            // either way.
                            BattleShipUpgradeProtype protype = mBattleShipModel.GetNextLevelUpgradeProtype();
                            CostStruct cost = protype.Cost;

                            if (CostStruct.IsEnoughCost(cost) == EnumFaildType.None)
                            {
                                ShipUtils.PlayDoTweenShipUpgradeArrowAnimation(spriteArrow.gameObject);
                            }
                            else
                            {
                                ShipUtils.StopDoTweenShipUpgradeArrowAnimation(spriteArrow.gameObject);
                            }
                            labelTips.gameObject.SetActive(true);
                            labelTips.text = MyLocalization.GetString("text_battleship_can_upgrade");
                            break;
                        case EnumFaildType.AlreadyTopLevel:
                            labelTips.gameObject.SetActive(false);
                            break;
                    }
                });
            }
            else
            {
                labelTips.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// 隐藏预览UI
        /// </summary>
        private void HidePreviewUI()
        {
            previewContent.SetActive(false);
        }

        private void ShowCloseButton()
        {
            buttonClose.gameObject.SetActive(true);
        }

        private void HideCloseButton()
        {
            buttonClose.gameObject.SetActive(false);
        }

        private void ShowRepurchaseButton()
        {
            // The button is shown only for chests opened from the shop whose shop item is not
            // time-limited or still has purchases left.
            if (mOpenedChest.ComeFromShop)
            {
                var shopItem = ShopData.Instance.GetChestShopItem(mOpenedChest.ChestProtype.Id);
                if (shopItem != null)
                {
                    if (shopItem.Type != EnumShopItemBuyType.Time || shopItem.LeftBuyTimes > 0)
                    {
                        UIUtils.SetCostIconAndLabel(ShopData.Instance.GetChestShopItem(mOpenedChest.ChestProtype.Id).Cost, spriteCost, labelCost);
                        spriteChest.spriteName = mOpenedChest.ChestProtype.Icon;
                        buttonRepurchase.gameObject.SetActive(true);
                    }
                }
            }
        }

        private void HideRepurchaseButton()
        {
            buttonRepurchase.gameObject.SetActive(false);
        }

        /// <summary>
        /// 加载宝箱
        /// </summary>
        private void LoadChest()
        {
            GameObject prefab = AssetBundleUtils.Load<GameObject>(mOpenedChest.ChestProtype.AppearanceBundleName, mOpenedChest.ChestProtype.AppearancePrefabName);
            // The chest is parented to the box dummy on the exploration ship, and its "chest" tag
            // lets OnSceneObjectPicked recognise it.
            GameObject box = Instantiate(prefab, mDummyBoxPoint) as GameObject;
            box.transform.position = mDummyBoxPoint.position;
            box.transform.localRotation = Quaternion.Euler(Vector3.zero);
            box.tag = "chest";

            // The ChestView events start the camera shake and then Shoot; the "opening" child
            // stays hidden until PlayOpenChestAnimation.
            ChestView chestView = box.AddComponent<ChestView>();
            chestView.onChestOpen += Shoot;
            chestView.onChestShake += StartShake;
            mBox = box.transform;

            mBoxAnimator = mBox.GetComponent<Animator>();
            mBox.transform.Find("opening").gameObject.SetActive(false);

            // 显示宝箱名称
            {
                // A float title with the localized chest name is attached at the chest's name01
                // child and styled with a gradient and outline; Shoot destroys it.
                mChestFloatInfoTarget = FloatInfoTarget.Get(mBox.gameObject);

                Transform nameTarget = mBox.Find("name01");
               
                mChestFloatInfoTarget.Target = nameTarget;
                string itemName = MyLocalization.GetString(mOpenedChest.ChestProtype.NameKey);

                mChestFloatInfoTarget.ShowCommonFloatInfo(Vector3.zero, 1f, 1f, itemName, string.Empty, Color.white, Color.white);
                mChestFloatInfoTarget.FloatInfo.labelTitle.fontSize = 43;
                mChestFloatInfoTarget.FloatInfo.labelTitle.applyGradient = true;
                mChestFloatInfoTarget.FloatInfo.labelTitle.gradientTop = new Color(248 / 255f, 243 / 255f, 181 / 255f);
                mChestFloatInfoTarget.FloatInfo.labelTitle.gradientBottom = new Color(156 / 255f, 111 / 255f, 69 / 255f);
                mChestFloatInfoTarget.FloatInfo.labelTitle.effectStyle = UILabel.Effect.Outline8;
                mChestFloatInfoTarget.FloatInfo.labelTitle.effectColor = new Color(84 / 255f, 56 / 255f, 7 / 255f);
                mChestFloatInfoTarget.FloatInfo.labelTitle.effectDistance = new Vector2(1002f, 1002f);
            }
        }

        /// <summary>
        /// 销毁宝箱相关资源
        /// </summary>
        private void DestroyChest()
        {
            if (mBox != null)
            {
                GameObject.Destroy(mBox.gameObject);
            }
        }

        /// <summary>
        /// 播放打开宝箱动画
        /// </summary>
        private void PlayOpenChestAnimation()
        {
            // Sets the Animator's Open flag and shows the opening child; both the tap path and the
            // open-box button go through here.
            mBoxAnimator.SetBool("Open", true);
            mBox.transform.Find("opening").gameObject.SetActive(true);
        }

        /// <summary>
        /// 摇晃镜头
        /// </summary>
        private void StartShake()
        {
            // Saves the camera rotation, then starts a 5 second shake after a 0.5 second delay;
            // Shoot kills the shake and puts the saved rotation back.
            mOriginalRotation = mChestCamera.rotation;
            mShakeTweener = mChestCamera.DOShakeRotation(5f, mOpeningRotationStrength, 30, 90, true).SetEase(Ease.Linear);
            mShakeTweener.SetDelay(0.5f);
        }

        /// <summary>
        /// 镜头上摇，然后自行落地
        /// </summary>
        private void Shoot()
        {
            LoggerSingleton<AppLogger>.Info("关掉上面的title");
            //当船在空中以后，把combutton和宝箱的名字关掉
            leagueTitleContainer.SetActive(false);
            // 隐藏宝箱名
            if (mChestFloatInfoTarget != null)
            {
                Destroy(mChestFloatInfoTarget);
                mChestFloatInfoTarget = null;
            }

            // Kill(true) completes the shake first, and the saved rotation is then assigned so the
            // camera does not keep a shaken angle.
            mShakeTweener.Kill(true);
            mChestCamera.rotation = mOriginalRotation;

            // Start values for the max and min accumulation below.
            mRiseTime = 0;
            mFallTime = float.MaxValue;

            float riseTime, fallTime;
            Sequence sequence = DOTween.Sequence();
            Tweener cameraShaker = null;

            // Example: 3 cards give four ship views; with four or more points all four are
            // launched, and with only three points the fourth is skipped.
            int shootCount = Mathf.Min(mOpenedChest.ChestResult.cardList.Count + 1, mDummyShipPointList.Count);
            // Touch stays disabled until the final callback of the sequence below.
            UIMgr.Instance.DisableTouch();
            for (int i = 0; i < shootCount; ++i)
            {
                OpenChestShipView shipView = mOpenedChest.ShipViewList[i];
                if (shipView.ShipGameObject == null)
                {
                    continue;
                }
                shipView.transform.position = mDummyShipPointList[i].position;
                shipView.transform.rotation = mDummyShipPointList[i].rotation;



                GameObject effect = OpenedChest.SpawnAnchor(shipView.Quality);

                effect.transform.position = mDummyShootPoint.position;

                Sequence effectSequence = DOTween.Sequence();
                // The anchor effect flies from the shoot point to half a unit below ship point i;
                // the second argument grows by 2 per ship (15, 17, 19…), and the call reports this
                // flight's rise and fall times.
                Tweener bullet = effect.transform.DoGravityParabola(mDummyShipPointList[i].position - Vector3.up * 0.5f/*这里控制最终开出船飘动的高度*/,15f + i * 2, 49, out riseTime, out fallTime).SetEase(Ease.Linear);
                bullet.OnComplete(() =>
                {
                    // The landing shake is created only by the first projectile to land; the
                    // captured local is shared by every callback.
                    if (cameraShaker == null)
                    {
                        cameraShaker = mChestCamera.DOShakeRotation(1f, mShakeStrength, 30, 90, true).SetEase(Ease.Linear);
                    }

                    // On landing, the ship rises out of the water and the anchor effect is
                    // despawned by a coroutine.
                    DoShowEffect(shipView);
                    CoroutineUtil.StartMonoCoroutine(OpenedChest.DespawnAnchor(effect.transform));
                });
                effectSequence.Append(bullet);

                // Projectiles are joined so they fly together; the sequence then waits 0.7 seconds
                // after the longest flight before showing the buttons.
                sequence.Join(effectSequence);

                // Example: rise times 0.8 and 0.9 and fall times 1.3 and 1.1 leave 0.9 and 1.1,
                // which the offsets below turn into 0.7 and 0.5.
                mRiseTime = Mathf.Max(mRiseTime, riseTime);
                mFallTime = Mathf.Min(mFallTime, fallTime);
            }

            PlayOpenChestBgm();

            sequence.AppendInterval(0.7f);//这里控制的是最下面开宝箱那个动画播放完成时机，当船飘飞回来了。播放一会然后展示地图
            sequence.AppendCallback(() =>
            {

                ShowCloseButton();
                ShowRepurchaseButton();
                
                UIMgr.Instance.EnableTouch();

                if (onOpenChestCompleted != null)
                {
                    onOpenChestCompleted();
                }
            });

            // 船从天空飞到出水点

            const float riseTimeOffset = 0.2f; // 上升的时间偏移量
            const float fallTimeOffset = 0.6f; // 下降的时间偏移量


            // The camera ends its rise 0.2 seconds early, waits that long, then descends 0.6
            // seconds faster than the shortest fall.
            mRiseTime -= riseTimeOffset;
            mFallTime -= fallTimeOffset;

            // 取景器上移

            mIsCameraMoving = true;
            // The flag is set directly rather than through DoCameraMoving and is cleared only by
            // the final callback, so picks and closing stay blocked for the whole flight. The rise
            // tweens move, rotation and field of view to 60 together, the exploration ship is
            // hidden at the top, and the camera then descends and snaps exactly onto the look-down
            // point.
            Sequence sequence1 = DOTween.Sequence();

            // 镜头上升
            sequence1.Join(mChestCamera.DOMove(mDummyLookUpPoint.position, mRiseTime).SetEase(Ease.OutExpo));
            sequence1.Join(mChestCamera.DORotate(mDummyLookUpPoint.rotation.eulerAngles, mRiseTime).SetEase(Ease.OutExpo));
            sequence1.Join(mChestCamera.GetComponent<Camera>().DOFieldOfView(60, mRiseTime).SetEase(Ease.OutExpo));
            sequence1.AppendCallback(HideExplorationShip);
            sequence1.AppendInterval(riseTimeOffset);

            // 镜头下降
            sequence1.Append(mChestCamera.DOMove(mDummyLookDownPoint.position, mFallTime).SetEase(Ease.Linear));
            sequence1.Join(mChestCamera.DORotate(mDummyLookDownPoint.rotation.eulerAngles, mFallTime).SetEase(Ease.Linear));
            sequence1.AppendCallback(() =>
            {
                mIsCameraMoving = false;
                mChestCamera.position = mDummyLookDownPoint.position;
                mChestCamera.rotation = mDummyLookDownPoint.rotation;
            });

            // 和上摇节奏保持一致
            sequence1.SetDelay(0.1f);
        }

        /// <summary>
        /// 播放打开宝箱后的BGM
        /// </summary>
        private void PlayOpenChestBgm()
        {
            // Starts at Common and ignores views with no quality, so only Rare, Epic and Legendary
            // ships can raise it and choose a sting; any other result plays nothing.
            EnumShipQuality highestQuality = EnumShipQuality.Common;

            foreach (OpenChestShipView shipView in mOpenedChest.ShipViewList)
            {
                if (shipView.Quality != EnumShipQuality.None && highestQuality < shipView.Quality)
                {
                    highestQuality = shipView.Quality;
                }
            }

            LoggerSingleton<AppLogger>.Info("打开宝箱中船的最高品质：" + highestQuality);
            switch (highestQuality)
            {
                case EnumShipQuality.Rare:
                    SoundManager.Instance.PlaySoundEffect("bgm_rarecolor_blue_once");
                    break;
                case EnumShipQuality.Epic:
                    SoundManager.Instance.PlaySoundEffect("bgm_rarecolor_violet_once");
                    break;
                case EnumShipQuality.Legendary:
                    SoundManager.Instance.PlaySoundEffect("bgm_rarecolor_orange_once");
                    break;
                default:
                    // 没有bgm
                    break;
            }
        }

        #region Button 监听

        /// <summary>
        /// 打开宝箱按钮 点击
        /// </summary>
        public void OnButtonOpenBoxClick()
        {
            // Plays the chest's own sound effect and disables the collider before opening, without
            // raising onChestSelected.
            SoundManager.Instance.PlaySoundEffect(mOpenedChest.ChestProtype.SoundEffect);
            openBoxCollider.SetActive(false);
            PlayOpenChestAnimation();
        }

        /// <summary>
        /// 关闭按钮 点击
        /// </summary>
        public void OnButtonCloseClick()
        {
            // Ignored while the camera moves; during a preview it ends the preview instead of
            // closing the node.
            if (mIsCameraMoving)
            {
                return;
            }

            if (mIsPreviewing)
            {
                StopPreview();
            }
            else
            {
                Close();

            }
        }

        /// <summary>
        /// 回购按钮 点击
        /// </summary>
        public void OnButtonRepurchaseClick()
        {
            if (mOpenedChest.ComeFromShop)
            {
                // Opens the chest info dialog with the shop item's chest id, cost and item id.
                var shopItem = ShopData.Instance.GetChestShopItem(mOpenedChest.ChestProtype.Id);
                UIDialogManager.Instance.OpenDialog("UITreasureChestInfo", true, null, TreasureChestShowType.OnlyLeagueInLeft, shopItem.ChestId, shopItem.Cost, shopItem.Id);
            }  
        }

        /// <summary>
        /// 切换按钮点击
        /// </summary>
        public void OnSwitchAttrButtonClick()
        {
            // Slides the info panel 640 units left over 0.3 seconds, or back to zero, and swaps
            // the arrow sprite that records the state.
            if (buttonSwitch.spriteName == "btn_arrow_close")
            {
                buttonSwitch.spriteName = "btn_arrow_open";
                TweenPosition.Begin(shipInfoContent, 0.3f, new Vector3(-640, 0, 0));
            }
            else
            {
                buttonSwitch.spriteName = "btn_arrow_close";
                TweenPosition.Begin(shipInfoContent, 0.3f, Vector3.zero);
            }
        }

        #endregion

        #region EventTriggerListener

        public void OnSpaceDrag()
        {
            if (UICamera.currentTouch.dragged == space)
            {
                // Orbits the camera around the preview point about world up. Example: a drag delta
                // of 20 at 0.28125 degrees per unit turns it 5.625 degrees. mPointPreview is set
                // only once a preview has started.
                mChestCamera.transform.RotateAround(mPointPreview.position, Vector3.up, mAngularVelocityInterval * UICamera.currentTouch.delta.x);
            }
        }

        #endregion

        /// <summary>
        /// Switches global UI touch on or off through UIMgr.
        /// </summary>
        private void EnableTouch(bool enableTouch)
        {
            if (enableTouch)
            {
                UIMgr.Instance.EnableTouch();
            }
            else
            {
                UIMgr.Instance.DisableTouch();
            }
        }
    }
}
