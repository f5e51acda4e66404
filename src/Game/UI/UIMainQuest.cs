/*
 * Shows the local player's current main quest as a window: a title with the quest number out of
 * the last quest number, one row per condition, a preview of the reward, and a claim button that
 * is blue only when the reward can be claimed. Opening the window subscribes to the player's
 * quest-status event and blurs the background. Closing it unsubscribes, clears the blur and closes
 * open pop-ups. A claim sends a network message, and the response replaces the stored current
 * quest. It then updates the fleet or animates the resource gain, depending on the reward kind.
 * The ship, gold and gem paths call Refresh from their completion callbacks, while the chest path
 * preloads ship assets and pushes the chest-opening screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MELVITIA.Neton;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Game;
using Telnenex.SailCraft.Effect;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.MainQuest;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.Chest;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIMainQuest : UINode
    {
        public UILabel labelTitle;
        public UIGrid gridConditions;
        public GameObject prefabConditionItem;
        public UIMainQuestRewardChestCtrl rewardChest;
        public UIMainQuestRewardResourceCtrl rewardResource;
        public UIMainQuestRewardBattleShipCtrl rewardBattleShip;
        public UISprite spriteButtonClaimReward;
        public UIResourceProgress mineralProgress;
        public UIResourceProgress goldProgress;
        public UIResourceProgress gemProgress;

        /// <summary>
        /// Read through on every access, with no caching, so the quest object the claim response
        /// stores is what later Refresh calls display.
        /// </summary>
        private MainQuestItem CurrentQuest
        {
            get
            {
                return ShareData.Instance.LocalPlayer.MainQuestDataCrtl.CurrentQuest;
            }
        }

        public override void OnOpenNode()
        {
            base.OnOpenNode();
            RegisterPlayerMainQuestStatusChangedEvent();
            UIMgr.Instance.Blur(gameObject);
            Refresh();
        }

        private void RegisterPlayerMainQuestStatusChangedEvent()
        {
            // Removing before adding keeps exactly one subscription even if the window opens twice
            // without closing; a duplicate would run Refresh twice per status change.
            ShareData.Instance.LocalPlayer.OnMainQuestStatusChanged -= OnMainQuestStatusChanged;
            ShareData.Instance.LocalPlayer.OnMainQuestStatusChanged += OnMainQuestStatusChanged;
        }

        private void OnMainQuestStatusChanged()
        {
            Refresh();
        }

        private void UnRegisterPlayerMainQuestStatusChangedEvent()
        {
            ShareData.Instance.LocalPlayer.OnMainQuestStatusChanged -= OnMainQuestStatusChanged;
        }

        /// <summary>
        /// Unsubscribing first stops status events from refreshing a window that is closing.
        /// </summary>
        public override void OnCloseNode()
        {
            UnRegisterPlayerMainQuestStatusChangedEvent();
            UIMgr.Instance.DismissBlur();
            UIPopMessage.Close();
            UIShipSkill.CloseUI();
            base.OnCloseNode();
        }

        void Refresh()
        {
            MainQuestItemProtype mainQuestItemProtype = CurrentQuest.Protype;
            // If the localized name is X, the quest Number is 3 and the last quest's Number is 10,
            // the title reads "X 3/10".
            labelTitle.text = string.Format("{0} {1}", MyLocalization.GetString(mainQuestItemProtype.NameKey), string.Format("{0}/{1}", mainQuestItemProtype.Number, DataBase.Instance.LastMainQuestItemProtype.Number));

            int conditionsCount = mainQuestItemProtype.ConditionProtypes.Count;
            // Makes the grid hold exactly one child per condition, reusing existing children
            // instead of rebuilding them.
            if (gridConditions.transform.childCount > conditionsCount)
            {
                while (gridConditions.transform.childCount > conditionsCount)
                {
                    // Always removes the child at index conditionsCount, so 5 children and 3
                    // conditions remove index 3 twice. The loop ends only because
                    // NGUITools.Destroy unparents the child at once, whereas Unity's Destroy is
                    // deferred.
                    NGUITools.Destroy(gridConditions.transform.GetChild(conditionsCount));
                }
            }
            else
            {
                while (gridConditions.transform.childCount < conditionsCount)
                {
                    NGUITools.AddChild(gridConditions.gameObject, prefabConditionItem);
                }
            }

            int index = 0;
            // Children and conditions are matched by position through index; the loop variable
            // itself is not used.
            foreach (var pair in mainQuestItemProtype.ConditionProtypes)
            {
                Transform child = gridConditions.transform.GetChild(index);
                UIMainQuestConditionItemCtrl ctrl = child.GetComponent<UIMainQuestConditionItemCtrl>();
                MainQuestConditionProtype cProtype = mainQuestItemProtype.ConditionProtypes[index];
                ctrl.SetData(CurrentQuest, cProtype);
                index++;
            }
            // Asks the grid to lay out its children again after the count or contents changed.
            gridConditions.repositionNow = true;

            MainQuestRewardStruct rewardStruct = CurrentQuest.Protype.RewardStruct;

            if (rewardStruct.Chest != null)
            {
                ChestProtype cProtype = DataBase.Instance.GetChestProtype(rewardStruct.Chest.ChestId);
                // A positive ChestLeagueLevel means the chest contents are scaled by league, so a
                // ChestModel is built; otherwise the chest prototype is shown directly.
                if (rewardStruct.Chest.ChestLeagueLevel > 0)
                {
                    LeagueData lData = DataBase.Instance.GetLeagueData(rewardStruct.Chest.ChestLeagueLevel);
                    var chestModel = new ChestModel();
                    float coinDiscount = 1f;
                    // Only chests flagged LeagueLevelDepended take the league's ChestOutputFactor;
                    // for example a factor of 1.5 is passed to Parse in place of the default 1.
                    if (cProtype.LeagueLevelDepended == 1)
                    {
                        coinDiscount = lData.ChestOutputFactor;
                    }
                    chestModel.Parse(cProtype, coinDiscount);
                    rewardChest.SetData(chestModel);
                }
                else
                {
                    rewardChest.SetData(cProtype);
                }
                rewardChest.gameObject.SetActive(true);
            }
            else
            {
                rewardChest.gameObject.SetActive(false);
            }

            if (rewardStruct.BattleShip != null)
            {
                rewardBattleShip.SetData(rewardStruct.BattleShip);
                rewardBattleShip.gameObject.SetActive(true);
            }
            else
            {
                rewardBattleShip.gameObject.SetActive(false);
            }

            // A single resource slot is shown: gold wins when a quest has both gold and gem.
            if (rewardStruct.Gold != null || rewardStruct.Gem != null)
            {
                if (rewardStruct.Gold != null)
                {
                    rewardResource.SetData(rewardStruct.Gold);
                }
                else if (rewardStruct.Gem != null)
                {
                    rewardResource.SetData(rewardStruct.Gem);
                }
                rewardResource.gameObject.SetActive(true);
            }
            else
            {
                rewardResource.gameObject.SetActive(false);
            }

            // Uses the same test as OnButtonClaimRewardClick, so the blue button matches a click
            // that actually sends a claim.
            if (CurrentQuest.Completed && !CurrentQuest.RewardClaimed)
            {
                spriteButtonClaimReward.spriteName = "btn_blue";
            }
            else
            {
                spriteButtonClaimReward.spriteName = "btn_gray";
            }
        }

        public void OnButtonCloseClick()
        {
            Close();
        }

        /// <summary>
        /// 领取主线任务奖励
        /// </summary>
        public void OnButtonClaimRewardClick()
        {
            // A null check guards the property reads below.
            if (CurrentQuest == null)
            {
                return;
            }
            if (CurrentQuest.Completed && !CurrentQuest.RewardClaimed)
            {
                // The quest id is sent under main_mission_id; the response handler reads the same
                // key back from the request.
                Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
                payload.Add("main_mission_id", CurrentQuest.ProtypeId);
                NetonMsgClaimMainQuest msg = new NetonMsgClaimMainQuest(payload);
                NetonUtils.SendNetonMsg(msg, OnClaimMainQuestResponse);
            }
            else if (CurrentQuest.RewardClaimed)
            {
                // An already-claimed quest only shows a red hint, with no request.
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_main_quest_reward_has_been_claimed"), Vector3.zero, ColorUtils.red);
            }
            else
            {
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_main_quest_has_not_been_completed"), Vector3.zero, ColorUtils.red);
            }
        }

        private void OnClaimMainQuestResponse(NetonTalk talk)
        {
            // A state of zero is treated as success; any other value shows the server message.
            Int32 state = UIUtils.CheckResponseSucc(talk);
            if (state == 0)
            {
                NetonMsg requestMsg = talk.GetRequestMsg();
                Hashtable requestPayload = requestMsg.GetPayloadHashtable();
                // The claimed quest id comes from the request, since CurrentQuest is replaced
                // below and no longer describes the claimed quest.
                int mainQuestId = Telnenex.SailCraft.Utils.Utils.LoadInt(requestPayload, "main_mission_id");
                var mainQuestProtype = DataBase.Instance.GetMainQuestItemProtype(mainQuestId);

                NetonMsg responseMsg = talk.GetResponseMsg();
                Hashtable payload = responseMsg.GetPayloadHashtable();
                Hashtable data = payload.LoadHashtable("data");
                // main_mission carries the quest state that becomes the new CurrentQuest.
                Hashtable mainMissionData = data.LoadHashtable("main_mission");

                //如果服务器返回了ship_battle对象，表示奖励了船只
                ShareData.Instance.LocalPlayer.MainQuestDataCrtl.CurrentQuest = MainQuestItem.Parse(mainMissionData);
                // Ship and chest rewards are recognised by keys in the response, gold and gem by
                // the claimed quest's prototype, in this order.
                if (data.ContainsKey("ship_battle"))
                {
                    Hashtable battleShipData = data.LoadHashtable("ship_battle"); //表示获得战船奖励
                    // The returned ship is merged into the fleet before the gain dialog opens.
                    ShareData.Instance.LocalPlayer.FleetModel.UpdateBattleShip(battleShipData);

                    // Ship type and count for the dialog come from the claimed quest's prototype,
                    // not from the response.
                    BattleShipProtype shipProtype = mainQuestProtype.RewardStruct.BattleShip.Protype;
                    int count = mainQuestProtype.RewardStruct.BattleShip.Count;
                    var sc = new BattleShipCountPair(shipProtype, count);
                    List<BattleShipCountPair> gainShipCount = new List<BattleShipCountPair>();
                    gainShipCount.Add(sc);
                    // The dialog's close callback refreshes the window so it moves on to the new
                    // quest.
                    UIDialogManager.Instance.OpenDialog("UIGainBattleShips", true, delegate {
                        Refresh();
                    }, gainShipCount);
                }
                else if (data.ContainsKey("chest_result"))
                {
                    // The league level sent by the server is passed to the opened chest, which
                    // stores it as leagueLevel.
                    int chestLeagueLevel = data.LoadInt("chest_league_level");
                    Hashtable table = data.LoadHashtable("chest_result"); //表示获得宝箱奖励
                    var result = new ChestResult();
                    result.Load(table);

                    //update currentFleet
                    ArrayList battleShips = table.LoadArrayList("ship_battle");
                    // Ships inside the chest result are merged into the fleet before the opening
                    // screen is prepared.
                    ShareData.Instance.LocalPlayer.FleetModel.UpdateBattleShips(battleShips);
                    string chestId = mainQuestProtype.RewardStruct.Chest.ChestId;

                    // Ship assets load over several frames, so the chest screen is opened from a
                    // coroutine.
                    CoroutineUtil.StartMonoCoroutine(PreloadShips(chestId, chestLeagueLevel, result));
                }
                else if (mainQuestProtype.RewardStruct.Gold != null)
                {
                    UIResourceProgress targetUI = this.goldProgress;
                    int claimedGoldCount = mainQuestProtype.RewardStruct.Gold.Count;
                    LoggerSingleton<AppLogger>.Debug("claimedGoldCount: {0}", claimedGoldCount);
                    // When the gold bar updates itself it is frozen at the pre-claim amount: Gold
                    // 1500 with a 500 reward sets it to 1000, and the coin effect carrying 500
                    // then moves it on.
                    if (targetUI.AutoRefresh)
                    {
                        targetUI.AutoRefresh = false;
                        targetUI.LastTargetCount = ShareData.Instance.LocalPlayer.Gold - claimedGoldCount;
                        targetUI.SetCurrentValue(ShareData.Instance.LocalPlayer.Gold - claimedGoldCount);
                    }

                    // Coins fly from the reward icon to the gold bar's icon, and Refresh runs when
                    // the effect finishes.
                    EffectManager.PlayUIEffect(UIEffecType.Coin, targetUI.gameObject.layer, rewardResource.spriteResourceType.transform.position, targetUI, targetUI.Icon.GetComponentInParent<UIPanel>(), targetUI.Icon, Quaternion.identity, false, claimedGoldCount, true, delegate
                    {
                        Refresh();
                    });
                }
                else if (mainQuestProtype.RewardStruct.Gem != null)
                {
                    UIResourceProgress targetUI = this.gemProgress;
                    int claimedCount = mainQuestProtype.RewardStruct.Gem.Count;
                    LoggerSingleton<AppLogger>.Debug("claimedGemCount: {0}", claimedCount);
                    // Same freezing as the gold path: the gem bar starts at Gem minus the claimed
                    // count before the effect runs.
                    if (targetUI.AutoRefresh)
                    {
                        targetUI.AutoRefresh = false;
                        targetUI.LastTargetCount = ShareData.Instance.LocalPlayer.Gem - claimedCount;
                        targetUI.SetCurrentValue(ShareData.Instance.LocalPlayer.Gem - claimedCount);
                    }

                    // Gems fly to the gem bar with the claimed count, and Refresh runs on
                    // completion.
                    EffectManager.PlayUIEffect(UIEffecType.Gem, targetUI.gameObject.layer, rewardResource.spriteResourceType.transform.position, targetUI, targetUI.Icon.GetComponentInParent<UIPanel>(), targetUI.Icon, Quaternion.identity, false, claimedCount, true, delegate
                    {
                        Refresh();
                    });
                }
            }
            else
            {
                // The message is read from the response payload.
                string msg = talk.GetResponseMsg().GetPayloadHashtable().LoadString("msg");
                // On failure the server's text is shown in red and no local state changes.
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(msg, Vector3.zero, ColorUtils.red);
                return;
            }
        }

        /// <summary>
        /// Shows a loading indicator, builds an OpenedChest from the claim data, and waits for its
        /// ship assets to load. It then hides the indicator under the same key and opens the chest
        /// screen.
        /// </summary>
        IEnumerator PreloadShips(string chestId, int chestLeagueLevel, ChestResult result)
        {
            UILoading.Instance.Show("loading_chest_ship");
            OpenedChest openedChest = new OpenedChest();
            openedChest.leagueLevel = chestLeagueLevel;
            // Marked as not from the shop, since the chest came from a quest reward.
            openedChest.ComeFromShop = false;
            openedChest.ChestProtype = DataBase.Instance.GetChestProtype(chestId);
            openedChest.ChestResult = result;
            // The ship views must exist before PreLoadShipAssets runs.
            openedChest.CreateShipView();

            // Waiting on the nested coroutine keeps the loading indicator up until all ship assets
            // are loaded.
            yield return CoroutineUtil.StartMonoCoroutine(openedChest.PreLoadShipAssets());

            UILoading.Instance.Hide("loading_chest_ship");
            var showNodeChest = UIMgr.Instance.GetUI("UIOpenChest");
            // A chest screen that is already open is closed first, so the push shows this chest.
            if (showNodeChest != null && showNodeChest.gameObject.activeSelf)
            {
                showNodeChest.Close();
            }
            // The opened chest and the chest id are passed to UIOpenChest as its arguments.
            UIMgr.Instance.Push("UIOpenChest", null, false, new object[] { openedChest, chestId.ToString() });
        }
    }
}
