// Stand-in for the game's servers: missions (dtls, dthb), achievements (lach, achb), main quest (mmin, rmmr), tutorial state (nbgd).
using System;
using System.Collections;
using MELVITIA.Neton;

namespace GameServerStandIn
{
    /// <summary>
    /// State: "missions" [MissionItem rows: dt_id, dt_target, dt_currentpg, dt_award{dt_awardtype, award}, ..., and
    /// the server's own dt_refresh_time (unix seconds) while a claimed slot waits];
    /// "achievements" [{id, amount, subachievementlist:[{id, status, get, target_amount, award_gem}]}];
    /// "main_quest" {mission_id, mission_finish, recieve_reward, mission_progress_data, and the server's own begin_time};
    /// "main_quest_cooldowns" {condition id: seconds}. Progress is the client's and the state's, a cool-down's the
    /// seconds gone: the server only pays out what the state says is complete.
    /// </summary>
    public partial class Handlers
    {
        private void RegisterTasks()
        {
            On<NetonMsgMissionList>(r => Ok(Data("missionlist", MissionRows(PlayerState.List(mState.Root, "missions")))));
            On<NetonMsgGetMissionPrize>(ClaimMission);
            On<NetonMsgAchieveList>(r => Ok(Data("achievementlist", PlayerState.Copy(PlayerState.List(mState.Root, "achievements")))));
            On<NetonMsgGetAchievePrize>(ClaimAchievement);
            On<NetonMsgMainQuest>(r => Ok(Data("main_mission", PlayerState.Copy(MainQuest()))));
            On<NetonMsgClaimMainQuest>(ClaimMainQuest);
            On<NetonMsgTuition>(r =>
            {
                mState.Info["newbie_guide"] = r.Int("newbie_guide");
                return Ok(new Hashtable());
            });
        }

        /// <summary>
        /// dthb (dtid): a mission whose dt_currentpg reached dt_target pays dt_award (dt_awardtype gold, gem,
        /// mineral or honor: award); its slot then starts over at progress 0 and waits (dt_countdown, as the
        /// client's MissionItem counts it) until the next UTC day. The answer's missionlist holds that slot
        /// only: the client reloads the claimed mission from the first entry and appends the rest as new.
        /// </summary>
        private Hashtable ClaimMission(Request r)
        {
            ArrayList missions = PlayerState.List(mState.Root, "missions");
            Hashtable mission = mState.FindById(missions, "dt_id", r.Int("dtid"));
            if (mission == null || PlayerState.ToInt(mission["dt_currentpg"]) < PlayerState.ToInt(mission["dt_target"])
                || PlayerState.ToLong(mission["dt_refresh_time"]) > PlayerState.Now())
            {
                return Error(NetonServerStatusCode.FAILURE, "mission not complete");
            }
            Hashtable award = PlayerState.Table(mission, "dt_award");
            string type = award["dt_awardtype"] as string;
            if (type == "gold" || type == "gem" || type == "mineral" || type == "honor")
            {
                mState.Add(type, PlayerState.ToInt(award["award"]));
            }
            mission["dt_currentpg"] = 0;
            mission["dt_refresh_time"] = (PlayerState.Now() / 86400 + 1) * 86400;
            return OkChanged(Data("missionlist", MissionRows(new ArrayList { mission })));
        }

        /// <summary>
        /// Copies of mission rows as the client reads them: dt_countdown = seconds left until the slot's
        /// dt_refresh_time (0 once passed).
        /// </summary>
        private static ArrayList MissionRows(ArrayList missions)
        {
            var rows = (ArrayList)PlayerState.Copy(missions);
            foreach (Hashtable row in rows)
            {
                row["dt_countdown"] = Math.Max(0, PlayerState.ToLong(row["dt_refresh_time"]) - PlayerState.Now());
                row.Remove("dt_refresh_time");
            }
            return rows;
        }

        /// <summary>
        /// achb (id, sectionid): a reached section (status 1) not yet taken (get 0) pays the gem of its section in
        /// the Achievement table (the state's award_gem when the table lacks it).
        /// </summary>
        private Hashtable ClaimAchievement(Request r)
        {
            Hashtable achievement = mState.FindById(PlayerState.List(mState.Root, "achievements"), "id", r.Int("id"));
            Hashtable section = achievement == null ? null : mState.FindById(PlayerState.List(achievement, "subachievementlist"), "id", r.Int("sectionid"));
            if (section == null || PlayerState.ToInt(section["status"]) != 1 || PlayerState.ToInt(section["get"]) != 0)
            {
                return Error(NetonServerStatusCode.FAILURE, "nothing to claim");
            }
            section["get"] = 1;
            Hashtable staticAchievement = mStatic.Row("Achievement", "id", achievement["id"]);
            Hashtable staticSection = staticAchievement == null ? null : mState.FindById(staticAchievement["sections"] as ArrayList, "id", section["id"]);
            int gem = PlayerState.ToInt(staticSection != null ? staticSection["gem"] : section["award_gem"]);
            mState.Add("gem", gem);
            return OkChanged(Data("award_data", Data("achievement_id", achievement["id"], "award", Data("gem", gem))));
        }

