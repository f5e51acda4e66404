/*
 * Drives the league screen. It opens on the local player's current league and lets the player step
 * down or up one league at a time with the left and right buttons. Each step stores the league in
 * mCurrentLeague and calls Refresh, which fills the labels, the promotion and season chest data,
 * and the league icon with its pooled effect, then hands tier-specific layout to
 * SetLeagueLevelState. An optional list of promotion-reward levels from OnInit marks the next
 * league's chest as opened. The chest info, league details and ranking buttons open dialogs using
 * the data cached by the last Refresh.
 */
using UnityEngine;
using System.Collections;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game.League;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Game.ShipModels;

namespace Telnenex.SailCraft.Game.UI
{
	public class UILeagueCtrl : UINode {
		/// <summary>
		/// Title sprites per tier: blue for levels below 12, purple for 12 to 21, orange for 22 and
		/// above, as chosen in SetLeagueLevelState.
		/// </summary>
		private const string LEAGUE_TWENTY_TITLEBG_SPRITE_NAME="bg_league_title_blue";
		private const string LEAGUE_TEN_TITLEBG_SPRITE_NAME="bg_league_title_purple";
		private const string LEAGUE_LEGENDARY_TITLEBG_SPRITE_NAME="bg_league_title_orange";
		
		private const string LEAGUE_TWENTY_REWARDBG_SPRITE_NAME="bg_league_reward_blue";
		private const string LEAGUE_TEN_REWARDBG_SPRITE_NAME="bg_league_reward_purple";
		private const string LEAGUE_LEGENDARY_REWARDBG_SPRITE_NAME="bg_league_reward_orange";
		
		private const string LEAGUE_SEASON_SETTLEMENT_NOTLEGEND_CHEST_ICON = "img_season_violet_chest";
		private const string LEAGUE_SEASON_SETTLEMENT_LEGEND_CHEST_ICON = "img_season_orange_chest";
		
		private const string LEAGUE_RECEIVE_PROMOTION_REWARD_ICON = "img_league_gift_chest_open";
		private const string LEAGUE_NOTRECEIVE_PROMOTION_REWARD_ICON = "img_league_promotionreward_icon_small";
		
		public UILabel labelCurrentLeague;
		public UILabel labelLeagueTwentyMedalNum;
		public UILabel labelLeagueTenMedalNum;
		public UILabel labelLeagueLegendaryRank;
		public UILabel labelBattleRewardMineralNum;
		public UILabel labelBattleRewardGoldNum;
		public UISprite spriteSeasonSettlementChestIcon;
		public UISprite spriteLeagueTitleBg;
		public UILabel labelBattleRewardMineralTip;
		public UILabel labelBattleRewardGoldTip;
		public UILabel labelBattleRewardTtitle;
		public UILabel labelUnLockShipTitle;
		
		public GameObject leagueOhterState;
		public GameObject leagueCurrentState;
		public GameObject leagueLegendaryState;
		public GameObject leagueUpgradeChestReward;
		
		public UILabel labelTotalShip;
		public UIGrid grideBattleShipList;
		public UITexture textureLeagueIcon;
		public UISprite spriteLeftButton;
		public UISprite spriteRightButton;
		public Transform[] tfLeagueIconEffects;
		public GameObject gameObjectBattleShip;
		
		public UIButton buttonClose;
		public UISprite spriteChestIcon;
		public UISlider sliderLegaueMedalProgress;
		public UILabel labelLeagueNickName;
		public UILabel labelGainGoldDaily;
		public Transform[] tfLeagueLevelIconEffects;
		/// <summary>
		/// League levels whose promotion reward was received. Each entry goes through ToString and
		/// int.Parse in Refresh, so each must print as an integer.
		/// </summary>
		private ArrayList receivePromotionRewardArrayList;
		
		public PlayerModel LocalPlayer
		{
			get
			{
				return Game.Common.ShareData.Instance.LocalPlayer;
			}
		}
		
		private LeagueModel mCurrentLeague;
		/// <summary>
		/// Set by Refresh and read by the chest-info click handlers. Refresh only assigns these and
		/// never clears them, so they keep their last value when a later league has no chest.
		/// </summary>
		private ChestProtype mNextChestProtype;
		private ChestProtype mSettlementChestProtype;
		private LeagueModel mNextLeagueData;
		
