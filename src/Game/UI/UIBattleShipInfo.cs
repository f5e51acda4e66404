/*
 * Shows one battle ship model's stats, card progress, upgrade cost, skills and a 3D preview, and
 * runs the upgrade request for the player's own ships. OnInit takes the model, an optional close
 * callback and a flag for the bottom upgrade area. OnDialogOpen renders through RefreshUIData and
 * subscribes to player events, each of which re-renders it. IsDisplayUpdateStatus decides whether
 * the upgrade controls are filled. An upgrade click checks cards and gold, may pass through a gem
 * exchange, and on success replaces this dialog with the upgrade info dialog. OnDialogClose
 * unsubscribes and clears previews, tweens and popups, and OnExit runs the callback once.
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
	/// 查看战舰信息的界面
	/// </summary>
	public class UIBattleShipInfo : UIDialog
	{
		// 战舰属性
		public UILabel shipNameAndLevel;// 战舰名称
		public UILabel shipHP;//战舰HP
		public UILabel showShipCard;//战舰升级卡片数量
		public UILabel shipQuality;//战舰品质
		public UILabel shipRace;//战舰国籍
		public UISprite shipShape;//战舰类别
		public UILabel shipSeaArea;//战舰海域
		public UILabel shipLucky;//战舰幸运
		public UILabel upgradeCoin;//升级所需金币数
		public UILabel upgradeAddExp;//升级获得经验
		public UISprite shipHPBg;//战舰HP底子
		public UISprite upgradeForegound;//进度条
		public UISprite upgradeArrows;//箭头
		public GameObject bottomContent;//底下容器

		public UILabel currentMaxLevelText;//等级上限显示为满级，显示满级字样文字
		public UISprite upgradeButtonSPriteBg;//升级按钮为底部容器打开就设置为true，关闭为false
		public GameObject containerBottom;//战舰底下界面管理器 提升上下
		public GameObject upgradeProgress;//底下进度条物体
		public GameObject skillGrid;// 技能内容
		public UISlider cardProgress;//升级进度条
		public Transform preview3DViewportTopLeft;//放置预览界面左上
		public Transform preview3DViewPortBottomRight;//放置预览界面右下
		public GameObject skillItemPrefab;// 技能物体
		public GameObject contentLeftUIToppest;//左边战舰图片父物体
		public UIShipAttrItemControl ShipProtypeAttrSeaArea;//海域
		public UIShipAttrItemControl ShipProtypeAttrLucky;//幸运
		public UILabel seaAreaAddValue; //海域提升属性
		public UILabel luckyAddValue;//幸运属性提升


		/// <summary>
		/// Attribute items are rebuilt on every refresh and handed to the two attribute controls.
		/// </summary>
		ShipAttrItem mShipAttrSeaArea;//海域属性
		ShipAttrItem mShipAttrSecond;//第二个属性
		/// <summary>
		/// Cleared and refilled by each RefreshUIData; its count sets the number of skill grid
		/// children.
		/// </summary>
		List<UIBattleShipSkillItemInfo> mBattleShipSkillList = new List<UIBattleShipSkillItemInfo>();
		BattleShipModel mBattleShipModel;
		/// <summary>
		/// Comes from the third init argument and defaults to true. When it is false,
		/// IsDisplayUpdateStatus is true and the upgrade controls stay hidden even for owned ships.
		/// </summary>
		bool mActiveBottom;
		/// <summary>
		/// True while an upgrade is being requested, so OnBackPressed ignores back. It is cleared
		/// when the card check fails or when the success path opens the next dialog.
		/// </summary>
		bool mIsClickUpgrade;
		/// <summary>
		/// Reset on each open and set by OnPlayerLevelUp; it is forwarded to UIShipUpgradeInfo
		/// after a successful upgrade.
		/// </summary>
		bool mLocalPlayerLevelUp;//玩家等级提升
		VoidDelegate mOnDialogClose;

		/// <summary>
		/// True means a read-only view: no model, a ship the local player does not own, or the
		/// bottom area turned off. It is false only for an owned ship with mActiveBottom set, and
		/// only then are the upgrade area and the add-value labels filled.
		/// </summary>
		bool IsDisplayUpdateStatus
		{
			get
			{
				if(mBattleShipModel != null)
				{
					if(!mBattleShipModel.OwnedByLocalPlayer || !mActiveBottom)
					{
						return true;
					}
					else
					{
						return false;
					}
				}
				return  true;
			}
		}

		protected override void Start()
		{
			base.Start();
		}

		public override bool OnInit(params object[] param)
		{
			// Set again on every init, so a missing or null third argument turns the bottom area
			// back on.
			mActiveBottom = true;
			if(param.Length > 0)
			{
				mBattleShipModel = param[0] as BattleShipModel;
			}
			if(param.Length > 1 && param[1] != null)
			{
				mOnDialogClose = param[1] as  VoidDelegate;
			}
			if(param.Length > 2 && param[2] != null)
			{
				// Unboxing throws if the third argument is non-null but not a bool.
				mActiveBottom = (bool)param[2];
			}
			return base.OnInit();
		}


		public override void OnDialogOpen()
		{
			base.OnDialogOpen();
			mLocalPlayerLevelUp = false;
			// RefreshUIData reads mBattleShipModel without a null check, so OnInit must have
			// supplied a model.
			RefreshUIData(mBattleShipModel);
			RegisterPlayerLevelUpEvent();
			RegisterPlayerUserInfoChangedEvent();
			RegisterOnReconnectEvent();
			RegisterDonationShipDataUpdate();
		}

		void RegisterOnReconnectEvent()
		{
			// Removing the handler before adding it keeps a single subscription even if the dialog
			// opens again without closing; the other Register methods follow the same pattern.
			ShareData.Instance.LocalPlayer.OnReconnect -= OnReconnect;
			ShareData.Instance.LocalPlayer.OnReconnect += OnReconnect;
		}
		
		void OnReconnect()
		{
			if(mBattleShipModel != null)
			{
				RefreshUIData(mBattleShipModel);
			}
		}

		void UnRegisterOnReconnectEvent()
		{
			ShareData.Instance.LocalPlayer.OnReconnect -= OnReconnect;
		}

		//注册升级事件 
		void RegisterPlayerLevelUpEvent()
		{
			ShareData.Instance.LocalPlayer.OnPlayerLevelUp -= OnPlayerLevelUp;
			ShareData.Instance.LocalPlayer.OnPlayerLevelUp += OnPlayerLevelUp;
		}

		//注册卡片变化事件
		void RegisterDonationShipDataUpdate()
		{
			// Donation ship data changes reuse the user-info handler, so both events lead to a
			// full RefreshUIData.
			ShareData.Instance.LocalPlayer.OnDoantionShipDataUpdate -= OnPlayerUserInfoChanged;
			ShareData.Instance.LocalPlayer.OnDoantionShipDataUpdate += OnPlayerUserInfoChanged;
		}
		void UnRegisterDonationShipDataUpdate()
		{
			ShareData.Instance.LocalPlayer.OnDoantionShipDataUpdate -= OnPlayerUserInfoChanged;
		}

		//升级响应
		void OnPlayerLevelUp(int levelOld , int expOld)
		{
			// Only records the level-up; nothing is re-rendered here.
			mLocalPlayerLevelUp = true;
			LoggerSingleton<AppLogger>.Info("OnPlayerLevelUp levelOld: {0}, expOld: {1} in UIBattleShipInfo", levelOld, expOld);
		}
		void UnRegisgerPlayerLevelUpEvent()
		{
			ShareData.Instance.LocalPlayer.OnPlayerLevelUp -= OnPlayerLevelUp;
		}

		//注册UserInfo变化监听
		void RegisterPlayerUserInfoChangedEvent()
		{
			ShareData.Instance.LocalPlayer.OnUserInfoChanged -= OnPlayerUserInfoChanged;
			ShareData.Instance.LocalPlayer.OnUserInfoChanged += OnPlayerUserInfoChanged;
		}
		void OnPlayerUserInfoChanged()
		{
			if(mBattleShipModel != null)
			{
                RefreshUIData(mBattleShipModel);       
			}
		}
		void UnRegisterPlayerUserInfoChangedEvent()
		{
			ShareData.Instance.LocalPlayer.OnUserInfoChanged -= OnPlayerUserInfoChanged;
		}

		/// <summary>
		/// 刷新界面数据
		/// </summary>
		/// <param name="battleShipModel">战舰数据.</param>
		public void RefreshUIData(BattleShipModel battleShipModel)
		{
			// Viewing a ship clears its new mark; the town HUD dot is refreshed only while the HUD
			// is active.
			if (ShareData.Instance.LocalPlayer.IsNewBattleShip(battleShipModel.Id)) 
			{
				// 去掉红点显示
				ShareData.Instance.LocalPlayer.DeleteNewBattleShipFromList (battleShipModel.Id);
				
				// 刷新 Townhud 上的小红点
				if (UITownHud.Instance.gameObject.activeSelf) 
				{
					UITownHud.Instance.RefreshMessageDot ();
				}
			}

			// Cleared before it is refilled below, so repeated refreshes do not pile up entries.
			mBattleShipSkillList.Clear();

			PlayerModel _playerModel = ShareData.Instance.LocalPlayer;

			// Reset to white on every refresh; only the upgrade branch below can turn it red.
			upgradeCoin.color = Color.white;
			// Shows or hides the bottom area before the branches below fill it.
			ViewBattleShipControlUI(IsDisplayUpdateStatus);

			shipNameAndLevel.text = battleShipModel.GetShipTitleText();
			ShipUtils.SetBattleShipTitleTextGradientColor(shipNameAndLevel,battleShipModel.Protype.Quality);
			shipHP.text = battleShipModel.Protype.Hp.ToString();
			shipQuality.text = battleShipModel.GetBattleShipQualityText();
			shipQuality.color = ShipUtils.GetBattleShipTitleTextNormalColor(battleShipModel.Protype.Quality);			
			ShipUtils.SetBattleShipRarityTypeColorOutline8(shipQuality);
			shipHPBg.spriteName = battleShipModel.GetBattleShipQuailtySpriteName();
			shipRace.text = battleShipModel.GetBattleShipRaceText();
			shipShape.spriteName = ShipUtils.GetBattleShipShapeSpriteName(battleShipModel.Protype);
			shipShape.MakePixelPerfect();
			upgradeForegound.spriteName = battleShipModel.GetCardProgressForegroundSpriteName();
			upgradeArrows.spriteName = battleShipModel.GetCardProgressArrowsSpriteName();
			// Hidden by default; only the top-level branch shows it.
			currentMaxLevelText.gameObject.SetActive(false);
			if(!IsDisplayUpdateStatus)
			{
				//是否显示箭头
				if(!battleShipModel.IsTopLevel())
				{
					seaAreaAddValue.alpha = 1.0f;
					luckyAddValue.alpha = 1.0f;

					// If this is null, the card bar, cost and arrow state keep their values from
					// earlier refreshes, but the add-value labels below are still set.
					BattleShipUpgradeProtype battleShipUpgradeProtype = battleShipModel.GetNextLevelUpgradeProtype();

					if(battleShipUpgradeProtype != null)
					{						
						upgradeProgress.SetActive(true);
						bottomContent.SetActive(true);
						// Ratio of owned to required cards: for example, 15 of 20 cards gives 0.75
						// and "15/20".
						cardProgress.value = (float)battleShipModel.CardNum / (float)battleShipUpgradeProtype.Card;
						showShipCard.text = string.Format("{0}/{1}",battleShipModel.CardNum , battleShipUpgradeProtype.Card);
						upgradeAddExp.text = "+" + battleShipModel.GetBattleShipUpgradeGainExp();
						seaAreaAddValue.gameObject.SetActive(true);
						luckyAddValue.gameObject.SetActive(true);

						mShipAttrSeaArea = new ShipAttrItem(ShipAttrItem.ShipAttrType.BattleShipSeaArea, battleShipModel.Protype.Seaarea.ToString() , null, false);
						ShipProtypeAttrSeaArea.SetData(mShipAttrSeaArea);
						
						mShipAttrSecond = new ShipAttrItem(ShipAttrItem.ShipAttrType.LucklyValue, battleShipModel.Protype.Lucky.ToString() , null, false);
						ShipProtypeAttrLucky.SetData(mShipAttrSecond);

						shipSeaArea.text = battleShipModel.Protype.Seaarea.ToString();
						shipLucky.text = battleShipModel.Protype.Lucky.ToString();
						
						CostStruct upgradeCostStruct = battleShipUpgradeProtype.Cost;
						
						// The button background turns grey when cards fall short. The arrow
						// animation plays only when there are enough cards and
						// CostStruct.IsEnoughCost reports the cost as affordable.
						if(battleShipModel.CardNum >= battleShipUpgradeProtype.Card)
						{
							upgradeButtonSPriteBg.grey = false;
							if(CostStruct.IsEnoughCost(upgradeCostStruct) == EnumFaildType.None)
							{
								ShipUtils.PlayDoTweenShipUpgradeArrowAnimation(upgradeArrows.gameObject);
							}
							else
							{
								ShipUtils.StopDoTweenShipUpgradeArrowAnimation(upgradeArrows.gameObject);
							}
						}
						else
						{
							upgradeButtonSPriteBg.grey = true;
							ShipUtils.StopDoTweenShipUpgradeArrowAnimation(upgradeArrows.gameObject);
						}
						
						if(upgradeCostStruct != null)
						{
							upgradeCoin.text = upgradeCostStruct.Gold.ToString();

							// The cost turns red when the player's gold is below it, for example
							// 3200 gold against a cost of 5000.
							if (_playerModel.Gold < upgradeCostStruct.Gold)
							{
								upgradeCoin.color = ColorUtils.red;
							}
							else
							{
								upgradeCoin.color = Color.white;
							}
						}
					}
					
					// Each add-value label compares the current prototype with the next-level one.
					// A change sets the text and fades the label in; no change blanks it.
					if(battleShipModel.NextLevelProtype.Seaarea != battleShipModel.Protype.Seaarea )
					{
						seaAreaAddValue.text = ShipAttrItem.GetAttrAddValueText(battleShipModel.Protype.Seaarea, battleShipModel.NextLevelProtype.Seaarea);
						PlayLabelAnimation(seaAreaAddValue.gameObject);
					}
					else
                    {
						seaAreaAddValue.text = string.Empty;
	                }

					if(battleShipModel.Protype.Lucky !=  battleShipModel.NextLevelProtype.Lucky)
					{
						luckyAddValue.text = ShipAttrItem.GetAttrAddValueText(battleShipModel.Protype.Lucky, battleShipModel.NextLevelProtype.Lucky);
						PlayLabelAnimation(luckyAddValue.gameObject);
					}
					else
				    {
						luckyAddValue.text = string.Empty;
				    }

				}
				else
                {
					mShipAttrSeaArea = new ShipAttrItem(ShipAttrItem.ShipAttrType.BattleShipSeaArea, battleShipModel.Protype.Seaarea.ToString() , null, false);
					ShipProtypeAttrSeaArea.SetData(mShipAttrSeaArea);
					
					mShipAttrSecond = new ShipAttrItem(ShipAttrItem.ShipAttrType.LucklyValue, battleShipModel.Protype.Lucky.ToString() , null, false);
					ShipProtypeAttrLucky.SetData(mShipAttrSecond);

					seaAreaAddValue.gameObject.SetActive(false);
					luckyAddValue.gameObject.SetActive(false);
					
					// At top level the bar uses the configured card cap for the ship's quality:
					// for example, 30 cards under a cap of 50 gives 0.6 and "30/50". A quality
					// missing from the dictionary throws KeyNotFoundException.
					var topLevelCard = SailCraftGlobalConfig.Instance.battleShipMaxLevelCanHoldCardCountLimitDict[battleShipModel.Protype.Quality];
					cardProgress.value = (float)battleShipModel.CardNum / (float)topLevelCard;
					showShipCard.text = string.Format("{0}/{1}",battleShipModel.CardNum , topLevelCard);
					currentMaxLevelText.gameObject.SetActive(true);
					currentMaxLevelText.text = MyLocalization.GetString("text_ship_maxlevel", true);
					// The upgrade area is hidden once the ship is at top level.
					bottomContent.SetActive(false);
					seaAreaAddValue.gameObject.SetActive(false);
					luckyAddValue.gameObject.SetActive(false);
                }
			}
			else
            {
				// A read-only view fills only the two attribute controls.
				mShipAttrSeaArea = new ShipAttrItem(ShipAttrItem.ShipAttrType.BattleShipSeaArea, battleShipModel.Protype.Seaarea.ToString() , null, false);
				ShipProtypeAttrSeaArea.SetData(mShipAttrSeaArea);
				
				mShipAttrSecond = new ShipAttrItem(ShipAttrItem.ShipAttrType.LucklyValue, battleShipModel.Protype.Lucky.ToString() , null, false);
				ShipProtypeAttrLucky.SetData(mShipAttrSecond);
            }

			upgradeForegound.spriteName = battleShipModel.GetCardProgressForegroundSpriteName();

			upgradeArrows.spriteName = battleShipModel.GetCardProgressArrowsSpriteName();
			
			// The arrow sprite is disabled when the model gives no arrow sprite name.
			if(string.IsNullOrEmpty(upgradeArrows.spriteName))
			{
				upgradeArrows.enabled = false;
			}
			else
			{
				upgradeArrows.enabled = true;
			}

            // At top level, or when the bottom container is hidden, only the current level's
            // skills are listed; otherwise the prototype's full skill item list is used.
            if(battleShipModel.IsTopLevel() || !containerBottom.gameObject.activeSelf)
            {
				mBattleShipSkillList.AddRange(ShipUtils.GetCurrentLevelBattleShipSkillInfos(battleShipModel.Protype));
            }
            else
            {
				mBattleShipSkillList.AddRange(ShipUtils.GetUIBattleShipSkillItemInfoList(battleShipModel.Protype));
            }

            // 战舰技能
            if (mBattleShipSkillList != null)
            {
                // Adds or destroys one child per pass until childCount equals the list count; for
                // example, 2 children and 4 entries adds two. Destroying from index 0 ends the
                // loop only because childCount drops on each pass.
                while (true)
                {
                    if (skillGrid.transform.childCount > mBattleShipSkillList.Count)
                    {
                        NGUITools.Destroy(skillGrid.transform.GetChild(0).gameObject);
                    }
                    else if (skillGrid.transform.childCount < mBattleShipSkillList.Count)
                    {
                        GameObject child = NGUITools.AddChild(skillGrid.gameObject, skillItemPrefab);
                    }
                    else
                    {
                        break;
                    }
                }
                // Lays the grid out at once, not on its next update.
                skillGrid.GetComponent<UIGrid>().Reposition();
            }

            // After the sync childCount equals the list count, so index i is valid for
            // mBattleShipSkillList.
            for (int i = 0; i < skillGrid.transform.childCount; i++)
            {
                GameObject go = skillGrid.transform.GetChild(i).gameObject;
                UIBattleShipSkillItemControl item = go.GetComponent<UIBattleShipSkillItemControl>();
                if (item != null)
                {
                    // Each item gets the model, a centred pivot and the read-only flag.
                    item.SetData(mBattleShipSkillList[i], battleShipModel, RelativePivot.Center, IsDisplayUpdateStatus);
                }
            }

			// The preview is skipped while another UI is open above this dialog, for example when
			// an event triggers a refresh.
			if(!HasOtherUIOpenedAboveThis())
			{
				// The preview uses BaseProtype, while the stats above use Protype.
				PreviewShipControlMgr.Instance.PreviewShip
					(
						"Preview3D", 
						battleShipModel.BaseProtype, 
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
				// Besides moving it to the toppest layer, the left content is tagged
				// "UIOverflowPreview3D".
				contentLeftUIToppest.tag = "UIOverflowPreview3D";
			}
		}

		/// <summary>
		/// true hides the bottom container, the progress bar and both add-value labels. false shows
		/// the container and the progress bar but leaves the labels to RefreshUIData. The caller
		/// passes IsDisplayUpdateStatus.
		/// </summary>
		void ViewBattleShipControlUI(bool isViewShipOwnedByOtherPlayer = false)
		{
			if (isViewShipOwnedByOtherPlayer)
			{
				containerBottom.SetActive (false);
				upgradeProgress.SetActive (false);
				seaAreaAddValue.gameObject.SetActive (false);
				luckyAddValue.gameObject.SetActive (false);
			}
			else 
			{
				containerBottom.SetActive (true);
				upgradeProgress.SetActive (true);
			}
		}


		protected  override void OnBackPressed()
		{
			// Back is ignored unless the dialog is fully open and no upgrade request is pending.
			if(cycle != UICycle.Openned || mIsClickUpgrade)
			{
				return;
			}
			Close();
		}

		void HandleBattleShipUpgrade(EnumFaildType enumFaildType)
		{
			if(enumFaildType == EnumFaildType.None)
			{
				// On success this dialog closes. Its close callback clears the pending flag and
				// opens UIShipUpgradeInfo with the model, the level-up flag and the close
				// callback.
				UIDialogManager.Instance.CloseDialog("UIBattleShipInfo", false, ()=>{
					mIsClickUpgrade = false;
					UIDialogManager.Instance.OpenDialog("UIShipUpgradeInfo", true, null, mBattleShipModel, mLocalPlayerLevelUp, mOnDialogClose);
				});
			}
			else if( enumFaildType  == EnumFaildType.CardNumNotSyncWithServer)
			{
                // A card count out of step with the server triggers a re-render; other failures do
                // nothing here.
                RefreshUIData(mBattleShipModel);
			}
		}
		public void OnBattleShipUpgradeClcik()
		{	
			// Blocks back presses until the upgrade flow settles.
			mIsClickUpgrade = true;		
			mBattleShipModel.IsCanUpgrade((EnumFaildType type) =>
			{
                    if (type == EnumFaildType.None)
                    {
						// Gold is checked here against the upgrade cost. If it falls short, the
						// gem exchange dialog is offered the difference, and the upgrade runs from
						// its callback; for example, a cost of 5000 with 3200 gold asks for 1800.
						if(ShareData.Instance.LocalPlayer.Gold >= mBattleShipModel.GetBattleShipUpgradeCost().Gold)
						{
							mBattleShipModel.UpgradeShip(HandleBattleShipUpgrade);                                        
						}
						else
						{
							UIGemExchangeToResource.Show(new CostStruct(){ Gold = mBattleShipModel.GetBattleShipUpgradeCost().Gold - ShareData.Instance.LocalPlayer.Gold},()=>{
								mBattleShipModel.UpgradeShip(HandleBattleShipUpgrade); 
							});
						}
                    }
                    else
                    {
						// Any failure from IsCanUpgrade shows the card-shortage hint and clears
						// the pending flag.
						UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_cardunenough", true), Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3.0f, 1.0f, 300f, true);
						mIsClickUpgrade = false;
                    }
                  }
			);
		}

		/// <summary>
		/// Raises the dialog close event.
		/// </summary>
		public override void OnDialogClose()
		{
			// Removes all four handlers that OnDialogOpen registered.
			UnRegisgerPlayerLevelUpEvent();
			UnRegisterPlayerUserInfoChangedEvent();
			UnRegisterOnReconnectEvent();
			UnRegisterDonationShipDataUpdate();
			//通知关闭预览
			PreviewShipControlMgr.Instance.ClosePreview("Preview3D");

			// The tween components are removed, so the next PlayLabelAnimation adds a fresh 0.5 s
			// ping-pong tween.
			if(seaAreaAddValue.gameObject.GetComponent<TweenAlpha>() != null)
			{
				Destroy(seaAreaAddValue.gameObject.GetComponent<TweenAlpha>());
			}
			
			if(luckyAddValue.gameObject.GetComponent<TweenAlpha>() != null)
			{
				Destroy(luckyAddValue.gameObject.GetComponent<TweenAlpha>());
			}

			// Stops the arrow animation that RefreshUIData may have started.
			ShipUtils.StopDoTweenShipUpgradeArrowAnimation(upgradeArrows.gameObject);
			//关闭技能说明窗口
			UIShipSkill.CloseUI();
			
			UIPopMessage.Close();
			base.OnDialogClose();
		}


		
		public override bool OnExit(params object[] args)
		{
			if (mOnDialogClose != null) 
			{
				// The callback runs on exit and is then cleared, so it fires at most once per
				// init.
				mOnDialogClose();
			}
			mOnDialogClose = null;
			
			return base.OnExit();
		}
		

		public void OnButtonCloseClick()
		{
			Close();
		}

		//属性提升动画
		void PlayLabelAnimation(GameObject ChangeObj)
		{
			// An existing tween only has its from and to reset, keeping its earlier duration and
			// style. A new tween fades from 0 to 1 over 0.5 s in ping-pong.
			if(ChangeObj.GetComponent<TweenAlpha>() != null)
			{
				TweenAlpha ta = ChangeObj.GetComponent<TweenAlpha>();
				ta.from = 0f;
				ta.to=1.0f;
			}
			else
			{
				TweenAlpha ta = ChangeObj.AddComponent<TweenAlpha>();
				ta.from = 0f;
				ta.to=1.0f;
				ta.duration=0.5f;
				ta.style=UITweener.Style.PingPong;
			}
		}
	}
}
