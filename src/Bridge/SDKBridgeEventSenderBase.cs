/*
 * Turns game actions such as shop purchases, ship and guild operations, logins, downloads,
 * tutorial steps and exceptions into named analytics events and passes each one to a concrete
 * sender. Each public hook creates a new SDKBridgeEvent with a fixed name, adds snake_case
 * parameters, and hands it to the abstract SendEvent. Subclasses supply Init, Clear, SendEvent and
 * LogPrefix. Many hooks then read a CostStruct and call the currency hooks, which do nothing by
 * default: OnVirtualItemBuy for gem spends and OnVirtualItemUse for gold, honor and mineral. Every
 * hook that makes these follow-up calls sends its named event first.
 */
using System;
using UnityEngine;
using Telnenex.SailCraft.Game.Chest;
using Telnenex.SailCraft.Game.Mission;
using Telnenex.SailCraft.Game.Shop;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Rank;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Game.Achieve;

namespace Telnenex.SailCraft.Bridge {
    /// <summary>
    /// Base for analytics senders. Every hook is virtual, so a subclass can override one event and
    /// keep the default parameter layout for the rest.
    /// </summary>
    public abstract class SDKBridgeEventSenderBase {
        /// <summary>
        /// Item names passed to OnVirtualItemUse (and to OnVirtualItemBuy for bought gold) for soft
        /// currencies. Gem spends are reported under a name built from the thing bought, not under
        /// one of these constants.
        /// </summary>
        public const string VIRTUAL_ITEM_GOLD = "gold";
        public const string VIRTUAL_ITEM_MINERAL = "mineral";
        public const string VIRTUAL_ITEM_HONOR = "honor";

        public virtual bool IsLogEnable { get; set; }
        /// <summary>
        /// Put between '#' marks at the start of every line written by LogError, LogWarning and
        /// LogInfo, so lines from different senders can be told apart.
        /// </summary>
        public abstract string LogPrefix { get; }
        public abstract void Init();
        public abstract void Clear();
        /// <summary>
        /// Every hook ends up here with a freshly built event. The base class keeps no reference to
        /// the event after this call.
        /// </summary>
        public abstract void SendEvent(SDKBridgeEvent submitEvent);

        // Payment events
        public virtual void OnVirtualCurrencyPurchaseRequest(string orderId, string iapId, double currencyAmount, string currencyType, double virtualCurrencyAmount, string paymentType) {}
        /// <summary>
        /// Called by OnShopBuyGemResult only when the result is exactly "success". It receives the
        /// same orderId that OnShopBuyGemBegin passed to OnVirtualCurrencyPurchaseRequest, so a
        /// subclass can pair a request with its completion.
        /// </summary>
        public virtual void OnVirtualCurrencyPurchaseSuccess(string orderId) {}
        /// <summary>
        /// Called for gem-type daily task awards and for every achievement reward. The reason
        /// string carries a fixed prefix plus a localized name.
        /// </summary>
        public virtual void OnVirtualCurrencyAward(double currencyCount, string reason) {}
        /// <summary>
        /// Reports a gem spend. itemName identifies what was bought and currencyCost is the gem
        /// amount. For example, a guild "create" costing 50 gems arrives as ("guild_create", 1,
        /// 50).
        /// </summary>
        public virtual void OnVirtualItemBuy(string itemName, int itemCount, double currencyCost) {}
        /// <summary>
        /// Reports soft-currency consumption. itemName is one of the VIRTUAL_ITEM constants and
        /// itemCount is the amount spent.
        /// </summary>
        public virtual void OnVirtualItemUse(string itemName, int itemCount) {}

        // Shop Events
        public virtual void OnShopBuyChest(ChestShopItem item, ChestResult chestResult) {
            var e = new SDKBridgeEvent("Shop_Buy_Chest");
            e.AddParameter("chest_id", item.ChestId);
            e.AddParameter("cost", item.Cost.ToJsonString());
            e.AddParameter("chest_result", chestResult.ToJsonString());
            SendEvent(e);
            // Gem takes priority over honor. With Gem 100 and Honor 30, only
            // OnVirtualItemBuy(chestId, 1, 100) is reported. With Gem 0 and Honor 30, the call is
            // OnVirtualItemUse("honor", 30).
            if(item.Cost != null) {
                if(item.Cost.Gem > 0) {
                    OnVirtualItemBuy(item.ChestId, 1, item.Cost.Gem);
                } else if(item.Cost.Honor > 0) {
                    OnVirtualItemUse(VIRTUAL_ITEM_HONOR, item.Cost.Honor);
                }
            }
        }

