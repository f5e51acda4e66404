/*
 * Shows a chest details dialog with the chest name, gold range, card total, per-rarity card counts
 * and league badge, plus a shop buy button in one mode. OnInit reads the display mode from its
 * arguments, then either a live ChestModel (league chest) or a static ChestProtype, along with the
 * league name and icon. OnDialogOpen calls Refresh, which fills the labels from whichever chest is
 * set. Refresh then rebuilds the rarity grid from BattleShipTypeCountPairList and arranges the
 * panels for the mode. OnBuyButtonClick checks the stored cost and hands the purchase to the
 * UIMyShop dialog; OnDialogClose clears both chest references.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Chest;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.Shop;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Game.ShipModels;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
	public class UITreasureChestInfo : UIDialog
	{
		public UILabel labelChestName;
		public UILabel labelCoinNum;
		public UILabel labelTotalShipNum;

		public UILabel labelLeagueName;
		public UISprite spriteLeagueIcon;
		public UISprite spriteChestIcon;

		public UIGrid gridBattleShip;
		public UILabel labelGain;
		public GameObject gameObjectBattleShip;

		public UIButton buttonBuy;
		public UISprite spriteCostTypeIcon;
		public UILabel labelCost;
		public UILabel labelSoldOut;

		public Transform transformLeauge;
		public Transform transformShop;

		public UILabel labelPromotionGetRewardText;
		public UISprite spritePromotionRewardLeagueIcon;
		public UILabel labelPromotionLeaugName;

		public GameObject gameobjectLookLeagueRewardContent;

		public GameObject gameobjectOpenChestButton;
		public GameObject gameobectLeagueContent;

		ChestModel mChestModel;
		ChestProtype mChestProtype;
		string leagueName;

		//1:联赛排行中使用(包括第一次排行)2:联赛宝箱点击查看
		TreasureChestShowType mTreasureType;
		/// <summary>
		/// One grid row: a rarity sprite name and how many cards of that rarity the chest gives.
		/// Rows are added in the order the grid displays them.
		/// </summary>
		struct BattleShipTypeCountPair
		{
			public string icon;
			public int count;
		}
		/// <summary>
		/// Reused across refreshes and cleared before each fill, so rows from a previously shown
		/// chest do not pile up.
		/// </summary>
		List<BattleShipTypeCountPair> BattleShipTypeCountPairList = new List<BattleShipTypeCountPair>();
		/// <summary>
		/// Cost and shop item id are only set in OnlyLeagueInLeft mode, and OnBuyButtonClick reads
		/// both.
		/// </summary>
		CostStruct mCostStruct;
		int shopItemId;
		string leagueIcon;

		/// <summary>
		/// The argument layout depends on args[0]. In OnlyLeagueInLeft: args[1] is a league chest
		/// key, args[2] a CostStruct and args[3] a shop item id. In every other mode: args[1] is a
		/// ChestModel or ChestProtype, and args[2] is a LeagueModel or a league name string, with
		/// args[3] as the icon when args[2] is a name. With no arguments the fields from before are
		/// kept.
		/// </summary>
		public override bool OnInit(params object[] args)
		{
			if (args.Length > 0) 
			{
				mTreasureType = (TreasureChestShowType)args[0];
				if(mTreasureType== TreasureChestShowType.OnlyLeagueInLeft)
				{
					string leagueChest = (string)args[1];
					mCostStruct = (CostStruct)args[2];
					shopItemId  = (int)args[3];
					PlayerModel localPlayerModel = ShareData.Instance.LocalPlayer;
					// The chest and the league name and icon all come from the local player's
					// current league, so the badge matches the chest looked up by key.
					mChestModel = localPlayerModel.MyLeagueAndChestModelMgr.GetCurrentLeagueChestModel(leagueChest);
					leagueName = localPlayerModel.MyLeagueAndChestModelMgr.GetCurrentLeagueData().LeagueName;
					leagueIcon = localPlayerModel.MyLeagueAndChestModelMgr.GetCurrentLeagueData().Protype.IconSmallWithFill;
				}
				else
				{
					//联赛宝箱
					if (args [1] is ChestModel) {
						// Only one chest reference is set here. Refresh checks mChestModel first,
						// so a leftover model would win over a new ChestProtype.
						mChestModel = (ChestModel)args [1];								
					} else { //其他宝箱
						mChestProtype = (ChestProtype)args [1];								
					}
					if (args [2] is Telnenex.SailCraft.Game.League.LeagueModel) {
						Telnenex.SailCraft.Game.League.LeagueModel tmpDataBaseLeague = (Telnenex.SailCraft.Game.League.LeagueModel)args [2];
						leagueName = tmpDataBaseLeague.LeagueName;
						leagueIcon = tmpDataBaseLeague.Protype.IconSmallWithFill;
					} else {
						// The as casts leave leagueName and leagueIcon null for non-string
						// arguments. For a ChestProtype with both empty, Refresh hides the league
						// reward view.
						leagueName = args [2] as string;
						leagueIcon = args[3] as string;
					}
				}		
			}
			return base.OnInit (args);
		}

		public override void OnDialogOpen ()
		{			
			base.OnDialogOpen ();
			Refresh ();
		}

		/// <summary>
		/// Works in three stages whose order matters: fill from the chest, resize and fill the
		/// rarity grid, then apply the mode layout. The last stage can override panel visibility
		/// set in the first.
		/// </summary>
		private void Refresh()
		{
			if (mChestModel != null) 
			{
				BattleShipTypeCountPairList.Clear();
				labelChestName.text = mChestModel.ChestName;
				// Equal bounds show one number; otherwise a range is shown, e.g. MinGold 20 and
				// MaxGold 50 gives "20-50".
				if(mChestModel.MinGold == mChestModel.MaxGold)
				{
					labelCoinNum.text = mChestModel.MinGold.ToString();
				}
				else
				{
					labelCoinNum.text = string.Format("{0}-{1}",mChestModel.MinGold,mChestModel.MaxGold);
				}
				labelTotalShipNum.text = mChestModel.TotalCardNum.ToString();

				// A rarity with zero cards gets no row, so the grid shows only nonzero counts, in
				// the order epic, rare, legendary.
				if(mChestModel.epicCardNum > 0)
				{
					BattleShipTypeCountPair battleShiptTypeCountPair;
					battleShiptTypeCountPair.icon = "img_ship_epic";
					battleShiptTypeCountPair.count = mChestModel.epicCardNum;
					BattleShipTypeCountPairList.Add(battleShiptTypeCountPair);
				}

				if(mChestModel.rareCardNum > 0)
				{
					BattleShipTypeCountPair battleShiptTypeCountPair;
					battleShiptTypeCountPair.icon = "img_ship_rare";
					battleShiptTypeCountPair.count = mChestModel.rareCardNum;
					BattleShipTypeCountPairList.Add(battleShiptTypeCountPair);
				}

				if(mChestModel.legendaryCardNum > 0)
				{
					BattleShipTypeCountPair battleShiptTypeCountPair;
					battleShiptTypeCountPair.icon = "img_ship_legendary";
					battleShiptTypeCountPair.count = mChestModel.legendaryCardNum;
					BattleShipTypeCountPairList.Add(battleShiptTypeCountPair);
				}

				spriteChestIcon.spriteName = mChestModel.Protype.Icon;
				spriteLeagueIcon.spriteName = leagueIcon;
				spritePromotionRewardLeagueIcon.spriteName = leagueIcon;
				labelPromotionLeaugName.text = leagueName;
				labelLeagueName.text = leagueName;

				// A live chest model shows the open-chest button and league panel and hides the
				// league reward view; the ChestProtype branch does the opposite.
				gameobjectOpenChestButton.SetActive(true);
				gameobectLeagueContent.SetActive(true);
				gameobjectLookLeagueRewardContent.SetActive(false);

			} 
			else if (mChestProtype != null) 
			{
				labelChestName.text = MyLocalization.GetString (mChestProtype.NameKey);
				if(mChestProtype.MinGold == mChestProtype.MaxGold)
				{
					labelCoinNum.text =mChestProtype.MinGold.ToString();
				}
				else
				{
					labelCoinNum.text = string.Format("{0}-{1}",mChestProtype.MinGold,mChestProtype.MaxGold);
				}
				labelTotalShipNum.text = mChestProtype.TotalCardCount.ToString ();
				spriteChestIcon.spriteName = mChestProtype.Icon;

				// For a ChestProtype, the rarity counts are derived from the card total and
				// weights, not read from stored per-rarity numbers.
				CalculateBattleShipCardNum();
			
				//非联赛宝箱不传入League信息
				if(string.IsNullOrEmpty(leagueName) && string.IsNullOrEmpty(leagueIcon))
				{
					gameobjectLookLeagueRewardContent.SetActive(false);
				}
				else{
					spriteLeagueIcon.spriteName = leagueIcon;
					spritePromotionRewardLeagueIcon.spriteName = leagueIcon;
					labelPromotionLeaugName.text = leagueName;
					labelLeagueName.text = leagueName;
					labelPromotionGetRewardText.text = string.Format(MyLocalization.GetString("text_first_promotion_league_reward"),leagueName);
					gameobjectLookLeagueRewardContent.SetActive (true);
				}
					
				gameobjectOpenChestButton.SetActive(false);
				gameobectLeagueContent.SetActive(false);
			}

			//重新设置boxBattleShip 数量
			int count = BattleShipTypeCountPairList.Count;
			// Grows or shrinks the grid's children to match the row count. Clones of
			// gameObjectBattleShip are added, and surplus children are removed from the front. For
			// example, 3 rows and 1 child adds 2 clones.
			if (count > gridBattleShip.transform.childCount) 
			{
				while (count > gridBattleShip.transform.childCount) {
					NGUITools.AddChild (gridBattleShip.gameObject, gameObjectBattleShip);
				}
			}
			else if(count < gridBattleShip.transform.childCount) 
			{
				while (count < gridBattleShip.transform.childCount) {
					NGUITools.Destroy (gridBattleShip.transform.GetChild (0));
				}
			}

			for (int i = 0; i < count; i++) 
			{
				// Children are clones of gameObjectBattleShip, so each is read for its
				// UIBattleShipTypeAndNumCtrl and given the row at the same index.
				UIBattleShipTypeAndNumCtrl uiBattleShipTypeAndNumCtrl = gridBattleShip.GetChild (i).GetComponent<UIBattleShipTypeAndNumCtrl> ();
				BattleShipTypeCountPair battleShiptTypeCountPair = BattleShipTypeCountPairList [i];
				uiBattleShipTypeAndNumCtrl.SetData (battleShiptTypeCountPair.icon, battleShiptTypeCountPair.count);
			}
			// Asks the NGUI grid to lay out its children again after the count changed.
			gridBattleShip.repositionNow = true;
			// The gain caption only appears when at least one rarity row exists.
			if(count > 0)
			{
				labelGain.gameObject.SetActive (true);
			}
			else
			{
				labelGain.gameObject.SetActive (false);
			}

			// The mode layout runs last, so its reward-view visibility takes precedence over what
			// the chest branches set above.
			if (mTreasureType == TreasureChestShowType.OnlyLeagueInLeft) 
			{
				this.transformShop.gameObject.SetActive (true);
				this.transformLeauge.gameObject.SetActive (true);
				gameobjectLookLeagueRewardContent.SetActive (false);
				// Shifts the league panel left to make room for the shop panel; the centered mode
				// puts it back at zero.
				this.transformLeauge.localPosition=new Vector3(-360f,0,0);
				ChestShopItem chestShopItem = ShopData.Instance.GetChestShopItem (shopItemId);
				// Type 2 items with no purchases left show sold out instead of the buy button. All
				// other items show the button with the shop item's cost.
				if (chestShopItem.Type == 2 && chestShopItem.LeftBuyTimes <= 0) 
				{
					buttonBuy.gameObject.SetActive (false);
					labelSoldOut.gameObject.SetActive (true);
				}
				else {
					labelSoldOut.gameObject.SetActive (false);
					buttonBuy.gameObject.SetActive (true);
					UIUtils.SetCostIconAndLabel (chestShopItem.Cost, spriteCostTypeIcon, labelCost);
				}
			}
			//联赛宝箱
			else if (mTreasureType == TreasureChestShowType.OnlyLeagueInCenter) 
			{		
				gameobjectLookLeagueRewardContent.SetActive (false);
				this.transformShop.gameObject.SetActive (false);
				this.transformLeauge.gameObject.SetActive (true);
				this.transformLeauge.localPosition=Vector3.zero;
			} 
			//第一次晋级
			else if (mTreasureType == TreasureChestShowType.LeagueAndInfoInFirstPromotion) 
			{
				this.transformShop.gameObject.SetActive (false);
				this.transformLeauge.gameObject.SetActive (false);
				gameobjectLookLeagueRewardContent.SetActive (true);
				labelPromotionGetRewardText.text = string.Format(MyLocalization.GetString("text_first_promotion_league_reward"),leagueName);
			}
			//联赛结算
			else if (mTreasureType == TreasureChestShowType.LeagueAndInfoSettlement) 
			{			
				this.transformShop.gameObject.SetActive (false);
				this.transformLeauge.gameObject.SetActive (false);
				gameobjectLookLeagueRewardContent.SetActive (true);
				labelPromotionGetRewardText.text = string.Format(MyLocalization.GetString("text_leauge_season_reward_text"),leagueName);
			}
		}

		/// <summary>
		/// Derives each rarity count by dividing the card total by that rarity's weight and
		/// flooring the result. For example, a total of 20 with violet weight 10 and blue weight 4
		/// gives 2 epic and 5 rare. A count of zero adds no row.
		/// </summary>
		void CalculateBattleShipCardNum()
		{
			BattleShipTypeCountPairList.Clear();
			int epicCardNum = (int)Math.Floor(Convert.ToDouble(mChestProtype.TotalCardCount / mChestProtype.VioletCardWeight));
			int rareCardNum = (int)Math.Floor(Convert.ToDouble(mChestProtype.TotalCardCount / mChestProtype.BlueCardWeight));
			if (epicCardNum > 0) {				
				BattleShipTypeCountPair battleShiptTypeCountPair;
				battleShiptTypeCountPair.icon = "img_ship_epic";
				battleShiptTypeCountPair.count = epicCardNum;
				BattleShipTypeCountPairList.Add (battleShiptTypeCountPair);
			}
			if (rareCardNum > 0) {
				BattleShipTypeCountPair battleShiptTypeCountPair2;
				battleShiptTypeCountPair2.icon = "img_ship_rare";
				battleShiptTypeCountPair2.count = rareCardNum;
				BattleShipTypeCountPairList.Add (battleShiptTypeCountPair2);
			}
		}

		//开始购买
		public void OnBuyButtonClick()
		{
			// IsEnoughCost reports which resource is short, or None. A failure kind not handled
			// below does nothing.
			EnumFaildType enumFaildType= CostStruct.IsEnoughCost (mCostStruct);
			if (enumFaildType == EnumFaildType.None) {
				// The purchase request goes through the UIMyShop dialog, looked up by name from
				// UIMgr, using this item's shop id.
				UIMyShop uiMyShop = UIMgr.Instance.GetUI ("UIMyShop") as UIMyShop;
				uiMyShop.RequestBuyChest (shopItemId);
			} else if (enumFaildType == EnumFaildType.MineralNotEnough) {
				UIMessageBox.Instance.Show (UIMessageBox.Not_Enough_Resource_Title, UIMessageBox.Not_Enough_Mineral, UIMessageBox.Btn_Sure);
			} else if (enumFaildType == EnumFaildType.GoldNotEnough) {
				// Only the gold shortfall is passed, e.g. a cost of 500 with 320 held gives 180.
				// The callback repeats the same purchase request.
				UIUtils.HandleGoldNotEnough (new CostStruct () { Gold = mCostStruct.Gold - ShareData.Instance.LocalPlayer.Gold }, delegate() {
					UIMyShop uiMyShop = UIMgr.Instance.GetUI ("UIMyShop") as UIMyShop;
					uiMyShop.RequestBuyChest (shopItemId);			
				});
			} else if (enumFaildType == EnumFaildType.GemNotEnough) {
				UIUtils.HandleGemNotEnough (null, true);
			} else if (enumFaildType == EnumFaildType.HonorNotEnough) {
				UIUtils.HandleHonorNotEnough ();
			}
		}

		public override void OnDialogClose ()
		{			
			base.OnDialogClose ();
			// Clearing both references matters because OnInit sets only one of them. A stale
			// reference could otherwise be shown on the next open.
			mChestModel = null;
			mChestProtype = null;
		}

		public void OnCloseButtonClick()
		{
			Close ();
		}

		protected override void OnBackPressed ()
		{
			// Back presses are ignored unless the dialog is fully open, and while the loading
			// overlay is active.
			if (cycle != UICycle.Openned)
				return;
			
			if (UILoading.Instance.gameObject.activeSelf) {
				//Do nothing
			} else {
				base.OnBackPressed ();
			}
		}
	}
}
