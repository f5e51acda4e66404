/*
 * Renders one guild chat entry in which a member asks for ship cards, and lets the local player
 * donate toward it. SetData stores the GuildChatDonation, draws it through Refresh, starts a
 * TimeMgr timer for RefreshLeftDonationTime and subscribes Refresh to the local player's
 * OnDoantionShipDataUpdate event, and OnDisable undoes the timer and the subscription. Refresh,
 * OnDonationButtonClick and OnShipClick test the same six blocking conditions, which keeps the
 * grey or green look, the ship-click gate and the donate request in step. A donation sends a guild
 * message with the active_donation subcommand and disables the button's collider.
 * ResponseDonationShipToPlayer re-enables the collider, then applies the returned remaining daily
 * exp and ship data.
 */
using UnityEngine;
using System.Collections;
using MELVITIA.Neton;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.UICommon;

namespace Telnenex.SailCraft.Game.GuildChat
{
    /// <summary>
    /// List item prefab for one donation request. Every drawing and click path reads
    /// mGuildChatDonation, so SetData must have run with a GuildChatDonation before any of them.
    /// </summary>
    public class UIGuildDonationShipItem : UIGuildChatPrefabBaseCtrl
    {
        public UILabel labelPlayerName;
        public UILabel labelShipName;
        public UILabel labelMyHave;
        public UILabel labelMyShipCount;
        public UILabel labelDonationShipCount;
        public UILabel labelMyDonationShipCount;
        public UISlider sliderValue;
        public UIButton buttonDonation;
        public UISprite spriteShipBg;
        public UISprite spriteShipIcon;

        /// <summary>
        /// Request shown by this row. It is null until SetData receives a GuildChatDonation and is
        /// replaced whenever a recycled item gets a new entry.
        /// </summary>
        private GuildChatDonation mGuildChatDonation;
        /// <summary>
        /// Read through on each access rather than cached, so it follows whatever ShareData
        /// currently holds as the local player.
        /// </summary>
        private PlayerModel LocalPlayer{ get { return ShareData.Instance.LocalPlayer; } }

        /// <summary>
        /// Copies the request's timestamp into the base class field; Refresh calls this first, so
        /// the timestamp is updated on every redraw.
        /// </summary>
        public override void GetTimestamp()
        {
            this.timestamp = mGuildChatDonation.timestamp;
        }
        public override void SetData(InfiniteListDataBase guildChatBase)
        {
            // Entries of any other type are ignored: nothing is stored, drawn or registered, so
            // the item keeps showing its previous request.
            var guildChatDonation = guildChatBase as GuildChatDonation;
            if (guildChatDonation == null)
            {
                return;
            }

            mGuildChatDonation = guildChatDonation;

            Refresh();
            // The timer is added on each SetData call. RefreshLeftDonationTime removes it itself
            // once both donation limits clear, and OnDisable removes it otherwise.
            TimeMgr.Instance.AddTimer(RefreshLeftDonationTime);
            SetDataType((int)GuildChatType.Donation);
            RegisterDonationShipDataUpdate();
        }

        /// <summary>
        /// Unity calls this when the item is deactivated. The TimeMgr null check covers teardown
        /// after the manager has already gone.
        /// </summary>
        private void OnDisable()
        {
            if (TimeMgr.Instance != null)
            {
                TimeMgr.Instance.RemoveTimer(RefreshLeftDonationTime);
            }
            UnRegisterDonationShipDataUpdate();
        }

        void RegisterDonationShipDataUpdate ()
        {
            // Removing before adding keeps at most one Refresh handler from this path, even when
            // SetData runs several times for a recycled item.
            LocalPlayer.OnDoantionShipDataUpdate -= Refresh;
            LocalPlayer.OnDoantionShipDataUpdate += Refresh;
        }

        void UnRegisterDonationShipDataUpdate()
        {
            LocalPlayer.OnDoantionShipDataUpdate -= Refresh;
        }

