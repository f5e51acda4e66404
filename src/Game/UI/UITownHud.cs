/*
 * Drives the home-town heads-up display: it shows the local player's level, name, trophy and
 * experience, the resource bars, notification dots, gift-package buttons and main-quest tracker,
 * and marks which fleet ships can be upgraded. The UI manager calls OnInit, OnOpenNode and
 * EnterAnimation when the screen opens and OnCloseNode when it leaves. The subscriptions, timers
 * and quest clock added while the screen is open are removed in OnCloseNode. Battle rewards passed
 * to OnInit are held in fields and used to rewind the gold and mineral bars, then played as
 * particle effects once the panels are shown. When a camera zoom is pending, the panels and ship
 * markers are hidden and the camera springs in. The panels then slide back, and only after that do
 * the follow-up dialogs and ship markers appear.
 */
using System;
using UnityEngine;
using DG.Tweening;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Logic;
using System.Collections;
using System.Collections.Generic;
using Telnenex.SailCraft.Game.Battle;
using System.Globalization;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game.SeaSurface;
using Telnenex.SailCraft.Notification;
using Telnenex.SailCraft.Effect;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Camera;
using Telnenex.SailCraft.Game.UI.Utils;
using Telnenex.SailCraft.Game.Shop;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Game.Camera;
using MELVITIA.Neton;
using Telnenex.SailCraft.Sound;
using Telnenex.SailCraft.Game.MainQuest;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Game.Tuition;
using Telnenex.SailCraft.Game.Other;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Bridge;

namespace Telnenex.SailCraft.Game.UI {
	/// <summary>
	/// Screen node whose live copy is reachable through Instance. Most members read and write
	/// ShareData.Instance.LocalPlayer and the local fleet view, so the shared player and fleet must
	/// exist before the node opens.
	/// </summary>
	public class UITownHud : UINode {

		/// <summary>
		/// Set by the first Awake and cleared only by that same object's OnDestroy, so a second
		/// copy never replaces it.
		/// </summary>
		public static UITownHud mInstance;
	
		/// <summary>
		/// Gold still to be animated, keyed by collect request id. An entry lives from
		/// HandleGoldResourceBarAnimation until its particle run finishes, so parallel collects
		/// keep separate totals.
		/// </summary>
		private Dictionary<string, int> mDictCollectGold = new Dictionary<string, int>();

		public UILabel labelPlayerLevel;
		public UILabel labelPlayerName;
		public UILabel labelPlayerExp;
		public UITrophyCtrl trophyCtrl; 
		public GameObject gameobjectMailBoxDot;
		public GameObject gameobjectShopDot;
		public GameObject gameobjectAchieveDot;
		public GameObject gameobjectFriendDot;
		public GameObject gameobjectBattleShipDot;
		public GameObject gameobjectLeaguePromotionRewardDot;
		public GameObject gameobjectLeagueSettlementRewardDot;
		public GameObject gameobjectFirstIAPDot;
		public GameObject gameObjectSuperGiftDot;
		public GameObject gameobjectOnSaleGiftsDot;
		public GameObject gameobjectMainQuestDot;
		/// <summary>
		/// These bars have AutoRefresh switched off while a battle award or a gold collect animates
		/// them, so the shown count follows the animation rather than the real total.
		/// </summary>
		public UIResourceProgress mineralResourceBar;
		public UIResourceProgress goldResourceBar;
		public UIResourceProgress gemResourceBar;
		/// <summary>
		/// Grid holding the three gift buttons; RefreshGiftsPackageStatus repositions it whenever
		/// one of them appears or disappears.
		/// </summary>
		public UIGrid gridGiftPackage;
		public GameObject buttonFirstIAPGiftsPackage;
		public GameObject buttonSuperGifts;
		public GameObject buttonOnSaleGiftsPackage;
		public GameObject gameobjecOnSaleGiftstRefreshTime;
		public UILabel labelOnSaleGiftsPackageRefreshTime;

		public UISprite spriteShop;
		public UISprite spriteFleet;
		
		/// <summary>
		/// Shown from ZoomInCamera until OnBattleAwardAnimateCompleted, covering the whole
		/// zoom-and-slide sequence.
		/// </summary>
		public GameObject eventMask;

		public UISprite spritePVP;
		public UISprite spriteFriend;
		public UISprite spriteAchievement;
		public UISprite spriteMail;
		public UISprite spriteMainQuest;
		public UILabel labelMainQuestCondition;
		/// <summary>
		/// The six groups below are hidden and shown together by SetAllUIGroupsActive and slid in
		/// by TweenAllUIGroupsIn.
		/// </summary>
		public Transform topLeftGroup;
		public Transform topLeftBelowPlayerInfoGroup;
		public Transform topRightGroup;
		public Transform bottomRightGroup;
		public Transform bottomLeftGroup;
		public Transform topRightGiftsGroup;

		/// <summary>
		/// Instance of the UIFreedomVideo prefab, created under the UI root when the setting allows
		/// it; otherwise it stays null.
		/// </summary>
		private GameObject mFreedomvideoUI;

		/// <summary>
		/// True only once the panels are fully on screen. It stays false during the zoom-in
		/// sequence, which keeps OnBackPressed from opening the exit dialog mid-animation.
		/// </summary>
		private bool mAllUIPanelsVisible = false;
		/// <summary>
		/// Used only to turn today into a day-of-year number for the once-per-day gift popup.
		/// </summary>
		private JulianCalendar mJulianCalendar = new JulianCalendar();

		public static UITownHud Instance {
			get {
				return mInstance;
			}
		}

		/// <summary>
		/// False when no instance exists, when its object is inactive in the hierarchy, or while
		/// the panels are still animating in.
		/// </summary>
		public static bool AllUIPanelsVisible {
			get {
				return mInstance != null && mInstance.gameObject.activeInHierarchy && mInstance.mAllUIPanelsVisible;
			}
		}

		/// <summary>
		/// Clock that re-requests the current quest when a cooldown condition should have run out.
		/// It is replaced on each HandleMainQuestCoolDownCondition call and removed on close.
		/// </summary>
		private Clock mQueryCoolDownQuestClock = null;

		/// <summary>
		/// Start time, subtracted from the current time to give the elapsed milliseconds reported
		/// on the first third-party user info response.
		/// </summary>
		private long mQueryThirdPartyUserInfoStartAtTimetampInMilliseconds = 0;

		private PlayerModel LocalPlayer {
			get {
				return ShareData.Instance.LocalPlayer;
			}
		}

		/// <summary>
		/// Awards from the last battle. A non-zero value means the matching bar has been rewound
		/// and is waiting for DoBattleAwardAnimation.
		/// </summary>
		private int mGoldAward = 0;
		private int mMineralAward = 0;

		/// <summary>
		/// False while any battle award is pending. OnOpenNode copies it into the gold and mineral
		/// bars, and DoBattleAwardAnimation sets it back to true.
		/// </summary>
		private bool mAutoRefresh = true;

		/// <summary>
		/// Registers the singleton before InitUI. InitUI still runs on a duplicate, so the
		/// free-video overlay is built even though that copy never becomes Instance.
		/// </summary>
		void Awake(){
			if (mInstance == null) {
				mInstance = this;
			}

			InitUI();
		}

		private void InitFreedomVideo(){
			if (SettingsData.Instance.IsOpenFreedomVideo) {
				GameObject  FreedomVideo = Resources.Load<GameObject>("UIPrefabs/menu/UIFreedomVideo");
				
				mFreedomvideoUI = NGUITools.AddChild(UIMgr.Instance.root.gameObject, FreedomVideo);
				NGUITools.SetLayer (mFreedomvideoUI, global::Telnenex.SailCraft.Common.LayerUtils.LayerEveryplayHudCamera);
				if (mFreedomvideoUI.activeSelf == false)
					mFreedomvideoUI.SetActive (true);
			}
		}
		protected	override	void	Start()
		{
			base.Start();
			started=true;

		}
		
		/// <summary>
		/// Only the registered instance clears the singleton and the time bars, so destroying a
		/// duplicate leaves them intact.
		/// </summary>
		void	OnDestroy()
		{
			if (mInstance == this) {
				mInstance = null;
				TimeBar.RemoveAll ();
			}
		}

