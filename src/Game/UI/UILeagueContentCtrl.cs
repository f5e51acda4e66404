/*
 * Shows one league's details in a dialog: its name, the request-donation interval from global
 * config, the per-request and maximum donation ship counts split into common and rare, and a grid
 * with one chest item per entry in the league's chest list. The league arrives through OnInit and
 * is drawn once when the dialog opens, so OnInit must receive a league before OnDialogOpen runs.
 */
using UnityEngine;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Game.League;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Common;

namespace Telnenex.SailCraft.Game.UI
{
	public class UILeagueContentCtrl : UIDialog {
		public UILabel labelLeagueName;
		public UIGrid gridChest;
		public GameObject gameObjectChest;
		
		public UILabel labelRequestDonation;//求援时间
		
		public UILabel labelDonationCommonShip;
		public UILabel labelDonationRareShip;
		
		public UILabel labelRequestDonationCommonShip;//求援飞船数
		public UILabel labelRequestDonationRareShip;
		
		private LeagueModel currentLeague;

		public override bool OnInit (params object[] args)
		{
			if(args.Length>0){
				// Only args[0] is read and cast. With no arguments currentLeague stays null, and
				// Refresh does not check for that.
				currentLeague = (LeagueModel)args[0];
			}
			return base.OnInit (args);
		}

		public override void OnDialogOpen ()
		{
			base.OnDialogOpen ();
			Refresh();
		}
		
		private void Refresh()
		{
			labelLeagueName.text = currentLeague.LeagueName;
			
			labelRequestDonation.text = string.Format(MyLocalization.GetString("text_every_request_donation_count"), TimeUtils.GetTimeString(SailCraftGlobalConfig.Instance.requestDonationTime));
			
			labelRequestDonationCommonShip.text = string.Format("x{0}",currentLeague.Protype.RequestDonateSize.commonShip);
			labelRequestDonationRareShip.text = string.Format("x{0}",currentLeague.Protype.RequestDonateSize.rareShip);
			
			labelDonationCommonShip.text = string.Format("x{0}",currentLeague.Protype.MaxDonateCount.commonShip);
			labelDonationRareShip.text = string.Format("x{0}",currentLeague.Protype.MaxDonateCount.rareShip);
			
			// Grows or shrinks the grid until its child count equals the chest count. For example,
			// 5 children and 3 chests removes the first child twice, while 2 children and 3 chests
			// adds one copy of gameObjectChest.
			if(gridChest.transform.childCount>currentLeague.ChestModelList.Count){
				while(gridChest.transform.childCount>currentLeague.ChestModelList.Count){
					NGUITools.Destroy(gridChest.GetChild(0));
				}
			}
			else if(gridChest.transform.childCount<currentLeague.ChestModelList.Count){
				while(gridChest.transform.childCount<currentLeague.ChestModelList.Count){
					NGUITools.AddChild(gridChest.gameObject, gameObjectChest);
				}
			}
			
			// Child i is paired with chest i, and children without a UILeagueChestCtrl are
			// skipped.
			for(int i=0,count=currentLeague.ChestModelList.Count;i<count;i++){
				var leagueChestCtrl = gridChest.GetChild(i).transform.GetComponent<UILeagueChestCtrl>();
				if(leagueChestCtrl!=null){
					leagueChestCtrl.SetData(currentLeague.ChestModelList[i],currentLeague);
				}
			}
			
			// Asks UIGrid to lay out its children again after their count may have changed.
			gridChest.repositionNow = true;
		}

		public void OnCloseButtonClick(){
			Close();
		}
	}
}
