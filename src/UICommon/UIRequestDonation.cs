/*
 * Shows a dialog for asking guild mates to donate a ship. It lists the player's Common, Rare and
 * Epic battle ships that can still store cards, one grid item per ship, and lets the player select
 * one, with a pop message placed under the chosen item. The request button sends an op 24
 * req_donation guild message for the selected ship. On success, the guild's remaining request time
 * is stored and the dialog closes. While the dialog is open, it listens for ship upgrades so it
 * can rebuild the list and reselect the upgraded ship.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.ConfigData;
using Telnenex.SailCraft.Game.League;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.Utils;
using MELVITIA.Neton;

namespace Telnenex.SailCraft.UICommon
{
    public class UIRequestDonation : UIDialog
    {
        public UILabel labelDonationShipNum;
        public UnityEngine.Transform transformPopMessage;
        public UIGrid gridDonationShip;
        public UIScrollView scrollViewShip;
        public UnityEngine.GameObject objectDonationShipItem;

        /// <summary>
        /// Ships shown in the grid. After Refresh, this list lines up index by index with the
        /// grid's children.
        /// </summary>
        private List<BattleShipModel> mDonationShipList = new List<BattleShipModel>();
        /// <summary>
        /// The current selection, or null. The Info and Request buttons do nothing while it is
        /// null.
        /// </summary>
        private BattleShipModel mBattleShip = null;
        /// <summary>
        /// Taken from the first open argument. When it is true, OnDialogOpen hides the pop message,
        /// resets the scroll view and drops the selection. Otherwise the previous selection is
        /// kept.
        /// </summary>
        private bool scrollViewRestPosition = false;

		private PlayerModel LocalPlayer
		{
			get
			{
				return ShareData.Instance.LocalPlayer;
			}
		}

		public override bool OnInit (params object[] args)
		{
			// A missing argument counts as false.
			if ( args.Length > 0 )
			{
				scrollViewRestPosition = (bool)args[0];
			}
			else
			{
				scrollViewRestPosition = false;
			}

			GetDonationShipList ();
			return base.OnInit (args);
		}

		public override void OnDialogOpen ()
		{
			if ( scrollViewRestPosition )
			{
				transformPopMessage.gameObject.SetActive (false);
				scrollViewShip.ResetPosition ();
				mBattleShip = null;
			}

			RegisterBattleShipUpgradeEvent ();
			Refresh ();
			base.OnDialogOpen ();
		}

		public override void OnDialogClose ()
		{
			base.OnDialogClose ();
			UnRegisterBattleShipUpgradeEvent ();
		}

		private void RegisterBattleShipUpgradeEvent ()
		{
			// Removing the handler before adding it keeps a single subscription, even if the
			// dialog opens twice without closing.
			LocalPlayer.OnBattleShipUpgrade -= BattleShipUpgradeFinished;
			LocalPlayer.OnBattleShipUpgrade += BattleShipUpgradeFinished;
		}

		private void UnRegisterBattleShipUpgradeEvent()
		{
			LocalPlayer.OnBattleShipUpgrade -= BattleShipUpgradeFinished;
		}

		private void BattleShipUpgradeFinished(ShipModel battleShip, bool battleFormationChanged)
		{
			// The eligibility filter is run again after an upgrade. The selection is cleared
			// before Refresh and then restored through the click handler, which therefore takes
			// its select branch.
			GetDonationShipList ();
			mBattleShip = null;
			Refresh ();

			SetBattleShipSelectStatus (battleShip as BattleShipModel);
		}

		private void GetDonationShipList()
		{
			if ( mDonationShipList.Count != 0 )
			{
				mDonationShipList.Clear ();
			}

			// Sorts the player's own fleet list in place, so both the grid order and the fleet's
			// stored order follow league unlock level.
			LocalPlayer.FleetModel.BattleShipModelList.Sort (FleetModel.BattleShipSortByLeagueUnlockLevel);
			foreach ( BattleShipModel battleShip in LocalPlayer.FleetModel.BattleShipModelList )
			{
				if ( battleShip.Protype.Quality == EnumShipQuality.Common || battleShip.Protype.Quality == EnumShipQuality.Rare || battleShip.Protype.Quality == EnumShipQuality.Epic )
				{
					//暂时认为能捐赠的飞船就是可以升级且没达到最大星级的飞船
					if ( ShipUtils.GetMaxCardCountCanStore (battleShip) > 0 )
					{
						mDonationShipList.Add (battleShip);
					}
				}
			}

		}

		private void Refresh()
		{
			LeagueModel myLeagueInfo = LocalPlayer.MyLeagueAndChestModelMgr.GetCurrentLeagueData ();
			// The format receives the league name, followed by the common and rare ship request
			// sizes for the current league.
			string str = string.Format (MyLocalization.GetString ("text_request_donation_ship_count"), MyLocalization.GetString (myLeagueInfo.Protype.Name), myLeagueInfo.Protype.RequestDonateSize.commonShip, myLeagueInfo.Protype.RequestDonateSize.rareShip);
			labelDonationShipNum.text = str;

			if ( mDonationShipList.Count > gridDonationShip.transform.childCount )
			{
				while ( mDonationShipList.Count > gridDonationShip.transform.childCount )
				{
					NGUITools.AddChild (gridDonationShip.gameObject, objectDonationShipItem);
				}
			}
			else
			{
				// Extra items are removed from the front. If the pop message sits under the item
				// being removed, it is first moved back under the dialog and hidden, so it is not
				// destroyed along with the item. The loop relies on the child count dropping after
				// each destroy.
				while ( mDonationShipList.Count < gridDonationShip.transform.childCount )
				{
					UnityEngine.Transform child = gridDonationShip.GetChild (0);
					if ( transformPopMessage.IsChildOf (child) )
					{
						transformPopMessage.parent = transform;
						transformPopMessage.gameObject.SetActive (false);
					}
					NGUITools.Destroy (child.gameObject);
				}
			}

			for ( int i = 0; i < mDonationShipList.Count; ++i )
			{
				BattleShipModel battleShip = mDonationShipList [i];
				// Item i shows ship i. A child without the item component is left unbound.
				UIDonationBattleShipItem donationBattleShipItem = gridDonationShip.GetChild (i).transform.GetComponent<UIDonationBattleShipItem> ();
				if ( donationBattleShipItem != null )
				{
					donationBattleShipItem.SetData (battleShip, this);
				}
			}
			gridDonationShip.Reposition ();
		}

		public void OnCloseButtonClick()
		{
			Close ();
		}

		public void OnInfoButtonClick()
		{
			if ( mBattleShip != null ) {
				UIDialogManager.Instance.OpenDialog ("UIBattleShipInfo", true, null, mBattleShip, null, false);
			}
		}

		public void OnRequestButtonClick()
		{
			if ( mBattleShip != null )
			{
				Hashtable sendJson = NetonUtils.CreatePayloadWithCommonParams();
				sendJson.Add("op", 24);
				sendJson.Add("subcmd","req_donation");
				sendJson.Add("ship_id",mBattleShip.Id);
				NetonMsgGuild msg = new NetonMsgGuild(sendJson);
				NetonUtils.SendNetonMsg(msg, ResponseDonationShip);
			}
		}

		public void ResponseDonationShip(NetonTalk talk)
		{
			// Any non-zero check result shows the failure hint and leaves the dialog open.
			if ( UIUtils.CheckResponseSucc (talk) != 0 )
			{
				UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap (MyLocalization.GetString ("text_request_donation_failed"), UnityEngine.Vector3.zero, ColorUtils.red, true);
				return;
			}

			NetonMsg msg = talk.GetResponseMsg ();
			Hashtable payLoad = msg.GetPayloadHashtable ();

			// Each level of data.donation_limit_info.request_donation_remain_time is optional. On
			// success the dialog closes whether or not the time was present.
			if ( payLoad.ContainsKey ("data") )
			{
				Hashtable data = Utils.Utils.LoadHashtable (payLoad, "data");
				if ( data.Contains ("donation_limit_info") )
				{
					Hashtable donationLimitInfo = Utils.Utils.LoadHashtable (data, "donation_limit_info");
					if ( donationLimitInfo.ContainsKey ("request_donation_remain_time") )
					{
						LocalPlayer.MyGuild.RequestDonationShipRestTime = Utils.Utils.LoadLong (donationLimitInfo, "request_donation_remain_time");

						// The guild screen's timer is refreshed only while that screen is active.
						if ( UIGuild.Instance.gameObject.activeSelf ) {
							UIGuild.Instance.UpdateDonationTime ();
						}
					}
				}
			}

			Close ();
		}

		public void UIDonationShipItemClick(BattleShipModel battleShip, UnityEngine.Transform tf, UIDonationBattleShipItem itemCtrl)
		{
			// Clicking the already selected ship again deselects it and hides the pop message.
			if ( mBattleShip != null && mBattleShip.Id == battleShip.Id )
			{
				transformPopMessage.gameObject.SetActive (false);
				itemCtrl.spriteSelect.gameObject.SetActive (false);
				mBattleShip = null;
			}
			else
			{
				SetAllShipUnSelectStatus ();
				mBattleShip = battleShip;
				transformPopMessage.parent = tf;
				transformPopMessage.transform.localPosition = UnityEngine.Vector3.zero;
				transformPopMessage.transform.localScale = new UnityEngine.Vector3 (1.0f, 1.0f, 1.0f);

				float xOffset = 0;
				// The horizontal nudge depends on the item's x. At exactly 0 it is +30, above 1070
				// it is -30, and anywhere else it is 0. Example: for an item at x 1100, the
				// message ends up 30 to the left of it and 200 above it.
				if ( tf.localPosition.x == 0 )
				{
					xOffset = 30;
				}
				else if ( tf.localPosition.x > 1070 )
				{
					xOffset = -30;
				}

				transformPopMessage.transform.localPosition += new UnityEngine.Vector3 (xOffset, 200, 0.0f);
				transformPopMessage.gameObject.SetActive (true);
				itemCtrl.spriteSelect.gameObject.SetActive (true);

				UIPanel uiPanel = transformPopMessage.GetComponent<UIPanel> ();
				// After reparenting, the panel is told its parent changed and is marked dirty so
				// NGUI recomputes it.
				uiPanel.ParentHasChanged ();
				uiPanel.SetDirty ();

				// The scroll view is reset when the item is at y 0 or when the view has scrolled
				// below -100.
				if ( tf.localPosition.y == 0 || scrollViewShip.transform.localPosition.y < -100 )
				{
					scrollViewShip.ResetPosition ();
				}
			}
		}

		private void SetAllShipUnSelectStatus()
		{
			for ( int i = 0; i < gridDonationShip.transform.childCount; ++i )
			{
				UIDonationBattleShipItem donationBattleShipItem = gridDonationShip.GetChild (i).transform.GetComponent<UIDonationBattleShipItem> ();
				donationBattleShipItem.spriteSelect.gameObject.SetActive (false);
			}
		}

		private void SetBattleShipSelectStatus(BattleShipModel battleShip)
		{
			UIDonationBattleShipItem donationBattleShipItem = null;
			// Matches ships by Id. If several entries match, the last one wins.
			for ( int i = 0; i < mDonationShipList.Count; ++i )
			{
				BattleShipModel newBattleShip = mDonationShipList [i];
				if ( newBattleShip.Id == battleShip.Id )
				{
					donationBattleShipItem = gridDonationShip.GetChild (i).GetComponent<UIDonationBattleShipItem> ();
				}
			}

			if ( donationBattleShipItem != null )
			{
				// The slider's grandparent transform is passed as the anchor for the pop message.
				UIDonationShipItemClick (battleShip, donationBattleShipItem.sliderValue.transform.parent.parent, donationBattleShipItem);
			}
		}

	}
}