		/// <summary>
		/// Handles the back key only when the node is fully open and all tutorial steps are done.
		/// Guild chat is flushed first, and the exit dialog opens only while the panels are fully
		/// visible.
		/// </summary>
		protected override void OnBackPressed () {
			if (this.cycle != UICycle.Openned) {
				return;
			}
			if (!TuitionMgr.Instance.IsInTuition && TuitionMgr.Instance.IsAllTuitionDone ()) {
				if (UIGuild.IsActive()){
					UIGuild.Instance.ForceBatchSendGuildChatOnAppBecameBackground();
				}
				if (AllUIPanelsVisible) {
					UIExit.Instance.Show();
				}
			}
		}
		
		private ArrayList leaguePromotionRewardArrayList;
		private ArrayList reveiveLeaguePromotionRewardArrayList;

		/// <summary>
		/// Fills the top-left player panel. Example: at level 5 with 1200 exp, if the sum needed to
		/// reach level 5 is 1000 and the step to level 6 is 500, the label reads the localized
		/// prefix followed by 200/500. At the highest level it shows the max-level text instead.
		/// </summary>
		void RefreshPlayerBasicInfo()
		{
			if (LocalPlayer !=null){
				if (labelPlayerLevel != null)
					labelPlayerLevel.text = LocalPlayer.Level.ToString();
				
				trophyCtrl.SetData (LocalPlayer.LeagueLevel, LocalPlayer.MedalNum,true);
				
				if (labelPlayerName != null)
					labelPlayerName.text = LocalPlayer.Name;
				
				int highestLevel = DataBase.Instance.GetHighestLevel();
				
				if (LocalPlayer.Level < highestLevel) {
					int expInCurrentLevel = LocalPlayer.Exp - DataBase.Instance.GetExpSumAtLevel(LocalPlayer.Level);
					int expDelta = DataBase.Instance.GetExpDelta(LocalPlayer.Level, LocalPlayer.Level + 1);
					labelPlayerExp.text=string.Format("{0}{1}/{2}",MyLocalization.GetString("text_upgradenextleve_des"),expInCurrentLevel,expDelta);
				} else {
					labelPlayerExp.text=string.Format(MyLocalization.GetString("text_max_level"));
				}
				
				
			}
		}
		
		
		/// <summary>
		/// Hides the event mask so the screen starts without it until a zoom sequence turns it on,
		/// then builds the optional free-video overlay.
		/// </summary>
		private void	InitUI()
		{
			eventMask.gameObject.SetActive(false);

			InitFreedomVideo ();
		}

		/// <summary>
		/// Runs on the TimeMgr timer while the town is shown and re-evaluates every ship marker.
		/// While the merchant ship has gold to collect, its status is hidden rather than
		/// re-checked. Battle ships in formation get their float title repositioned instead of an
		/// arrow.
		/// </summary>
		public void UpdateShipUpgradeStatus() {
			RefreshShipUpgradeArrow(ShareData.Instance.LocalFleetView.MotherShipView);
			if (ShareData.Instance.LocalFleetView.MerchantShipView.MerchantShipModel.CouldCollectGold == true) {
				ShareData.Instance.LocalFleetView.MerchantShipView.ShipComponent.HideShipStatus ();
			} else {
				RefreshShipUpgradeArrow(ShareData.Instance.LocalFleetView.MerchantShipView);
			}
			RefreshShipUpgradeArrow(ShareData.Instance.LocalFleetView.EnergyShipView);
			RefreshShipUpgradeArrow(ShareData.Instance.LocalFleetView.LabShipView);
			RefreshShipUpgradeArrow (ShareData.Instance.LocalFleetView.GuildShipView);
			for (int i = 0; i < ShareData.Instance.LocalFleetView.ExplorationShipViewList.Count; ++i) {
				ExplorationShipView	explorationShipView = ShareData.Instance.LocalFleetView.ExplorationShipViewList[i];
				RefreshShipUpgradeArrow(explorationShipView);
			}
			List<ShipView> inFormationBattleShipViewList = ShareData.Instance.LocalFleetView.InFormationBattleShipViewList;
			if (inFormationBattleShipViewList != null && inFormationBattleShipViewList.Count > 0) {
				for (int i = 0; i < inFormationBattleShipViewList.Count; ++i){
					ShipView shipView = inFormationBattleShipViewList[i];
					BattleShipModel battleShipModel = shipView.ShipComponent.ShipModel as BattleShipModel;
					// Places the title at world height 1.5 wherever the float target sits: a
					// target at y 0.4 gives a local offset of 1.1.
					Vector3 localPosition = new Vector3(0, 1.5f - shipView.FloatInfoTarget.Target.position.y, 0);
					shipView.ShowBattleShipFloatTitle(localPosition, 1f, 1.2f, battleShipModel, UIBattleShipFloatInfo.ViewMode.BattleShip, 0, false);
				}
			}
		}
	
		/// <summary>
		/// Shows the can-upgrade icon only if three checks pass in order. First IsCanUpgrade must
		/// report no failure; then the upgrade cost must be payable, checked for battle ships and
		/// against the next level's cost for function ships. Any failure hides the icon, and null
		/// views are ignored. The result arrives in a callback, so the icon changes whenever
		/// IsCanUpgrade answers.
		/// </summary>
		public void	RefreshShipUpgradeArrow(ShipView	shipView) {

			if (shipView != null && shipView.ShipComponent != null) {
				shipView.ShipModel.IsCanUpgrade (failedType => {
					if (failedType != EnumFaildType.None) {
						shipView.ShipComponent.HideShipStatus();
						return;
					}

					if (shipView.ShipModel is BattleShipModel) {
						var	battleShipModel = shipView.ShipModel as BattleShipModel;
						if (CostStruct.IsEnoughCost(battleShipModel.GetBattleShipUpgradeCost()) != EnumFaildType.None) {
							shipView.ShipComponent.HideShipStatus();
							return;
						}
					} else if (shipView.ShipModel is FunctionShipModel) {
						var nextProtype = shipView.ShipModel.BaseProtype.GetNextLevelProtype() as FunctionShipBaseProtype;
						if (CostStruct.IsEnoughCost(nextProtype.Cost) != EnumFaildType.None) {
							shipView.ShipComponent.HideShipStatus();
							return;
						}
					}
					shipView.ShipComponent.ShowShipStatus(UIShipStatusIcon.EnumShipStatus.CanUpgrade);
				});
			}
		}

		/// <summary>
		/// Null-tolerant counterpart of the hide branch in RefreshShipUpgradeArrow.
		/// </summary>
		public void DisableUpgradeArrow(ShipView	shipView)
		{
			if (shipView == null || shipView.ShipComponent == null) {
				return;
			}
			shipView.ShipComponent.HideShipStatus ();
		}

		/// <summary>
		/// Called from OnCloseNode so no upgrade icon stays on the fleet after the HUD leaves.
		/// </summary>
		public void	HideAllShipUpgradeArrow()
		{
			DisableUpgradeArrow(ShareData.Instance.LocalFleetView.MotherShipView);
			DisableUpgradeArrow(ShareData.Instance.LocalFleetView.MerchantShipView);
			DisableUpgradeArrow(ShareData.Instance.LocalFleetView.EnergyShipView);
			DisableUpgradeArrow(ShareData.Instance.LocalFleetView.LabShipView);
			DisableUpgradeArrow (ShareData.Instance.LocalFleetView.GuildShipView);

			for (int i = 0; i < ShareData.Instance.LocalFleetView.ExplorationShipViewList.Count; ++i) {
				ExplorationShipView	explorationShipView = ShareData.Instance.LocalFleetView.ExplorationShipViewList[i];
				DisableUpgradeArrow(explorationShipView);
			}

			for (int i = 0; i < ShareData.Instance.LocalFleetView.InFormationBattleShipViewList.Count; ++i) {
				ShipView	shipView = ShareData.Instance.LocalFleetView.InFormationBattleShipViewList[i];
				DisableUpgradeArrow (shipView);
			}
		}
		
