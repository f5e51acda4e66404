/*
 * Fans analytics events out to a static list of SDKBridgeEventSenderBase objects. Callers use the
 * static OnXxx methods, and each one wraps its arguments in a lambda and hands it to
 * ForEachSender, which runs it on every registered sender in turn. InitEventSender fills the list
 * and ClearEventSender empties it, and the list is the only state these methods share. Until
 * InitEventSender has run, or after ClearEventSender, every event reaches no sender and is dropped
 * without notice. Dispatch is synchronous on the caller's thread.
 */
using System;
using System.Collections.Generic;
using Telnenex.SailCraft.Game.Achieve;
using Telnenex.SailCraft.Game.Chest;
using Telnenex.SailCraft.Game.Mission;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Shop;
using Telnenex.SailCraft.Structs;

namespace Telnenex.SailCraft.Bridge
{
    /// <summary>
    /// Hands SDKBridge's analytics events to every registered SDKBridgeEventSenderBase, in the
    /// order they were registered. Each OnXxx calls the sender method of the same name (the
    /// senders spell three of them differently: OnSpellSkillOperation, OnTuitionSencond...). A
    /// sender that throws is logged and the others still get the event.
    /// </summary>
    public static class SDKBridgeEventSenderUtils
    {
        /// <summary>
        /// Static, so one list serves the whole process; an empty list makes every OnXxx call a
        /// no-op.
        /// </summary>
        private static List<SDKBridgeEventSenderBase> mEventSenders = new List<SDKBridgeEventSenderBase>();

        /// <summary>
        /// Registers and initializes the senders once; later calls do nothing until
        /// ClearEventSender.
        /// </summary>
        public static void InitEventSender()
        {
            // Checking the count keeps a second call from creating and initializing a second
            // sender.
            if (mEventSenders.Count > 0)
            {
                return;
            }

            SDKBridgeEventSenderBase sender = new TelnenexAnalysticsEventSender();
            // Init runs before Add, so if Init throws, the exception leaves this method with the
            // list still empty and a later call tries again.
            sender.Init();
            mEventSenders.Add(sender);
        }

        /// <summary>
        /// Each sender's Clear runs before the list is emptied; if one Clear throws, the exception
        /// escapes, later senders are not cleared and the list keeps all of them.
        /// </summary>
        public static void ClearEventSender()
        {
            foreach (SDKBridgeEventSenderBase sender in mEventSenders)
            {
                sender.Clear();
            }
            mEventSenders.Clear();
        }

        private static void ForEachSender(Action<SDKBridgeEventSenderBase> action)
        {
            // Iterating a copy means a sender that calls InitEventSender or ClearEventSender while
            // handling an event doesn't break the loop with a changed-collection exception; the
            // copy still holds every sender present at the start.
            foreach (SDKBridgeEventSenderBase sender in mEventSenders.ToArray())
            {
                try
                {
                    action(sender);
                }
                catch (Exception ex)
                {
                    // The warning names the sender by LogPrefix and includes the exception;
                    // nothing is rethrown, so callers never see a sender's failure.
                    LoggerSingleton<AppLogger>.Warn("[SDKBridgeEventSenderUtils] {0} failed: {1}", sender.LogPrefix, ex);
                }
            }
        }

        public static void OnApplicationFocus(bool focus)
        {
            // focus is captured by the lambda, and the same value reaches every sender.
            ForEachSender(sender => sender.OnApplicationFocus(focus));
        }

        public static void OnApplicationPause(bool pause)
        {
            ForEachSender(sender => sender.OnApplicationPause(pause));
        }

        /// <summary>
        /// Quit and reboot carry no data; each sender gets the bare call.
        /// </summary>
        public static void OnApplicationQuit()
        {
            ForEachSender(sender => sender.OnApplicationQuit());
        }

        public static void OnRebootGame()
        {
            ForEachSender(sender => sender.OnRebootGame());
        }

        /// <summary>
        /// The two strings pass through untouched; this method neither joins nor trims them.
        /// </summary>
        public static void OnException(string condition, string stackTrace)
        {
            ForEachSender(sender => sender.OnException(condition, stackTrace));
        }

