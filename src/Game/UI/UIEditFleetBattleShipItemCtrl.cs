/*
 * Fills one battleship entry in a fleet-editing list from a BattleShipModel and handles its
 * clicks. SetData stores the model, the in-formation flag and optionally a UIChangeBattleShipCtrl,
 * then Refresh writes names, stats, icons, skill slots and quality sprites and clears any
 * highlight. OnItemClick lights the entry and asks that controller to pop a message for it;
 * clicking again while the child "Sprite_PopMessage" is active closes it through StopTweenAlpha
 * instead. The info button and StopTweenAlpha use the controller without a null check, so they
 * need the three-argument SetData.
 */
using UnityEngine;
using System.Text;
using Telnenex.SailCraft;
using Telnenex.SailCraft.Game;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.UI.Dialog;

namespace Telnenex.SailCraft.Game.UI
{
	public class UIEditFleetBattleShipItemCtrl : MonoBehaviour
	{
		private const string SPRITE_NAME_SHIP_IN_FORMATION = "bg_shipInFormation";

		private const string SPRITE_NAME_SHIP_NOT_IN_FORMATION = "bg_battleship_no_lineup";

		public UISprite spriteBg;

		public UISprite spriteShipStatus;

		public UISprite textureShipIcon;

		public UILabel labelShipTitle;

		public UILabel labelShipArea;

		public UILabel labelLuckly;

		public Transform firstSkillIcon;

		public UISprite textureFirstSkillIcon;

		public Transform secondSkillIcon;

		public UISprite textureSecondSkillIcon;

		public UILabel labelLevel;

		public UILabel labelHp;

		public UISprite spriteFrame;

		public UISprite spriteQuality;

		public UISprite spriteSelect;

		public UISprite spriteLightFrame;

		public UITweener tweenAlpha;

		[HideInInspector][SerializeField]
		private bool battleShipSelect = false;

		[HideInInspector][SerializeField]
		public BattleShipModel mBattleShip;

		[HideInInspector][SerializeField]
		private UIChangeBattleShipCtrl mChangeBattleShipCtrl;

		/// <summary>
		/// Keeps any controller set by an earlier call; with none ever set, OnItemClick does
		/// nothing.
		/// </summary>
		public void SetData(BattleShipModel battleShip, bool select = false)
		{
			mBattleShip = battleShip;
			battleShipSelect = select;
			Refresh();
		}

		public void SetData(BattleShipModel battleShip, UIChangeBattleShipCtrl battleShipCtrl, bool select = false)
		{
			mBattleShip = battleShip;
			battleShipSelect = select;
			mChangeBattleShipCtrl = battleShipCtrl;
			Refresh();
		}