		/// <summary>
		/// Recomputes every HUD dot from the player's dot status, deriving the notice flag first.
		/// The PlayerPrefs key "&lt;uin&gt;_Notice" holds the notice time already seen. With 1600
		/// stored and a current noticeTime of 1700 the flag turns on, while an equal or older time
		/// turns it off. With no stored key, a noticeTime of 0 means there is nothing to show.
		/// </summary>
		public void	RefreshMessageDot()
		{
			string	key = string.Format("{0}_Notice", LocalPlayer.Uin);
			if (PlayerPrefs.HasKey (key)) {
				if (LocalPlayer.MyMessageDot.noticeTime > PlayerPrefs.GetInt (key)) {
					LocalPlayer.MyMessageDot.EnableDotStatus("notice.new");
				} else {
					LocalPlayer.DisableDotStatus("notice.new");
				}
			} else if (LocalPlayer.MyMessageDot.noticeTime == 0){
				LocalPlayer.DisableDotStatus("notice.new");
			} else {
				LocalPlayer.MyMessageDot.EnableDotStatus("notice.new");
			}
			
			// The mailbox dot merges two flags: it shows if either mail or notice is set to 1.
			if (LocalPlayer.GetDotStatus("mail") == 1 || LocalPlayer.GetDotStatus("notice") == 1){
				
				gameobjectMailBoxDot.gameObject.SetActive(true);
			} else {
				gameobjectMailBoxDot.gameObject.SetActive(false);
			}
			
			gameobjectShopDot.SetActive(LocalPlayer.GetDotStatus("shop") == 1?true:false);
			gameobjectAchieveDot.SetActive(LocalPlayer.GetDotStatus("task") == 1?true:false);
			gameobjectFriendDot.SetActive(LocalPlayer.GetDotStatus("friend") == 1?true:false);			
			gameobjectBattleShipDot.SetActive(LocalPlayer.HaveNewBattleShipAndCanUpgradeDot() ? true : false);
			gameobjectLeagueSettlementRewardDot.SetActive(LocalPlayer.GetDotStatus("league.settlementreward") == 1?true:false);
			gameobjectLeaguePromotionRewardDot.SetActive(LocalPlayer.GetDotStatus("league.promotionreward") == 1?true:false);
			
		}

		/// <summary>
		/// Observer for the MessagetDot notification, which expects the key and then its value.
		/// Fewer than two arguments are ignored, and obj[1] must be a boxed int for the unboxing
		/// cast. Keys other than the five listed leave the HUD unchanged.
		/// </summary>
		private void OnMessageDotChanged(params object[] obj){
			if (obj.Length < 2) {
				return;
			}
			string key = obj[0] as string;
			int val = (int)obj[1];
			
			switch (key){
			case "mail":
			case "notice":
				gameobjectMailBoxDot.gameObject.SetActive( val == 1 ? true : false); break;
			case "shop":
				gameobjectShopDot.SetActive(val == 1?true:false);break;
			case "task":
				gameobjectAchieveDot.SetActive(val == 1?true:false);break;
			case "friend":
				gameobjectFriendDot.SetActive(val == 1?true:false);break;
			default:break;
			}
		}

		void SetAllUIGroupsActive(bool active)
		{
			topLeftGroup.gameObject.SetActive(active);
			topLeftBelowPlayerInfoGroup.gameObject.SetActive (active);
			topRightGroup.gameObject.SetActive(active);
			bottomRightGroup.gameObject.SetActive(active);
			bottomLeftGroup.gameObject.SetActive(active);
			topRightGiftsGroup.gameObject.SetActive(active);
		}

		/// <summary>
		/// Turning off stops the periodic upgrade check before hiding every title, arrow and float
		/// sign, so the timer cannot bring them back mid-zoom. Turning on checks once right away,
		/// restarts the timer and resumes the float signs on the guild and exploration ships.
		/// </summary>
		void SetAllShipsStatusActive(bool active)
		{
			FleetView	fleetView = ShareData.Instance.LocalFleetView;
			if (!active) {
				TimeMgr.Instance.RemoveTimer(UpdateShipUpgradeStatus);
				fleetView.MotherShipView.HideFloatTitle();
				fleetView.MotherShipView.EnableUpgradeArrow(false);
				fleetView.MerchantShipView.HideFloatTitle();
				fleetView.MerchantShipView.EnableUpgradeArrow(false);
				fleetView.LabShipView.HideFloatTitle();
				fleetView.LabShipView.EnableUpgradeArrow(false);
				fleetView.EnergyShipView.HideFloatTitle();
				fleetView.EnergyShipView.EnableUpgradeArrow(false);
				fleetView.GuildShipView.HideFloatTitle();
				fleetView.GuildShipView.EnableUpgradeArrow(false);
				fleetView.GuildShipView.StopShowAllFloatSigns();

				List<ExplorationShipView> explorationShipViewList = fleetView.ExplorationShipViewList;
				if (explorationShipViewList != null && explorationShipViewList.Count > 0) {
					for (int i = 0; i < explorationShipViewList.Count; ++i){
						ExplorationShipView	explorationShipView = explorationShipViewList[i];
						explorationShipView.StopShowAllFloatSigns();
						explorationShipView.HideFloatTitle();
						explorationShipView.EnableUpgradeArrow(false);
					}
				}
				List<ShipView> inFormationBattleShipViewList = fleetView.InFormationBattleShipViewList;
				if (inFormationBattleShipViewList != null && inFormationBattleShipViewList.Count > 0) {
					for (int i = 0; i < inFormationBattleShipViewList.Count; ++i){
						ShipView	shipView = inFormationBattleShipViewList[i];
						shipView.HideFloatTitle();
					}
				}
			} else {
				UpdateShipUpgradeStatus();
				TimeMgr.Instance.AddTimer(UpdateShipUpgradeStatus);

				fleetView.GuildShipView.ResumeShowAllFloatSigns();
				List<ExplorationShipView> explorationShipViewList = fleetView.ExplorationShipViewList;
				if (explorationShipViewList != null && explorationShipViewList.Count > 0) {
					for (int i = 0; i < explorationShipViewList.Count; ++i){
						ExplorationShipView	explorationShipView = explorationShipViewList[i];
						explorationShipView.ResumeShowAllFloatSigns();
					}
				}
			}
		}

		public override	bool	OnInit(params object[] param)
		{
			// Exactly three parameters mean the screen was opened after a battle with mineral,
			// honor and gold awards in that order. Any other count clears the pending awards.
			if (param != null && param.Length == 3) {
				int mineral = Convert.ToInt32 (param [0]);
				int honor = Convert.ToInt32 (param [1]);
				int gold = Convert.ToInt32 (param [2]);

				// The callee takes gold, mineral and honor in that order, so the values are
				// rearranged here.
				InitBattleAwardAnimation (gold, mineral, honor);
			} else {
				mMineralAward = 0;
				mGoldAward = 0;
				InitBattleAwardAnimation (0, 0, 0);
			}

			return	base.OnInit(param);
		}
		