        public virtual void OnShopBuyCoin(GoldShopItem item) {
            var e = new SDKBridgeEvent("Shop_Buy_Coin");
            e.AddParameter("id", item.Id);
            e.AddParameter("cost", item.Cost.ToJsonString());
            SendEvent(e);
            // Gold bought with gems is reported as a purchase of item "gold", using the shop
            // item's count and its gem cost. There is no zero check, so a gem cost of 0 is still
            // reported.
            OnVirtualItemBuy(VIRTUAL_ITEM_GOLD, item.count, item.Cost.Gem);
        }

        public virtual void OnShopBuyBattleShip(BattleShipShopItem item) {
            var e = new SDKBridgeEvent("Shop_Buy_BattleShip");
            e.AddParameter("ship_code", item.Protype.ShipCode);
            e.AddParameter("shop_id", item.Id);
            e.AddParameter("ship_protype_id", item.ProtypeId);
            SendEvent(e);
            // Only the gold part of a battle ship purchase is reported. Gem or honor amounts on
            // its cost are not forwarded.
            if(item.Cost.Gold > 0) {
                OnVirtualItemUse(VIRTUAL_ITEM_GOLD, item.Cost.Gold);
            }
        }

        public virtual void OnShopBuyGemBegin(IAPShopItem item, string orderId) {
            var e = new SDKBridgeEvent("Shop_Buy_Gem_Begin");
            e.AddParameter("iapid", item.ProductId);
            e.AddParameter("cost", item.Cost.ToJsonString());
            SendEvent(e);
            // Passes the real-money price and the gem count (item.Num) with fixed currency and
            // payment-type strings. The orderId links this request to the later
            // OnVirtualCurrencyPurchaseSuccess.
            OnVirtualCurrencyPurchaseRequest(orderId, item.ProductId, item.Cost.RealDollar, "USD", item.Num, "UQPay");
        }

        public virtual void OnShopBuyGemResult(string result, IAPShopItem item, string orderId) {
            var e = new SDKBridgeEvent("Shop_Buy_Gem_Result");
            e.AddParameter("result", result);
            e.AddParameter("iapid", item.ProductId);
            e.AddParameter("cost", item.Cost.ToJsonString());
            SendEvent(e);
            // Exact, case-sensitive match. Any other result string only sends the named event and
            // reports no completed purchase.
            if(result == "success") {
                OnVirtualCurrencyPurchaseSuccess(orderId);
            }
        }

        /// <summary>
        /// UI click and open events carry at most one identifier and make no currency calls.
        /// </summary>
        public virtual void OnUIMyShopOpenned() {
            var e = new SDKBridgeEvent("UI_Shop_Open");
            SendEvent(e);
        }

        public virtual void OnUIMyShopChestItemClick(ChestShopItem item) {
            var e = new SDKBridgeEvent("UI_Shop_Chest_Click");
            e.AddParameter("chest_id", item.ChestId);
            SendEvent(e);
        }

        public virtual void OnUIMyShopGoldItemClick(GoldShopItem item) {
            var e = new SDKBridgeEvent("UI_Shop_Gold_Click");
            e.AddParameter("gold_id", item.Id);
            SendEvent(e);
        }

        public virtual void OnUIMyShopIAPItemClick(IAPShopItem item) {
            var e = new SDKBridgeEvent("UI_Shop_Gem_Click");
            e.AddParameter("iap_id", item.ProductId);
            SendEvent(e);
        }

        // Application lifecycle
        public virtual void OnLogin(string result, int timeCost, string description=null) {
            // "desc" is added only when description is non-empty, so null and "" both leave the
            // key out. OnLoginSDK and OnLoginGameServer use the same layout under their own event
            // names.
            var e = new SDKBridgeEvent("Login");
            e.AddParameter("result", result);
            e.AddParameter("time_cost", timeCost);
            if (!string.IsNullOrEmpty(description)) {
                e.AddParameter("desc", description);
            }
            SendEvent(e);
        }

        public virtual void OnLoginSDK(string result, int timeCost, string description=null) {
            var e = new SDKBridgeEvent("Login_SDK");
            e.AddParameter("result", result);
            e.AddParameter("time_cost", timeCost);
            if (!string.IsNullOrEmpty(description)) {
                e.AddParameter("desc", description);
            }
            SendEvent(e);
        }
		public virtual void OnLoginGameServer(string result, int timeCost, string description=null) {
            var e = new SDKBridgeEvent("Login_GameServer");
            e.AddParameter("result", result);
            e.AddParameter("time_cost", timeCost);
            if (!string.IsNullOrEmpty(description)) {
                e.AddParameter("desc", description);
            }
            SendEvent(e);
        }

		/// <summary>
		/// Time is sent in milliseconds as a long under "cost_ms", while the login hooks use an int
		/// "time_cost".
		/// </summary>
		public virtual void OnLoadResource(string result, long costTimeInMilliseconds) {
			var e = new SDKBridgeEvent("Load_Resource");
			e.AddParameter("result", result);
			e.AddParameter("cost_ms", costTimeInMilliseconds);
			SendEvent(e);
		}

