/*
 * Shows one exploration ship in a dialog: its name, description, the owner's league, the chests it
 * can yield, a 3D preview, and a bottom panel whose content depends on the ship's lock and working
 * state. OnInit takes the ship model and, optionally, its owner. OnDialogOpen draws everything,
 * registers RefreshUIInterval with TimeMgr while hire or exploration time remains, and subscribes
 * to user-info and reconnect events. OnDialogClose undoes all three. Opening a chest's info dialog
 * pauses the timer and the 3D preview until that dialog closes. The button handlers check costs
 * locally first, then call model methods whose callbacks either close the dialog or redraw it.
 */
using System;
using UnityEngine;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.Camera;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.UICommon;

namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    /// Nothing in this class assigns the public widget fields, and Awake dereferences
    /// chestScrollView, so they must be set before the component wakes.
    /// </summary>
    public class UIExplorationShipInfo : UIDialog
    {
        #region Public Variables

        #region Upper UI

        public UILabel labelShipName;
        /// <summary>
        /// Top panel whose visibility RefreshPreviewToppest decides. RefreshUI moves it to the
        /// toppest UI layer after each 3D preview.
        /// </summary>
        public GameObject previewToppest;
        public GameObject previewUnlock;
        /// <summary>
        /// These two corners, with the one below, bound the area passed to PreviewShip for the 3D
        /// ship model.
        /// </summary>
        public Transform preview3DViewportTopLeft;
        public Transform preview3DViewportBottomRight;
        public UILabel labelPreviewExplorationTimeCost;
        public UILabel labelPreviewExplorationResourceCost;
        /// <summary>
        /// Shown only when the ship is locked, idle or without status, and on its first hire.
        /// </summary>
        public GameObject discountTag;
        public GameObject previewHire;
        public UILabel labelPreviewHireTime;
        public UILabel labelDescription;
        public UISprite spriteLeagueLevel;
        public UILabel labelLeagueLevel;
        /// <summary>
        /// Item count comes from Model.Protype.GainChestList.Count; its init and click callbacks
        /// are wired in Awake.
        /// </summary>
        public UISuperScrollViewImpl chestScrollView;
        #endregion

        #region Unlock

        //unlock
        public GameObject bottomUI;
        /// <summary>
        /// One of three panels, with exploration and duringExploration, that RefreshBottomUI
        /// toggles so that at most one is active.
        /// </summary>
        public GameObject unlcok;
        /// <summary>
        /// Visible only when LockStatus is CanNotUnLock; it names the ship that must be unlocked
        /// first.
        /// </summary>
        public UILabel labelNeedUlockOther;
        public UISprite buttonUnlock;
        public UISprite spriteUnlockCostTypeIcon;
        public UILabel labelUnlockCost;
        public UITable tableHire;
        public UISprite spriteHireCostTypeIcon;
        public UILabel labelHireCost;
        public UILabel labelHireTips;
        /// <summary>
        /// Struck-through prototype honor hire cost, shown beside the current hire cost only on a
        /// first hire.
        /// </summary>
        public UILabel labelOriginalHireCost;

        #endregion

        #region Ready

        public GameObject exploration;
        public UILabel labelExplorationCostTime;
        public UISprite spriteExplorationCostTypeIcon;
        public UILabel labelExplorationResourceCost;


        #endregion

        #region During exploration

        public GameObject duringExploration;
        /// <summary>
        /// Holds the elapsed fraction of the exploration, from 0 at start to 1 at the end.
        /// </summary>
        public UIProgressBar explorationProgress;
        public UILabel labelRestTime;
        public UISprite spriteFinishImidiatelyCostTypeIcon;
        public UILabel labelFinishImidiatelyCost;

        #endregion

        #endregion

        #region Private Variables

        private CostStruct mHireCost;

        #endregion

        #region Properties

        /// <summary>
        /// Assigned only in OnInit when at least one argument is given; while null, RefreshUI
        /// returns at once.
        /// </summary>
        public ExplorationShipModel Model { get; private set; }

        /// <summary>
        /// The ship's owner. It is the local player for the player's own ships, otherwise args[1]
        /// or the room lookup by OwnerPlayerUin.
        /// </summary>
        public PlayerModel PlayerModel { get; private set; }

        #endregion

        #region Cycle

        private void Awake()
        {
            chestScrollView._onInitializeItemDelegate = OnChestItemInit;
            chestScrollView._onClickItemDelegate = OnChestItemClick;
        }

        /// <summary>
        /// args[0] must be an ExplorationShipModel and args[1], if present, a PlayerModel; a wrong
        /// type throws on the cast. With no arguments, both properties keep whatever values they
        /// held before.
        /// </summary>
        public override bool OnInit(params object[] args)
        {
            if (args.Length > 0)
            {
                Model = (ExplorationShipModel)args[0];

                if (Model.OwnedByLocalPlayer)
                {
                    PlayerModel = ShareData.Instance.LocalPlayer;
                }
                else
                {
                    if (args.Length > 1)
                    {
                        PlayerModel = (PlayerModel)args[1];
                    }
                    else
                    {
                        // Used when the caller passes only the model for another player's ship.
                        // The result may be null if the room has no such player.
                        PlayerModel = RoomMgr.Instance.GetPlayer(Model.OwnerPlayerUin);
                    }
                }
            }

            return base.OnInit(args);
        }

        /// <summary>
        /// The periodic refresh is registered only if hire or exploration time remains at opening.
        /// A ship with both times at zero is drawn once and then updates only through events or
        /// responses.
        /// </summary>
        public override void OnDialogOpen()
        {
            base.OnDialogOpen();
            RefreshUI();

            if (Model != null && (Model.RestHireTime > 0 || Model.RestTime > 0))
            {
                TimeMgr.Instance.AddTimer(RefreshUIInterval);
            }

            RegisterPlayerUserInfoChangedEvent();
            RegisterOnReconnectEvent();
        }



        /// <summary>
        /// Stops the 3D preview started in RefreshUI and removes the timer, so no refresh runs
        /// against a closed dialog.
        /// </summary>
        public override void OnDialogClose()
        {
            UnRegisterPlayerUserInfoChangedEvent();
            UnRegisterOnReconnectEvent();
            PreviewShipControlMgr.Instance.CloseAllPreview();
            TimeMgr.Instance.RemoveTimer(RefreshUIInterval);
            base.OnDialogClose();
        }

        #endregion

        /// <summary>
        /// Removing before adding keeps exactly one subscription even if this runs twice.
        /// </summary>
        private void RegisterOnReconnectEvent()
        {
            ShareData.Instance.LocalPlayer.OnReconnect -= OnReconnect;
            ShareData.Instance.LocalPlayer.OnReconnect += OnReconnect;
        }

        private void OnReconnect()
        {
            RefreshUI();
        }

        private void UnRegisterOnReconnectEvent()
        {
            ShareData.Instance.LocalPlayer.OnReconnect -= OnReconnect;
        }

        private void RegisterPlayerUserInfoChangedEvent()
        {
            // PlayerModel stays null when OnInit received no arguments, so there is nothing to
            // subscribe to.
            if (PlayerModel == null)
            {
                return;
            }
            PlayerModel.OnUserInfoChanged -= OnPlayerUserInfoChagned;
            PlayerModel.OnUserInfoChanged += OnPlayerUserInfoChagned;
        }

        private void OnPlayerUserInfoChagned()
        {
            RefreshUI();
        }

        private void UnRegisterPlayerUserInfoChangedEvent()
        {
            if (PlayerModel == null)
            {
                return;
            }
            PlayerModel.OnUserInfoChanged -= OnPlayerUserInfoChagned;
        }

        /// <summary>
        /// Full redraw: closes a finished locally owned ship, then fills the top preview, texts,
        /// league, chest list and bottom panel, and rebuilds the 3D preview. The league lines need
        /// a non-null PlayerModel.
        /// </summary>
        private void RefreshUI()
        {
            if (Model == null)
            {
                return;
            }

            //if the exploration has finished, close
            if (Model.OwnedByLocalPlayer)
            {
                if (Model.WorkingStatus == ExplorationShipWorkingStatus.Finish)
                {
                    Close();
                    return;
                }
            }

            //Upper Uis
            RefreshPreviewToppest();

            labelShipName.text = Model.GetShipNameText();
            labelDescription.text = MyLocalization.GetString(Model.Protype.Desc);

            spriteLeagueLevel.spriteName =
                PlayerModel.MyLeagueAndChestModelMgr.GetCurrentLeagueData().Protype.IconSmallWithFill;
            labelLeagueLevel.text = PlayerModel.MyLeagueAndChestModelMgr.GetCurrentLeagueData().LeagueName;

            //chest
            chestScrollView.RefreshScrollView(Model.Protype.GainChestList.Count, true);

            RefreshBottomUI();

            // The 3D preview is skipped while another dialog is above this one.
            // OnTreasureChestDialogClosed calls RefreshUI again to draw it.
            if (!HasOtherUIOpenedAboveThis())
            {
                PreviewShipControlMgr.Instance.PreviewShip("Preview3D", Model.BaseProtype,
                    preview3DViewportTopLeft, preview3DViewportBottomRight, !Model.IsLock, true, true, false,
                    EnumShipQuality.Common, true);

                NGUITools.SetLayer(previewToppest, LayerUtils.LayerUIToppest);
            }
        }

        /// <summary>
        /// Per-tick refresh of only the time-dependent parts. Close is not followed by a return, so
        /// the two refreshes below still run on the same tick. The Finish check here applies to any
        /// owner, unlike in RefreshUI.
        /// </summary>
        private void RefreshUIInterval()
        {
            if (Model.WorkingStatus == ExplorationShipWorkingStatus.Finish)
            {
                Close();
            }

            RefreshPreviewToppest();
            RefreshBottomUI();
        }

        /// <summary>
        /// Decision order: another owner's ship hides the whole panel. A locked ship in Idle or
        /// None shows the unlock panel. Anything else is chosen by WorkingStatus: Idle shows
        /// exploration, Busy shows duringExploration, and Finish hides all three. Any other status,
        /// such as None on an unlocked ship, leaves the panels as they were.
        /// </summary>
        private void RefreshBottomUI()
        {
            if (Model.OwnedByLocalPlayer)
            {
                bottomUI.SetActive(true);
            }
            else
            {
                bottomUI.SetActive(false);
                return;
            }
            if (Model.IsLock
                && (Model.WorkingStatus == ExplorationShipWorkingStatus.Idle
                    || Model.WorkingStatus == ExplorationShipWorkingStatus.None))
            {
                unlcok.SetActive(true);
                exploration.SetActive(false);
                duringExploration.SetActive(false);

                // The label shows Model.HireCost, while the struck-through label below uses the
                // prototype's honor cost.
                UIUtils.SetCostIconAndLabel(Model.HireCost, spriteHireCostTypeIcon, labelHireCost, string.Empty, 0);
                
                UIUtils.SetCostIconAndLabel(Model.Protype.UnlockCost, spriteUnlockCostTypeIcon, labelUnlockCost, string.Empty, 0);

                if (Model.IsFirstHire)
                {
                    labelOriginalHireCost.gameObject.SetActive(true);
                    labelOriginalHireCost.text =
                        string.Format("[s]{0}[/s]", Model.Protype.HireCost.Honor);

                    // The percentage is the discount taken off. For example, hireDiscount 0.75
                    // gives (1 - 0.75) * 100 = 25 and the text "25%". With "##.##", a value of 0
                    // prints no digits, only "%".
                    labelHireTips.text = string.Format(MyLocalization.GetString("text_discount_desc"),
                        string.Format("{0:##.##}%",
                            (1 - SailCraftGlobalConfig.Instance.hireDiscount) * 100));
                }
                else
                {
                    labelOriginalHireCost.gameObject.SetActive(false);
                    labelHireTips.gameObject.SetActive(false);
                }
                // Re-lays out the hire row after the original-cost label is shown or hidden.
                tableHire.Reposition();

                if (Model.LockStatus == ExplorationShipLockStatus.CanNotUnLock)
                {
                    labelNeedUlockOther.gameObject.SetActive(true);

                    // Looks up the prerequisite ship's prototype so its localized name can fill
                    // the hint.
                    var requiredShipData =
                        DataBase.Instance.GetExplorationShipProtype(Model.Protype.RequiredId);
                    labelNeedUlockOther.text =
                        string.Format(MyLocalization.GetString("text_need_unlock_first"),
                            MyLocalization.GetString(requiredShipData.NameKey));

                    // grey changes only the button's look; OnButtonUnlockClick does not read
                    // LockStatus.
                    buttonUnlock.grey = true;
                }
                else
                {
                    labelNeedUlockOther.gameObject.SetActive(false);
                    buttonUnlock.grey = false;
                }
            }
            else
            {
                switch (Model.WorkingStatus)
                {
                    case ExplorationShipWorkingStatus.Idle:
                        unlcok.SetActive(false);
                        exploration.SetActive(true);
                        duringExploration.SetActive(false);

                        labelExplorationCostTime.text = TimeUtils.GetTimeString(Model.Protype.ExplorationDuration);

                        UIUtils.SetCostIconAndLabel(Model.Protype.ExplorationCost, spriteExplorationCostTypeIcon,
                            labelExplorationResourceCost, string.Empty, 0);

                        break;
                    case ExplorationShipWorkingStatus.Busy:
                        unlcok.SetActive(false);
                        exploration.SetActive(false);
                        duringExploration.SetActive(true);

                        labelRestTime.text = TimeUtils.GetTimeString(Convert.ToInt32(Model.RestTime));
                        // Multiplying by 1.0f makes the division floating point. For example, a
                        // duration of 3600 with RestTime 900 gives (3600 - 900) / 3600 = 0.75.
                        explorationProgress.value = (Model.Protype.ExplorationDuration - Model.RestTime * 1.0f)/
                                                    Model.Protype.ExplorationDuration;

                        // Recomputed each tick from the remaining time, with the same formula
                        // OnButtonFinishedImidiatelyClick uses before it charges.
                        var gemCost =
                            GameUtils.GetGemCostByLeftTime(Convert.ToInt32(Model.RestTime));
                        UIUtils.SetCostIconAndLabel(new CostStruct() {Gem = gemCost}, spriteFinishImidiatelyCostTypeIcon,
                            labelFinishImidiatelyCost, string.Empty, 0);
                       
                        break;
                    case ExplorationShipWorkingStatus.Finish:
                        unlcok.SetActive(false);
                        exploration.SetActive(false);
                        duringExploration.SetActive(false);
                        break;
                }
            }
        }

        /// <summary>
        /// Hidden unless the owner is the local player. When the ship is not hired, locked and idle
        /// or without status, it shows the unlock preview with exploration time and cost. When not
        /// hired, locked and in any other status, it shows the remaining hire time. When not hired
        /// and unlocked, it is hidden. When hired, it shows the remaining hire time.
        /// </summary>
        private void RefreshPreviewToppest()
        {
            if (PlayerModel.Uin != ShareData.Instance.LocalPlayer.Uin)
            {
                previewToppest.gameObject.SetActive(false);
                return;
            }


            if (!Model.IsHire)
            {
                if (Model.IsLock)
                {
                    //not hired && lock
                    if (Model.WorkingStatus == ExplorationShipWorkingStatus.None
                        || Model.WorkingStatus == ExplorationShipWorkingStatus.Idle)
                    {
                        previewToppest.gameObject.SetActive(true);
                        previewUnlock.SetActive(true);
                        previewHire.SetActive(false);

                        if (Model.IsFirstHire)
                        {
                            discountTag.SetActive(true);
                        }
                        else
                        {
                            discountTag.SetActive(false);
                        }

                        labelPreviewExplorationTimeCost.text = TimeUtils.GetTimeString(Model.Protype.ExplorationDuration);
                        // Only the Mineral part of ExplorationCost is shown here; the bottom panel
                        // shows the full cost.
                        labelPreviewExplorationResourceCost.text = Model.Protype.ExplorationCost.Mineral.ToString();
                    }
                    //not hired && lock && working
                    else
                    {
                        previewToppest.gameObject.SetActive(true);
                        previewHire.SetActive(true);
                        previewUnlock.SetActive(false);

                        // The cast drops fractional seconds, so 59.9 seconds left displays as 59.
                        labelPreviewHireTime.text = TimeUtils.GetTimeString((int) Model.RestHireTime);
                    }
                }
                else
                {
                    previewToppest.gameObject.SetActive(false);
                }
            }
            else
            {
                //hired
                previewToppest.gameObject.SetActive(true);
                previewHire.SetActive(true);
                previewUnlock.SetActive(false);

                labelPreviewHireTime.text = TimeUtils.GetTimeString((int) Model.RestHireTime);
            }
        }

        #region Scroll
        /// <summary>
        /// Ignores indexes outside GainChestList. Otherwise it looks up the chest prototype by the
        /// listed name and hands it to the item's UIScrollItem_Chest component.
        /// </summary>
        public void OnChestItemInit(GameObject go, int finalIndex)
        {
            var excShipProtype = this.Model.Protype;
            if (finalIndex < 0 || finalIndex >= excShipProtype.GainChestList.Count)
            {
                return;
            }

            string chestName = excShipProtype.GainChestList[finalIndex];

            var scrollitemChest = go.GetComponent<UIScrollItem_Chest>();

            var chestProto = DataBase.Instance.GetChestProtype(chestName);

            scrollitemChest.SetData(chestProto);

        }

        /// <summary>
        /// Uses the local player's league and chest model, not PlayerModel, even when the ship
        /// belongs to someone else. After opening the info dialog, it hooks that dialog's close
        /// callback. It then hides the top panel, stops the timer and closes the 3D preview, all
        /// restored in OnTreasureChestDialogClosed.
        /// </summary>
        public void OnChestItemClick(GameObject go, int finalIndex)
        {
            var excShipProtype = this.Model.Protype;
            if (finalIndex < 0 || finalIndex >= excShipProtype.GainChestList.Count)
            {
                return;
            }

            string chestName = excShipProtype.GainChestList[finalIndex];
            var player = ShareData.Instance.LocalPlayer;
            var chestModel = player.MyLeagueAndChestModelMgr.GetCurrentLeagueChestModel(chestName);
            var league = player.MyLeagueAndChestModelMgr.GetCurrentLeagueData();
            UIDialogManager.Instance.OpenDialog("UITreasureChestInfo",true,null,TreasureChestShowType.OnlyLeagueInCenter, chestModel, league);

            var dialog = UIDialogManager.Instance.GetDialog("UITreasureChestInfo");
            dialog.onDialogClosed = OnTreasureChestDialogClosed;
            previewToppest.SetActive(false);
            TimeMgr.Instance.RemoveTimer(RefreshUIInterval);
            PreviewShipControlMgr.Instance.CloseAllPreview();
        }

        /// <summary>
        /// Clears its own hook on the shared info dialog before redrawing. RefreshUI rebuilds the
        /// 3D preview, and the timer is re-registered only if time still remains.
        /// </summary>
        private void OnTreasureChestDialogClosed()
        {
            var dialog = UIDialogManager.Instance.GetDialog("UITreasureChestInfo");
            dialog.onDialogClosed = null;
            RefreshUI();
            if (Model.RestHireTime > 0 || Model.RestTime > 0)
            {
                TimeMgr.Instance.AddTimer(RefreshUIInterval);
            }

        }
        #endregion
        #region Events
        public void OnButtonCloseClick()
        {
            Close();
        }

        public void OnButtonExplorationClick()
        {
            EnumFaildType failedType;
            CostStruct resourceLacked;
            // GetResourceLacked returns true when something is missing. Whatever is lacking, the
            // message box reports not enough mineral.
            if (CostStruct.GetResourceLacked(Model.Protype.ExplorationCost, out resourceLacked, out failedType))
            {
                UIMessageBox.Instance.Show(UIMessageBox.Not_Enough_Resource_Title, UIMessageBox.Not_Enough_Mineral,
                    UIMessageBox.Btn_Sure, null, null, null);
            }
            else
            {
                Model.Explorate(OnExplorateResponse);
            }
        }

        /// <summary>
        /// The confirmation shows the unlock cost in gems. Only GemNotEnough is intercepted; any
        /// other result goes on to ActiveShip.
        /// </summary>
        public void OnButtonUnlockClick()
        {
            UIMessageBox.Instance.Show(MyLocalization.GetString("text_explorationship_unlock"),
                string.Format(MyLocalization.GetString("text_explorationship_unlock_ensure"), Model.Protype.UnlockCost.Gem),
                UIMessageBox.Btn_Sure, () =>
                {
                    if(CostStruct.IsEnoughCost(Model.Protype.UnlockCost) == EnumFaildType.GemNotEnough)
                    {
                        // 宝石不足，引导去充值
                       UIUtils.HandleGemNotEnough();
                    }
                    else
                    {
                        Model.ActiveShip(OnActiveResponse);
                    }
                }, null, null);
        }

        /// <summary>
        /// Any failure type from IsEnoughCost shows the not-enough-honor message, since the hire is
        /// priced in honor.
        /// </summary>
        public void OnButtonHireClick()
        {
            UIMessageBox.Instance.Show(MyLocalization.GetString("text_explorationship_hire"),
                string.Format(MyLocalization.GetString("text_explorationship_hire_ensure"), Model.HireCost.Honor, TimeUtils.GetTimeString((int)Model.Protype.HireDuration)),
                UIMessageBox.Btn_Sure, () =>
                {
                    var failedType = CostStruct.IsEnoughCost(Model.HireCost);
                    if (failedType != EnumFaildType.None)
                    {
                        UIMessageBox.Instance.ShowOnlyOK(UIMessageBox.Not_Enough_Resource_Title, UIMessageBox.Not_Enough_Honor,
                            UIMessageBox.Btn_Sure, null, null);
                    }
                    else
                    {
                        Model.Hire(OnHireResponse);
                    }
                }, null, null);
        }

        /// <summary>
        /// Acts only while Busy, and compares the local player's gem count with the cost computed
        /// from the current remaining time. In any other state the click does nothing.
        /// </summary>
        public void OnButtonFinishedImidiatelyClick()
        {
            if (Model.WorkingStatus == ExplorationShipWorkingStatus.Busy)
            {
                int finishAtOnceCost =
                    GameUtils.GetGemCostByLeftTime(Convert.ToInt32(Model.RestTime));

                if (ShareData.Instance.LocalPlayer.Gem >= finishAtOnceCost)
                {
                    Model.FinishExplorationAtOnce(OnFinishAtOnceResponse);
                }
                else
                {
                    UIUtils.HandleGemNotEnough();
                }
            }
        }

        /// <summary>
        /// On failure the dialog stays open; on success the exploration is over, so the dialog
        /// closes.
        /// </summary>
        private void OnFinishAtOnceResponse(EnumFaildType failedType)
        {
            if (failedType != EnumFaildType.None)
            {
                return;
            }
            Close();
        }

        /// <summary>
        /// A started exploration closes the dialog; a failed request leaves it open unchanged.
        /// </summary>
        private void OnExplorateResponse(EnumFaildType failedType)
        {
            if (failedType != EnumFaildType.None)
            {
                return;
            }
            Close();
        }

        /// <summary>
        /// A successful unlock redraws, so the bottom panel moves from unlock to exploration.
        /// </summary>
        private void OnActiveResponse(EnumFaildType failedType)
        {
            if (failedType != EnumFaildType.None)
            {
                return;
            }

            RefreshUI();
        }

        /// <summary>
        /// On success it redraws and then shows a floating success hint; failures change nothing.
        /// </summary>
        private void OnHireResponse(EnumFaildType failedType)
        {
            if (failedType != EnumFaildType.None)
            {
                return;
            }

            RefreshUI();

            UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_hire_successed"), Vector3.zero, Color.white, true,
                50, UILabel.Effect.Shadow, 0.5f, 3f, 1f, 300);
        }
        #endregion
    }
}