		/// <summary>
		/// Sets up the town when the node opens. Player info, event subscriptions, dots and the
		/// quest tracker come first, then the function and formation ships are spawned and the
		/// upgrade timer starts. The main camera copies the town's preset only once per node, until
		/// OnCloseNode clears the mark. The resource bars switch to smooth mode, and the gold and
		/// mineral bars take their auto-refresh from mAutoRefresh.
		/// </summary>
		public override void		OnOpenNode()
		{
			base.OnOpenNode();

			HomeTown.Instance.SetHomeTownSeaSurfaceActive(true);
			RefreshPlayerBasicInfo();
			RegisterPlayerInfoChangedEvent();
			RegisterPlayerShipsUpgradeEvent();
			RegisterPlayerMainQuestStatusChangedEvent();
			RefreshMessageDot();
			RefreshMainQuestStatus();

			HomeTown.Instance.SpawnAndPlaceFunctionShips();
			HomeTown.Instance.SpawnAndPlaceInFormationBattleShips();

			TimeMgr.Instance.AddTimer(UpdateShipUpgradeStatus);
			
			if (!SeaSurfaceManager.Instance.HasMainCameraAdjustPositionInUI(transform)) {
				UIUtils.CopyPresetCameraParams(UnityEngine.Camera.main, HomeTown.Instance.HomeTownCamera);
				SeaSurfaceManager.Instance.MarkMainCameraHasAdjustPositionInUI(transform);
			}
			
			NotificationCenter.GetInstance().AddObsever("MessagetDot", OnMessageDotChanged);
			RefreshGiftsPackageStatus();
			TimeMgr.Instance.AddTimer(RefreshGiftsPackageStatusTimer);
			NotificationCenter.GetInstance().AddObsever("giftspackage.changed", RefreshGiftsPackageStatus);
			
			mineralResourceBar.Smooth = true;
			goldResourceBar.Smooth = true;
			gemResourceBar.Smooth = true;
			mineralResourceBar.AutoRefresh = mAutoRefresh;
			goldResourceBar.AutoRefresh = mAutoRefresh;
			gemResourceBar.AutoRefresh = true;

			// With a zoom pending, the season reward dialog and the guild ship icon wait for
			// OnBattleAwardAnimateCompleted instead.
			if (!NeedZoomInCamera) {
				if (LocalPlayer.SeasonRewardInfo != null && LocalPlayer.SeasonRewardStatus == 1) {
					UIDialogManager.Instance.OpenDialog ("UILeagueChestReward", true, null, true);
				}
				ShareData.Instance.LocalFleetView.GuildShipView.ShowGuildShipStatusIcon ();
			}
		}

		/// <summary>
		/// Two paths. With a zoom pending, the panels stay hidden while the camera zooms in and
		/// then slide in. After the slide, gift data is requested, a gift popup may follow, the
		/// current quest is fetched and the base animation runs. Otherwise the award effects, gift
		/// popup and ship markers happen at once and the panels count as visible immediately.
		/// </summary>
		public override	void	EnterAnimation(EventDelegate.Callback onComplete)
		{
			if (NeedZoomInCamera) {
				mAllUIPanelsVisible = false;
				ZoomInCamera(()=>{
					// The distance check turned off in ZoomInCamera is restored once the zoom
					// ends.
					MainCamera	mainCamera = UnityEngine.Camera.main.GetComponent<MainCamera>();
					mainCamera.CameraParams.NeedCheckDistance = true;
					SetAllUIGroupsActive(true);
					TweenAllUIGroupsIn(()=>{
						//爆礼包
						PackageData.Instance.RequestGiftPackageData(()=>{
							RefreshGiftsPackageStatus();
							PopGiftsPackage();
						}, null);

						LocalPlayer.MainQuestDataCrtl.RequestCurrentQuest (null, null);
						base.EnterAnimation(onComplete);
					});
				});
			} else {
				DoBattleAwardAnimation ();
				PopGiftsPackage ();
				mAllUIPanelsVisible = true;
				SetAllShipsStatusActive(true);
				base.EnterAnimation(onComplete);

				if (LocalPlayer.MyGuild.DonationNotifyList.Count > 0) {
					UIPopDonationInfo.Instance.SetData (LocalPlayer.MyGuild.DonationNotifyList [0]);
				}
			}
		}

		/// <summary>
		/// Three states. No quest, or a finished and claimed quest, hides the tracker. A finished
		/// but unclaimed quest shows it with a dot, and an unfinished quest shows it without one.
		/// Whenever the tracker is shown, the cooldown handling rebuilds its label and timers.
		/// </summary>
		private void RefreshMainQuestStatus(){
			if (LocalPlayer.MainQuestDataCrtl.CurrentQuest != null) {
				if (LocalPlayer.MainQuestDataCrtl.CurrentQuest.Completed && LocalPlayer.MainQuestDataCrtl.CurrentQuest.RewardClaimed) {
					//主线已完成且领取后就不要再显示了
					spriteMainQuest.gameObject.SetActive (false);
				}
				else {

					if (LocalPlayer.MainQuestDataCrtl.CurrentQuest.Completed && !LocalPlayer.MainQuestDataCrtl.CurrentQuest.RewardClaimed){
						gameobjectMainQuestDot.SetActive(true);
					}else{
						gameobjectMainQuestDot.SetActive(false);
					}
					spriteMainQuest.gameObject.SetActive (true);

					HandleMainQuestCoolDownCondition ();
				}
			}else {
				spriteMainQuest.gameObject.SetActive (false);
			}
		}

		/// <summary>
		/// Writes the tracker label as the condition description plus a coloured, parenthesised
		/// part in NGUI bracket markup. A cooldown condition shows its remaining time and removes
		/// its own timer once that reaches zero. Other conditions show progress over target, such
		/// as 3/5.
		/// </summary>
		private void RefreshMainQuestPrimaryCondition(){
			MainQuestConditionProtype primayCondition = LocalPlayer.MainQuestDataCrtl.CurrentQuest.PrimaryDisplayCondition;
			// The indexer throws KeyNotFoundException if the progress dictionary lacks the primary
			// condition's id.
			QuestConditionProgress primayConditionProgress = LocalPlayer.MainQuestDataCrtl.CurrentQuest.QuestConditionProgressDict[primayCondition.Id];

			if (primayCondition.Type == MainQuestConditionType.CoolDown) {
				if (primayConditionProgress.LeftTimeInSeconds <= 0) {
					labelMainQuestCondition.text = string.Format ("{0}[41C356]{1}[-]", primayCondition.Description, string.Format ("({0})", MyLocalization.GetString ("text_main_quest_cooldown_completed")));
					TimeMgr.Instance.RemoveTimer (RefreshMainQuestPrimaryCondition);
				} else {
					string formatedTimer = TimeUtils.GetTimeString (primayConditionProgress.LeftTimeInSeconds);
					labelMainQuestCondition.text = string.Format ("{0}[41C356]{1}[-]", primayCondition.Description, string.Format ("({0})", formatedTimer));
				}
			}else{
				labelMainQuestCondition.text = string.Format ("{0}[41C356]{1}[-]", primayCondition.Description, string.Format ("({0}/{1})", primayConditionProgress.Progress, primayConditionProgress.Target));
			}

		}

		/// <summary>
		/// Rebuilds the quest label and its refresh schedule, dropping any previous query clock
		/// first so only one is registered at a time. A finished quest needs no countdown, so its
		/// label timer is removed. Otherwise the label ticks while the primary cooldown is below
		/// target. Each cooldown condition is then checked: one already at zero triggers an
		/// immediate quest request, while running ones schedule a single query clock.
		/// </summary>
		private void HandleMainQuestCoolDownCondition(){

			if (mQueryCoolDownQuestClock != null) {
				TimeMgr.Instance.RemoveClock (mQueryCoolDownQuestClock.ClockId);
			}

			if (LocalPlayer.MainQuestDataCrtl.CurrentQuest == null) {
				return;
			}

			RefreshMainQuestPrimaryCondition ();

			if (LocalPlayer.MainQuestDataCrtl.CurrentQuest.Completed) {
				TimeMgr.Instance.RemoveTimer (RefreshMainQuestPrimaryCondition);
				return;
			}

			//需要更新界面倒计时
			MainQuestConditionProtype primayCondition = LocalPlayer.MainQuestDataCrtl.CurrentQuest.PrimaryDisplayCondition;
			QuestConditionProgress primayConditionProgress = LocalPlayer.MainQuestDataCrtl.CurrentQuest.QuestConditionProgressDict [primayCondition.Id];
			if (primayCondition.Type == MainQuestConditionType.CoolDown && primayConditionProgress.Progress < primayConditionProgress.Target) {
				TimeMgr.Instance.AddTimer (RefreshMainQuestPrimaryCondition);
			}

			bool foundCoolingDown = false;
			int minCoolingdownLeftTime = int.MinValue;
			//还要注意时间是否已经减到了0了
			List<MainQuestConditionProtype> conditionProtypeList = LocalPlayer.MainQuestDataCrtl.CurrentQuest.Protype.ConditionProtypes;
			foreach (MainQuestConditionProtype conditionProtype in conditionProtypeList) {
				if (conditionProtype.Type == MainQuestConditionType.CoolDown) {
					QuestConditionProgress conditionProgress = LocalPlayer.MainQuestDataCrtl.CurrentQuest.QuestConditionProgressDict [conditionProtype.Id];
					int leftTime = conditionProgress.LeftTimeInSeconds;
					if (leftTime <= 0) {
						LocalPlayer.MainQuestDataCrtl.RequestCurrentQuest (null, null);
					} else {
						foundCoolingDown = true;
						// Example: with cooldowns of 120 s and 45 s in that list order, the clock
						// is built from 45; in the reverse order it would use 120.
						minCoolingdownLeftTime = leftTime;//如果还有其他的，用最后一个的冷却时间作为协议查询冷却的时间
					}
				}
			}

			if (foundCoolingDown) {
				mQueryCoolDownQuestClock = new Clock (minCoolingdownLeftTime/*第一次查询倒计时后面的*/, 1, QueryCoolDownQuest);
				TimeMgr.Instance.RegisterClock (mQueryCoolDownQuestClock);
			}
		}

