/*
 * Displays one league chest as its card count and icon, and on click opens the UITreasureChestInfo
 * dialog for that chest and league. SetData must be called first, because both the display and the
 * click use the stored models.
 */
using UnityEngine;
using Telnenex.SailCraft.Game.Chest;
using Telnenex.SailCraft.Game.League;
using Facebook.Unity;
namespace Telnenex.SailCraft.Game.UI
{
	public class UILeagueChestCtrl : MonoBehaviour {

		public UILabel labelBattleShipNum;
		public UISprite spriteChest;

		private ChestModel mChestModel;
		private LeagueModel mLeagueModel;
	   
		public void SetData(ChestModel chest,LeagueModel league)
		{
			this.mChestModel = chest;
			this.mLeagueModel = league;

			labelBattleShipNum.text = mChestModel.TotalCardNum.ToString();
			spriteChest.spriteName = mChestModel.Protype.Icon;
		}

		public void OnItemClick()
		{
            Game.UI.Dialog.UIDialogManager.Instance.OpenDialog("UITreasureChestInfo", true, null, new object[] { TreasureChestShowType.OnlyLeagueInCenter, mChestModel, mLeagueModel }); 
		}
	}
}