        /// <summary>
        /// Redraws the whole row from mGuildChatDonation and the local player's guild state. It
        /// runs from SetData, from the donation-data event and from RefreshLeftDonationTime once
        /// the limits end.
        /// </summary>
        void Refresh()
        {
            GetTimestamp();
            labelPlayerName.text = mGuildChatDonation.userName;

            labelShipName.color = ShipUtils.GetBattleShipTitleTextNormalColor(mGuildChatDonation.donationShipProtype.Quality);
            labelShipName.text = ShipUtils.GetShipName(mGuildChatDonation.donationShipProtype);

            // There are six blocking conditions: the player lacks this ship, the request is their
            // own, the request is flagged donationLimit, the guild's daily exp is used up,
            // CanDonationShipCardNum is zero, or a donation cooldown is running. Any one of them
            // greys the button and the ship art.
            if (mGuildChatDonation.IHaveThisDonationShip == false || mGuildChatDonation.uin == LocalPlayer.Uin 
                || mGuildChatDonation.donationLimit || LocalPlayer.MyGuild.donationRemainExpPerDay <= 0 || mGuildChatDonation.CanDonationShipCardNum() == 0
                || LocalPlayer.MyGuild.DonationRestTime > 0)
            {
                labelMyDonationShipCount.gameObject.SetActive(true);

                buttonDonation.normalSprite = "btn_grey";
                spriteShipIcon.grey = true;
                spriteShipBg.grey = true;

                labelMyHave.text = MyLocalization.GetString("text_my_have");
                labelMyHave.color = new Color(180f/255f,218f/255f,245f/255f);
                labelMyShipCount.color = Color.white;

                // In the blocked view the count label is first filled with card progress; the two
                // limit branches further down may then overwrite it with a red countdown.
                if (mGuildChatDonation.IHaveThisDonationShip == false)
                {
                    // Without a copy of the ship, the count is a quality-coloured 0 and the
                    // player's own x-count is hidden.
                    labelMyShipCount.text = string.Format ("{0}0[-]", ShipUtils.GetBattleShipTitleColor(mGuildChatDonation.donationShipProtype.Quality));
                    labelMyDonationShipCount.gameObject.SetActive(false);
                }
                else if (LocalPlayer.Uin == mGuildChatDonation.uin)
                {
                    // Owned counts read CardNum over a cap. At top level the cap comes from the
                    // config dictionary keyed by ship quality; otherwise it is the next upgrade's
                    // Card cost. For example, 7 cards with a next upgrade needing 20 shows 7/20,
                    // with the /20 wrapped in an NGUI white colour tag.
                    if (mGuildChatDonation.donationBattleShip.IsTopLevel ())
                    {
                        int maxCardCountLimite = SailCraftGlobalConfig.Instance.battleShipMaxLevelCanHoldCardCountLimitDict[mGuildChatDonation.donationShipProtype.Quality];
                        labelMyShipCount.text = string.Format ("{0}{1}[FFFFFF]/{2}[-][-]", ShipUtils.GetBattleShipTitleColor(mGuildChatDonation.donationShipProtype.Quality), mGuildChatDonation.donationBattleShip.CardNum, maxCardCountLimite);
                    }
                    else
                    {
                        BattleShipUpgradeProtype upgradeProtype = mGuildChatDonation.donationBattleShip.GetNextLevelUpgradeProtype();
                        string nextUpgradeProtypeCard = upgradeProtype.Card.ToString();
                        labelMyShipCount.text = string.Format ("{0}{1}[FFFFFF]/{2}[-][-]", ShipUtils.GetBattleShipTitleColor(mGuildChatDonation.donationShipProtype.Quality), mGuildChatDonation.donationBattleShip.CardNum, nextUpgradeProtypeCard);
                    }
                    // The requester's own row hides the x-count label, while other blocked rows
                    // keep it visible.
                    labelMyDonationShipCount.gameObject.SetActive(false);
                }
                else 
                {
                    // Covers the rows blocked only by donationLimit, zero donatable cards or the
                    // guild limits; the same CardNum over cap format is used.
                    if (mGuildChatDonation.donationBattleShip.IsTopLevel ())
                    {
                        int maxCardCountLimite = SailCraftGlobalConfig.Instance.battleShipMaxLevelCanHoldCardCountLimitDict[mGuildChatDonation.donationShipProtype.Quality];
                        labelMyShipCount.text = string.Format ("{0}{1}[FFFFFF]/{2}[-][-]", ShipUtils.GetBattleShipTitleColor(mGuildChatDonation.donationShipProtype.Quality), mGuildChatDonation.donationBattleShip.CardNum, maxCardCountLimite);
                    }
                    else
                    {
                        BattleShipUpgradeProtype upgradeProtype = mGuildChatDonation.donationBattleShip.GetNextLevelUpgradeProtype();
                        string nextUpgradeProtypeCard = upgradeProtype.Card.ToString();
                        labelMyShipCount.text = string.Format ("{0}{1}[FFFFFF]/{2}[-][-]", ShipUtils.GetBattleShipTitleColor(mGuildChatDonation.donationShipProtype.Quality), mGuildChatDonation.donationBattleShip.CardNum, nextUpgradeProtypeCard);
                    }
                }

                // The cooldown takes priority over the daily exp cap. A running DonationRestTime
                // is shown in red, and the exhausted cap shows EveryDayRestDonationTime only when
                // no cooldown remains.
                if (LocalPlayer.MyGuild.DonationRestTime > 0)
                {
                    labelMyHave.color = ColorUtils.red;
                    labelMyShipCount.color = ColorUtils.red;
                    labelMyHave.text = MyLocalization.GetString("text_donation_limit");
                    labelMyShipCount.text = TimeUtils.GetTimeString((int)LocalPlayer.MyGuild.DonationRestTime);
                }
                else if (LocalPlayer.MyGuild.donationRemainExpPerDay <= 0)
                {
                    labelMyHave.color = ColorUtils.red;
                    labelMyShipCount.color = ColorUtils.red;
                    labelMyHave.text = MyLocalization.GetString("text_donation_limit");
                    labelMyShipCount.text = TimeUtils.GetTimeString((int)LocalPlayer.MyGuild.EveryDayRestDonationTime);
                }
            }
            else
            {
                // Donation is open: the button is green, the ship art is full colour and the
                // owned-card progress uses the same CardNum over cap format.
                labelMyDonationShipCount.gameObject.SetActive(true);

                buttonDonation.normalSprite = "btn_green";
                spriteShipIcon.grey = false;
                spriteShipBg.grey = false;

                labelMyHave.color = new Color(180f/255f,218f/255f,245f/255f);
                labelMyShipCount.color = Color.white;

                labelMyHave.text = MyLocalization.GetString("text_my_have");
                if (mGuildChatDonation.donationBattleShip.IsTopLevel ())
                {
                    int maxCardCountLimite = SailCraftGlobalConfig.Instance.battleShipMaxLevelCanHoldCardCountLimitDict[mGuildChatDonation.donationShipProtype.Quality];
                    labelMyShipCount.text = string.Format ("{0}{1}[FFFFFF]/{2}[-][-]", ShipUtils.GetBattleShipTitleColor(mGuildChatDonation.donationShipProtype.Quality), mGuildChatDonation.donationBattleShip.CardNum, maxCardCountLimite);
                }
                else
                {
                    BattleShipUpgradeProtype upgradeProtype = mGuildChatDonation.donationBattleShip.GetNextLevelUpgradeProtype();
                    string nextUpgradeProtypeCard = upgradeProtype.Card.ToString();
                    labelMyShipCount.text = string.Format ("{0}{1}[FFFFFF]/{2}[-][-]", ShipUtils.GetBattleShipTitleColor(mGuildChatDonation.donationShipProtype.Quality), mGuildChatDonation.donationBattleShip.CardNum, nextUpgradeProtypeCard);
                }
            }

            // Shared by both branches, so the x-count text is set even when the label was hidden
            // above.
            labelMyDonationShipCount.text = string.Format ("x{0}", mGuildChatDonation.myDonationShipCount);

            // The ship icon atlas is loaded from the asset bundle on every Refresh, and the sprite
            // is chosen by the prototype's Appearance name.
            var shipIconAtlas = AssetBundleUtils.Load<GameObject> ("shipicons.assetbundle", "ShipIconAtlas").GetComponent<UIAtlas>();
            spriteShipIcon.atlas = shipIconAtlas;
            spriteShipIcon.spriteName = mGuildChatDonation.donationShipProtype.Appearance;
            labelDonationShipCount.text = string.Format ("{0}/{1}", mGuildChatDonation.donationShipTotalCount, mGuildChatDonation.requestDonationShipCount);
            // The slider fills as the donated total over the requested count; 3 of 10 gives 0.3.
            // The float casts stop integer division from truncating the value to 0.
            sliderValue.value = (float)mGuildChatDonation.donationShipTotalCount / (float)mGuildChatDonation.requestDonationShipCount;
        }