		/// <summary>
		/// Needs mBattleShip and every widget reference assigned. The active skill takes the first
		/// slot and the passive the second; with only a passive skill it moves up into the first
		/// slot and the second is hidden, and with neither both are hidden.
		/// </summary>
		private void Refresh()
		{
			BattleShipProtype battleShipProto = mBattleShip.Protype;
			labelShipTitle.text = mBattleShip.GetShipNameWithColor(labelShipTitle);
			labelLuckly.text = battleShipProto.Lucky.ToString();
			labelShipArea.text = battleShipProto.Seaarea.ToString();
			labelHp.text = battleShipProto.Hp.ToString();
			// The level is formatted into the localized text, filling its {0} placeholder.
			labelLevel.text = string.Format(MyLocalization.GetString("text_shipLevel_des", true), mBattleShip.Level);
			textureShipIcon.atlas = mBattleShip.ShipIconAtlas;
			textureShipIcon.spriteName = battleShipProto.Appearance;
			if (null != mBattleShip.ActiveSkill)
			{
				firstSkillIcon.gameObject.SetActive(true);
				// The skill atlas is fetched from the bundle again for every icon assigned.
				textureFirstSkillIcon.atlas = AssetBundleMgr.Instance.GetAssetBundle("skillicons.assetbundle").LoadAsset<GameObject>("SkillIconAtlas").GetComponent<UIAtlas>();
				textureFirstSkillIcon.spriteName = mBattleShip.ActiveSkill._icon;
				if (null != mBattleShip.PassiveSkill)
				{
					secondSkillIcon.gameObject.SetActive(true);
					textureSecondSkillIcon.atlas = AssetBundleMgr.Instance.GetAssetBundle("skillicons.assetbundle").LoadAsset<GameObject>("SkillIconAtlas").GetComponent<UIAtlas>();
					textureSecondSkillIcon.spriteName = mBattleShip.PassiveSkill._icon;
				}
				else
				{
					secondSkillIcon.gameObject.SetActive(false);
				}
			}
			else if (null != mBattleShip.PassiveSkill)
			{
				firstSkillIcon.gameObject.SetActive(true);
				textureFirstSkillIcon.atlas = AssetBundleMgr.Instance.GetAssetBundle("skillicons.assetbundle").LoadAsset<GameObject>("SkillIconAtlas").GetComponent<UIAtlas>();
				textureFirstSkillIcon.spriteName = mBattleShip.PassiveSkill._icon;
				secondSkillIcon.gameObject.SetActive(false);
			}
			else
			{
				firstSkillIcon.gameObject.SetActive(false);
				secondSkillIcon.gameObject.SetActive(false);
			}
			spriteQuality.spriteName = ShipUtils.GetBattleShipQuailtySpriteName(mBattleShip.Protype);
			spriteFrame.spriteName = ShipUtils.GetBatttleShipQuailtyFrameSpriteName(mBattleShip.Protype);
			// The formation flag only picks which status background is shown.
			if (battleShipSelect)
			{
				spriteShipStatus.spriteName = SPRITE_NAME_SHIP_IN_FORMATION;
			}
			else
			{
				spriteShipStatus.spriteName = SPRITE_NAME_SHIP_NOT_IN_FORMATION;
			}
			// Every Refresh resets the selection highlight and stops the tween, so a reused entry
			// starts unselected.
			spriteSelect.gameObject.SetActive(false);
			spriteLightFrame.alpha = 0;
			spriteLightFrame.gameObject.SetActive(false);
			tweenAlpha.enabled = false;
		}

		/// <summary>
		/// Switches only the status background, without a full Refresh.
		/// </summary>
		public void ChangeBattleShipUnSelectStatus()
		{
			spriteShipStatus.spriteName = SPRITE_NAME_SHIP_NOT_IN_FORMATION;
		}

		public void ChangeBattleShipSelectStatus()
		{
			spriteShipStatus.spriteName = SPRITE_NAME_SHIP_IN_FORMATION;
		}

		public void OnBattleShipInfoButtonClick()
		{
			// This callback goes to the dialog with the ship so the controller's grids can be
			// shown again; they are hidden right after the dialog opens.
			VoidDelegate uiEditformation = delegate
			{
				mChangeBattleShipCtrl.SetGridsShowable(true);
			};
			UIDialogManager.Instance.OpenDialog("UIBattleShipInfo", true, null, new object[2] { mBattleShip, uiEditformation });
			mChangeBattleShipCtrl.SetGridsShowable(false);
		}

		public void OnItemClick()
		{
			if (null != mChangeBattleShipCtrl)
			{
				// An active pop-message child means this entry is already selected, so the click
				// toggles it off.
				Transform tweener= transform.Find("Sprite_PopMessage");
				if (null != tweener && tweener.gameObject.activeSelf)
				{
					tweener.gameObject.SetActive(false);
					StopTweenAlpha();
					return;
				}

				spriteSelect.gameObject.SetActive(true);
				spriteLightFrame.gameObject.SetActive(true);
				// Setting the factor to 0 restarts the fade from its start on every selecting
				// click.
				tweenAlpha.tweenFactor = 0;
				tweenAlpha.enabled = true;
				tweenAlpha.PlayForward();
				// Passes this entry so the controller can refer back to it.
				mChangeBattleShipCtrl.PopMessage(mBattleShip, transform, this);
			}
		}

		public void StopTweenAlpha()
		{
			spriteLightFrame.alpha = 0;
			spriteSelect.gameObject.SetActive(false);
			tweenAlpha.enabled = false;
			spriteLightFrame.gameObject.SetActive(false);
			// Drops the controller's reference to the selected entry, so it no longer points at
			// this one.
			mChangeBattleShipCtrl.mUIEditFleetBattleShipItemCtrl = null;
		}
	}
}