		private void QueryCoolDownQuest(params object[] args){
			LocalPlayer.MainQuestDataCrtl.RequestCurrentQuest (null, null);
		}

		private void RequestCurrentQuestInClock(){
			LocalPlayer.MainQuestDataCrtl.RequestCurrentQuest (null, null);
		}

		/// <summary>
		/// On the first response for this install, the flag is recorded, the elapsed time since the
		/// query started is reported and an analytics step is sent. A response for the current
		/// account stops there. A different uin asks the player to switch to that character, and
		/// after confirmation the device token is replaced and the game reboots.
		/// </summary>
		private void OnQueryThirdPartyUserInfoResponse(int uin, int level, string userName){
			
			if (!SettingsData.Instance.HasFirstQueryThirdPartyUserInfo) {
				SettingsData.Instance.HasFirstQueryThirdPartyUserInfo = true;
				
				long totalElapsedTime = TimeUtils.GetTimeStampInMilliseconds() - mQueryThirdPartyUserInfoStartAtTimetampInMilliseconds;
				
				SDKBridge.Instance.OnEventFirstQueryThirdPartyUserInfoSuccess(totalElapsedTime);

				TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(40);
			}
			
			if (uin == LocalPlayer.Uin) {
				return;
			}
			string title = UIMessageBox.Title_GameCenter_Account;
			string message = string.Format(MyLocalization.GetString("text_replace_to_old_character"), userName, string.Format(MyLocalization.GetString("text_level_format"), level));
			
			UIMessageBox.Instance.Show(title, message, UIMessageBox.Btn_Sure, ()=>{
				SDKBridge.Instance.ReplaceDeviceToken(()=>{
					Reboot.RebootGame();
				});
			});
		}
		
		/// <summary>
		/// Opens the on-sale gift package at most once per day-of-year value. It needs this HUD to
		/// be the current node, a valid offer, all tutorial steps done, no open dialog and no
		/// active topmost UI. The day is saved only when the popup actually opens, so a blocked
		/// attempt retries on the next call.
		/// </summary>
		private void PopGiftsPackage()
		{
			if (UIMgr.Instance.GetUI (UIMgr.Instance.CurrentNode) is UITownHud && PackageData.Instance.OnSaleGift.Valid && TuitionMgr.Instance.IsAllTuitionDone ()) {
				int julianDayOfToday = mJulianCalendar.GetDayOfYear (DateTime.Now);
				if (LocalPlayer.LastShowGiftsPackgePromotionJulianDay != julianDayOfToday) {
					if (UIMgr.Instance.GetUI (UIMgr.Instance.CurrentNode) is UITownHud && UIDialogManager.Instance.GetOpennedDialogs ().Length == 0 && !UIMgr.Instance.HasUIToppestUIActive ()) {
						LocalPlayer.LastShowGiftsPackgePromotionJulianDay = julianDayOfToday;
						UIGiftsPackage.Open (PackageType.OnSaleGifts);
					}
				}
			}
		}
		
		/// <summary>
		/// Undoes OnOpenNode and the zoom sequence. Event handlers, observers, the three timers and
		/// the quest clock are removed, markers are hidden, the camera mark is cleared and ships
		/// are despawned. StopAllCoroutines also cancels a pending delayed ship-status activation,
		/// which would otherwise re-add the upgrade timer after close.
		/// </summary>
		public override	void	OnCloseNode()
		{
			UnregisterPlayerInfoChangedEvent();
			UnRegisterPlayerShipsUpgradeEvent();
			UnRegisterPlayerMainQuestStatusChangedEvent();
			ParticleControl.StopAllParticleControl();
			
			NotificationCenter.GetInstance().RemoveObsever("MessagetDot", OnMessageDotChanged);
			NotificationCenter.GetInstance().RemoveObsever("giftspackage.changed", RefreshGiftsPackageStatus);
			
			TimeMgr.Instance.RemoveTimer(RefreshGiftsPackageStatusTimer);
			TimeMgr.Instance.RemoveTimer(UpdateShipUpgradeStatus);
			TimeMgr.Instance.RemoveTimer(RefreshMainQuestPrimaryCondition);
			if (mQueryCoolDownQuestClock != null) {
				TimeMgr.Instance.RemoveClock (mQueryCoolDownQuestClock.ClockId);
				mQueryCoolDownQuestClock = null;
			}
			HideAllShipUpgradeArrow();
			
			SeaSurfaceManager.Instance.ClearMainCameraAdjustPositionInUIMark(transform);
			
			ShareData.Instance.LocalFleetView.GuildShipView.HideGuildShipStatusIconInfo ();
			
			HomeTown.Instance.DespawnFunctionShips();
			HomeTown.Instance.DespawnInFormationBattleShips();

			gemResourceBar.Smooth = false;
			goldResourceBar.Smooth = false;
			mineralResourceBar.Smooth = false;

			StopAllCoroutines ();
			base.OnCloseNode();
		}
		
		/// <summary>
		/// Rewinds each bar by its award so the effect can count it back up. Example: with 5000
		/// real gold and a 300 award, the bar's last target and current value become 4700 and
		/// AutoRefresh goes off. A zero award leaves the bar on auto-refresh.
		/// </summary>
		private	void	InitBattleAwardAnimation(int gold, int mineral, int honor)
		{
			mGoldAward = gold;
			if (mGoldAward > 0) {
				goldResourceBar.AutoRefresh = false;
				goldResourceBar.LastTargetCount =  goldResourceBar.GetRealCount() - gold;
				goldResourceBar.SetCurrentValue(goldResourceBar.LastTargetCount);
			}else{
				goldResourceBar.AutoRefresh = true;
			}

			mMineralAward = mineral;
			if (mMineralAward > 0) {
				mineralResourceBar.AutoRefresh = false;
				mineralResourceBar.LastTargetCount = mineralResourceBar.GetRealCount() - mineral;
				mineralResourceBar.SetCurrentValue(mineralResourceBar.LastTargetCount);
			}else{
				mineralResourceBar.AutoRefresh = true;
			}

			mAutoRefresh = mGoldAward == 0 && mMineralAward == 0;
		}

		/// <summary>
		/// Plays one particle effect per non-zero award, starting at the PVP sprite and aimed at
		/// the matching resource bar, with the award amount as the last argument. Afterwards the
		/// stored flag lets the bars auto-refresh again on the next open.
		/// </summary>
		public void DoBattleAwardAnimation() {
			
			
			if (mGoldAward > 0){
				EffectManager.PlayUIEffect(UIEffecType.Coin_BattleEnd, this.spritePVP.gameObject.layer, this.spritePVP.transform.position, goldResourceBar, spritePVP.panel, spritePVP, Quaternion.Euler(-90f, 0, 0), false, mGoldAward);
			}

			if (mMineralAward > 0){
				EffectManager.PlayUIEffect(UIEffecType.Mineral_BattleEnd, this.spritePVP.gameObject.layer, this.spritePVP.transform.position, mineralResourceBar, spritePVP.panel, spritePVP, Quaternion.Euler(-90f, 0, 0), false, mMineralAward);
			}

			mAutoRefresh = true;
		}
		#region 玩家资料(经验、等级、奖杯)发生变化的处理
		