		/// <summary>
		/// The pooled effect spawned on the league icon. It is despawned before a new one is
		/// spawned and when the node closes.
		/// </summary>
		private Transform mLeagueIconEffect;
		
		#region League Color
		/// <summary>
		/// Tier colors are written as 0-255 channel values divided by 255.
		/// </summary>
		private Color mLeagueTwentyColor = new Color(81f/255,143f/255,185f/255);
		private Color mLeagueTenColor = new Color(160f/255,89f/255,213f/255);
		private Color mLeagueLegendaryColor = new Color(182f/255,112f/255,73f/255);
		private Color mGrayColor = new Color(120f/255,120f/255,120f/255);
		private Color mNormalColor = new Color(1,1,1);
		#endregion
		
		public override bool OnInit (params object[] param)
		{
			if(param.Length>0){
				// When param[0] is present it is cast to ArrayList, and a different type throws
				// InvalidCastException.
				receivePromotionRewardArrayList = (ArrayList)param[0];
			}
			return base.OnInit (param);
		}
		
		public override void OnOpenNode ()
		{
			base.OnOpenNode();
			
			// The screen always opens on the player's current league, not on whichever league was
			// viewed last.
			mCurrentLeague = LocalPlayer.MyLeagueAndChestModelMgr.GetCurrentLeagueData();
			
			Refresh(mCurrentLeague);
		}
		
		public override void OnCloseNode ()
		{
			VO<UIFXSpawnPool>.It.DespawnFX(mLeagueIconEffect);
			base.OnCloseNode();
			// On close the node destroys its own GameObject, then unloads unreferenced assets such
			// as the league icons that Refresh loads through Resources.Load.
			GameObject.Destroy(this.gameObject);
			Resources.UnloadUnusedAssets();
		}
		