        /// <summary>
        /// Timer tick that keeps the red countdown current while a cooldown or the exp cap holds.
        /// </summary>
        private void RefreshLeftDonationTime()
        {
            // Once no cooldown remains and daily exp is left, the tick removes the timer and calls
            // Refresh, which redraws from the other conditions. If no limit held when SetData ran,
            // this happens on the first tick.
            if (LocalPlayer.MyGuild.DonationRestTime <= 0 && LocalPlayer.MyGuild.donationRemainExpPerDay > 0)
            {
                TimeMgr.Instance.RemoveTimer(RefreshLeftDonationTime);
                Refresh();
                return;
            }

            // While a limit holds, only the two limit labels are rewritten; the button and sprites
            // keep the state Refresh gave them.
            labelMyHave.color = ColorUtils.red;
            labelMyShipCount.color = ColorUtils.red;
            labelMyHave.text = MyLocalization.GetString("text_donation_limit");

            if (LocalPlayer.MyGuild.DonationRestTime > 0)
            {
                labelMyShipCount.text = TimeUtils.GetTimeString((int)LocalPlayer.MyGuild.DonationRestTime);
            }
            else if (LocalPlayer.MyGuild.donationRemainExpPerDay <= 0)
            {
                labelMyShipCount.text = TimeUtils.GetTimeString((int)LocalPlayer.MyGuild.EveryDayRestDonationTime);
            }
        }