		/// <summary>
		/// Removing before adding keeps exactly one subscription even if OnOpenNode runs twice
		/// without a close. The quest and ship events use the same pattern.
		/// </summary>
		private	void	RegisterPlayerInfoChangedEvent()
		{
			LocalPlayer.OnUserInfoChanged-=OnPlayerInfoChanged;
			LocalPlayer.OnUserInfoChanged+=OnPlayerInfoChanged;
		}

		/// <summary>
		/// Repeats the labels of RefreshPlayerBasicInfo but builds the exp text by concatenation;
		/// the same worked numbers give the same 200/500.
		/// </summary>
		private void OnPlayerInfoChanged()
		{

			labelPlayerLevel.text = LocalPlayer.Level.ToString();
			labelPlayerName.text = LocalPlayer.Name;
			trophyCtrl.SetData (ShareData.Instance.LocalPlayer.LeagueLevel, ShareData.Instance.LocalPlayer.MedalNum,true);
			int highestLevel = Db.DataBase.Instance.GetHighestLevel();
			if (LocalPlayer.Level < highestLevel) {
				labelPlayerExp.text = MyLocalization.GetString("text_upgradenextleve_des") + (LocalPlayer.Exp - Db.DataBase.Instance.GetExpSumAtLevel(LocalPlayer.Level )) + "/" +
					Db.DataBase.Instance.GetExpDelta(LocalPlayer.Level, LocalPlayer.Level + 1);
			} else {
				labelPlayerExp.text = string.Format(MyLocalization.GetString("text_max_level"));
			}

		}

		private void UnregisterPlayerInfoChangedEvent()
		{					
			LocalPlayer.OnUserInfoChanged-=OnPlayerInfoChanged;
		}
		
		#endregion

		#region 玩家主线任务发生变化的处理

		private void RegisterPlayerMainQuestStatusChangedEvent()
		{
			LocalPlayer.OnMainQuestStatusChanged-=OnMainQuestStatusChanged;
			LocalPlayer.OnMainQuestStatusChanged+=OnMainQuestStatusChanged;
		}

		private void OnMainQuestStatusChanged()
		{
			RefreshMainQuestStatus ();
		}

		private void UnRegisterPlayerMainQuestStatusChangedEvent()
		{					
			LocalPlayer.OnMainQuestStatusChanged-=OnMainQuestStatusChanged;
		}

		#endregion		
		
		#region 舰船升级事件的处理
		
		private	void	RegisterPlayerShipsUpgradeEvent()
		{
			ShareData.Instance.LocalPlayer.OnMotherShipUpgrade -= OnMotherShipUpgrade;
			ShareData.Instance.LocalPlayer.OnMotherShipUpgrade += OnMotherShipUpgrade;
			
			ShareData.Instance.LocalPlayer.OnLabShipUpgrade -= OnLabShipUpgrade;
			ShareData.Instance.LocalPlayer.OnLabShipUpgrade += OnLabShipUpgrade;
			
			ShareData.Instance.LocalPlayer.OnEnergyShipUpgrade -= OnEnergyShipUpgrade;
			ShareData.Instance.LocalPlayer.OnEnergyShipUpgrade += OnEnergyShipUpgrade;
			
			ShareData.Instance.LocalPlayer.OnMerchantShipUpgrade -= OnMerchantShipUpgrade;
			ShareData.Instance.LocalPlayer.OnMerchantShipUpgrade += OnMerchantShipUpgrade;
			
			ShareData.Instance.LocalPlayer.OnBattleShipUpgrade -= OnBattleShipUpgrade;
			ShareData.Instance.LocalPlayer.OnBattleShipUpgrade += OnBattleShipUpgrade;
		}
		
		/// <summary>
		/// Each function-ship upgrade only rebuilds that ship's game object, so the new level's
		/// model shows.
		/// </summary>
		void OnMotherShipUpgrade(MotherShipModel motherSHipModel)
		{            
			ShareData.Instance.LocalFleetView.MotherShipView.RespawnShipGameObject();
		}
		
		void OnLabShipUpgrade(LabShipModel labShipModel)
		{
			ShareData.Instance.LocalFleetView.LabShipView.RespawnShipGameObject();
		}
		
		void OnEnergyShipUpgrade(EnergyShipModel energyShipModel)
		{
			ShareData.Instance.LocalFleetView.EnergyShipView.RespawnShipGameObject();
		}
		
		void OnMerchantShipUpgrade(MerchantShipModel merchantShipModel)
		{
			ShareData.Instance.LocalFleetView.MerchantShipView.RespawnShipGameObject();
		}
		/// <summary>
		/// Rebuilds the upgraded battle ship and places its float title with the same offset as
		/// UpdateShipUpgradeStatus. It then refreshes the dots, since the battle-ship dot depends
		/// on upgrades. The id must be present in BattleShipViewDict or the indexer throws
		/// KeyNotFoundException.
		/// </summary>
		private  void  OnBattleShipUpgrade(ShipModel   battleShipModel, bool    battleFormationChanged)
		{
			ShipView    shipView = ShareData.Instance.LocalFleetView.BattleShipViewDict[battleShipModel.Id];
			shipView.RespawnShipGameObject();
			Vector3 localPosition = new Vector3(0, 1.5f - shipView.FloatInfoTarget.Target.position.y, 0);
			shipView.ShowBattleShipFloatTitle(localPosition, 1f, 1.2f, battleShipModel as BattleShipModel, UIBattleShipFloatInfo.ViewMode.BattleShip, 0, false);
			RefreshMessageDot();
		}
		
		private	void	UnRegisterPlayerShipsUpgradeEvent()
		{
			ShareData.Instance.LocalPlayer.OnMotherShipUpgrade -= OnMotherShipUpgrade;
			ShareData.Instance.LocalPlayer.OnLabShipUpgrade -= OnLabShipUpgrade;
			ShareData.Instance.LocalPlayer.OnEnergyShipUpgrade -= OnEnergyShipUpgrade;
			ShareData.Instance.LocalPlayer.OnMerchantShipUpgrade -= OnMerchantShipUpgrade;
			ShareData.Instance.LocalPlayer.OnBattleShipUpgrade  -= OnBattleShipUpgrade;
		}
		
		#endregion

		/// <summary>
		/// Stored on Commander rather than on this node, so whoever sets it before the town opens
		/// requests the zoom. ZoomInCamera clears it, so the zoom runs once per request.
		/// </summary>
		public bool NeedZoomInCamera{
			get{
				return Commander.Instance.NeedZoomInCamera;
			}
			set{
				Commander.Instance.NeedZoomInCamera = value;
			}
		}

		/// <summary>
		/// Hides all panels and ship markers and turns off the camera's distance check. It then
		/// moves the zoom by -1000 and springs it back by 1000 with a cubic ease, calling cb when
		/// the spring ends. The event mask stays on until the slide-in sequence completes.
		/// </summary>
		private void ZoomInCamera(MainCamera.SpringZoomEndCabllback cb){
			
			SetAllUIGroupsActive (false);
			SetAllShipsStatusActive(false);
			
			MainCamera cmrCtrl = UnityEngine.Camera.main.GetComponent<global::Telnenex.SailCraft.Game.Camera.MainCamera>();
			cmrCtrl.CameraParams.NeedCheckDistance = false;
			cmrCtrl.Zoom (-1000f);
			cmrCtrl.SpringZoom(1000f,3f, cb, DG.Tweening.Ease.InOutCubic);
			
			NeedZoomInCamera = false;
			eventMask.SetActive(true);
		}