        /// <summary>
        /// Carries no timing, only the result and an optional non-empty description.
        /// </summary>
        public virtual void OnCheckLogin(string result, string description=null) {
            var e = new SDKBridgeEvent("CheckLogin");
            e.AddParameter("result", result);
            if (!string.IsNullOrEmpty(description)) {
                e.AddParameter("desc", description);
            }
            SendEvent(e);
        }

        public virtual void OnConnectGameServer(string result, string description=null) {
            var e = new SDKBridgeEvent("Connect_GameServer");
            e.AddParameter("result", result);
            if (!string.IsNullOrEmpty(description)) {
                e.AddParameter("desc", description);
            }
            SendEvent(e);
        }
        /// <summary>
        /// guild_id and guild_name are always present, with null turned into string.Empty. A null
        /// cost is sent as "{}" rather than omitted, unlike the ship hooks, which drop the "cost"
        /// key.
        /// </summary>
        public virtual void OnGuildOperation(string operation , string guildId , string guildName, CostStruct cost){
            var e = new SDKBridgeEvent("Guild");
            e.AddParameter("operation" , operation);
            e.AddParameter("guild_id" , string.IsNullOrEmpty(guildId)? string.Empty: guildId);
            e.AddParameter("guild_name" , string.IsNullOrEmpty(guildName)? string.Empty: guildName);
            if(cost != null) {
                e.AddParameter("cost", cost.ToJsonString());
            } else {
                e.AddParameter("cost", "{}");
            }
            SendEvent(e);
            if(cost != null) {
                if(cost.Gem > 0) {
                    // Gem and gold are checked separately, so one call can report both a purchase
                    // named "guild_" plus the operation and a gold use.
                    OnVirtualItemBuy(string.Format("guild_{0}", operation), 1, cost.Gem);
                }
                if(cost.Gold > 0) {
                    OnVirtualItemUse(VIRTUAL_ITEM_GOLD, cost.Gold);
                }
            }
        }

        /// <summary>
        /// level_after is read from shipModel.Level when the hook runs, so the value is whatever
        /// level the model holds at that moment.
        /// </summary>
        public virtual void OnMotherShipOperation(string operation, MotherShipModel shipModel, CostStruct cost) {
            var e = new SDKBridgeEvent("MotherShip");
            e.AddParameter("operation" , operation);
            e.AddParameter("level_after" , shipModel.Level);
            // The "cost" key is left out entirely when cost is null. The named event is still sent
            // before any currency follow-up.
            if(cost != null)
                e.AddParameter("cost", cost.ToJsonString());
            SendEvent(e);
            if(cost != null) {
                if(cost.Gem > 0) {
                    OnVirtualItemBuy(string.Format("mothership_{0}", operation), 1, cost.Gem);
                }
                if(cost.Gold > 0) {
                    OnVirtualItemUse(VIRTUAL_ITEM_GOLD, cost.Gold);
                }
            }
        }

        /// <summary>
        /// Same layout as the mother ship hook, with "labship_" as the gem item prefix.
        /// </summary>
        public virtual void OnLabShipOperation(string operation, LabShipModel shipModel, CostStruct cost) {
            var e = new SDKBridgeEvent("LabShip");
            e.AddParameter("operation" , operation);
            e.AddParameter("level_after" , shipModel.Level);
            if(cost != null)
                e.AddParameter("cost", cost.ToJsonString());
            SendEvent(e);
            if(cost != null) {
                if(cost.Gem > 0) {
                    OnVirtualItemBuy(string.Format("labship_{0}", operation), 1, cost.Gem);
                }
                if(cost.Gold > 0) {
                    OnVirtualItemUse(VIRTUAL_ITEM_GOLD, cost.Gold);
                }
            }
        }

        /// <summary>
        /// chestResult is optional and is added only when supplied. The ship is identified by
        /// shipModel.Id rather than its level.
        /// </summary>
        public virtual void OnExplorationShipOperation(string operation, ExplorationShipModel shipModel, CostStruct cost, ChestResult chestResult = null) {
            var e = new SDKBridgeEvent("ExplorationShip");
            e.AddParameter("operation" , operation);
            e.AddParameter("ship_id", shipModel.Id);
            if(cost != null)
                e.AddParameter("cost", cost.ToJsonString());
            if(chestResult != null) {
                e.AddParameter("chest_result", chestResult.ToJsonString());
            }
            SendEvent(e);
            if(cost != null && cost.Gem > 0) {
                if(cost.Gem > 0) {
                    // The item name includes the prototype id. For example, operation "speedup" on
                    // prototype 7 becomes "explorationship_speedup_7".
                    OnVirtualItemBuy(string.Format("explorationship_{0}_{1}", operation, shipModel.ProtypeId), 1, cost.Gem);
                }
                if(cost.Honor > 0) {
                    OnVirtualItemUse(VIRTUAL_ITEM_HONOR, cost.Honor);
                }
                if(cost.Mineral > 0) {
                    OnVirtualItemUse(VIRTUAL_ITEM_MINERAL, cost.Mineral);
                }
                if(cost.Gold > 0) {
                    OnVirtualItemUse(VIRTUAL_ITEM_GOLD, cost.Gold);
                }
            }
        }