        /// <summary>
        /// Runs the same six checks as Refresh. When any of them holds, it shows one hint for the
        /// first cause in this order: cooldown, exp cap, donationLimit, ship not owned, no
        /// donatable cards, own request.
        /// </summary>
        public void OnDonationButtonClick()
        {
            if (mGuildChatDonation.uin == LocalPlayer.Uin || mGuildChatDonation.IHaveThisDonationShip == false 
                || mGuildChatDonation.donationLimit || LocalPlayer.MyGuild.donationRemainExpPerDay <= 0 || mGuildChatDonation.CanDonationShipCardNum() == 0
                || LocalPlayer.MyGuild.DonationRestTime > 0)
            {

                if (LocalPlayer.MyGuild.DonationRestTime > 0)
                {
                    UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_donation_time_limit"), Vector3.zero);
                }
                else if (LocalPlayer.MyGuild.donationRemainExpPerDay <= 0)
                {
                    UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_donation_exp_reach_limit"), Vector3.zero);
                }
                else if (mGuildChatDonation.donationLimit)
                {
                    // The hint is filled with the largest number of ships of this quality the
                    // player may donate, taken from MyLeagueAndChestModelMgr.
                    LoggerSingleton<AppLogger>.Info(string.Format("你只能捐赠{0}战舰", LocalPlayer.MyLeagueAndChestModelMgr.GetMaxDonationShipCount(mGuildChatDonation.donationShipProtype.Quality)));
                    UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(string.Format(MyLocalization.GetString("text_donation_ship_max_limit"), LocalPlayer.MyLeagueAndChestModelMgr.GetMaxDonationShipCount(mGuildChatDonation.donationShipProtype.Quality)), Vector3.zero);
                }
                else if (mGuildChatDonation.IHaveThisDonationShip == false)
                {
                    UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_no_donaiton_ship"), Vector3.zero);
                }
                else if (mGuildChatDonation.CanDonationShipCardNum () == 0)
                {
                    UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_no_donaiton_ship"), Vector3.zero);
                }
                else if (mGuildChatDonation.uin == LocalPlayer.Uin)
                {
                    UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_self_do_not_donation_self"), Vector3.zero);
                }

                return;
            }

            // Even with exp left, a donation is refused locally with the exp-limit hint when its
            // exp reward for this quality exceeds the remaining daily exp; 20 exp left against a
            // 50 exp reward stops here.
            if(LocalPlayer.MyGuild.donationRemainExpPerDay < LocalPlayer.MyLeagueAndChestModelMgr.GetDonationShipExp (mGuildChatDonation.donationShipProtype.Quality))
            {
                LoggerSingleton<AppLogger>.Info("捐赠船的获得的经验超过了每日上限");
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_donation_exp_reach_limit"), Vector3.zero);
                return;
            }
            
            // Turning the collider off stops further taps from sending duplicate requests while
            // this one is in flight; ResponseDonationShipToPlayer turns it back on.
            buttonDonation.GetComponent<BoxCollider>().enabled = false;

            // The payload is the common parameters plus the op code, the active_donation
            // subcommand, the requester's uin as opuin and the local guild id.
            Hashtable data = NetonUtils.CreatePayloadWithCommonParams();
            data.Add("op", 25);
            data.Add("subcmd", "active_donation");
            data.Add("opuin", mGuildChatDonation.uin);
            data.Add("guild_id", LocalPlayer.MyGuild.guildId);

            NetonMsgGuild msgGuild = new NetonMsgGuild(data);
            NetonUtils.SendNetonMsg(msgGuild, ResponseDonationShipToPlayer);
        }

