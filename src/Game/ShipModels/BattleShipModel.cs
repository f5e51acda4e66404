/*
 * Models one battleship owned by a player. It reads the ship's data from server hashtables,
 * resolves its prototype chain, runs the card-based upgrade request, and supplies text and sprite
 * names for the ship UI. LoadInfo is the common entry point: the upgrade response and
 * UpdateShipModelData both feed the "ship_battle" table through it. That call refreshes Protype,
 * the next-level and first-level prototypes, and the card count. Upgrades go IsCanUpgrade, then
 * RequestUpgarde, then OnRequestUpgradeResponse, with the caller's callback parked under the
 * message's transaction id until the reply arrives.
 */
using Telnenex.SailCraft.Structs;
using System.Collections.Generic;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Game.UI;
using System;
using MELVITIA.Neton;
using Telnenex.SailCraft.Game.Ships;
using System.Collections;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Db;
using DG.Tweening;

namespace Telnenex.SailCraft.Game.ShipModels
{
	public class BattleShipModel : ShipModel
	{
		/// <summary>
		/// Sets only the owner. Protype stays null until LoadInfo runs, so members that read
		/// Protype must not be used before that call.
		/// </summary>
		public BattleShipModel(int ownerPlayerUin)
		{
			OwnerPlayerUin = ownerPlayerUin;
		}



		/// <summary>
		/// Builds the ship straight from a prototype, without server data, and marks it as a
		/// battleship. NextLevelProtype and PrimaryLevelProtype are not set on this path.
		/// </summary>
		public BattleShipModel(BattleShipProtype protype)
		{
			Protype = protype;
			ReadProtype(Protype);

			ShipType = EnumShipType.BattleShip;
			Type = (int)ShipType;
		}


		public BattleShipProtype Protype { get; private set; }


		/// <summary>
		/// Updated by LoadInfo, and only when the server table includes "card_number".
		/// </summary>
		public int CardNum { get; private set; }

		private UIAtlas mShipIconAtlas;

		/// <summary>
		/// 原型所属的链条的原型（比如新手级黄油，是原型 黄油->银黄油->金黄油 所属链条的原型）
		/// </summary>
		public BattleShipProtype PrimaryLevelProtype { get; private set; }

		/// <summary>
		/// 下一等级原型，可能为null
		/// </summary>
		public BattleShipProtype NextLevelProtype { get; private set; }








        #region 从服务器同步数据

        /// <summary>
        /// Refreshes everything derived from the server table. The prototype is looked up by the
        /// ProtypeId the base load just read, so base.LoadInfo must run first.
        /// </summary>
        public override void LoadInfo(Hashtable infoHashtable)
        {
            base.LoadInfo(infoHashtable); // base. ，在子类中调用父类同名方法

             // When the key is missing, CardNum keeps its previous value rather than being reset.
             if (infoHashtable.ContainsKey("card_number"))
            {
                CardNum = Utils.Utils.LoadInt(infoHashtable, "card_number");
            }
			
			Protype = DataBase.Instance.DictBattleShipProtype[ProtypeId];
			NextLevelProtype = Protype.GetNextLevelProtype() as BattleShipProtype;

			ReadProtype(Protype);

			ShipType = EnumShipType.BattleShip;
			Type = (int)ShipType;



			// 获取链头原型
			var tmpProtype = Protype;
			// Walks back to level 1 of the upgrade chain. For a level 3 prototype it steps to
			// level 2 and then to level 1, which becomes PrimaryLevelProtype.
			while (tmpProtype.Level > 1)
			{
				tmpProtype = tmpProtype.GetPreLevelProtype() as BattleShipProtype;
			}

			PrimaryLevelProtype = tmpProtype;
        }
        
        /// <summary>
        /// 强化成功回调（res: faildtype）
        /// </summary>
        public override void UpgradeShip(Action<EnumFaildType> result)
        {
            // The request is sent only when the local check returns None. Otherwise the failure
            // reason goes straight back to the caller, with no network call.
            IsCanUpgrade((faildType) =>
            {
            	if (faildType != EnumFaildType.None)
            	{
            		result(faildType);
            		return;
            	}
            	
            	RequestUpgarde(result);
            });
        }
        
