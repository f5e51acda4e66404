/*
 * Fills one mailbox row from a BattleLogInfo, either as an attack report (both players, both
 * guilds, medals, trophies, rewards and both fleets) or as a defense report (rival side and
 * rewards only). Each setter first calls GetItem to resolve the mailbox dialog and the three row
 * prefabs, then writes labels and sprites, copies the info's reward and ship lists into fields,
 * and last calls the SetIns methods. Those methods resize a container's children to the list
 * length and push each entry into the child at the same index. The stored BattleLogInfo is later
 * handed to the playback menu, and the two scroll buttons step a scroll bar by an amount derived
 * from the rival fleet size.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Mailbox;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Localization;
namespace Telnenex.SailCraft.Game.UI
{
    public class UIMailbox_Item : MonoBehaviour
    {
        public UILabel rivalPlayerName;
        public UILabel MyName;
        public UILabel rivalGuildName;
        public UILabel myGuildName;
        public UILabel labelTime;
        public UILabel rivalMedalNum;
        public UILabel myMedalNum;
        public UILabel resultLabel;
        public UISprite spriteMyTrophy;
        public UISprite spriteRivalTrophy;
        public UISprite spriteResultTrophy;
        public UILabel rewardMedalNum;
        public GameObject shareBtn;
        public GameObject lookBtn;
        public GameObject gameobjectReward;
        public UIGrid rivalBattleShipGrid;
        public UIGrid selfBattleShipGrid;
        public UISprite noticeNew;
        public UISprite rivalGuildIconBackground;
        public UISprite rivalGuildIconShade;
        public UISprite rivalGuildIconPattern;
        public UISprite selfGuildIconBackground;
        public UISprite selfGuildIconShade;
        public UISprite selfGuildIconPattern;
        public UILabel notWatchPlayBack;
        public GameObject playBackButtonObj;

        /// <summary>
        /// Kept from the last setter call so that OnButtonPlayBackClick can hand this row's battle
        /// to the playback menu.
        /// </summary>
        private BattleLogInfo mBattleInfo;
        private UIMailbox mailbox;

        private GameObject rewardItem;
        private GameObject shipItem;
        private GameObject battleRewardItem;

        /// <summary>
        /// These three lists are replaced by the info's own lists on each setter call, and the
        /// SetIns methods read them, so they must be assigned before those methods run.
        /// </summary>
        public List<RewardItemInfo> rewardItemList = new List<RewardItemInfo>();
        private List<BattleShipModel> rivalShipItemList = new List<BattleShipModel>();
        private List<BattleShipModel> selfShipItemList = new List<BattleShipModel>();
        /// <summary>
        /// Read once when the component is created, so this row compares results against that
        /// PlayerModel even if ShareData later holds another.
        /// </summary>
        private PlayerModel localPlayer = ShareData.Instance.LocalPlayer;
        /// <summary>
        /// Shown as the guild icon background for a side whose guild name is empty.
        /// </summary>
        private string guildBackgroundSpriteName = "background_none_guild";

        /// <summary>
        /// Picked when a medal count is at or above SailCraftGlobalConfig's settlementLeagueMedal;
        /// the plain trophy sprite is used below it.
        /// </summary>
        private const string leagueTrophy = "img_league_medal";
        private const string trophy = "img_medal";
        private void Awake()
        {
        }

        /// <summary>
        /// Lays out both fleet grids again each time the row becomes active.
        /// </summary>
        private void OnEnable()
        {
            rivalBattleShipGrid.Reposition();
            selfBattleShipGrid.Reposition();
        }

        /// <summary>
        /// Resolves the mailbox dialog and loads the three row prefabs from Resources; the whole
        /// set is reloaded if any one of them is missing, so repeated calls only cost the null
        /// checks.
        /// </summary>
        private void GetItem()
        {
            if (mailbox == null || rewardItem == null || shipItem == null || battleRewardItem == null)
            {
                mailbox = UIDialogManager.Instance.GetDialog("UIMailbox").GetComponent<UIMailbox>();
                rewardItem = Resources.Load<GameObject>(@"UIPrefabs/other/UIMailbox_RewardItem");
                shipItem = Resources.Load<GameObject>(@"UIPrefabs/other/UIMailbox_ShipItem");
                battleRewardItem = Resources.Load<GameObject>(@"UIPrefabs/other/UIMailbox_BattleRewardItem");
            }
        }

        /// <summary>
        /// 攻击战报
        /// </summary>
        public void SetAttackBattleLogData(BattleLogInfo info, bool isShowNoticeNew = false)
        {
            // GetItem has to run first because the SetIns calls at the end instantiate the prefabs
            // it loads.
            GetItem();
            SetCanPlayBackItemState(info);

            mBattleInfo = info;
            noticeNew.gameObject.SetActive(isShowNoticeNew);

            rivalPlayerName.text = info.rivalName; 
            MyName.text = info.selfName;

            rivalGuildName.gameObject.SetActive(true);
            rivalGuildIconBackground.gameObject.SetActive(true);
            // With no rival guild the name shows the localized no-guild text and the icon drops to
            // the plain background with shade and pattern hidden; otherwise all three icon layers
            // come from rivalGuildsymbol.
            if (string.IsNullOrEmpty(info.rivalGuild_name))
            {
                rivalGuildName.text = MyLocalization.GetString("text_no_guild"); 
                rivalGuildIconBackground.spriteName = guildBackgroundSpriteName;
                rivalGuildIconShade.gameObject.SetActive(false);
                rivalGuildIconPattern.gameObject.SetActive(false);
            }
            else
            {
                rivalGuildIconShade.gameObject.SetActive(true);
                rivalGuildIconPattern.gameObject.SetActive(true);
                rivalGuildIconBackground.spriteName = info.rivalGuildsymbol.background;
                rivalGuildIconShade.spriteName = info.rivalGuildsymbol.shade;
                rivalGuildIconPattern.spriteName = info.rivalGuildsymbol.pattern;
                rivalGuildName.text = info.rivalGuild_name;
            }

            if (string.IsNullOrEmpty(info.selfGuild_Name))
            {
                myGuildName.text = MyLocalization.GetString("text_no_guild");
                selfGuildIconBackground.spriteName = guildBackgroundSpriteName;
                selfGuildIconShade.gameObject.SetActive(false);
                selfGuildIconPattern.gameObject.SetActive(false);
            }
            else
            {
                myGuildName.text = info.selfGuild_Name;
                selfGuildIconShade.gameObject.SetActive(true);
                selfGuildIconPattern.gameObject.SetActive(true);
                selfGuildIconBackground.spriteName = info.selfGuildsymbol.background;
                selfGuildIconShade.spriteName = info.selfGuildsymbol.shade;
                selfGuildIconPattern.spriteName = info.selfGuildsymbol.pattern;
            }

            rivalMedalNum.text = info.rivalMeadls.ToString();
            myMedalNum.text = info.selfMedals.ToString();
            // The own medal count drives both the own trophy and the result trophy: with a
            // threshold of 1000, 1000 medals pick the league sprite and 999 pick the plain one.
            if (info.selfMedals >= SailCraftGlobalConfig.Instance.settlementLeagueMedal)
            {
                spriteMyTrophy.spriteName = leagueTrophy;
                spriteResultTrophy.spriteName = leagueTrophy;
            }
            else
            {
                spriteMyTrophy.spriteName = trophy;
                spriteResultTrophy.spriteName = trophy;
            }

            // The rival trophy is chosen the same way but only from the rival's medal count.
            if (info.rivalMeadls >= SailCraftGlobalConfig.Instance.settlementLeagueMedal)
            {
                spriteRivalTrophy.spriteName = leagueTrophy;
            }
            else
            {
                spriteRivalTrophy.spriteName = trophy;
            }

            if (mailbox != null)
            {
                // The age is the current timestamp minus the log's stamp, cast to int, so a log
                // stamped 90 before now passes 90 to GetTimeBeforeString; it is only written when
                // GetItem found the mailbox dialog.
                int timeDifference = (int)(TimeUtils.GetTimeStamp() - info.timeStamp);
                labelTime.text = TimeUtils.GetTimeBeforeString(timeDifference);
            }
            // Plain reference assignments, so the fields share the info's lists; the SetIns calls
            // at the end of this method read them.
            rewardItemList = info.rewardList;
            rivalShipItemList = info.rivalShipsModel;
            selfShipItemList = info.selfShipsModel;
            // result is 0 for a tie and is compared with the local player's Uin for a win; only a
            // win gets a "+" before the medal count and green, and any other value is shown as a
            // loss in red.
            if (info.result == 0)
            {
                if (rewardMedalNum != null)
                {
                    rewardMedalNum.text = info.medal.ToString();
                }
                resultLabel.text = MyLocalization.GetString("text_mail_battlelog_tie");
                resultLabel.color = Color.white;
                rewardMedalNum.color = Color.white;
            }
            else if (info.result == localPlayer.Uin)
            {
                if (rewardMedalNum != null)
                {
                    rewardMedalNum.text = "+" + info.medal.ToString();
                }
                resultLabel.text = MyLocalization.GetString("text_mailbox_loginfo_youwon");
                resultLabel.color = ColorUtils.green;
                rewardMedalNum.color = ColorUtils.green;
            }
            else
            {
                if (rewardMedalNum != null)
                {
                    rewardMedalNum.text = info.medal.ToString();
                }
                resultLabel.text = MyLocalization.GetString("text_mailbox_loginfo_youlost");
                resultLabel.color = ColorUtils.red;
                rewardMedalNum.color = ColorUtils.red;
            }
            //暂时屏蔽
            shareBtn.SetActive(false);
            lookBtn.SetActive(false);

            // true makes any newly added reward children use the battle reward prefab.
            SetInsReward(true);
            SetInsRivalShip();
            SetInsSelfShips();
        }


        /// <summary>
        /// Shows exactly one of the playback button and the not-watchable label, chosen by
        /// canPlayBack.
        /// </summary>
        private void SetCanPlayBackItemState(BattleLogInfo battleLogInfo)
        {
            if (battleLogInfo.canPlayBack)
            {
                playBackButtonObj.SetActive(true);
                notWatchPlayBack.gameObject.SetActive(false);
            }
            else
            {
                playBackButtonObj.SetActive(false);
                notWatchPlayBack.gameObject.SetActive(true);
            }
        }
        /// <summary>
        /// 防守战报
        /// </summary>
        public void SetdefenseData(BattleLogInfo info, bool isShowNoticeNew = false)
        {
            // Only the rival side is filled here: own name, guild, medals, trophies and own fleet
            // keep whatever an earlier call left, and the playback controls are not updated.
            GetItem();
            mBattleInfo = info;
            rivalPlayerName.text = info.rivalName;
            noticeNew.gameObject.SetActive(isShowNoticeNew);
            rivalMedalNum.text = info.rivalMeadls.ToString();
            // Unlike the attack report, a missing rival guild hides the guild name and icon
            // background instead of showing the no-guild text; shade and pattern keep their
            // previous visibility.
            if (string.IsNullOrEmpty(info.rivalGuild_name))
            {
                rivalGuildName.gameObject.SetActive(false);
                rivalGuildIconBackground.gameObject.SetActive(false);
            }
            else
            {
                rivalGuildName.gameObject.SetActive(true);
                rivalGuildIconBackground.gameObject.SetActive(true);
                rivalGuildIconShade.gameObject.SetActive(true);
                rivalGuildIconPattern.gameObject.SetActive(true);
                rivalGuildName.text = info.rivalGuild_name;
                rivalGuildIconBackground.spriteName = info.rivalGuildsymbol.background;
                rivalGuildIconShade.spriteName = info.rivalGuildsymbol.shade;
                rivalGuildIconPattern.spriteName = info.rivalGuildsymbol.pattern;
            }
            int timeDifference = (int)(TimeUtils.GetTimeStamp() - info.timeStamp);
            labelTime.text = TimeUtils.GetTimeBeforeString(timeDifference);
            rewardItemList = info.rewardList;
            rivalShipItemList = info.rivalShipsModel;
            // In a defense report result 0 means the defense failed and any other value means it
            // held, shown in pure red or pure green.
            if (info.result == 0)
            {
                resultLabel.text = MyLocalization.GetString("text_mailbox_defenseLog_fail");
                resultLabel.color = new Color(1.0f, 0.0f, 0.0f);
            }
            else
            {
                resultLabel.text = MyLocalization.GetString("text_mailbox_defenseLog_succeed");
                resultLabel.color = new Color(0.0f, 1.0f, 0.0f);
            }
            //暂时屏蔽
            shareBtn.SetActive(false);
            lookBtn.SetActive(false);

            // false makes any newly added reward children use the plain reward prefab.
            SetInsReward(false);
            SetInsRivalShip();
        }
        /// <summary>
        /// 实例化奖励
        /// </summary>
        private void SetInsReward(bool Isbattlelog = false)
        {
            // Reuses existing children: surplus ones are destroyed from the front and missing ones
            // are added from the chosen prefab, so 5 children and 3 rewards destroy two, while 1
            // child and 3 rewards add two. Both loops rely on each destroy or add changing
            // childCount at once, and children kept from an earlier call are reused whichever
            // prefab made them.
            if (gameobjectReward.transform.childCount > rewardItemList.Count)
            {
                while (gameobjectReward.transform.childCount > rewardItemList.Count)
                {
                    NGUITools.Destroy(gameobjectReward.transform.GetChild(0).gameObject);
                }
            }
            else
            {
                if (Isbattlelog)
                {
                    while (gameobjectReward.transform.childCount < rewardItemList.Count)
                    {
                        NGUITools.AddChild(gameobjectReward, battleRewardItem);
                    }
                }
                else
                {
                    while (gameobjectReward.transform.childCount < rewardItemList.Count)
                    {
                        NGUITools.AddChild(gameobjectReward, rewardItem);
                    }
                }
            }
            // Child i receives reward i; a child without a RewardItemCtrl is skipped without
            // error.
            for (int i = 0; i < rewardItemList.Count; i++)
            {
                RewardItemInfo rewardItemInfo = rewardItemList[i];
                var rewardItemCtrl = gameobjectReward.transform.GetChild(i).GetComponent<RewardItemCtrl>();
                if (rewardItemCtrl != null)
                {
                    rewardItemCtrl.SetData(rewardItemInfo);
                }
            }
            // The container may be laid out by a UIGrid or a UITable; the grid is checked first,
            // and with neither no layout pass runs.
            if (gameobjectReward.GetComponent<UIGrid>() != null)
            {
                gameobjectReward.GetComponent<UIGrid>().Reposition();
            }
            else if (gameobjectReward.GetComponent<UITable>() != null)
            {
                gameobjectReward.GetComponent<UITable>().Reposition();
            }
        }

        /// <summary>
        /// 实例化对手的船
        /// </summary>
        private void SetInsRivalShip()
        {
            // Same trim-or-grow scheme as SetInsReward, using the ship prefab, so the grid ends
            // with exactly one child per rival ship.
            if (rivalBattleShipGrid.transform.childCount > rivalShipItemList.Count)
            {
                while (rivalBattleShipGrid.transform.childCount > rivalShipItemList.Count)
                {
                    NGUITools.Destroy(rivalBattleShipGrid.transform.GetChild(0).gameObject);
                }
            }
            else
            {
                while (rivalBattleShipGrid.transform.childCount < rivalShipItemList.Count)
                {
                    GameObject gb = NGUITools.AddChild(rivalBattleShipGrid.gameObject, shipItem);
                }
            }
            int targetCount = rivalShipItemList.Count;
            for (int i = 0; i < targetCount; i++)
            {
                // Instance is set in UIMailbox_ShipItem.Awake, so each child must carry that
                // component and must have woken before this call.
                UIMailbox_ShipItem itemForShip = rivalBattleShipGrid.transform.GetChild(i).GetComponent<UIMailbox_ShipItem>();
                itemForShip.Instance.SetData(rivalShipItemList[i]);
            }
            rivalBattleShipGrid.Reposition();
        }

        /// <summary>
        /// 实例化我方的船
        /// </summary>
        private void SetInsSelfShips()
        {
            // Mirrors SetInsRivalShip for the local fleet; only the attack report calls it.
            if (selfBattleShipGrid.transform.childCount > selfShipItemList.Count)
            {
                while (selfBattleShipGrid.transform.childCount > selfShipItemList.Count)
                {
                    NGUITools.Destroy(selfBattleShipGrid.transform.GetChild(0).gameObject);
                }
            }
            else
            {
                while (selfBattleShipGrid.transform.childCount < selfShipItemList.Count)
                {
                    GameObject gb = NGUITools.AddChild(selfBattleShipGrid.gameObject, shipItem);
                }
            }
            int targetCount = selfShipItemList.Count;
            for (int i = 0; i < targetCount; i++)
            {
                UIMailbox_ShipItem itemForShip = selfBattleShipGrid.transform.GetChild(i).GetComponent<UIMailbox_ShipItem>();
                itemForShip.Instance.SetData(selfShipItemList[i]);
            }
            selfBattleShipGrid.Reposition();
        }

        private UnityEngine.AssetBundle LoadUIBundle()
        {
            return AssetBundleMgr.Instance.GetAssetBundle("shipicons.assetbundle");
        }

        private void UnLoadUIBundle()
        {
        }

        public void Btn_share()
        {
        }

        public void Btn_look()
        {
        }

        /// <summary>
        /// Steps the scroll bar back by one page, with the page count being the rival fleet size
        /// integer-divided by 4: 9 ships give 2 pages and a step of 0.5, and fewer than 4 ships
        /// give 0 pages and no movement.
        /// </summary>
        public void Btn_leftforShip(GameObject scrollBar)
        {
            UIScrollBar tabScrollbar = scrollBar.GetComponent<UIScrollBar>();
            int targetCount = 0;
            if (rivalShipItemList != null)
            {
                targetCount = rivalShipItemList.Count;
            }
            int count = Mathf.RoundToInt(targetCount / 4 < 1 ? 0 : targetCount / 4);
            float offsetValue = 0.0f;
            if (count != 0)
            {
                offsetValue = 1f / count;
            }
            if (tabScrollbar != null)
            {
                tabScrollbar.value -= offsetValue;
                if (tabScrollbar.value >= 1)
                {
                    tabScrollbar.value = 1;
                }
            }
        }

        /// <summary>
        /// Uses the same page step as Btn_leftforShip but adds it to the scroll value instead of
        /// subtracting it.
        /// </summary>
        public void Btn_rightforShip(GameObject scrollBar)
        {
            UIScrollBar tabScrollbar = scrollBar.GetComponent<UIScrollBar>();
            int targetCount = 0;
            if (rivalShipItemList != null)
            {
                targetCount = rivalShipItemList.Count;
            }
            int count = Mathf.RoundToInt(targetCount / 4 < 1 ? 0 : targetCount / 4);
            float offsetValue = 0.0f;
            if (count != 0)
            {
                offsetValue = 1f / count;
            }
            if (tabScrollbar != null)
            {
                tabScrollbar.value += offsetValue;
                
                if (tabScrollbar.value <= 0)
                {
                    tabScrollbar.value = 0;
                }
            }
        }


        /// <summary>
        /// 查看录像事件
        /// </summary>
        public void OnButtonPlayBackClick()
        {
            // Moves the mailbox's shared playback panel to this row's world position and passes it
            // the battle stored by the last setter, which is null if no setter has run.
            UIMailbox.Instance.PlayBackContent.SetActive(true);
            UIMailbox.Instance.PlayBackContent.transform.position = transform.position;
            PlaybackMenu.Instace.SetData(mBattleInfo);
        }
    }
}