        /// <summary>
        /// collect_count is added only when positive, so 0 or a negative value leaves the key out.
        /// </summary>
        public virtual void OnMerchantShipOperation(string operation, MerchantShipModel shipModel, CostStruct cost, int collectCount) {
            var e = new SDKBridgeEvent("MerchantShip");
            e.AddParameter("operation" , operation);
            e.AddParameter("ship_id", shipModel.Id);
            if(cost != null) {
                e.AddParameter("cost", cost.ToJsonString());
            }
            if(collectCount > 0) {
                e.AddParameter("collect_count" , collectCount);
            }
            SendEvent(e);
            if(cost != null) {
                if(cost.Gem > 0) {
                    OnVirtualItemBuy(string.Format("merchantship_{0}", operation), 1, cost.Gem);
                }
                if(cost.Gold > 0) {
                    OnVirtualItemUse(VIRTUAL_ITEM_GOLD, cost.Gold);
                }
            }
        }

        /// <summary>
        /// The gem item name includes the prototype id, as in "guildship_upgrade_3", so spends are
        /// split per ship prototype.
        /// </summary>
        public virtual void OnGuildShipOperation(string operation, GuildShipModel shipModel, CostStruct cost) {
            var e = new SDKBridgeEvent("GuildShip");
            e.AddParameter("operation" , operation);
            e.AddParameter("ship_id", shipModel.Id);
            if(cost != null) {
                e.AddParameter("cost", cost.ToJsonString());
            }
            SendEvent(e);
            if(cost != null) {
                if(cost.Gem > 0) {
                    OnVirtualItemBuy(string.Format("guildship_{0}_{1}", operation, shipModel.ProtypeId), 1, cost.Gem);
                }
                if(cost.Gold > 0) {
                    OnVirtualItemUse(VIRTUAL_ITEM_GOLD, cost.Gold);
                }
            }
        }

        /// <summary>
        /// Same layout as the mother ship hook, with "energyship_" as the gem item prefix.
        /// </summary>
        public virtual void OnEnergyShipOperation(string operation, EnergyShipModel shipModel, CostStruct cost) {
            var e = new SDKBridgeEvent("EnergyShip");
            e.AddParameter("operation" , operation);
            e.AddParameter("level_after" , shipModel.Level);
            if(cost != null)
                e.AddParameter("cost", cost.ToJsonString());
            SendEvent(e);
            if(cost != null) {
                if(cost.Gem > 0) {
                    OnVirtualItemBuy(string.Format("energyship_{0}", operation), 1, cost.Gem);
                }
                if(cost.Gold > 0) {
                    OnVirtualItemUse(VIRTUAL_ITEM_GOLD, cost.Gold);
                }
            }
        }

        /// <summary>
        /// Sends both level_after and protype_id. Gem, gold and honor are checked one by one in
        /// that order, so a cost holding all three produces three follow-up calls.
        /// </summary>
        public virtual void OnBattleShipOperation(string operation, BattleShipModel shipModel, CostStruct cost) {
            var e = new SDKBridgeEvent("BattleShip");
            e.AddParameter("operation" , operation);
            e.AddParameter("level_after" , shipModel.Level);
            e.AddParameter("protype_id" , shipModel.ProtypeId);
            if(cost != null)
                e.AddParameter("cost", cost.ToJsonString());
            SendEvent(e);
            if(cost != null) {
                if(cost.Gem > 0) {
                    OnVirtualItemBuy(string.Format("battleship_{0}_{1}", operation, shipModel.ProtypeId), 1, cost.Gem);
                }
                if(cost.Gold > 0) {
                    OnVirtualItemUse(VIRTUAL_ITEM_GOLD, cost.Gold);
                }
                if(cost.Honor > 0) {
                    OnVirtualItemUse(VIRTUAL_ITEM_HONOR, cost.Honor);
                }
            }
        }
        
        public virtual void OnLinUpOperation(string operation) {
            var e = new SDKBridgeEvent("LineUp");
            e.AddParameter("operation" , operation);
            SendEvent(e);
        }

        /// <summary>
        /// The reward is serialized through Award.ToHashtable and UtilsJson. Only gem-type awards
        /// are also reported as a currency award, with the reason "DailyTask : " plus the localized
        /// title.
        /// </summary>
        public virtual void OnDailyTaskOperation(string operation, MissionItem item) {
            var e = new SDKBridgeEvent("DailyTask");
            e.AddParameter("operation" , operation);
            e.AddParameter("reward" , UtilsJson.JsonEncode(item.Award.ToHashtable()));
            e.AddParameter("id" , item.id);
            SendEvent(e);
            if(item.Award.AwardType == MissionAwardType.Gem) {
                OnVirtualCurrencyAward(item.Award.Count, string.Format("DailyTask : {0}", item.LocalizedTitle));
            }
        }
        