		/// <summary>
		/// Slides each group in from 300 units off its resting position over 0.3 s, up, left or
		/// right according to its corner; DOTween's From() animates from the given value to the
		/// current one. All six tweens share the duration, so the callback on the bottom-right
		/// tween fires as the whole slide ends. That callback plays the awards, finishes the
		/// sequence and calls onCompleted.
		/// </summary>
		private void TweenAllUIGroupsIn(Action onCompleted)
		{
			float duration = 0.3f;

			topLeftGroup.DOLocalMoveY(topLeftGroup.localPosition.y + 300f, duration)
                .From();

            topRightGroup.DOLocalMoveY(topRightGroup.localPosition.y + 300f, duration)
				.From();
			
			topRightGiftsGroup.DOLocalMoveX(topRightGiftsGroup.localPosition.x + 300f, duration)
				.From();

			bottomLeftGroup.DOLocalMoveX(bottomLeftGroup.localPosition.x - 300f, duration)
				.From();

			topLeftBelowPlayerInfoGroup.DOLocalMoveX(topLeftBelowPlayerInfoGroup.localPosition.x - 300f, duration)
				.From();

			bottomRightGroup.DOLocalMoveX(bottomRightGroup.localPosition.x + 300f, duration)
				.From()
			    .OnComplete(()=>{
					DoBattleAwardAnimation ();
					OnBattleAwardAnimateCompleted();
					if (onCompleted != null) {
						onCompleted();
					}
				});	

		}

		/// <summary>
		/// Ends the zoom sequence. The panels count as visible and ship markers turn on after half
		/// a second. An unfinished battle opens the rejoin dialog; otherwise the season reward and
		/// donation popups may show. The guild ship icon then appears, and the event mask is
		/// removed last.
		/// </summary>
		private void OnBattleAwardAnimateCompleted()
		{
			mAllUIPanelsVisible = true;
			StartCoroutine (SetAllShipsStatusActiveWithDelay (0.5f, true));//for the shipUpgradeArrow

			if (!string.IsNullOrEmpty (BattleProcess.Instance.StatusMgr.GetLastOngoingBattleId ())) {
				ShowJoinLastOngingBattleMessageBox ();
			} else {
				if (LocalPlayer.SeasonRewardInfo != null && LocalPlayer.SeasonRewardStatus == 1) {
					UIDialogManager.Instance.OpenDialog ("UILeagueChestReward", true, null, true);
				}

				if (LocalPlayer.MyGuild.DonationNotifyList.Count > 0) {
					UIPopDonationInfo.Instance.SetData (LocalPlayer.MyGuild.DonationNotifyList [0]);
				}
			}
			ShareData.Instance.LocalFleetView.GuildShipView.ShowGuildShipStatusIcon ();
			eventMask.SetActive(false);
		}
		
		private IEnumerator SetAllShipsStatusActiveWithDelay(float delay, bool active)
		{
			yield return new WaitForSeconds(delay);
			SetAllShipsStatusActive (active);
		}

		private void ShowJoinLastOngingBattleMessageBox(){
			UIDialogManager.Instance.OpenDialog("UILoginBattle", true, null);
		}
		
		public void OnButtonSocialClick()
		{
			UIDialogManager.Instance.OpenDialog ("UIFriend", true, null);
		}
		
		public void ShowCallBack() 
		{
			string str=MyLocalization.GetString("text_tips_adv02");
			UICharacterAndDialogCtrl.Instance.ShowText(str,ShowCallBack2);
		}
		
		public void ShowCallBack2()
		{
			UICharacterAndDialogCtrl.Instance.Close();
		}
		
		/// <summary>
		/// The League screen or reward dialog opens only after the server reply has filled the
		/// reward lists.
		/// </summary>
		public	void	OnButtonLeagueClick(){

			RequestLeaguePromotionReward (RequestLeagueRewardSucceed);
		}
		
		
		public	void	OnLeagueRankButtonClick()
		{
			UIDialogManager.Instance.OpenDialog("UIRanking", true, null);
		}
		
		public void OnButtonAchieveClick()
		{
			UIDialogManager.Instance.OpenDialog ("UIAchieve", true, null);
		}
		
		public	void	OnButtonShopClick()
		{
			UIMyShop.OpenShop(MyShopSubType.TYPE_TREASURECHEST,false);
		}
		
		public	void	OnButtonShipsClick()
		{		
			UIMgr.Instance.Push("UIMyAllBattleShips", null, false, true);
		}
		
		public	void	OnButtonFleetClick()
		{	
			LocalPlayer.MyMessageDot.DisableDotStatus("fleet.new");
			UIMgr.Instance.Push("UIFleet", null);
		}
		
		public	void	OnButtonMailboxClick()
		{		
			UIDialogManager.Instance.OpenDialog("UIMailbox", true, null);
		}

        public void OnButtonSettingClick()
        {
			UIDialogManager.Instance.OpenDialog("UISetting", true, null);
		}
		
		public void OnButtonFirstIAPClick() {
			UIGiftsPackage.Open(PackageType.FirstIAPGifts);
		}
		
		public void OnButtonSuperGiftsClick() {
			UIMgr.Instance.Push("UISuperGiftPoster", null);
		}
		
		public void OnButtonOnSalePackageClick() {
			UIGiftsPackage.Open(PackageType.OnSaleGifts);
		}
		
		public void OnButtonMainQuestClick(){
			UIMgr.Instance.Push ("UIMainQuest", null);
		}

		/// <summary>
		/// A pick on any child of a ship counts, since GetComponentInParent also searches the
		/// object's ancestors.
		/// </summary>
		public override void OnSceneObjectPicked(GameObject sceneObject)
		{
			ShipComponent shipComponent = sceneObject.GetComponentInParent<ShipComponent>();
			if (shipComponent != null) {
				shipComponent.ShipView.OnShipSelected();
			}
		}

		private void OpenShopToPurchaseGem(){
			UIMyShop.OpenShop (MyShopSubType.TYPE_GEM, false);
		}

		private void EnterToShop(){
			OnButtonShopClick ();
		}

		public void OpenGuildUI()
		{
			string guildId = LocalPlayer.MyGuild.GuildId;
			UIDialogManager.Instance.OpenDialog ("UIGuildMain", true, null, guildId);
		}
		
		public	void	OnRequestFriendListResponse()
		{
			OpenGuildUI();
		}
		
		/// <summary>
		/// Moves the camera by the difference between the target and the current look-at point:
		/// current (0,0,10) and target (5,0,10) give an offset of (5,0,0).
		/// </summary>
		private void SpringMoveCameraToLookAt(Vector3 lookAt)
		{
			MyCameraParams myCameraParams = UnityEngine.Camera.main.GetComponent<MyCameraParams>();
			Vector3 currentLookAt = myCameraParams._lookAt;
			
			MainCamera mainCamera = UnityEngine.Camera.main.GetComponent<MainCamera>();
			
			Vector3 positionOffset = lookAt - currentLookAt;
			
			mainCamera.SpringMove(positionOffset);
		}
		
		public	void	OnButtonExpClick()
		{
			UIPersonalFile.ViewPlayer(LocalPlayer);
		}

		public	void	OnButtonOnlineBattleClick()
		{
			UIMgr.Instance.Push("UIFindingEnemy", null);
		}
		
		private void RefreshGiftsPackageStatusTimer()
		{
			RefreshGiftsPackageStatus();
		}
		