        /// <summary>
        /// When the caller leaves out description, each sender receives null.
        /// </summary>
        public static void OnLogin(string result, int timeCost, string description = null)
        {
            ForEachSender(sender => sender.OnLogin(result, timeCost, description));
        }

        /// <summary>
        /// Same argument shape as OnLogin but routed to the sender's own OnLoginSDK, so the two
        /// stay separate events.
        /// </summary>
        public static void OnLoginSDK(string result, int timeCost, string description = null)
        {
            ForEachSender(sender => sender.OnLoginSDK(result, timeCost, description));
        }

        /// <summary>
        /// Takes no time value, unlike OnLogin and OnLoginSDK; only result and an optional
        /// description go out.
        /// </summary>
        public static void OnCheckLogin(string result, string description = null)
        {
            ForEachSender(sender => sender.OnCheckLogin(result, description));
        }

        public static void OnConnectGameServer(string result, string description = null)
        {
            ForEachSender(sender => sender.OnConnectGameServer(result, description));
        }

        /// <summary>
        /// timeCost is an int here, while the load and download events take long milliseconds; the
        /// values are passed without conversion.
        /// </summary>
        public static void OnLoginGameServer(string result, int timeCost, string description = null)
        {
            ForEachSender(sender => sender.OnLoginGameServer(result, timeCost, description));
        }

        public static void OnLoadResource(string result, long costTimeInMilliseconds)
        {
            ForEachSender(sender => sender.OnLoadResource(result, costTimeInMilliseconds));
        }

        /// <summary>
        /// loadTimes goes through as given; no counting or retry happens in this class.
        /// </summary>
        public static void OnChecklistDownload(string result, string description, long costTimeInMilliseconds, int loadTimes)
        {
            ForEachSender(sender => sender.OnChecklistDownload(result, description, costTimeInMilliseconds, loadTimes));
        }

        /// <summary>
        /// assetBundleIndexInDownloadList and downloadTimes are forwarded in that order; swapping
        /// the two int arguments at a call site would still compile and send them swapped.
        /// </summary>
        public static void OnAssetbundleDownload(string result, string bundleName, string description, long costTimeInMilliseconds, int assetBundleIndexInDownloadList, int downloadTimes)
        {
            ForEachSender(sender => sender.OnAssetbundleDownload(result, bundleName, description, costTimeInMilliseconds, assetBundleIndexInDownloadList, downloadTimes));
        }

        /// <summary>
        /// The First variants have the same parameters as their plain twins and go to separate
        /// sender methods; choosing between them is left to the caller.
        /// </summary>
        public static void OnFirstChecklistDownload(string result, string description, long costTimeInMilliseconds, int loadTimes)
        {
            ForEachSender(sender => sender.OnFirstChecklistDownload(result, description, costTimeInMilliseconds, loadTimes));
        }

        public static void OnFirstAssetbundleDownload(string result, string bundleName, string description, long costTimeInMilliseconds, int assetBundleIndexInDownloadList, int downloadTimes)
        {
            ForEachSender(sender => sender.OnFirstAssetbundleDownload(result, bundleName, description, costTimeInMilliseconds, assetBundleIndexInDownloadList, downloadTimes));
        }

        /// <summary>
        /// As with OnLoginSDK, description is null when omitted.
        /// </summary>
        public static void OnFirstLoginSDK(string result, int timeCost, string description = null)
        {
            ForEachSender(sender => sender.OnFirstLoginSDK(result, timeCost, description));
        }

        public static void OnFirstCheckLogin(string result, string description = null)
        {
            ForEachSender(sender => sender.OnFirstCheckLogin(result, description));
        }

        /// <summary>
        /// Takes no time value, like OnConnectGameServer.
        /// </summary>
        public static void OnFirstConnectGameServer(string result, string description = null)
        {
            ForEachSender(sender => sender.OnFirstConnectGameServer(result, description));
        }

        public static void OnFirstLoginGameServer(string result, int timeCost, string description = null)
        {
            ForEachSender(sender => sender.OnFirstLoginGameServer(result, timeCost, description));
        }

        /// <summary>
        /// From here on, the First events take only a result and a long millisecond cost.
        /// </summary>
        public static void OnFirstQueryBattleShipList(string result, long costTimeInMilliseconds)
        {
            ForEachSender(sender => sender.OnFirstQueryBattleShipList(result, costTimeInMilliseconds));
        }