        /// <summary>
        /// Wraps the section's amount in a new CostStruct as Gem, so "reward" is serialized in the
        /// same JSON shape as costs elsewhere.
        /// </summary>
        public virtual void OnAchievementOperation(string operation , AchievementItem item, int sectionId) {
            AchieveProtype.Section section = item.Protype.GetSection(sectionId);
            CostStruct cost = new CostStruct();
            cost.Gem = section._amount;
            var e = new SDKBridgeEvent("Achievement");
            e.AddParameter("operation" , operation);
            e.AddParameter("id" , item.achievementProtypeId);
            e.AddParameter("section_id" , sectionId);
            e.AddParameter("reward" , cost.ToJsonString());
            SendEvent(e);

            // Reported after the event with no check on the amount, so a section with amount 0
            // still produces an award call. The reason uses the localized section name.
            OnVirtualCurrencyAward(section._amount, string.Format("Achievement : {0}", MyLocalization.GetString(section._name, true)));
        }

        /// <summary>
        /// Friend and playback events carry plain identifiers only and make no currency calls.
        /// </summary>
        public virtual void OnFriendOperation(string operation , int friendUin) {
            var e = new SDKBridgeEvent("Friend");
            e.AddParameter("operation" , operation);
            e.AddParameter("friend_uin" , friendUin);
            SendEvent(e);
        }

        public virtual void OnPlaybackOperation(string operation , string battleId, int viewUin) {
            var e = new SDKBridgeEvent("Playback");
            e.AddParameter("operation" , operation);
            e.AddParameter("battle_id" , battleId);
            e.AddParameter("view_uin" , viewUin);
            SendEvent(e);
        }

        /// <summary>
        /// The "protype_id" parameter uses the prototype's _id field, while the gem item name below
        /// uses its localized display name.
        /// </summary>
        public virtual void OnSpellSkillOperation(string operation , SkillProtype protype, CostStruct cost) {
            var e = new SDKBridgeEvent("SpellSkill");
            e.AddParameter("operation" , operation);
            e.AddParameter("protype_id" , protype._id);
            if(cost != null)
                e.AddParameter("cost", cost.ToJsonString());
            SendEvent(e);
            if(cost != null && cost.Gem > 0) {
                if(cost.Gem > 0) {
                    // The item name uses the localized skill name, so the same skill can show up
                    // under different item names depending on the language.
                    OnVirtualItemBuy(string.Format("spell_{0}_{1}", operation, MyLocalization.GetString(protype._name, true)), 1, cost.Gem);
                }
                if(cost.Gold > 0) {
                    OnVirtualItemUse(VIRTUAL_ITEM_GOLD, cost.Gold);
                }
            }
        }

        /// <summary>
        /// cost must not be null because ToJsonString and Gem are read without a check. The
        /// purchase is reported even when Gem is 0.
        /// </summary>
        public virtual void OnChangePlayerName(string nameBefore, string nameAfter, CostStruct cost) {
            var e = new SDKBridgeEvent("Change_Player_Name");
            e.AddParameter("name_before", nameBefore);
            e.AddParameter("name_after", nameAfter);
            e.AddParameter("cost", cost.ToJsonString());
            SendEvent(e);
            OnVirtualItemBuy("change_player_name", 1, cost.Gem);
        }


        /// <summary>
        /// Battle_Begin and Battle_End share "battle_type", so a begin and an end for the same mode
        /// can be matched by that value.
        /// </summary>
        public virtual void OnBattleBegin(string battleType, int rivalUin) {
            var e = new SDKBridgeEvent("Battle_Begin");
            e.AddParameter("battle_type", battleType);
            e.AddParameter("rival_uin", rivalUin);
            SendEvent(e);
        }

        public virtual void OnBattleEnd(string battleType, string result, int winnerUin, int timeCost) {
            var e = new SDKBridgeEvent("Battle_End");
            e.AddParameter("battle_type", battleType);
            e.AddParameter("result", result);
            e.AddParameter("win_uin", winnerUin);
            e.AddParameter("time_cost", timeCost);
            SendEvent(e);
        }

        /// <summary>
        /// Time here is in seconds under "time_cost", while the resource hooks use "cost_ms".
        /// </summary>
        public virtual void OnTuitionDone(string tuitionKey, long tuitionCostTimeInSeconds) {
            var e = new SDKBridgeEvent("Tuition_Done");
            e.AddParameter("tuition_key", tuitionKey);
            e.AddParameter("time_cost", tuitionCostTimeInSeconds);
            SendEvent(e);
        }