		private void Refresh(LeagueModel leagueData)
		{
			// Starts from the "other league" state. SetLeagueLevelState switches to the current or
			// legendary state when the viewed league is the player's.
			leagueOhterState.SetActive(true);
			leagueCurrentState.SetActive(false);
			leagueLegendaryState.SetActive(false);
			
			labelLeagueTenMedalNum.text = string.Format("{0}+",leagueData.Protype.RangeFrom);
			spriteChestIcon.gameObject.SetActive(true);
			labelLeagueNickName.text = MyLocalization.GetString(leagueData.Protype.NickName);
			labelGainGoldDaily.text = string.Format(MyLocalization.GetString("text_reward_coin_win_number"),leagueData.Protype.GoldGainTimesDaily);
			
			// Resets to the unopened icon so an opened icon from a previously viewed league does
			// not carry over.
			spriteChestIcon.spriteName  =  LEAGUE_NOTRECEIVE_PROMOTION_REWARD_ICON;
			
			// Looks up the league one level above the viewed one. A null result, at the top level,
			// hides the promotion chest.
			mNextLeagueData = LocalPlayer.MyLeagueAndChestModelMgr.GetLeagueData(leagueData.LeagueLevel+1);
			if(mNextLeagueData != null){
				if(!string.IsNullOrEmpty(mNextLeagueData.Protype.PromotionReward.ChestID)){
					spriteChestIcon.gameObject.SetActive(true);
					mNextChestProtype = DataBase.Instance.GetChestProtype(mNextLeagueData.Protype.PromotionReward.ChestID);
				}else{
					spriteChestIcon.gameObject.SetActive(false);
				}
				
				if(receivePromotionRewardArrayList != null && receivePromotionRewardArrayList.Count > 0){
					for(int i = 0; i < receivePromotionRewardArrayList.Count; i++){
						// For example, if the list holds 3 and 7 and the next league is level 7,
						// the icon switches to the opened chest.
						if(mNextLeagueData.LeagueLevel == int.Parse(receivePromotionRewardArrayList[i].ToString())){
							spriteChestIcon.spriteName  =  LEAGUE_RECEIVE_PROMOTION_REWARD_ICON;
							break;
						}
					}
				}
			}else{
				spriteChestIcon.gameObject.SetActive(false);
			}
			
			spriteChestIcon.MakePixelPerfect();
			
			// Runs after the chest-icon logic, so its tier and current-league rules decide whether
			// the chest icon is finally visible.
			SetLeagueLevelState(leagueData);
			
			// Returns the previous effect to the pool before spawning, so only one icon effect is
			// live at a time.
			if(mLeagueIconEffect!=null){
				VO<UIFXSpawnPool>.It.DespawnFX(mLeagueIconEffect);
			}
			if(!string.IsNullOrEmpty(leagueData.Protype.IconEffect)){
				mLeagueIconEffect = VO<UIFXSpawnPool>.It.SpawnFXToPoint("UIEffect/prefab/"+leagueData.Protype.IconEffect,textureLeagueIcon.transform);
				if(mLeagueIconEffect != null){
					// Orders the effect against the icon widget inside this node's UIPanel.
					SetUIFXSort(mLeagueIconEffect,this.textureLeagueIcon.GetComponent<UIWidget>(),this.gameObject.GetComponent<UIPanel>());
				}
			}
			
			labelCurrentLeague.text = leagueData.LeagueName;
			labelBattleRewardMineralNum.text = string.Format("+{0}",leagueData.Protype.PvpVictoryRewards.Mineral);
			labelBattleRewardGoldNum.text = string.Format("+{0}",leagueData.Protype.PvpVictoryRewards.Gold);
			textureLeagueIcon.mainTexture = Resources.Load<Texture2D>("UITextures/LeagueLevelIcon/" + leagueData.Protype.Icon);
			// MakePixelPerfect sizes the widget to the texture, then the fixed 600 by 600 replaces
			// that size.
			textureLeagueIcon.MakePixelPerfect();
			textureLeagueIcon.width = 600;
			textureLeagueIcon.height = 600;
			
			// The season chest's total card count is shown only when a chest ID exists and
			// resolves; otherwise labelTotalShip keeps its previous text.
			if(!string.IsNullOrEmpty(leagueData.Protype.SeasonReward.ChestID)){
				mSettlementChestProtype = DataBase.Instance.GetChestProtype(leagueData.Protype.SeasonReward.ChestID);
				if(mSettlementChestProtype != null){
					labelTotalShip.text = mSettlementChestProtype.TotalCardCount.ToString();
				}
			}
			
			#region refreshLeftRightButtonState
			// The grey states read mCurrentLeague, which every caller passes in as leagueData.
			// Level 1 is treated as the lowest level and the league table's count as the highest.
			if(mCurrentLeague.LeagueLevel<=1){
				spriteLeftButton.grey=true;
			}else{
				spriteLeftButton.grey=false;
			}
			
			if(mCurrentLeague.LeagueLevel>=DataBase.Instance.GetLeagueDataDict().Count){
				spriteRightButton.grey=true;
			}else{
				spriteRightButton.grey=false;
			}
			#endregion
		}
		