        public static void OnFirstQueryLineupInfo(string result, long costTimeInMilliseconds)
        {
            ForEachSender(sender => sender.OnFirstQueryLineupInfo(result, costTimeInMilliseconds));
        }

        public static void OnFirstQueryDonationInfo(string result, long costTimeInMilliseconds)
        {
            ForEachSender(sender => sender.OnFirstQueryDonationInfo(result, costTimeInMilliseconds));
        }

        /// <summary>
        /// The bind and query third-party events use the same result and long cost pair.
        /// </summary>
        public static void OnFirstBindThirdPartyAccount(string result, long costTimeInMilliseconds)
        {
            ForEachSender(sender => sender.OnFirstBindThirdPartyAccount(result, costTimeInMilliseconds));
        }

        public static void OnFirstQueryThirdPartyUserInfo(string result, long costTimeInMilliseconds)
        {
            ForEachSender(sender => sender.OnFirstQueryThirdPartyUserInfo(result, costTimeInMilliseconds));
        }

        public static void OnFirstLoadCommonResource(string result, long costTimeInMilliseconds)
        {
            ForEachSender(sender => sender.OnFirstLoadCommonResource(result, costTimeInMilliseconds));
        }

        /// <summary>
        /// Each First load event has the same two parameters, so a call made to the wrong one still
        /// compiles; only the method name tells them apart.
        /// </summary>
        public static void OnFirstLoadSeaSurfaceInHometown(string result, long costTimeInMilliseconds)
        {
            ForEachSender(sender => sender.OnFirstLoadSeaSurfaceInHometown(result, costTimeInMilliseconds));
        }

        public static void OnFirstLoadFunctionShips(string result, long costTimeInMilliseconds)
        {
            ForEachSender(sender => sender.OnFirstLoadFunctionShips(result, costTimeInMilliseconds));
        }

        public static void OnFirstLoadBattleShipsInFormation(string result, long costTimeInMilliseconds)
        {
            ForEachSender(sender => sender.OnFirstLoadBattleShipsInFormation(result, costTimeInMilliseconds));
        }

        public static void OnFirstLoadUITownhud(string result, long costTimeInMilliseconds)
        {
            ForEachSender(sender => sender.OnFirstLoadUITownhud(result, costTimeInMilliseconds));
        }

        public static void OnFirstLoadResource(string result, long costTimeInMilliseconds)
        {
            ForEachSender(sender => sender.OnFirstLoadResource(result, costTimeInMilliseconds));
        }

        public static void OnFirstEnterHometown(string result, long costTimeInMilliseconds)
        {
            ForEachSender(sender => sender.OnFirstEnterHometown(result, costTimeInMilliseconds));
        }

        /// <summary>
        /// Each shop event passes its item straight through; the item is not checked for null here.
        /// </summary>
        public static void OnShopBuyChest(ChestShopItem item, ChestResult chestResult)
        {
            ForEachSender(sender => sender.OnShopBuyChest(item, chestResult));
        }

        public static void OnShopBuyCoin(GoldShopItem item)
        {
            ForEachSender(sender => sender.OnShopBuyCoin(item));
        }

        public static void OnShopBuyBattleShip(BattleShipShopItem item)
        {
            ForEachSender(sender => sender.OnShopBuyBattleShip(item));
        }

        /// <summary>
        /// Begin and Result both carry orderId; nothing here stores it or pairs the two calls.
        /// </summary>
        public static void OnShopBuyGemBegin(IAPShopItem item, string orderId)
        {
            ForEachSender(sender => sender.OnShopBuyGemBegin(item, orderId));
        }

        public static void OnShopBuyGemResult(string result, IAPShopItem item, string orderId)
        {
            ForEachSender(sender => sender.OnShopBuyGemResult(result, item, orderId));
        }

        /// <summary>
        /// The only shop event without arguments.
        /// </summary>
        public static void OnUIMyShopOpenned()
        {
            ForEachSender(sender => sender.OnUIMyShopOpenned());
        }