        /// <summary>
        /// Sends the local player's Uin and this ship's Id with a 10-second timeout. The caller's
        /// callback is stored under the message's transaction id so the response or timeout handler
        /// can find and remove it.
        /// </summary>
        protected void RequestUpgarde(Action<EnumFaildType> result)
        {
            var payload = NetonUtils.CreatePayloadWithCommonParams();
            payload["uin"] = ShareData.Instance.LocalPlayer.Uin;
            payload["id"] = Id;
            
            NetonMsgUpgradeBattleShip netonMsg = new NetonMsgUpgradeBattleShip(payload);
            NetonUtils.SendNetonMsg(netonMsg, OnRequestUpgradeResponse, 10f, OnRequestShipOperationTimeout);

            DictOnRequestShipOperationResponse.Add(netonMsg.transaction, result);
        }


        /// <summary>
        /// Each branch looks the callback up by transaction, invokes it once and removes it, so a
        /// response whose transaction is no longer registered triggers no callback.
        /// </summary>
        protected void OnRequestUpgradeResponse(NetonTalk talk)
        {
            var responseMsg = talk.GetResponseMsg();
            var checkResult = UIUtils.CheckResponseSucc(talk);
            if (checkResult != 0) // 服务器返回错误码。数据错误不在错误码范围内
            {
                // 服务器处理失败
                if (checkResult == (int)EnumErrorCode.EC_ERR_OVERFLOW) // -705
                {
                    // For the overflow error the server also returns its current ship data.
                    // Reloading it brings CardNum back in line with the server before the caller
                    // is told the counts were out of sync.
                    var callbackPayload = responseMsg.GetPayloadHashtable();
                    if (callbackPayload.Contains("data"))
                    {
                        var dataHashtable = Utils.Utils.LoadHashtable(callbackPayload, "data");
                        var shipBattleHashtabel = Utils.Utils.LoadHashtable(dataHashtable, "ship_battle");
                        this.LoadInfo(shipBattleHashtabel);
                    }

                    if (DictOnRequestShipOperationResponse.ContainsKey(responseMsg.transaction))
                    {
                        DictOnRequestShipOperationResponse[responseMsg.transaction](EnumFaildType.CardNumNotSyncWithServer);
                        DictOnRequestShipOperationResponse.Remove(responseMsg.transaction);
                    }
                }
                else
                {
                    // Any other error reports ServerError to the caller and shows the localized
                    // network-error text in red.
                    if (DictOnRequestShipOperationResponse.ContainsKey(responseMsg.transaction))
                    {
                        DictOnRequestShipOperationResponse[responseMsg.transaction](EnumFaildType.ServerError);
                        DictOnRequestShipOperationResponse.Remove(responseMsg.transaction);
                    }
                    UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_network_error_title", true), UnityEngine.Vector3.zero, ColorUtils.red, true);
                }
            }
            else
            {
				// Read before the response data is loaded, so the cost is computed from the ship's
				// state prior to the upgrade. It is then passed to the SDK event below.
				var cost = GetBattleShipUpgradeCost();
                if (DictOnRequestShipOperationResponse.ContainsKey(responseMsg.transaction))
                {
                    var callbackPayload = responseMsg.GetPayloadHashtable();
                    if (callbackPayload.Contains("data"))
                    {
                        var dataHashtable = Utils.Utils.LoadHashtable(callbackPayload, "data");
                        var shipBattleHashtabel = Utils.Utils.LoadHashtable(dataHashtable, "ship_battle");
                        this.LoadInfo(shipBattleHashtabel);

                        // The server may also return updated lineups. The flag tells
                        // OnBattleShipUpgrade listeners whether lineups were refreshed, and it
                        // gates the formation-changed event.
                        bool haveLineupInfo = false;
                        if (dataHashtable.Contains("lineup_info"))
                        {
                            haveLineupInfo = true;
                            var lineupsHashtabel = Utils.Utils.LoadHashtable(dataHashtable, "lineup_info");
                            ShareData.Instance.LocalPlayer.LoadLineupsInfo(lineupsHashtabel);
                        }

                        if (ShareData.Instance.LocalPlayer.OnBattleShipUpgrade != null)
                        {
                            ShareData.Instance.LocalPlayer.OnBattleShipUpgrade(this, haveLineupInfo);
                        }

                        // 如果返回编队了，发送编队改变事件
                        if (haveLineupInfo && ShareData.Instance.LocalPlayer.OnBattleFormationChanged != null)
                        {
                            ShareData.Instance.LocalPlayer.OnBattleFormationChanged();
                        }
                    }

                    // None tells the caller the upgrade succeeded, and this fires even when the
                    // payload had no "data" table.
                    DictOnRequestShipOperationResponse[responseMsg.transaction](EnumFaildType.None);
                    DictOnRequestShipOperationResponse.Remove(responseMsg.transaction);
                }

                // Sent on every successful response, whether or not a callback was still
                // registered.
                SDKBridge.Instance.OnEventBattleShipUpgrade(this, cost);
            }
        }