		private void SetLeagueLevelState(LeagueModel leagueData){
			// Tier boundaries: 22 and up is legendary (effect 2), 12 to 21 is the middle tier
			// (effect 1), and below 12 is the first tier (effect 0). Only the first tier lists
			// unlockable battle ships.
			if(leagueData.LeagueLevel >= 22){//传奇级别
				spriteLeagueTitleBg.spriteName = LEAGUE_LEGENDARY_TITLEBG_SPRITE_NAME;
				spriteSeasonSettlementChestIcon.spriteName = LEAGUE_SEASON_SETTLEMENT_LEGEND_CHEST_ICON;
				SetLabelColorForCurrentLeague(mLeagueLegendaryColor);
				leagueUpgradeChestReward.SetActive(true);
				grideBattleShipList.gameObject.SetActive(false);
				labelUnLockShipTitle.text = MyLocalization.GetString("text_mailbox_seasonreward");
				spriteChestIcon.gameObject.SetActive(false);
				WitchOpenOneLeagueIconEffect(2);
			}else if(leagueData.LeagueLevel >= 12 && leagueData.LeagueLevel < 22){
				spriteLeagueTitleBg.spriteName = LEAGUE_TEN_TITLEBG_SPRITE_NAME;
				spriteSeasonSettlementChestIcon.spriteName = LEAGUE_SEASON_SETTLEMENT_NOTLEGEND_CHEST_ICON;
				SetLabelColorForCurrentLeague(mLeagueTenColor);
				leagueUpgradeChestReward.SetActive(true);
				grideBattleShipList.gameObject.SetActive(false);
				labelUnLockShipTitle.text = MyLocalization.GetString("text_mailbox_seasonreward");
				WitchOpenOneLeagueIconEffect(1);
			}else if(leagueData.LeagueLevel < 12){
				spriteLeagueTitleBg.spriteName = LEAGUE_TWENTY_TITLEBG_SPRITE_NAME;
				spriteSeasonSettlementChestIcon.spriteName = LEAGUE_SEASON_SETTLEMENT_NOTLEGEND_CHEST_ICON;
				SetLabelColorForCurrentLeague(mLeagueTwentyColor);
				leagueUpgradeChestReward.SetActive(false);
				grideBattleShipList.gameObject.SetActive(true);
				labelUnLockShipTitle.text = MyLocalization.GetString("text_unlock_battleShip");
				// Uses the same child matching as the chest grid: it removes first children or
				// adds copies of gameObjectBattleShip until the count equals
				// BattleShipModelList.Count.
				if(grideBattleShipList.transform.childCount>leagueData.BattleShipModelList.Count){
					while(grideBattleShipList.transform.childCount>leagueData.BattleShipModelList.Count){
						NGUITools.Destroy(grideBattleShipList.GetChild(0));
					}
				}
				else if(grideBattleShipList.transform.childCount<leagueData.BattleShipModelList.Count){
					while(grideBattleShipList.transform.childCount<leagueData.BattleShipModelList.Count){
						NGUITools.AddChild(grideBattleShipList.gameObject, gameObjectBattleShip);
					}
				}
				
				for(int i=0,count=leagueData.BattleShipModelList.Count;i<count;i++){
					var battleShipCardCtrl = grideBattleShipList.GetChild(i).gameObject.GetComponent<UILeagueUnlockBattleShipItemCtrl>();
					if(battleShipCardCtrl!=null){
						battleShipCardCtrl.SetData(leagueData.BattleShipModelList[i],leagueData);
					}
				}
				
				grideBattleShipList.repositionNow = true;
				WitchOpenOneLeagueIconEffect(0);
			}
			
			// The current-league state applies only when the viewed level equals the player's.
			// Lower leagues show a normal icon and higher ones a grey icon, and both turn off
			// every icon effect, including the one the tier branch above just enabled.
			if(leagueData.LeagueLevel == LocalPlayer.LeagueLevel){//如果是玩家当前段位，显示正常及当前段位状态
				textureLeagueIcon.color = mNormalColor;
				if(leagueData.LeagueLevel >= 22){//传奇级别
					leagueOhterState.SetActive(false);
					leagueCurrentState.SetActive(false);
					leagueLegendaryState.SetActive(true);
					labelLeagueLegendaryRank.text = LocalPlayer.LeagueLegendaryRank.ToString();
					spriteChestIcon.gameObject.SetActive(false);
				}else{
					UIGrid objGridHead = gameObject.GetComponentInChildren<UIGrid>(true);
					
					leagueOhterState.SetActive(false);
					leagueCurrentState.SetActive(true);
					leagueLegendaryState.SetActive(false);
					labelLeagueTwentyMedalNum.text = string.Format("{0}/{1}",LocalPlayer.MedalNum,leagueData.Protype.PromotionLine);
					
					if(LocalPlayer.MedalNum>=leagueData.Protype.RangeFrom){
						// Progress within the league's medal band. With RangeFrom 400,
						// PromotionLine 600 and 500 medals, (500-400)/(600-400) = 0.5. Below
						// RangeFrom the slider is set to 0.
						float progress = (float)(LocalPlayer.MedalNum - leagueData.Protype.RangeFrom) / (float)(leagueData.Protype.PromotionLine - leagueData.Protype.RangeFrom);
						sliderLegaueMedalProgress.value = progress;
					}else{
						sliderLegaueMedalProgress.value = 0.0f;
					}
					
					spriteChestIcon.gameObject.SetActive(true);
				}
			}
			else if(leagueData.LeagueLevel < LocalPlayer.LeagueLevel){//如果查看的赛级小于玩家当前赛级状态，显示正常不显示当前
				textureLeagueIcon.color = mNormalColor;
				DisableLeagueIconEffect();
			}
			else if(leagueData.LeagueLevel > LocalPlayer.LeagueLevel){//如果查看的赛级大于玩家当前赛级状态，显示灰色不显示当前 
				textureLeagueIcon.color = mGrayColor;
				DisableLeagueIconEffect();
			}
		}

