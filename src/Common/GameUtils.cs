/*
 * Game-wide helpers that turn remaining time, and gold or mineral costs, into gem prices. They
 * also pick the battle music track and the sea-surface prefab from both players' league levels,
 * medal counts and Uin. The price math reads the global config rate and the database's piecewise
 * exchange table. The battle picks use no randomness, so the same two players always get the same
 * result, and during the guide the defaults are returned.
 */
using DG.Tweening;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.GameState;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Structs;
using UnityEngine;

namespace Telnenex.SailCraft.Common {
    public static class GameUtils {
        public const int CHANGE_NEXT_TIPS_DURATION = 8;
        /// <summary>
        /// 剩余时间 (秒) 兑换多少宝石
        /// </summary>
        /// <returns></returns>
        public static int GetGemCostByLeftTime(int timeInSecond) {

            if (timeInSecond <= 0) { // 0 秒则返回 0 （防止后台时间没有及时更新导致 0 秒兑换需要 1 个宝石)
                return 0;
            }

            // A zero rate would divide by zero, so time is not charged at all.
            if (SailCraftGlobalConfig.Instance.timeInSecondToGemRate == 0) {
                return 0;
            }

            // Rounds up. With a rate of 60, 61 seconds gives 61 / 60 = 1.02, so 2 gems, and
            // exactly 60 seconds gives 1 gem.
            float gemCount = timeInSecond / (float)SailCraftGlobalConfig.Instance.timeInSecondToGemRate;
            return Mathf.CeilToInt(gemCount);
        }

        /// <summary>
        /// 资源转换为宝石数
        /// </summary>
        /// <param name="cost"></param>
        /// <returns></returns>
        private static int GetResourceExchangeToGemCount(CommonCost cost) {
            // Treats the config as a piecewise-linear curve. resourceRanges[i] and gemRanges[i]
            // are matching breakpoints, and the amount is mapped onto the segment that holds it.
            // Other cost types give 0.
            if (cost.type == EnumCostType.Gold || cost.type == EnumCostType.Mineral) {
                int inputResource = cost.amount;
                if (inputResource <= 0) {
                    return 0;
                }
                // Both arrays are read with the same index, so gemRanges must be at least as long
                // as resourceRanges.
                int[] resourceRanges = DataBase.Instance.ResourceGemExchangeConfig.resourceRanges;
                int[] gemRanges = DataBase.Instance.ResourceGemExchangeConfig.gemRanges;

                int integral = 0;

                // integral ends as the index i whose range (resourceRanges[i-1],
                // resourceRanges[i]] holds the amount, or as the last index when the amount is
                // above every breakpoint. An amount at or below resourceRanges[0] leaves it 0.
                // Later matches overwrite earlier ones, so the breakpoints are expected to
                // increase.
                for (int i = 0; i < resourceRanges.Length; i++) {
                    if (i > 0 && inputResource > resourceRanges[i - 1] && inputResource <= resourceRanges[i]) {
                        integral = i;
                    }

                    if (i == resourceRanges.Length - 1 && inputResource > resourceRanges[i]) {
                        integral = i;
                    }
                }

                // Example with resourceRanges {100, 1000} and gemRanges {1, 5}: 550 falls in
                // segment 1, inverseSlope = 900 / 4 = 225 resource per gem, deltaX = 450 / 225 =
                // 2, and the result is ceil(1 + 2) = 3. Above the last breakpoint, the last
                // segment's slope keeps extending the line.
                if (integral > 0) {
                    decimal inverseSlope = new decimal(0);
                    // A flat or falling gem segment leaves inverseSlope at 0. deltaX then stays 0,
                    // and the price is just the segment's starting gem count.
                    if ((gemRanges[integral] - gemRanges[integral - 1]) > 0) {
                        inverseSlope = decimal.Divide((resourceRanges[integral] - resourceRanges[integral - 1]),
                            (gemRanges[integral] - gemRanges[integral - 1]));
                    }

                    decimal deltaX = new decimal(0);
                    if (inverseSlope > new decimal(0)) {
                        deltaX = decimal.Divide((inputResource - resourceRanges[integral - 1]), inverseSlope);
                    }
                    return decimal.ToInt32(decimal.Ceiling(gemRanges[integral - 1] + deltaX));

                } else {
                    // At or below the first breakpoint, the line starts from zero. With first
                    // breakpoints 100 and 1, inverseSlope = 100, so 30 resource costs ceil(0.3) =
                    // 1 gem. If gemRanges[0] is not positive, inverseSlope stays 1 and each unit
                    // of resource costs one gem.
                    decimal inverseSlope = new decimal(1);
                    if (gemRanges[integral] > 0) {
                        inverseSlope = decimal.Divide(resourceRanges[integral], gemRanges[integral]);
                    }

                    decimal deltaX = new decimal(0);
                    if (inverseSlope > new decimal(0)) {
                        deltaX = decimal.Divide(inputResource, inverseSlope);
                    }
                    return decimal.ToInt32(decimal.Ceiling(new decimal(0) + deltaX));
                }
            }
            return 0;
        }