        /// <summary>
        /// Each tutorial wrapper only picks the event name and delegates to OnTuitionBehavior.
        /// Overriding OnTuitionBehavior changes all of them at once.
        /// </summary>
        public virtual void OnTuitionSplashBattleBehavior(int step, string stepName) {
            OnTuitionBehavior("Tuition_Splash_Battle", step, stepName);
        }

        public virtual void OnTuitionSencondBattleBehavior(int step, string stepName) {
            OnTuitionBehavior("Tuition_Second_Battle", step, stepName);
        }

        /// <summary>
        /// Uses the same event name as the second-battle step events, but sends step_name "win"
        /// with a round count and time cost and no "step" key.
        /// </summary>
        public virtual void OnTuitionSencondBattleWin(int roundCount, float timeCost) {
                var e = new SDKBridgeEvent("Tuition_Second_Battle");
            e.AddParameter("step_name", "win");
            e.AddParameter("round_count", roundCount);
            e.AddParameter("time_cost", timeCost);
            SendEvent(e);
        }

        public virtual void OnTuitionLeagueUpgradeBehavior(int step, string stepName) {
            OnTuitionBehavior("Tuiton_League_Upgrade", step, stepName);
        }

        
        public virtual void OnTuitionOpenBoxBehavior(int step, string stepName) {
            OnTuitionBehavior("Tuition_Open_Box", step, stepName);
        }

        public virtual void OnTuitionBattleShipTakeupBehavior(int step, string stepName) {
            OnTuitionBehavior("Tuition_BattleShip_Takeup", step, stepName);
        }

        public virtual void OnTuitionThirdBattleBehavior(int step, string stepName) {
            OnTuitionBehavior("Tuition_Third_Battle", step, stepName);
        }

        public virtual void OnTuitionMainQuestBehavior(int step, string stepName) {
            OnTuitionBehavior("Tuition_Main_Quest", step, stepName);
        }

        /// <summary>
        /// Also logs each step through LogInfo as "name:step.stepName". For example,
        /// ("Tuition_Open_Box", 2, "tap") logs "Tuition_Open_Box:2.tap" before the event is sent.
        /// </summary>
        protected virtual void OnTuitionBehavior(string tuitionName, int step, string stepName) {
            LogInfo("{0}:{1}.{2}", tuitionName, step, stepName);
            var e = new SDKBridgeEvent(tuitionName);
            e.AddParameter("step", step);
            e.AddParameter("step_name", stepName);
            SendEvent(e);
        }

        /// <summary>
        /// Both levels are passed in by the caller and sent as given. This hook reads no model.
        /// </summary>
        public virtual void OnLeagueOperation(string operation, int levelBefore, int levelAfter) {
            var e = new SDKBridgeEvent("League");
            e.AddParameter("operation", operation);
            e.AddParameter("level_before", levelBefore);
            e.AddParameter("level_after", levelAfter);
            SendEvent(e);
        }

        public virtual void OnEnterChat(string channel) {
            var e = new SDKBridgeEvent("Enter_Chat");
            e.AddParameter("chat_channel", channel);
            SendEvent(e);
        }

        public virtual void OnPlayerLevelUp(PlayerModel player, int levelBefore){
            var e = new SDKBridgeEvent("Player_LevelUp");
            e.AddParameter("level_before", levelBefore);
            SendEvent(e);
        }

        public virtual void OnNetworkOperation(string operation){
            var e = new SDKBridgeEvent("NetWork");
            e.AddParameter("operation", operation);
            SendEvent(e);
        }

        /// <summary>
        /// The lifecycle hooks are empty here and send nothing. Concrete senders override them as
        /// needed.
        /// </summary>
        public virtual void OnStart() {
        }

        public virtual void OnApplicationPause(bool pause){
        }

        public virtual void OnApplicationFocus(bool focus){
        }

        public virtual void OnApplicationQuit() {
        }

        public virtual void OnRebootGame(){
            var e = new SDKBridgeEvent("RebootGame");
            SendEvent(e);
        }
        /// <summary>
        /// Forwards the condition and stack trace strings exactly as received.
        /// </summary>
        public virtual void OnException(string condition, string stackTrace){
            var e = new SDKBridgeEvent("Exception");
            e.AddParameter("condition", condition);
            e.AddParameter("stack_trace", stackTrace);
            SendEvent(e);
        }
        