		private void  SetUIFXSort(Transform fxTransform, UIWidget referToWidget, UIPanel referToPanel)
		{
			// Adds the sort behaviour only if the effect lacks one, points it at the widget to
			// draw in front of and at the panel, registers it with the panel, and applies the
			// order at once.
			UIEffectSortBehavior uiSort = NGUITools.AddMissingComponent<UIEffectSortBehavior>(fxTransform.gameObject);
			uiSort.widgetInFrontOfMe = referToWidget;
			uiSort.panel = referToPanel;
			referToPanel.AddUISort(uiSort);
			uiSort.UpdateSortUI();
		}
		
		private void DisableLeagueIconEffect(){
			for(int i=0,length=tfLeagueIconEffects.Length;i<length;i++){
				tfLeagueIconEffects[i].gameObject.SetActive(false);
			}
		}
		
		/// <summary>
		/// Enables only the effect at index and disables the rest. An index outside the array
		/// disables them all.
		/// </summary>
		private void WitchOpenOneLeagueIconEffect(int index){
			for(int i=0,length=tfLeagueIconEffects.Length;i<length;i++){
				if(i!=index){
					tfLeagueIconEffects[i].gameObject.SetActive(false);
				}else{
					tfLeagueIconEffects[i].gameObject.SetActive(true);
				}
			}
		}
		
		private void SetLabelColorForCurrentLeague(Color leagueColor){
		}
		
		//点击升级奖励跨赛级宝箱信息
		public void OnLeagueUpgradeRewardChestInfoClick(){
			if(mNextChestProtype != null && mNextLeagueData != null){
				UIDialogManager.Instance.OpenDialog("UITreasureChestInfo",true,null,TreasureChestShowType.LeagueAndInfoInFirstPromotion, mNextChestProtype, mNextLeagueData);
			}
		}
		
		//点击赛季结算宝箱信息
		public void OnLeagueSettlementRewardChestInfoClick(){
			if(mSettlementChestProtype != null && mCurrentLeague != null){
				UIDialogManager.Instance.OpenDialog("UITreasureChestInfo",true,null,TreasureChestShowType.LeagueAndInfoSettlement, mSettlementChestProtype, mCurrentLeague);
			}
		}
		
		//切换赛段
		public void OnLeftButtonClick(){
			// Repeats Refresh's bounds check, so a click at the lowest level only keeps the button
			// grey.
			if(mCurrentLeague.LeagueLevel<=1){
				spriteLeftButton.grey=true;
			}else{
				spriteLeftButton.grey=false;
				// LeagueLevel-2 is one entry below LeagueLevel-1; from level 5 it reads index 3.
				mCurrentLeague=LocalPlayer.MyLeagueAndChestModelMgr.LeagueAndChestModelList[mCurrentLeague.LeagueLevel-2];
				Refresh(mCurrentLeague);
			}
		}

		//切换赛段
		public void OnRightButtonClick(){
			if(mCurrentLeague.LeagueLevel>=DataBase.Instance.GetLeagueDataDict().Count){
				spriteRightButton.grey=true;
			}else{
				spriteRightButton.grey=false;
				// Index LeagueLevel is one entry above LeagueLevel-1; from level 5 it reads index
				// 5.
				mCurrentLeague=LocalPlayer.MyLeagueAndChestModelMgr.LeagueAndChestModelList[mCurrentLeague.LeagueLevel];
				Refresh(mCurrentLeague);
			}
		}

		//返回
		public void OnCloseButtonClick(){
			Close();
		}

		
		public void OnButtonTopRankClick(){
			UIDialogManager.Instance.OpenDialog("UIRanking");
		}
		
		public void OnInfoButtonClick(){
			// Opens the league content dialog with the viewed league as its data argument.
			UIDialogManager.Instance.OpenDialog("UILeagueContent",true,null,mCurrentLeague);
		}
		
		/// <summary>
		/// Does the same switching as WitchOpenOneLeagueIconEffect, made public, with level used as
		/// the effect index.
		/// </summary>
		public void InitEffectStatus(int level){
			int length = tfLeagueIconEffects.Length;
			for(int i = 0; i < length; i ++){
				Transform tfEffect = tfLeagueIconEffects[i];
				if(level == i){
					tfEffect.gameObject.SetActive(true);
				}else{
					tfEffect.gameObject.SetActive(false);
				}
			}
		}
	}
}