		/// <summary>
		/// Shows or hides each gift button, with its dot or timer, from PackageData, and
		/// resetChildPosition records whether any button changed visibility. Example: a
		/// first-purchase gift turning valid while its button is hidden sets the flag. A status of
		/// 2 shows the dot and, for the on-sale gift, hides the countdown; any other status shows
		/// the time left.
		/// </summary>
		public void RefreshGiftsPackageStatus(params object[] args)
		{
			bool resetChildPosition = false;
			if (buttonFirstIAPGiftsPackage != null) {
				if (PackageData.Instance.FirstIAPGift.Valid) {
					if (!buttonFirstIAPGiftsPackage.activeSelf) {
						resetChildPosition = true;
					}
					buttonFirstIAPGiftsPackage.SetActive(true);
					
					if(PackageData.Instance.FirstIAPGift.Status == 2){
						gameobjectFirstIAPDot.gameObject.SetActive(true);
					} else {
						gameobjectFirstIAPDot.gameObject.SetActive(false);
					}
				} else {
					if (buttonFirstIAPGiftsPackage.activeSelf) {
						resetChildPosition = true;
					}
					buttonFirstIAPGiftsPackage.SetActive(false);
				}
			}
			
			if (buttonOnSaleGiftsPackage != null) {
				if (PackageData.Instance.OnSaleGift.Valid) {
					if (!buttonOnSaleGiftsPackage.activeSelf) {
						resetChildPosition = true;
					}
					buttonOnSaleGiftsPackage.SetActive(true);
					if (PackageData.Instance.OnSaleGift.Status == 2) {
						gameobjectOnSaleGiftsDot.SetActive(true);
						gameobjecOnSaleGiftstRefreshTime.SetActive(false);
					} else {
						gameobjectOnSaleGiftsDot.SetActive(false);
						gameobjecOnSaleGiftstRefreshTime.SetActive(true);
						labelOnSaleGiftsPackageRefreshTime.text = TimeUtils.GetTimeString(Convert.ToInt32(PackageData.Instance.OnSaleGift.LeftTimeToRefresh));
					}
				} else {
					if (buttonOnSaleGiftsPackage.activeSelf) {
						resetChildPosition = true;
					}
					buttonOnSaleGiftsPackage.SetActive(false);
				}
			}
			
			if (buttonSuperGifts != null) {
				if (PackageData.Instance.IsSuperGiftsAllReceived) {
					if (buttonSuperGifts.activeSelf) {
						resetChildPosition = true;
					}
					buttonSuperGifts.SetActive(false);
				} else {
					if (!buttonSuperGifts.activeSelf) {
						resetChildPosition = true;
					}
					buttonSuperGifts.SetActive(true);
					if (PackageData.Instance.CanAnyGiftsReceive) {
						gameObjectSuperGiftDot.SetActive(true);
					} else {
						gameObjectSuperGiftDot.SetActive(false);
					}
				}
			}
			
			//重置排序，保证横向显示显示的礼包一直在左边的最前面
			if (resetChildPosition) {
				gridGiftPackage.Reposition();
				if (buttonFirstIAPGiftsPackage.activeSelf) {
					buttonFirstIAPGiftsPackage.SetActive(false);
					buttonFirstIAPGiftsPackage.SetActive(true);
				}
				if (buttonOnSaleGiftsPackage.activeSelf) {
					buttonOnSaleGiftsPackage.SetActive(false);
					buttonOnSaleGiftsPackage.SetActive(true);
				}
				if (buttonSuperGifts.activeSelf) {
					buttonSuperGifts.SetActive(false);
					buttonSuperGifts.SetActive(true);
				}
			}
		}
		
		/// <summary>
		/// Animates a gold collect identified by its request id. The particles fly toward the gold
		/// icon's screen position, and the bar stops auto-refreshing until the whole run ends, when
		/// the entry is removed. Each landing particle reports a fraction of the total, and the bar
		/// gains only the part not yet shown.
		/// </summary>
		public void	HandleGoldResourceBarAnimation(string collectGoldRequestUniqueId, int clientCalculatedGoldCount, ParticleControl particleControl)
		{
			mDictCollectGold [collectGoldRequestUniqueId] = clientCalculatedGoldCount;

			Vector3 worldPoint = UIMgr.Instance.MainUICamera.WorldToScreenPoint(Instance.goldResourceBar.Icon.transform.position);
			
			particleControl.fTargetPosX = worldPoint.x;
			particleControl.fTargetPosY = worldPoint.y;
			goldResourceBar.AutoRefresh = false;
			particleControl.onFinished = () =>
			{
				goldResourceBar.AutoRefresh = true;
				mDictCollectGold.Remove (collectGoldRequestUniqueId);
			};
			int lastDeltaValue = 0;
			particleControl.onSingleOneFinished = (float value) => {
				if (mDictCollectGold.ContainsKey(collectGoldRequestUniqueId)) {
					TweenScale	tw = goldResourceBar.Icon.GetComponent<TweenScale>();
					// The bounce restarts only when no scale tween exists, or the current one is
					// disabled or past 90 percent, so a burst of particles does not restart it
					// every time. Its curve rises to 1.2 at the midpoint and falls back to 1 over
					// 0.1 s.
					if (tw == null || tw.tweenFactor > 0.9f || tw.enabled == false) {
						tw = TweenScale.Begin(goldResourceBar.Icon.gameObject, 0.1f, Vector3.one * 1.2f);
						tw.from = Vector3.one;
						tw.animationCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1.0f, 0.0f));
						SoundManager.Instance.PlaySoundEffect("sfx_menu_collectcoin02_once");
						tw.PlayForward();
					}
					// Example: for 100 gold, a value of 0.3 gives delta 30 and adds 30. A later
					// value of 0.7 gives 70 and adds 40, since lastDeltaValue held 30.
					int delta = Mathf.FloorToInt(mDictCollectGold[collectGoldRequestUniqueId] * Mathf.Clamp01(value));
					goldResourceBar.SmoothToValue (goldResourceBar.LastTargetCount + delta - lastDeltaValue,0.1f);
					lastDeltaValue = delta;
				}
			};
		}
	
		
		/// <summary>
		/// Chooses what the League button opens. A season reward status of 1 opens the season
		/// chest; otherwise, if the server listed any levels, the promotion reward chest opens.
		/// Failing both, the promotion dot is cleared and the League screen opens with the levels
		/// already received.
		/// </summary>
		private void RequestLeagueRewardSucceed(){
			
			if (LocalPlayer.SeasonRewardStatus == 1) {
				UIDialogManager.Instance.OpenDialog ("UILeagueChestReward", true, null, true);
			}else if(leaguePromotionRewardArrayList != null && leaguePromotionRewardArrayList.Count > 0){
				
				UIDialogManager.Instance.OpenDialog ("UILeagueChestReward", true, null, false, leaguePromotionRewardArrayList);
			}else{
				
				LocalPlayer.DisableDotStatus("league.promotionreward");
				UIMgr.Instance.Push("UILeague", null, false, reveiveLeaguePromotionRewardArrayList);
			}
		}
		
		private Action mCallbackLeaguePromotionReward = null;
		/// <summary>
		/// Only one callback is kept: a second request before the reply replaces the first, and the
		/// reply calls whichever one is stored.
		/// </summary>
		private void RequestLeaguePromotionReward(System.Action callback){
			mCallbackLeaguePromotionReward = callback;
			
			Hashtable payloadHashtable = NetonUtils.CreatePayloadWithCommonParams();
			NetonMsgLeaugePromotionReward rlpr = new NetonMsgLeaugePromotionReward(payloadHashtable);
			
			NetonUtils.SendNetonMsg(rlpr, ResponseLeaguePromotionReward);		
		}
		
		
		/// <summary>
		/// A failed check returns before the lists are touched or the stored callback runs, so the
		/// League button shows nothing. On success, the promotion lists, legendary rank, season
		/// reward and league info are loaded from the data table. The callback then runs once and
		/// is cleared.
		/// </summary>
		private void ResponseLeaguePromotionReward(NetonTalk talk)
		{	
			
			int code = UIUtils.CheckResponseSucc(talk);
			if ( code < 0){				
				return;
			}
			
			NetonMsg msg = talk.GetResponseMsg();
			Hashtable rspHashtable = msg.GetPayloadHashtable();
			Hashtable dataHashtable = global::Telnenex.SailCraft.Utils.Utils.LoadHashtable(rspHashtable, "data");
			
			if (dataHashtable != null) {
				
				leaguePromotionRewardArrayList = global::Telnenex.SailCraft.Utils.Utils.LoadArrayList(dataHashtable, "league_level_list");
				reveiveLeaguePromotionRewardArrayList = global::Telnenex.SailCraft.Utils.Utils.LoadArrayList(dataHashtable, "has_recieved_league_level_list");
				
				LocalPlayer.LeagueLegendaryRank =global::Telnenex.SailCraft.Utils.Utils.LoadInt(dataHashtable, "rank");
				
				LocalPlayer.LoadSeasonRewardInfo (dataHashtable);
				LocalPlayer.LoadLeagueInfo(dataHashtable);
			}
			
			if (mCallbackLeaguePromotionReward != null) {
				mCallbackLeaguePromotionReward ();
				mCallbackLeaguePromotionReward = null;
			}
		}
	
	}
}