        public static void OnUIMyShopChestItemClick(ChestShopItem item)
        {
            ForEachSender(sender => sender.OnUIMyShopChestItemClick(item));
        }

        public static void OnUIMyShopGoldItemClick(GoldShopItem item)
        {
            ForEachSender(sender => sender.OnUIMyShopGoldItemClick(item));
        }

        public static void OnUIMyShopIAPItemClick(IAPShopItem item)
        {
            ForEachSender(sender => sender.OnUIMyShopIAPItemClick(item));
        }

        /// <summary>
        /// guildName and cost default to null, so a caller can send just the operation and guild
        /// id.
        /// </summary>
        public static void OnGuildOperation(string operation, string guildId, string guildName = null, CostStruct cost = null)
        {
            ForEachSender(sender => sender.OnGuildOperation(operation, guildId, guildName, cost));
        }

        /// <summary>
        /// The ship operation events share one shape: an operation string, the typed ship model and
        /// a CostStruct, with no default for cost.
        /// </summary>
        public static void OnMotherShipOperation(string operation, MotherShipModel shipModel, CostStruct cost)
        {
            ForEachSender(sender => sender.OnMotherShipOperation(operation, shipModel, cost));
        }

        public static void OnLabShipOperation(string operation, LabShipModel shipModel, CostStruct cost)
        {
            ForEachSender(sender => sender.OnLabShipOperation(operation, shipModel, cost));
        }

        /// <summary>
        /// chestResult is an extra optional argument, null when left out.
        /// </summary>
        public static void OnExplorationShipOperation(string operation, ExplorationShipModel shipModel, CostStruct cost, ChestResult chestResult = null)
        {
            ForEachSender(sender => sender.OnExplorationShipOperation(operation, shipModel, cost, chestResult));
        }

        /// <summary>
        /// collectCount defaults to 0, so a call without it can't be told apart from one that
        /// passes 0.
        /// </summary>
        public static void OnMerchantShipOperation(string operation, MerchantShipModel shipModel, CostStruct cost, int collectCount = 0)
        {
            ForEachSender(sender => sender.OnMerchantShipOperation(operation, shipModel, cost, collectCount));
        }

        public static void OnGuildShipOperation(string operation, GuildShipModel shipModel, CostStruct cost)
        {
            ForEachSender(sender => sender.OnGuildShipOperation(operation, shipModel, cost));
        }

        public static void OnEnergyShipOperation(string operation, EnergyShipModel shipModel, CostStruct cost)
        {
            ForEachSender(sender => sender.OnEnergyShipOperation(operation, shipModel, cost));
        }

        public static void OnBattleShipOperation(string operation, BattleShipModel shipModel, CostStruct cost)
        {
            ForEachSender(sender => sender.OnBattleShipOperation(operation, shipModel, cost));
        }

        /// <summary>
        /// Carries only the operation string; the name is spelt OnLinUpOperation on both sides.
        /// </summary>
        public static void OnLinUpOperation(string operation)
        {
            ForEachSender(sender => sender.OnLinUpOperation(operation));
        }

        public static void OnDailyTaskOperation(string operation, MissionItem item)
        {
            ForEachSender(sender => sender.OnDailyTaskOperation(operation, item));
        }

        /// <summary>
        /// sectionId goes through beside the item and isn't checked against the item.
        /// </summary>
        public static void OnAchievementOperation(string operation, AchievementItem item, int sectionId)
        {
            ForEachSender(sender => sender.OnAchievementOperation(operation, item, sectionId));
        }

        /// <summary>
        /// friendUin is an int, as are rivalUin, winnerUin and viewUin in the events below.
        /// </summary>
        public static void OnFriendOperation(string operation, int friendUin)
        {
            ForEachSender(sender => sender.OnFriendOperation(operation, friendUin));
        }

        public static void OnPlaybackOperation(string operation, string battleId, int viewUin)
        {
            ForEachSender(sender => sender.OnPlaybackOperation(operation, battleId, viewUin));
        }

        /// <summary>
        /// Callers must use this spelling, Opeartion, while the call inside already uses the
        /// sender's Operation; renaming this method changes only its call sites.
        /// </summary>
        public static void OnSpellSkillOpeartion(string operation, SkillProtype protype, CostStruct cost)
        {
            ForEachSender(sender => sender.OnSpellSkillOperation(operation, protype, cost));
        }