        /// <summary>
        /// Network callback for the donation request. The button is re-enabled before the result is
        /// checked, so it comes back on failure as well as success; the null check covers widgets
        /// destroyed before the reply arrives.
        /// </summary>
        public void ResponseDonationShipToPlayer(NetonTalk talk)
        {
            int respRes = UIUtils.CheckResponseSucc(talk);

            if (buttonDonation != null)
            {
                buttonDonation.GetComponent<BoxCollider>().enabled = true;
            }

            // Known failure codes each map to a localized hint, and two codes share one. Any other
            // failure is only logged and shows the player nothing.
            if (respRes != 0)
            {
                if (respRes == -635)
                {
                    LoggerSingleton<AppLogger>.Info("捐赠信息不存在了！！");
                    UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_donation_not_exist"), Vector3.zero);
                }
                else if (respRes == -640)
                {
                    UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_donation_reach_card_limit"), Vector3.zero);
                    LoggerSingleton<AppLogger>.Info("被捐赠者的卡牌超过了上线！");
                }
                else if (respRes == -631 || respRes == -632)
                {
                    LoggerSingleton<AppLogger>.Info ("捐赠失败！！");
                    UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_donation_card_failed"), Vector3.zero);
                }
                else if (respRes == -634)
                {
                    LoggerSingleton<AppLogger>.Info("捐赠者和被捐赠者不在一个工会");
                    UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_donation_redodation_not_guild"), Vector3.zero);
                }
                else
                {
                    LoggerSingleton<AppLogger>.Info("捐赠失败！！");
                }

                return;
            }

            
            // On success, the reply's data table holds the updated request under req_donation, and
            // its ship_code names the ship in the local fleet to update.
            NetonMsg msg = talk.GetResponseMsg();
            var payload = msg.GetPayloadHashtable();
            var data = Utils.Utils.LoadHashtable(payload, "data");
            var donationShip = Utils.Utils.LoadHashtable(data, "req_donation");
            string resultShipCode = Utils.Utils.LoadString(donationShip, "ship_code");


            GuildChatBase guildChatBase = GuildChatBase.Parse(donationShip);


            // When donation_limit_info is present, it replaces the guild's remaining daily exp,
            // and the info popup is redrawn if it is open.
            if (data != null && data.ContainsKey ("donation_limit_info"))
            {
                Hashtable hashDonationLimitInfo = Utils.Utils.LoadHashtable(data, ("donation_limit_info"));

                LocalPlayer.MyGuild.donationRemainExpPerDay = Utils.Utils.LoadInt (hashDonationLimitInfo, "remain_exp_per_day");

                if (UIPopDonationShipItemInfo.IsActive())
                {
                    UIPopDonationShipItemInfo.Instance.Refresh();
                }
            }


            // ship_battle carries the donated ship's new data, which is applied to the fleet model
            // looked up by ship_code.
            if (data.ContainsKey("ship_battle"))
            {
                var shipBattle = Utils.Utils.LoadHashtable(data, "ship_battle");
                ShipModels.BattleShipModel battleShipModel = LocalPlayer.FleetModel.GetBattleShipModel (resultShipCode);

                battleShipModel.UpdateShipModelData (shipBattle);
            }


            // Success hint in green, filled with the exp and gold rewards for this ship quality
            // from the same lookups as the pre-check.
            UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(string.Format (MyLocalization.GetString("text_donation_gold_exp"), LocalPlayer.MyLeagueAndChestModelMgr.GetDonationShipExp (mGuildChatDonation.donationShipProtype.Quality),LocalPlayer.MyLeagueAndChestModelMgr.GetDonationShipGold (mGuildChatDonation.donationShipProtype.Quality)), Vector3.zero,ColorUtils.green);
        }