        public override string GetShipTitleText()
        {
			// Fills the localized "text_shipnameandlevel" format with the ship name and the
			// prototype's level.
			string result = string.Format(MyLocalization.GetString("text_shipnameandlevel", true), GetShipNameText(), Protype.Level);
            
            return result;
        }
        
		public string ChangeTextColorByShipProtype(string text)
		{
			return text;
		}

        public override string GetShipNameText()
        {
            return MyLocalization.GetString(Protype.NameKey, true);
        }

		/// <summary>
		/// Besides returning the name, this changes the label itself: its color follows the
		/// prototype's quality and an outline is applied.
		/// </summary>
		public string GetShipNameWithColor(UILabel label)
		{
			label.color = ShipUtils.GetBattleShipTitleTextNormalColor(Protype.Quality);
			ShipUtils.SetBattleShipRarityTypeColorOutline8(label);
			return MyLocalization.GetString(Protype.NameKey, true);
		}

        /// <summary>
        /// 判断是否能强化到指定的原型（checkResult：满级，卡片不够，成功）
        /// </summary>
        public override void IsCanUpgrade(Action<EnumFaildType> result)
        {
            // Checks run in a fixed order: top level first, then cards, so a maxed ship always
            // reports AlreadyTopLevel.
            if (IsTopLevel())
            {
                result(EnumFaildType.AlreadyTopLevel);
                return;
            }
            // For example, with CardNum 8 and 10 cards needed for the next level, the result is
            // CardNumNotEnough. Currency cost is not checked here.
            if (CardNum < GetNextLevelUpgradeProtype().Card)
            {
                result(EnumFaildType.CardNumNotEnough);
                return;
            }

            result(EnumFaildType.None);
        }

        public override int TopLevel()
        {
            // The level cap comes from the prototype's LevelLimit.
            return Protype.LevelLimit;
        }
        #endregion


        public BattleShipUpgradeProtype GetNextLevelUpgradeProtype()
        {
			// Upgrade rows are keyed by quality and target level, so a ship at level 4 reads the
			// row for level 5 of its quality.
			return DataBase.Instance.GetBattleShipUpgradeProtype(Protype.Quality, Level + 1);
        }

        public UIAtlas ShipIconAtlas
        {
			get
			{
				// Loaded once and cached. If the asset bundle is not loaded yet, this returns null
				// and tries again on the next access.
				if (mShipIconAtlas == null)
				{
                    UnityEngine.AssetBundle sharePrefabsAssetBundle = AssetBundleMgr.Instance.GetAssetBundle("shipicons.assetbundle");
                    if (sharePrefabsAssetBundle)
                    {
                        mShipIconAtlas = sharePrefabsAssetBundle.LoadAsset<UnityEngine.GameObject>("ShipIconAtlas").GetComponent<UIAtlas>();
                    }
				}
				return mShipIconAtlas;
			}
		}