        /// <summary>
        /// The optional fields follow separate rules. description is added only when non-empty,
        /// cost_ms only when above 0, ab_index when 0 or more (so index 0 is kept and a negative
        /// value drops the key), and download_times only when above 0.
        /// </summary>
        public virtual void OnAssetbundleDownload(string result, string bundleName, string description, long costTimeInMilliseconds, int assetBundleIndexInDownloadList, int downloadTimes) {
            var e = new SDKBridgeEvent("Assetbundle_Download");
            e.AddParameter("result", result);
            e.AddParameter("bundle_name", bundleName);
            if(!string.IsNullOrEmpty(description)) {
                e.AddParameter("description", description);
            }
            if(costTimeInMilliseconds > 0) {
                e.AddParameter("cost_ms", costTimeInMilliseconds);
            }
            if(assetBundleIndexInDownloadList >= 0) {
                e.AddParameter("ab_index", assetBundleIndexInDownloadList);
            }
            if(downloadTimes > 0) {
                e.AddParameter("download_times", downloadTimes);
            }
            SendEvent(e);
        }

        /// <summary>
        /// Same omission rules as the asset bundle hooks, without a bundle name or index.
        /// </summary>
        public virtual void OnChecklistDownload(string result, string description, long costTimeInMilliseconds, int loadTimes) {
            var e = new SDKBridgeEvent("Checklist_Download");
            e.AddParameter("result", result);
            if(!string.IsNullOrEmpty(description)) {
                e.AddParameter("description", description);
            }
            if(costTimeInMilliseconds > 0) {
                e.AddParameter("cost_ms", costTimeInMilliseconds);
            }
            if(loadTimes > 0) {
                e.AddParameter("load_times", loadTimes);
            }
            SendEvent(e);
        }

        /// <summary>
        /// A separate event name lets first-run downloads be counted apart from later ones. The
        /// parameters match OnChecklistDownload.
        /// </summary>
        public virtual void OnFirstChecklistDownload(string result, string description, long costTimeInMilliseconds, int loadTimes) {
            var e = new SDKBridgeEvent("First_Checklist_Download");
            e.AddParameter("result", result);
            if(!string.IsNullOrEmpty(description)) {
                e.AddParameter("description", description);
            }
            if(costTimeInMilliseconds > 0) {
                e.AddParameter("cost_ms", costTimeInMilliseconds);
            }
            if(loadTimes > 0) {
                e.AddParameter("load_times", loadTimes);
            }
            SendEvent(e);
        }

        /// <summary>
        /// First-run version of OnAssetbundleDownload, with the same field rules.
        /// </summary>
        public virtual void OnFirstAssetbundleDownload(string result, string bundleName, string description, long costTimeInMilliseconds, int assetBundleIndexInDownloadList, int downloadTimes) {
            var e = new SDKBridgeEvent("First_Assetbundle_Download");
            e.AddParameter("result", result);
            e.AddParameter("bundle_name", bundleName);
            if(!string.IsNullOrEmpty(description)) {
                e.AddParameter("description", description);
            }
            if(costTimeInMilliseconds > 0) {
                e.AddParameter("cost_ms", costTimeInMilliseconds);
            }
            if(assetBundleIndexInDownloadList >= 0) {
                e.AddParameter("ab_index", assetBundleIndexInDownloadList);
            }
            if(downloadTimes > 0) {
                e.AddParameter("download_times", downloadTimes);
            }
            SendEvent(e);
        }

        /// <summary>
        /// The "First_" login and connect hooks match their ordinary versions field for field and
        /// differ only in event name.
        /// </summary>
        public virtual void OnFirstLoginSDK(string result, int timeCost, string description=null) {
            var e = new SDKBridgeEvent("First_Login_SDK");
            e.AddParameter("result", result);
            e.AddParameter("time_cost", timeCost);
            if (!string.IsNullOrEmpty(description)) {
                e.AddParameter("desc", description);
            }
            SendEvent(e);
        }

        public virtual void OnFirstCheckLogin(string result, string description=null) {
            var e = new SDKBridgeEvent("First_CheckLogin");
            e.AddParameter("result", result);
            if (!string.IsNullOrEmpty(description)) {
                e.AddParameter("desc", description);
            }
            SendEvent(e);
        }

        public virtual void OnFirstConnectGameServer(string result, string description=null) {
            var e = new SDKBridgeEvent("First_Connect_GameServer");
            e.AddParameter("result", result);
            if (!string.IsNullOrEmpty(description)) {
                e.AddParameter("desc", description);
            }
            SendEvent(e);
        }

        public virtual void OnFirstLoginGameServer(string result, int timeCost, string description=null) {
            var e = new SDKBridgeEvent("First_Login_GameServer");
            e.AddParameter("result", result);
            e.AddParameter("time_cost", timeCost);
            if (!string.IsNullOrEmpty(description)) {
                e.AddParameter("desc", description);
            }
            SendEvent(e);
        }

        /// <summary>
        /// The "First_" query and load hooks always send result and cost_ms, even when the time is
        /// 0, unlike the download hooks, which drop a zero time.
        /// </summary>
        public virtual void OnFirstQueryBattleShipList(string result, long costTimeInMilliseconds) {
            var e = new SDKBridgeEvent("First_Query_BattleShip_List");
            e.AddParameter("result", result);
            e.AddParameter("cost_ms", costTimeInMilliseconds);
            SendEvent(e);
        }