        /// <summary>
        /// rmmr (main_mission_id): the current quest, when finished and not yet claimed, pays the MainMission
        /// reward (gold/gem counts; a ship's cards → data.ship_battle; a chest → its chest_result) and
        /// the MainMission with the next number becomes current, begun now, its conditions at progress 0 of the
        /// state's main_quest_cooldowns seconds (by condition id; 1 where it gives none).
        /// </summary>
        private Hashtable ClaimMainQuest(Request r)
        {
            Hashtable quest = MainQuest();
            if (PlayerState.ToInt(quest["mission_id"]) != r.Int("main_mission_id") || PlayerState.ToInt(quest["mission_finish"]) != 1
                || PlayerState.ToInt(quest["recieve_reward"]) == 1)
            {
                return Error(NetonServerStatusCode.FAILURE, "quest not claimable");
            }
            Hashtable row = mStatic.Row("MainMission", "id", quest["mission_id"]) ?? new Hashtable();
            Hashtable reward = PlayerState.Table(row, "reward");
            var data = new Hashtable();
            foreach (string key in new[] { "gold", "gem", "mineral", "honor" })
            {
                mState.Add(key, PlayerState.ToInt(PlayerState.Table(reward, key)["count"]));
            }
            Hashtable shipReward = reward["ship"] as Hashtable;
            Hashtable shipProtype = shipReward == null ? null : mStatic.BattleShipByCode(shipReward["ship_code"] as string, 1);
            if (shipProtype != null)
            {
                data["ship_battle"] = PlayerState.Copy(AddCards(PlayerState.ToInt(shipProtype["id"]), PlayerState.ToInt(shipReward["count"])));
            }
            else if (reward["chest"] is Hashtable)
            {
                data["chest_league_level"] = PlayerState.ToInt(((Hashtable)reward["chest"])["league_level"]);
                data["chest_result"] = OpenChest(((Hashtable)reward["chest"])["chest_id"] as string, PlayerState.ToInt(data["chest_league_level"]));
            }
            quest["recieve_reward"] = 1;
            Hashtable next = mStatic.Row("MainMission", "number", PlayerState.ToInt(row["number"]) + 1);
            if (next != null)
            {
                var progress = new Hashtable();
                foreach (object condition in PlayerState.List(next, "conditions"))
                {
                    object wait = PlayerState.Table(mState.Root, "main_quest_cooldowns")[System.Convert.ToString(condition)];
                    progress[System.Convert.ToString(condition)] = Data("target", wait == null ? 1 : PlayerState.ToInt(wait), "progress", 0);
                }
                mState.Root["main_quest"] = Data("mission_id", next["id"], "mission_finish", 0, "recieve_reward", 0, "mission_progress_data", progress,
                    "begin_time", PlayerState.Now());
            }
            data["main_mission"] = PlayerState.Copy(MainQuest());
            return OkChanged(data);
        }

        /// <summary>
        /// The state's main quest brought up to now: each cool-down condition (MainMissionCondition type 1) has
        /// as progress the seconds gone since the quest's begin_time (a state file's quest without one began its
        /// largest progress ago), up to its target; the quest is finished once every condition reached its target.
        /// </summary>
        private Hashtable MainQuest()
        {
            Hashtable quest = PlayerState.Table(mState.Root, "main_quest");
            Hashtable conditions = PlayerState.Table(quest, "mission_progress_data");
            if (!quest.ContainsKey("begin_time"))
            {
                long gone = 0;
                foreach (Hashtable condition in conditions.Values)
                {
                    gone = Math.Max(gone, PlayerState.ToLong(condition["progress"]));
                }
                quest["begin_time"] = PlayerState.Now() - gone;
            }
            bool finished = true;
            foreach (DictionaryEntry entry in conditions)
            {
                Hashtable condition = (Hashtable)entry.Value;
                Hashtable row = mStatic.Row("MainMissionCondition", "id", entry.Key);
                if (row != null && PlayerState.ToInt(row["type"]) == 1)
                {
                    condition["progress"] = Math.Min(PlayerState.ToLong(condition["target"]), PlayerState.Now() - PlayerState.ToLong(quest["begin_time"]));
                }
                finished &= PlayerState.ToLong(condition["progress"]) >= PlayerState.ToLong(condition["target"]);
            }
            if (finished)
            {
                quest["mission_finish"] = 1;
            }
            return quest;
        }
    }
}