		public SkillProtype ActiveSkill
		{
			get
			{
				SkillProtype skillProtype = null;

				// Pskill2 is consulted only when Pskill1 is not positive. A positive Pskill1 that
				// finds no skill yields null without trying Pskill2.
				if (Protype.Pskill1 > 0)
				{
					skillProtype = DataBase.Instance.GetSkillProtype(Protype.Pskill1);
				}
				else if (Protype.Pskill2 > 0)
				{
					skillProtype = DataBase.Instance.GetSkillProtype(Protype.Pskill2);
				}

				if (skillProtype == null)
				{
					return null;
				}

				return skillProtype;
			}
		}


		public SkillProtype PassiveSkill
		{
			get
			{
				SkillProtype skillProtype = null;
				// Same selection rule as ActiveSkill, applied to the Nskill ids.
				if (Protype.Nskill1 > 0)
				{
					skillProtype = DataBase.Instance.GetSkillProtype(Protype.Nskill1);
				}
				else if (Protype.Nskill2 > 0)
				{
					skillProtype = DataBase.Instance.GetSkillProtype(Protype.Nskill2);
				}

				if (skillProtype == null)
				{
					return null;
				}
				
				return skillProtype;
			}
		}


		private List<SkillProtype> mSkills;
		public List<SkillProtype> Skills
		{
			get
			{
				// Returns null while no prototype is set, for example after the owner-only
				// constructor and before LoadInfo.
				var curProtype = Protype;

				if (curProtype == null)
				{
					return null;
				}

				// One list is reused and cleared on every access, so a list a caller got earlier
				// changes when this property is read again.
				if (mSkills == null)
				{
					mSkills = new List<SkillProtype>();
				}
				else
				{
					mSkills.Clear();
				}

				// 加入技能
				if (curProtype.Pskill1 > 0)
				{
					var skillProtype = DataBase.Instance.GetSkillProtype(curProtype.Pskill1);
					if (skillProtype != null)
					{
						mSkills.Add(skillProtype);
					}
				}
				if (curProtype.Pskill2 > 0)
				{
					var skillProtype = DataBase.Instance.GetSkillProtype(curProtype.Pskill2);
					if (skillProtype != null)
					{
						mSkills.Add(skillProtype);
					}
				}

				if (curProtype.Nskill1 > 0)
				{
					var skillProtype = DataBase.Instance.GetSkillProtype(curProtype.Nskill1);
					if (skillProtype != null)
					{
						mSkills.Add(skillProtype);
					}
				}

				if (curProtype.Nskill2 > 0)
				{
					var skillProtype = DataBase.Instance.GetSkillProtype(curProtype.Nskill2);
					if (skillProtype != null)
					{
						mSkills.Add(skillProtype);
					}
				}

				return mSkills;
			}
		}

		public string GetBattleShipQualityText()
		{
			return ShipUtils.GetBattleShipQualityText(Protype);
		}

		public string GetBattleShipQuailtySpriteName()
		{
			return ShipUtils.GetBattleShipQuailtySpriteNameHaveArrow(Protype);
		}

		public string GetBattleShipRaceText()
		{
			return ShipUtils.GetBattleShipRaceText(Protype);
		}
		
		/// <summary>
		/// 获取战舰强化后获得的经验值
		/// </summary>
		public int GetBattleShipUpgradeGainExp()
		{
			// Uses the next level's row, while GetCurrentBattleShipGainExp below uses the current
			// level's row.
			return GetNextLevelUpgradeProtype().GainExp;
		}

		/// <summary>
		/// 获取战舰目前的等级得到的经验值
		/// </summary>
		public int GetCurrentBattleShipGainExp()
		{
			return DataBase.Instance.GetBattleShipUpgradeProtype(Protype.Quality, Level).GainExp;
		}

		/// <summary>
		/// 获取战舰目前等级拥有的卡片数
		/// </summary>
		public int GetCurrentBattleshipCard()
		{
			return DataBase.Instance.GetBattleShipUpgradeProtype(Protype.Quality, Level).Card;
		}