        public virtual void OnFirstQueryLineupInfo(string result, long costTimeInMilliseconds) {
            var e = new SDKBridgeEvent("First_Query_Lineup_Info");
            e.AddParameter("result", result);
            e.AddParameter("cost_ms", costTimeInMilliseconds);
            SendEvent(e);
        }

        public virtual void OnFirstQueryDonationInfo(string result, long costTimeInMilliseconds) {
            var e = new SDKBridgeEvent("First_Query_Donation_Info");
            e.AddParameter("result", result);
            e.AddParameter("cost_ms", costTimeInMilliseconds);
            SendEvent(e);
        }

        public virtual void OnFirstBindThirdPartyAccount(string result, long costTimeInMilliseconds) {
            var e = new SDKBridgeEvent("First_Bind_Third_Party_Account");
            e.AddParameter("result", result);
            e.AddParameter("cost_ms", costTimeInMilliseconds);
            SendEvent(e);
        }

        public virtual void OnFirstQueryThirdPartyUserInfo(string result, long costTimeInMilliseconds) {
            var e = new SDKBridgeEvent("First_Query_Third_Party_User_Info");
            e.AddParameter("result", result);
            e.AddParameter("cost_ms", costTimeInMilliseconds);
            SendEvent(e);
        }

        public virtual void OnFirstLoadCommonResource(string result, long costTimeInMilliseconds) {
            var e = new SDKBridgeEvent("First_Load_Common_Resource");
            e.AddParameter("result", result);
            e.AddParameter("cost_ms", costTimeInMilliseconds);
            SendEvent(e);
        }

        public virtual void OnFirstLoadSeaSurfaceInHometown(string result, long costTimeInMilliseconds) {
            var e = new SDKBridgeEvent("First_Load_SeaSurface_In_Hometown");
            e.AddParameter("result", result);
            e.AddParameter("cost_ms", costTimeInMilliseconds);
            SendEvent(e);
        }

        public virtual void OnFirstLoadFunctionShips(string result, long costTimeInMilliseconds) {
            var e = new SDKBridgeEvent("First_Load_Function_Ships");
            e.AddParameter("result", result);
            e.AddParameter("cost_ms", costTimeInMilliseconds);
            SendEvent(e);
        }

        public virtual void OnFirstLoadBattleShipsInFormation(string result, long costTimeInMilliseconds) {
            var e = new SDKBridgeEvent("First_Load_Battle_Ships_In_Formation");
            e.AddParameter("result", result);
            e.AddParameter("cost_ms", costTimeInMilliseconds);
            SendEvent(e);
        }

        public virtual void OnFirstLoadUITownhud(string result, long costTimeInMilliseconds) {
            var e = new SDKBridgeEvent("First_Load_UITownhud");
            e.AddParameter("result", result);
            e.AddParameter("cost_ms", costTimeInMilliseconds);
            SendEvent(e);
        }

        public virtual void OnFirstLoadResource(string result, long costTimeInMilliseconds) {
            var e = new SDKBridgeEvent("First_Load_Resource");
            e.AddParameter("result", result);
            e.AddParameter("cost_ms", costTimeInMilliseconds);
            SendEvent(e);
        }

        public virtual void OnFirstEnterHometown(string result, long costTimeInMilliseconds) {
            var e = new SDKBridgeEvent("First_Enter_Hometown");
            e.AddParameter("result", result);
            e.AddParameter("cost_ms", costTimeInMilliseconds);
            SendEvent(e);
        }

        /// <summary>
        /// Formats the message, writes it at Error level, then writes the current stack trace at
        /// Info level so the call site can be seen.
        /// </summary>
        internal void LogError(string format, params object[] args) {
            string log = string.Format(format, args);
            LoggerSingleton<AppLogger>.Error("#" + LogPrefix + "#" + log);
            LoggerSingleton<AppLogger>.Info("#"+LogPrefix+"#"+StackTraceUtility.ExtractStackTrace());
        }

        /// <summary>
        /// Same two-line pattern as LogError, but at Warn level.
        /// </summary>
        internal void LogWarning(string format, params object[] args) {
            string log = string.Format(format, args);
            LoggerSingleton<AppLogger>.Warn("#" + LogPrefix + "#" + log);
            LoggerSingleton<AppLogger>.Info("#"+LogPrefix+"#"+StackTraceUtility.ExtractStackTrace());
        }

        /// <summary>
        /// With no args, the format string is logged as-is instead of going through string.Format,
        /// so literal braces in a plain message are not parsed as placeholders.
        /// </summary>
        internal void LogInfo(string format, params object[] args) {
            string log;
            if(args.Length > 0) {
                log = string.Format(format, args);
            } else {
                log = format;
            }
            LoggerSingleton<AppLogger>.Info("#"+LogPrefix+"#"+log);
        }
    }
}
