/*
 * Shows the stats, skills and a 3D preview of one battle ship prototype, and lets the player
 * exchange for it. OnInit stores the prototype, its skill list and an optional close callback.
 * OnDialogOpen then calls Refresh, which fills the labels, sizes the skill grid to the list and
 * opens the preview. The exchange button sends the ship code to the local fleet model, and its
 * reply either closes the dialog or shows a red hint.
 */
using UnityEngine;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Camera;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.ShipModels;
using System.Collections.Generic;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game;

namespace Telnenex.SailCraft.Game.UI
{
	/// <summary>
	/// 查看战舰转换战舰的界面
	/// </summary>
	public class UIBattleShipExchange : UIDialog 
	{
		// 战舰属性
		public UILabel shipNameAndLevel;// 战舰名称
		public UISprite spriteShipHPBackground;//战舰底子
		public UILabel shipHP;//战舰HP
		public UILabel shipQuality;//战舰品质
		public UILabel shipRace;//战舰国籍
		public UISprite shipShape;//战舰类别
		public UILabel shipSeaArea;//战舰海域
		public UILabel shipLucky;//战舰幸运
		public UIGrid skillItemsGrid;// 技能内容
		public GameObject skillItemPrefab;// 技能物体
		public GameObject contentLeftUIToppest;//左边战舰图片父物体
		
		public UISlider sliderHonor;// 荣誉条
		public UILabel labelHonor;// 荣誉花费
		public Transform preview3DViewportTopLeft;//放置预览界面左上
		public Transform preview3DViewPortBottomRight;//放置预览界面右下

		public UIButton buttonExchange;// 兑换战舰按钮
		public UISprite spriteExchange;// 兑换按钮灰色

		List<UIBattleShipSkillItemInfo> mSkills;
		BattleShipProtype mViewedBattleShipProtype;
		/// <summary>
		/// Optional callback from the second init argument; OnDialogClose runs it, then clears it.
		/// </summary>
		VoidDelegate mOnDialogClose;
		
		public UIBattleShipExchange()
		{

		}
		
		public override bool OnInit(params object[] args)
		{
			// With no arguments there is no prototype to show, so init fails before touching any
			// state.
			if (args.Length < 1)
			{
				return false;
			}
			
			// This must be a BattleShipProtype: as gives null otherwise, and Refresh reads its
			// properties without a check.
			mViewedBattleShipProtype = args[0] as BattleShipProtype;
			
			if (mSkills == null)
			{
				mSkills = new List<UIBattleShipSkillItemInfo>();
			}
			mSkills.Clear();
			// Refresh sizes the skill grid from this list, which ShipUtils builds from the
			// prototype.
			mSkills = ShipUtils.GetUIBattleShipSkillItemInfoList(mViewedBattleShipProtype);
			
			// 记录关闭回调
			mOnDialogClose = args.Length > 1 ? args[1] as VoidDelegate : null;
			
			// base.OnInit is called without the arguments, which are consumed here.
			return base.OnInit();
		}
		
		public override void OnDialogOpen()
		{
			base.OnDialogOpen();
			Refresh();
		}
		
		// 重写关闭监听，点击界面关闭触发监听
		public override void OnDialogClose()
		{
			// 关闭预览
			PreviewShipControlMgr.Instance.ClosePreview("Preview3D");
			
			// 监听委托
			if (mOnDialogClose != null) 
			{
				// The callback is cleared after it runs, so a second close does not call it again.
				mOnDialogClose();
			}
			mOnDialogClose = null;
			
			// 对话框
			UIPopMessage.Close();
			UIShipSkill.CloseUI();
			
			// 关闭 UI
			base.OnDialogClose();
		}
		