        /// <summary>
        /// Opens the ship detail dialog only when donation is possible, so a greyed ship ignores
        /// taps. Popups that could overlap the dialog are closed first.
        /// </summary>
        public void OnShipClick()
        {
            if (mGuildChatDonation.uin == LocalPlayer.Uin || mGuildChatDonation.IHaveThisDonationShip == false
                || mGuildChatDonation.donationLimit || LocalPlayer.MyGuild.donationRemainExpPerDay <= 0 || mGuildChatDonation.CanDonationShipCardNum() == 0
                || LocalPlayer.MyGuild.DonationRestTime > 0)
            {
                return;
            }

            UIPopDonationShipItemInfo.Instance.Close();
            UIPopMenu_Personal.Close();
            UI.Dialog.UIDialogManager.Instance.OpenDialog("UIBattleShipInfo", true, null,
                                                       mGuildChatDonation.donationBattleShip,
                                                       null,
                                                       false);
        }

        /// <summary>
        /// Toggles the info popup. If it is already open for a request with the same uin it is
        /// hidden; otherwise it is filled with this request and placed at this row's Sprite_Info
        /// child.
        /// </summary>
        public void OnDonationInfoClick()
        {
            //点击更多按钮把菜单叉掉
            UIPopMenu_Personal.Close();

            if(UIPopDonationShipItemInfo.IsActive())
            {
                if (UIPopDonationShipItemInfo.Instance.guildChatDonation.uin == mGuildChatDonation.uin)
                {
                    UIPopDonationShipItemInfo.Instance.gameObject.SetActive (false);
                }
                else
                {
                    UIPopDonationShipItemInfo.Instance.SetData(mGuildChatDonation, transform.Find("Sprite_Info").position);
                }
            }
            else
            {
                UIPopDonationShipItemInfo.Instance.SetData(mGuildChatDonation, transform.Find("Sprite_Info").position);
            }
        }
    }

}
