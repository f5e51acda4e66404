/*
 * Shows one battleship slot, either with the ship's icon, HP, level and quality sprites or with an
 * empty-slot sprite when no ship is given. The item works in one of two modes, chosen by whichever
 * SetData overload was called last. The two-argument overload keeps a UIChangeBattleShipCtrl to
 * report clicks to. The one-argument overload marks fleet mode, where a click opens the ship info
 * dialog or pushes the change-ship screen. Outside fleet mode a click toggles a highlight tween
 * and a pop message through that controller, and StopTweenAlpha undoes both, including the
 * controller's reference to this item.
 */
using UnityEngine;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Structs;

namespace Telnenex.SailCraft.Game.UI
{
	public class UIBattleShipItemCtrl : MonoBehaviour
	{
		 public UISprite spriteBg;
		 public UISprite textureBattleShip;
		 public UISprite spriteSelect;
		 public UISprite spriteLightFrame;
		 public UITweener tweenAlpha;

		[SerializeField]
		UISprite spriteQuality;
		[SerializeField]
		UISprite spriteFrame;
		[SerializeField]
		UILabel labelHP;
		[SerializeField]
		UILabel labelLevel;
		[SerializeField]
		UISprite spriteNoBattleShip;
		
		/// <summary>
		/// Kept from the last non-null SetData call; a later null call leaves the old model here
		/// but clears haveBattleShip, so Refresh and clicks ignore it.
		/// </summary>
		public BattleShipModel mBattleShip;
		/// <summary>
		/// Only the two-argument SetData assigns this, yet the non-fleet click path and
		/// StopTweenAlpha call through it.
		/// </summary>
		private UIChangeBattleShipCtrl mChangeBattleShipCtrl;
		private bool haveBattleShip = false;
		private bool fleetUI = false;

		public void SetData(BattleShipModel battleShip,UIChangeBattleShipCtrl shipCtrl)
		{
			// Both arguments must be non-null for the slot to count as filled; a ship passed with
			// a null controller shows as an empty slot.
			if(battleShip != null && shipCtrl != null)
			{
				mBattleShip = battleShip;
				mChangeBattleShipCtrl = shipCtrl;
				haveBattleShip = true;
			}else{
				haveBattleShip = false;
			}

			fleetUI = false;
			Refresh();
		}

		public void SetData(BattleShipModel battleShip)
		{
			if(battleShip != null)
			{
				mBattleShip = battleShip;
				haveBattleShip = true;
			}else{
				haveBattleShip = false;
			}

			fleetUI = true;
			Refresh();
		}

		private void Refresh()
		{
			if(haveBattleShip)
			{
				spriteBg.gameObject.SetActive(true);
				spriteNoBattleShip.gameObject.SetActive(false);
				spriteSelect.gameObject.SetActive(false);
				BattleShipProtype battle = mBattleShip.Protype;
				int tmpInt = 0;
				// With a null prototype the icon keeps its previous sprite and HP shows 0, while
				// the quality sprite lookups below still receive that null prototype.
				if(battle != null)
				{
					textureBattleShip.atlas = mBattleShip.ShipIconAtlas;
					textureBattleShip.spriteName = battle.Appearance;
					tmpInt = battle.Hp;
				}
				labelHP.text = tmpInt.ToString();
				labelLevel.text =  string.Format(MyLocalization.GetString("text_shipLevel_des", true),mBattleShip.Level);
				
				spriteQuality.spriteName = ShipUtils.GetBattleShipQuailtySpriteName(battle);
				spriteFrame.spriteName = ShipUtils.GetBatttleShipQuailtyFrameSpriteName(battle);
				// A refresh always leaves the item unselected: highlight hidden at zero alpha,
				// tween stopped and selection sprite off.
				spriteLightFrame.alpha = 0f;
				spriteLightFrame.gameObject.SetActive(false);
				tweenAlpha.enabled = false;
				spriteSelect.gameObject.SetActive(false);
			}else{
				spriteBg.gameObject.SetActive(false);
				spriteNoBattleShip.gameObject.SetActive(true);
			}
		}

		public void OnItemClickBattleShip()
		{
			if(fleetUI)
			{
				// Hiding is skipped when the skill popup was shown during the current frame, so a
				// popup opened earlier in this same frame stays open.
				if(UIShipSkill.Instance.gameObject.activeSelf && UIShipSkill.Instance.FrameCountSinceWhenShow != Time.frameCount)
				{
					UIShipSkill.Instance.Hide();
				}
					
				// A filled slot opens the info dialog for its ship; an empty slot pushes the
				// change-ship screen with the fleet's currently selected formation.
				if(haveBattleShip)
					UIDialogManager.Instance.OpenDialog("UIBattleShipInfo", true, null, new object[]{mBattleShip});
				else
					UIMgr.Instance.Push("UIChangeBattleShip",null,false,new object[]{UIFleet.Instance.CurrentSelectedBattleFormation});
				
			}
			else
			{
				if(haveBattleShip)
				{
					Transform popMsgTransform = transform.Find("Sprite_PopMessage");
					// An active child named Sprite_PopMessage means this item is already showing
					// its message, so the click deselects it instead of selecting it again.
					if(popMsgTransform != null && popMsgTransform.gameObject.activeSelf)
					{
						popMsgTransform.gameObject.SetActive(false);
						StopTweenAlpha();
						mChangeBattleShipCtrl.SetAllBattleShipSkillLight();
					}
					else
					{
						spriteLightFrame.gameObject.SetActive(true);
						// Rewinding the factor to 0 makes the highlight fade restart from the
						// beginning on each selection.
						tweenAlpha.tweenFactor = 0f;
						tweenAlpha.enabled = true;
						tweenAlpha.PlayForward();
						spriteSelect.gameObject.SetActive(true);
						mChangeBattleShipCtrl.PopMessage(mBattleShip,transform,this);
					}
				}
			}
		}

		public void StopTweenAlpha()
		{
			spriteLightFrame.alpha = 0f;
			spriteSelect.gameObject.SetActive(false);
			tweenAlpha.enabled = false;
			spriteLightFrame.gameObject.SetActive(false);
			// Clears the controller's record of the selected item, so StopTweenAlpha needs the
			// controller from the two-argument SetData.
			mChangeBattleShipCtrl.mUIBattleShipItemCtrl = null;
		}
	}

}
