/*
 * Shows one battle ship unlocked by a league: its icon, quality marker, frame and HP. Ships from
 * leagues above the local player's level are drawn grey with white quality art. Clicking one of
 * those shows a red hint naming the league instead of opening ship info. SetData must run before
 * any click, since it stores the ship, the league and the locked flag.
 */
using UnityEngine;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Game.League;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.UICommon;

namespace Telnenex.SailCraft.Game.UI
{
	/// <summary>
	/// 段位解锁内容战舰显示
	/// </summary>
	public class UILeagueUnlockBattleShipItemCtrl : MonoBehaviour {
		[SerializeField] 
		private UISprite spriteBg;
		
		[SerializeField]
		private UISprite textureBattleShip;
		
		[SerializeField]
		private UISprite spriteQuality;
		
		[SerializeField]
		private UISprite spriteFrame;
		
		[SerializeField] 
		private UILabel labelHP;
		
		private BattleShipModel mBattleShip;
		
		private bool overCurrentLeague;
		
		private LeagueModel mLeagueData;

		public void SetData(BattleShipModel battleShip,LeagueModel leagueData){
			mLeagueData		= leagueData;
			mBattleShip 	= battleShip;
			
			// A ship is locked only when its league is strictly above the player's, so the
			// player's own league and lower ones count as unlocked.
			if(leagueData.LeagueLevel>ShareData.Instance.LocalPlayer.LeagueLevel){
				overCurrentLeague=true;
			}else{
				overCurrentLeague=false;
			}
			
			Refresh();
		}

		private void Refresh() {
			BattleShipProtype shipProtype = mBattleShip.Protype;
			// When the ship has no prototype, HP shows 0 and the icon keeps its previous sprite.
			int hp = 0;
			if(shipProtype != null) {
				textureBattleShip.atlas = mBattleShip.ShipIconAtlas;
				textureBattleShip.spriteName = shipProtype.Appearance;
				hp = shipProtype.Hp;
				
				spriteQuality.spriteName = ShipUtils.GetBattleShipQuailtySpriteName(shipProtype);
				spriteFrame.spriteName = ShipUtils.GetBatttleShipQuailtyFrameSpriteName(shipProtype);
			}
			labelHP.text = hp.ToString();
			
			// This branch runs after the prototype block, so for locked ships the white quality
			// and frame sprites replace the ones set above.
			if(!overCurrentLeague){
				spriteBg.grey = false;
				textureBattleShip.grey = false;
				spriteQuality.spriteName = ShipUtils.GetBattleShipQuailtySpriteName(shipProtype);
				spriteFrame.spriteName = ShipUtils.GetBatttleShipQuailtyFrameSpriteName(shipProtype);
			}else{
				spriteBg.grey = true;
				textureBattleShip.grey = true;
				spriteQuality.spriteName = "img_ship_level_white";
				spriteFrame.spriteName = "img_white_frame";
			}
		}

		public void OnItemClickBattleShip(){
			if(overCurrentLeague){
				string text = string.Format(MyLocalization.GetString("text_league_unlock_battleship"), mLeagueData.LeagueName);
				UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(text, Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3f, 1f, 300f, true);
			}else{
				UIDialogManager.Instance.OpenDialog("UIBattleShipInfo",true,null,mBattleShip);
			}
		}
	}
}