        public static void OnChangePlayerName(string nameBefore, string nameAfter, CostStruct cost)
        {
            ForEachSender(sender => sender.OnChangePlayerName(nameBefore, nameAfter, cost));
        }

        /// <summary>
        /// Begin takes the rival, and End takes the result, the winner and an int timeCost, so
        /// these are two separate calls that a caller pairs itself.
        /// </summary>
        public static void OnBattleBegin(string battleType, int rivalUin)
        {
            ForEachSender(sender => sender.OnBattleBegin(battleType, rivalUin));
        }

        public static void OnBattleEnd(string battleType, string result, int winnerUin, int timeCost)
        {
            ForEachSender(sender => sender.OnBattleEnd(battleType, result, winnerUin, timeCost));
        }

        public static void OnTuitionDone(string tuitionKey, long tuitionCostTimeInSeconds)
        {
            ForEachSender(sender => sender.OnTuitionDone(tuitionKey, tuitionCostTimeInSeconds));
        }

        /// <summary>
        /// The tuition behaviour events all take a step number and its name; step is forwarded as
        /// given, with no range check.
        /// </summary>
        public static void OnTuitionSplashBattleBehavior(int step, string stepName)
        {
            ForEachSender(sender => sender.OnTuitionSplashBattleBehavior(step, stepName));
        }

        /// <summary>
        /// The public name says Second while the forwarded call uses Sencond, so a search for
        /// either spelling finds only one side.
        /// </summary>
        public static void OnTuitionSecondBattleBehavior(int step, string stepName)
        {
            ForEachSender(sender => sender.OnTuitionSencondBattleBehavior(step, stepName));
        }

        /// <summary>
        /// timeCost is a float here, unlike the int timeCost of OnBattleEnd and OnLogin; no
        /// conversion is made.
        /// </summary>
        public static void OnTuitionSecondBattleWin(int roundCount, float timeCost)
        {
            ForEachSender(sender => sender.OnTuitionSencondBattleWin(roundCount, timeCost));
        }

        public static void OnTuitionLeagueUpgradeBehavior(int step, string stepName)
        {
            ForEachSender(sender => sender.OnTuitionLeagueUpgradeBehavior(step, stepName));
        }

        public static void OnTuitionOpenBoxBehavior(int step, string stepName)
        {
            ForEachSender(sender => sender.OnTuitionOpenBoxBehavior(step, stepName));
        }

        public static void OnTuitionBattleShipTakeupBehavior(int step, string stepName)
        {
            ForEachSender(sender => sender.OnTuitionBattleShipTakeupBehavior(step, stepName));
        }

        public static void OnTuitionThirdBattleBehavior(int step, string stepName)
        {
            ForEachSender(sender => sender.OnTuitionThirdBattleBehavior(step, stepName));
        }

        public static void OnTuitionMainQuestBehavior(int step, string stepName)
        {
            ForEachSender(sender => sender.OnTuitionMainQuestBehavior(step, stepName));
        }

        /// <summary>
        /// levelBefore and levelAfter go out as given; nothing here compares them or checks that
        /// they differ.
        /// </summary>
        public static void OnLeagueOperation(string operation, int levelBefore, int levelAfter)
        {
            ForEachSender(sender => sender.OnLeagueOperation(operation, levelBefore, levelAfter));
        }

        /// <summary>
        /// channel is forwarded as a plain string; no set of allowed values is checked here.
        /// </summary>
        public static void OnEnterChat(string channel)
        {
            ForEachSender(sender => sender.OnEnterChat(channel));
        }

        /// <summary>
        /// levelBefore is the only level passed as its own argument.
        /// </summary>
        public static void OnPlayerLevelUp(PlayerModel player, int levelBefore)
        {
            ForEachSender(sender => sender.OnPlayerLevelUp(player, levelBefore));
        }

        /// <summary>
        /// Last event: only an operation string, as with OnLinUpOperation.
        /// </summary>
        public static void OnNetworkOperation(string operation)
        {
            ForEachSender(sender => sender.OnNetworkOperation(operation));
        }
    }
}