        /// <summary>
        /// 总共兑换的宝石数
        /// </summary>
        /// <param name="costs"></param>
        /// <returns></returns>
        public static int GetExchangeToGemCount(params CommonCost[] costs) {
            // Gems count one for one, gold and mineral go through the exchange curve, and any
            // other type adds nothing. A null or empty argument gives 0.
            int sum = 0;
            if (costs != null && costs.Length > 0) {
                foreach (CommonCost cost in costs) {
                    if (cost.amount > 0) { // cost 数量小于 0 代表资源不足, 这时候兑换的宝石数应该为 0
                        switch (cost.type) {
                            case EnumCostType.Gem:
                                sum += cost.amount;
                                break;
                            case EnumCostType.Gold:
                            case EnumCostType.Mineral:
                                sum += GetResourceExchangeToGemCount(cost);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            return sum;
        }




        /// <summary>
        /// 获取联赛段位对应的战斗背景音乐
        /// </summary>
        /// <returns></returns>
        public static string GetPlayBattleBackgroundMusic(PlayerModel localPlayer, PlayerModel rivalPlayer) {
            string bgm = "bgm_bonusbattle_loop";
            if (GameStateMachine.Instance.InGuide) { // 首场战斗保持练习的背景音乐不变
                return bgm;
            }
            int localPlayerMedalNum = localPlayer.MedalNum;
            int rivalPlayerMedalNum = rivalPlayer.MedalNum;
            int localPlayerLeagueLevel = localPlayer.LeagueLevel;
            int rivalPlayerLeagueLevel = rivalPlayer.LeagueLevel;
            int maxLeagueLevel = Mathf.Max(localPlayerLeagueLevel, rivalPlayerLeagueLevel);
            string[] group1Bgm = new string[] { "bgm_bonusbattle_loop", "bgm_battle_loop" };
            string[] group2Bgm = new string[] { "bgm_stageboss_loop", "bgm_midboss_loop" };
            // The leading player's Uin drives the choice. The higher league wins. In the same
            // league, the higher medal count wins. On a full tie, the larger Uin is used.
            int randomValue = rivalPlayer.Uin;
            if (rivalPlayerLeagueLevel == localPlayerLeagueLevel) {
                if (localPlayerMedalNum == rivalPlayerMedalNum) {
                    randomValue = Mathf.Max(rivalPlayer.Uin, localPlayer.Uin);
                } else if (localPlayerMedalNum > rivalPlayerMedalNum) {
                    randomValue = localPlayer.Uin;
                } else {
                    randomValue = rivalPlayer.Uin;
                }
            } else if (maxLeagueLevel == rivalPlayerLeagueLevel) {
                randomValue = rivalPlayer.Uin;
            } else {
                randomValue = localPlayer.Uin;
            }
            // A max league of 1–11 picks from group 1 and 12–21 from group 2, by Uin modulo the
            // group size. For example, Uin 1005 in group 1 gives index 1, bgm_battle_loop. League
            // 22 and above always get one track, and a max league below 1 keeps the default set at
            // the start.
            if (1 <= maxLeagueLevel && maxLeagueLevel < 12) {
                bgm = group1Bgm[randomValue % group1Bgm.Length];
            } else if (maxLeagueLevel >= 12 && maxLeagueLevel < 22) {
                bgm = group2Bgm[randomValue % group2Bgm.Length];
            } else if (maxLeagueLevel >= 22) {
                bgm = "bgm_challengebattle_loop";
            }
            LoggerSingleton<AppLogger>.Info("LocalPlayerLeagueLevel is {0}, LocalPlayerMedalNum {1}, RivalPlayerLeagueLevel is {2}, RivalPlayerMedalNum is {3}, Bgm: {4}", localPlayerLeagueLevel, localPlayerMedalNum, rivalPlayerLeagueLevel, rivalPlayerMedalNum, bgm);
            return bgm;
        }

        /// <summary>
        /// 获取联赛段位对应的战斗背景海面名称
        /// </summary>
        /// <returns></returns>
        public static string GetPlayBattleSeaSurfaceName(PlayerModel localPlayer, PlayerModel rivalPlayer) {
            string sceneName = "prefab_level_default";
            if (GameStateMachine.Instance.InGuide) { // 首场战斗保持默认海面不变
                return sceneName;
            }
            int localPlayerMedalNum = localPlayer.MedalNum;
            int rivalPlayerMedalNum = rivalPlayer.MedalNum;
            int localPlayerLeagueLevel = localPlayer.LeagueLevel;
            int rivalPlayerLeagueLevel = rivalPlayer.LeagueLevel;
            int maxLeagueLevel = Mathf.Max(localPlayerLeagueLevel, rivalPlayerLeagueLevel);
            string[] group1SceneName = new string[] { "prefab_level_default", "prefab_level_ice" };
            string[] group2SceneName = new string[] { "prefab_level_desert", "prefab_level_ancient", "prefab_level_buddha" };
            int randomValue = rivalPlayer.Uin;
            if (localPlayerLeagueLevel == rivalPlayerLeagueLevel) {
                if (localPlayerMedalNum == rivalPlayerMedalNum) {
                    randomValue = Mathf.Max(rivalPlayer.Uin, localPlayer.Uin);
                } else if (localPlayerMedalNum > rivalPlayerMedalNum) {
                    randomValue = localPlayer.Uin;
                } else {
                    randomValue = rivalPlayer.Uin;
                }
            } else if (maxLeagueLevel == rivalPlayerLeagueLevel) {
                randomValue = rivalPlayer.Uin;
            } else {
                randomValue = localPlayer.Uin;
            }
            // Uses the same leader and league-band rules as the music choice, but group 2 holds
            // three scenes. So Uin 1005 gives 1005 % 3 = 0, prefab_level_desert, while in group 1
            // it gives 1005 % 2 = 1, prefab_level_ice.
            if (1 <= maxLeagueLevel && maxLeagueLevel < 12) {
                sceneName = group1SceneName[randomValue % group1SceneName.Length];
            } else if (maxLeagueLevel >= 12 && maxLeagueLevel < 22) {
                sceneName = group2SceneName[randomValue % group2SceneName.Length];
            } else if (maxLeagueLevel >= 22) {
                sceneName = "prefab_level_lava";
            }
            LoggerSingleton<AppLogger>.Debug("LocalPlayerLeagueLevel is {0}, LocalPlayerMedalNum {1}, RivalPlayerLeagueLevel is {2}, RivalPlayerMedalNum is {3}, SceneName: {4}", localPlayerLeagueLevel, localPlayerMedalNum, rivalPlayerLeagueLevel, rivalPlayerMedalNum, sceneName);
            return sceneName;
        }
    }
}