		public void Refresh()
		{
			// The localized template is filled with the ship name and the prototype level.
			shipNameAndLevel.text = string.Format( string.Format(MyLocalization.GetString("text_shipnameandlevel", true) , ShipUtils.GetShipName(mViewedBattleShipProtype), mViewedBattleShipProtype.Level));
			ShipUtils.SetBattleShipTitleTextGradientColor(shipNameAndLevel, mViewedBattleShipProtype.Quality);

			shipHP.text = mViewedBattleShipProtype.Hp.ToString();
			// The HP background, the quality text and its colour all follow the prototype's
			// quality.
			spriteShipHPBackground.spriteName = ShipUtils.GetBattleShipQuailtySpriteNameHaveArrow(mViewedBattleShipProtype);
			shipQuality.text = ShipUtils.GetBattleShipQualityText(mViewedBattleShipProtype);
			shipQuality.color = ShipUtils.GetBattleShipTitleTextNormalColor(mViewedBattleShipProtype.Quality);
			ShipUtils.SetBattleShipRarityTypeColorOutline8(shipQuality);

			shipRace.text = ShipUtils.GetBattleShipRaceText(mViewedBattleShipProtype);
			shipShape.spriteName = ShipUtils.GetBattleShipShapeSpriteName(mViewedBattleShipProtype);
			shipShape.MakePixelPerfect();
			shipSeaArea.text = mViewedBattleShipProtype.Seaarea.ToString();
			shipLucky.text = mViewedBattleShipProtype.Lucky.ToString();

			// 战舰技能
			if (mSkills != null) 
			{				
				// Surplus children are destroyed from the front and missing ones are created from
				// skillItemPrefab. For example, 3 children and 2 skills destroys one child; 1
				// child and 4 skills adds three. Each loop ends only because childCount moves by
				// one per pass.
				if (skillItemsGrid.transform.childCount > mSkills.Count) 
				{
					while (skillItemsGrid.transform.childCount > mSkills.Count) 
					{
						NGUITools.Destroy(skillItemsGrid.transform.GetChild(0).gameObject);
					}
				} 
				else 
				{
					while (skillItemsGrid.transform.childCount < mSkills.Count) 
					{
						GameObject child = NGUITools.AddChild(skillItemsGrid.gameObject, skillItemPrefab);
					}
				}
				
				// After resizing, child i pairs with mSkills[i]; a child without
				// UIBattleShipSkillItemControl keeps its old content.
				for (int i = 0; i < mSkills.Count; i++) 
				{
					GameObject go = skillItemsGrid.transform.GetChild(i).gameObject;
					UIBattleShipSkillItemControl item = go.GetComponent<UIBattleShipSkillItemControl>();
					if (item != null) 
					{
						item.SetData(mSkills[i],null,RelativePivot.Left,false,mViewedBattleShipProtype.Id);
					}
				}
				// The grid lays its children out on its next update, not at once.
				skillItemsGrid.repositionNow = true;
			}

			// The preview is registered under "Preview3D", the key OnDialogClose closes, and
			// placed between the two viewport corner transforms.
			PreviewShipControlMgr.Instance.PreviewShip
				(
					"Preview3D", 
					mViewedBattleShipProtype, 
					preview3DViewportTopLeft, 
					preview3DViewPortBottomRight, 
					true, 
					true, 
					true, 
					false, 
					EnumShipQuality.Common, 
					true, 
					30);
			
			NGUITools.SetLayer(contentLeftUIToppest, LayerUtils.LayerUIToppest);
		}
		
		public void OnButtonCloseClick()
		{
			Close();
		}
		
		public void OnButtonExchangeClick()
		{
			// The result arrives later through OnExchangeShipResponse.
			ShareData.Instance.LocalPlayer.FleetModel.ExchangeShip(mViewedBattleShipProtype.ShipCode, OnExchangeShipResponse);
		}
		
		public void OnExchangeShipResponse(EnumFaildType failedType)
		{
			if(failedType == EnumFaildType.None)
			{
				// Success closes the dialog; both failure branches keep it open and differ only in
				// the hint text.
				Close();
			}
			else if(failedType == EnumFaildType.HonorNotEnough)
			{
				UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_exchange_battleship_honor_not_enough", true), Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3.0f, 1.0f, 300f, true);
			}
			else
			{
				UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_exchange_battleship_failed", true), Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3.0f, 1.0f, 300f, true);
			}
		}

	}
}