		/// <summary>
		/// 获取战舰强化需要／返还的成本
		/// </summary>
		public CostStruct GetBattleShipUpgradeCost()
		{
			// Taken from the next level's upgrade row, the same row whose Card count IsCanUpgrade
			// checks.
			return GetNextLevelUpgradeProtype().Cost;
		}




		// UI相关
		public const string UPGRADE_SLIDER_BACKGROUND_BLUE = "bg_buildBackprogress"; // 蓝色
		public const string UPGRADE_SLIDER_BACKGROUND_GREEN = "img_upgradeFrontprogress"; // 绿色
		public const string UPGRADE_SLIDER_BACKGROUND_ORANGE = "img_orange_bar";    // 橙色
		public const string UPGRADE_ARROW_BLUE = "img_blue_arrow"; // 蓝色箭头
		public const string UPGRADE_ARROW_GREEN = "img_green_arrow"; // 绿色箭头

		public string GetCardProgressArrowsSpriteName()
		{
			var result = string.Empty;

			// Below the cap the arrow is green once CardNum reaches the next level's Card count
			// and blue before that. At the cap, for example Level 5 with LevelLimit 5, no arrow
			// sprite is returned.
			if (Protype.Level < Protype.LevelLimit)
			{
				if (CardNum >= GetNextLevelUpgradeProtype().Card)
				{
					result = UPGRADE_ARROW_GREEN;
				}
				else
				{
					result = UPGRADE_ARROW_BLUE;
				}
			}
			else
			{
				result = string.Empty;
			}
			
			return result;
		}

		public string GetCardProgressForegroundSpriteName()
		{
			// Starts as blue, so a missing next-level row below the cap stays blue. At the cap the
			// bar turns orange.
			var result = UPGRADE_SLIDER_BACKGROUND_BLUE;
			
			if (Protype.Level < Protype.LevelLimit)
			{
				if (GetNextLevelUpgradeProtype() != null)
				{
					if (CardNum >= GetNextLevelUpgradeProtype().Card)
					{
						result = UPGRADE_SLIDER_BACKGROUND_GREEN;
					}
					else
					{
						result = UPGRADE_SLIDER_BACKGROUND_BLUE;
					}
				}
			}
			else
			{
				result = UPGRADE_SLIDER_BACKGROUND_ORANGE;
			}
			
			return result;
		}


		public void PlayDoTweenAnimationUpgradeArrow(UnityEngine.GameObject arrowObj)
		{

			var arrowAnmator = arrowObj.GetComponent<DOTweenAnimation>();
			if (!IsTopLevel())
			{
				var nextUpgradeProtype = GetNextLevelUpgradeProtype();
				if (nextUpgradeProtype != null && arrowAnmator != null)
				{
					// The arrow plays only when both the cards and the currency cost are enough.
					// Otherwise it is paused and rewound to its start so it shows at rest.
					if (CardNum >= nextUpgradeProtype.Card && CostStruct.IsEnoughCost(nextUpgradeProtype.Cost) == EnumFaildType.None)
					{
						arrowAnmator.DOPlay();
					}
					else
					{
						arrowAnmator.DOPause();
						arrowAnmator.DORewind();
					}
				}
			}
			else if (arrowAnmator != null)
			{
				arrowAnmator.DOPause();
				arrowAnmator.DORewind();
			}
		}

		public void StopDoTweenAnimationUpgradeArrow(UnityEngine.GameObject arrowObj)
		{
			// Does nothing when the object has no DOTweenAnimation component.
			var arrowAnmator = arrowObj.GetComponent<DOTweenAnimation>();
			if (arrowAnmator != null)
			{
				arrowAnmator.DOPause();
				arrowAnmator.DORewind();
			}
		}



        /// <summary>
        /// Reloads the ship from a server table and then notifies the local player's donation-ship
        /// listener, if one is set.
        /// </summary>
        public void UpdateShipModelData(Hashtable loadHashtabel)
        {
            this.LoadInfo(loadHashtabel);

            if (ShareData.Instance.LocalPlayer.OnDoantionShipDataUpdate != null)
            {
                ShareData.Instance.LocalPlayer.OnDoantionShipDataUpdate();
            }
        }
	}
}
