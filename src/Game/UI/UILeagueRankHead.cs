/*
 * Fills the header item of an infinite league ranking list. It shows last season's top-three
 * players from LeagueRankHeadItemInfo and a legendary-league countdown that is read every frame
 * from LeagueRankInfo.legendTime. Its buttons show a settlement tip popup or open the last-season
 * ranking dialog after a short delay.
 */
using UnityEngine;
using System.Collections;
using Telnenex.SailCraft.Game.Rank;
using System.Collections.Generic;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Game.UI.Dialog;

namespace Telnenex.SailCraft.Game.UI{
	public class UILeagueRankHead : UIInfiniteListItemPrefabBaseCtrl 
	{
		public UILabel legendLeagueTimeLabel;

		public UILabel labelDot;

		public Transform lastLeagueRankTopThreeTransform;
		
		public GameObject LastLeagueTopThreeObj;
		
		public GameObject gameobjectButtonInfo;
		
		private LeagueRankHeadItemInfo mData;

		public override void SetData (InfiniteListDataBase dataBase)
		{
			mData=dataBase as LeagueRankHeadItemInfo;
			// Data of any other type is ignored and leaves the item as it was.
			if(mData==null) return;
		
			List<LeagueRankPlayerInfo> _lastLeagueTopThreePlayerList = mData.LastLeagueTopThreePlayerList;
			if(_lastLeagueTopThreePlayerList != null && _lastLeagueTopThreePlayerList.Count != 0 ){
				LastLeagueTopThreeObj.SetActive (true);
				// Hides all three slots first, so a shorter list leaves the rest hidden; two
				// players, for example, leave the third slot off. Each player fills the child at
				// its own index.
				for(int _i=0;_i<3;_i++){
					var headUI = lastLeagueRankTopThreeTransform.GetChild(_i).GetComponent<LastLeagueTopThree>();
					headUI.gameObject.SetActive(false);
				}
				for(int _i = 0; _i < _lastLeagueTopThreePlayerList.Count; _i++){
					var headUI = lastLeagueRankTopThreeTransform.GetChild(_i).GetComponent<LastLeagueTopThree>();
					headUI.rank.text = _lastLeagueTopThreePlayerList[_i].rank.ToString() + ".";
					headUI.playerName.text = _lastLeagueTopThreePlayerList[_i].playerName;
					headUI.medal.text = _lastLeagueTopThreePlayerList[_i].playerMedal.ToString();
					headUI.gameObject.SetActive(true);
				}
			}else{
				LastLeagueTopThreeObj.SetActive (false);
			}
		}
		
		public void OnInfoButtonClick(){
			UIPopMessage.Instance.ShowPopMessage(
				UIPopMessage.ShowType.Normal,
				MyLocalization.GetString("text_lengend_league_settlement"),
				gameobjectButtonInfo.GetComponent<UIWidget>(),
				Vector3.zero,
				RelativePivot.Bottom);
		}

		protected override void Update ()
		{
			base.Update ();
			// While time remains, the countdown replaces the dot. At zero or below, the settlement
			// text shows instead.
			if(LeagueRankInfo.legendTime > 0){
				labelDot.gameObject.SetActive(false);
				legendLeagueTimeLabel.text = TimeUtils.GetTimeString(LeagueRankInfo.legendTime);
			}else{
				labelDot.gameObject.SetActive(true);
				legendLeagueTimeLabel.text = MyLocalization.GetString("text_settlement_text");
			}
		}

		public void OnLastLeagueRankDetail() {
			StartCoroutine(OpenUILastLeagueRank());
		}

		private  IEnumerator OpenUILastLeagueRank(){
			// Opens the dialog 0.1 seconds after the click rather than inside the click handler.
			yield return new WaitForSeconds(0.1f);
			UIDialogManager.Instance.OpenDialog("UILastLeagueRank");
		}
	}
}
