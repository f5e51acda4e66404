// Stand-in for the game's servers: matching and online battle (mach, qtob, batt, batm, btpb, surr, btsy, bact) with the mchp/batp/bctp pushes and
// the pdot of a waiting promotion chest.
using System;
using System.Collections;
using MELVITIA.Neton;

namespace GameServerStandIn
{
    /// <summary>
    /// One battle at a time against the first of the state's "players" (login-shaped: info, leagueinfo, ships
    /// with lineup_battleships, lineup, spell_skill). The server keeps turns and the operation count, and
    /// tells what each shot hit (Operation's skill_chain). On the rival's turn the server pushes
    /// (batp) the rival's own shot: its first ship's nSkill1 (else pSkill1) at a cell of the player's grid not yet hit.
    /// qtob before the first shot drops the matched battle (and its pending mchp). The cells that each shot's skill
    /// covers count as hit on the other side's grid. The battle ends (battle_finish_type as BattleFinishType names them,
    /// battle_finish_uin the side that went down or gave up):
    /// - GameOverByFunction (2) when every cell of one side's ships is hit: that side loses;
    /// - GameOverByForceOver (3) on the player's surrender: the rival wins;
    /// - GameOverByRound (1) when both sides have had their round_count_limit turns (a turn that timed out counts):
    ///   the side whose ships have more cells not hit wins, the rival on equal counts (the player, who moves first,
    ///   has to do better).
    /// A finished battle's table is kept for playback (btpb) in the state's "battles" {battle_id: table}.
    /// </summary>
    public partial class Handlers
    {
        private const int RoundTimeLimit = 30;
        private const int WinMedals = 30;
        private const int LoseMedals = 20;
        private const int GameOverByRound = 1;
        private const int GameOverByFunction = 2;
        private const int GameOverByForceOver = 3;
        private Hashtable mBattle;
        private Hashtable mBattleSent;
        private readonly System.Collections.Generic.HashSet<string> mPlayerGridHits = new System.Collections.Generic.HashSet<string>();
        private readonly System.Collections.Generic.HashSet<string> mRivalGridHits = new System.Collections.Generic.HashSet<string>();

        private void RegisterBattle()
        {
            On<NetonMsgMatch>(Match);
            On<NetonMsgQuitOnlineBattle>(r =>
            {
                if (mBattle != null && PlayerState.ToInt(BattleInfo["battle_operation_count"]) == 0)
                {
                    mBattle = null;
                }
                return Ok(new Hashtable());
            });
            On<NetonMsgBattle>(CastSkill);
            On<NetonMsgBattleTimeout>(TurnTimeout);
            On<NetonMsgBattlePlayback>(Playback);
            On<NetonMsgBattleSurrender>(Surrender);
            On<NetonMsgSyncBattleStatus>(r => mBattle == null || (string)BattleInfo["battle_id"] != r.Str("battle_id")
                ? Error(NetonServerStatusCode.GAME_OVER, "battle over") : Ok(BattleData()));
            On<NetonMsgChatInBattle>(ChatInBattle);
        }

        private Hashtable BattleInfo { get { return (Hashtable)mBattle["battle_info"]; } }

        private Hashtable Rival { get { return (Hashtable)mBattle["rival_player"]; } }

        private int RivalUin { get { return PlayerState.ToInt(PlayerState.Table(Rival, "info")["uin"]); } }

        /// <summary>
        /// mach: -106 with data.battle_id while a battle goes on; -107 (no rival) when the state has no players;
        /// else match 0 now and the mchp push (match 1 and the battle data) a second later.
        /// </summary>
        private Hashtable Match(Request r)
        {
            if (mBattle != null)
            {
                var busy = Error(NetonServerStatusCode.HAS_BATTLE_IS_GOING_ON, "a battle goes on");
                busy["data"] = Data("battle_id", BattleInfo["battle_id"]);
                return busy;
            }
            ArrayList players = PlayerState.List(mState.Root, "players");
            if (players.Count == 0)
            {
                return Error(NetonServerStatusCode.RIVAL_IN_BATTLE, "no rival");
            }
            Hashtable push = NewBattle((Hashtable)players[0], 1);
            push["match"] = 1;
            Hashtable battle = mBattle;
            r.AddPush(new NetonMsgMatchPush(), push, 1000, () => mBattle == battle);
            return Ok(Data("match", 0));
        }

        /// <summary>
        /// A battle of that type (1 online, 2 friend) against the rival (login-shaped data of "players") begins:
        /// the player's turn first; the battle data as the client loads it (each side's spell skills in use, with skill_id).
        /// </summary>
        private Hashtable NewBattle(Hashtable rival, int battleType)
        {
            Hashtable src = PlayerData();
            src["lineup"] = PlayerState.Copy(CurrentLineup());
            src["spell_skill"] = SpellSkillInUse(src);
            Hashtable rivalData = (Hashtable)PlayerState.Copy(rival);
            rivalData["spell_skill"] = SpellSkillInUse(rivalData);
            mBattle = Data(
                "src_player", src,
                "rival_player", rivalData,
                "battle_info", Data("battle_id", "battle" + mState.NextId(), "battle_type", battleType, "battle_start_time", PlayerState.Now(),
                    "round_time_limit", RoundTimeLimit, "round_count_limit", RoundCountLimit(), "whos_turn", mState.Uin, "round_time_left", RoundTimeLimit,
                    "battle_operation_count", 0, "turn_data_by_player", new ArrayList()),
                "battle_status", Data("src", Data("gridstatus", new ArrayList()), "rival", Data("gridstatus", new ArrayList())),
                "battleprocess", new ArrayList());
            mPlayerGridHits.Clear();
            mRivalGridHits.Clear();
            BattleInfo["turn_data_by_player"] = TurnData();
            mBattleSent = BattleData();
            return BattleData();
        }

        /// <summary>
        /// The battle as btsy and mchp send it, each side's battle_status gridstatus holding the cells hit on its
        /// grid (hit 1 a ship's cell, 2 a miss).
        /// </summary>
        private Hashtable BattleData()
        {
            Hashtable data = (Hashtable)PlayerState.Copy(mBattle);
            foreach (string side in new[] { "src", "rival" })
            {
                Hashtable player = side == "src" ? (Hashtable)mBattle["src_player"] : Rival;
                var cells = new System.Collections.Generic.HashSet<string>();
                foreach (Hashtable ship in Ships(player))
                {
                    foreach (Hashtable cell in PlayerState.List(ship, "position_list"))
                    {
                        cells.Add(PlayerState.ToInt(cell["x"]) + "," + PlayerState.ToInt(cell["y"]));
                    }
                }
                var grid = new ArrayList();
                foreach (string hit in side == "src" ? mPlayerGridHits : mRivalGridHits)
                {
                    string[] xy = hit.Split(',');
                    grid.Add(Data("x", int.Parse(xy[0]), "y", int.Parse(xy[1]), "hit", cells.Contains(hit) ? 1 : 2));
                }
                PlayerState.Table(PlayerState.Table(data, "battle_status"), side)["gridstatus"] = grid;
            }
            return data;
        }

        /// <summary>
        /// batt: on the player's turn with the right battle and operation count, the shot is accepted (data =
        /// its casting params, the turn passes to the rival) and, unless it sank the rival's last ship, the
        /// rival's shot follows as batp.
        /// </summary>
        private Hashtable CastSkill(Request r)
        {
            if (mBattle == null || (string)BattleInfo["battle_id"] != r.Str("battle_id"))
            {
                return Error(NetonServerStatusCode.GAME_OVER, "battle over");
            }
            if (PlayerState.ToInt(BattleInfo["whos_turn"]) != mState.Uin)
            {
                return Error(NetonServerStatusCode.FAILURE, "not your turn");
            }
            if (r.Int("battle_operation_count") != PlayerState.ToInt(BattleInfo["battle_operation_count"]))
            {
                return Error(NetonServerStatusCode.FAILURE, "stale operation count");
            }
            Hashtable target = r.Payload["target"] as Hashtable ?? new Hashtable();
            Hashtable cast = Operation(mState.Uin, RivalUin, r.Int("skill_id"), r.Int("ship_id"), r.Str("setinstallation_name"), target["pos"] as Hashtable);
            if (Sunk(Rival, mRivalGridHits) == Ships(Rival).Count || RoundsOver())
            {
                Hashtable finished = Sunk(Rival, mRivalGridHits) == Ships(Rival).Count ? Finish(cast, mState.Uin, GameOverByFunction)
                    : Finish(cast, RoundWinner(), GameOverByRound);
                PushPromotionDot(r, 0);
                return Ok(finished);
            }
            QueueRivalShot(r);
            return Ok(cast);
        }

        /// <summary>
        /// A won battle that leaves a promotion chest waiting lights its dot (pdot).
        /// </summary>
        private void PushPromotionDot(Request r, int delayMilliseconds)
        {
            if (PlayerState.List(PlayerState.Table(mState.Root, "league_promotion"), "league_level_list").Count > 0)
            {
                r.AddPush(new NetonMsgMessageDotPush(), Data("message_dot", MessageDot()), delayMilliseconds);
            }
        }

        /// <summary>
        /// Both sides have had round_count_limit turns (operations alternate, the player's first).
        /// </summary>
        private bool RoundsOver()
        {
            int limit = PlayerState.ToInt(BattleInfo["round_count_limit"]);
            return limit > 0 && PlayerState.ToInt(BattleInfo["battle_operation_count"]) >= 2 * limit;
        }

        /// <summary>
        /// The winner at the round limit: the side whose ships have more cells not hit; the rival on equal counts.
        /// </summary>
        private int RoundWinner()
        {
            return CellsNotHit((Hashtable)mBattle["src_player"], mPlayerGridHits) > CellsNotHit(Rival, mRivalGridHits) ? mState.Uin : RivalUin;
        }

        private static int CellsNotHit(Hashtable player, System.Collections.Generic.HashSet<string> hits)
        {
            int cells = 0;
            foreach (Hashtable ship in Ships(player))
            {
                foreach (Hashtable cell in PlayerState.List(ship, "position_list"))
                {
                    cells += hits.Contains(PlayerState.ToInt(cell["x"]) + "," + PlayerState.ToInt(cell["y"])) ? 0 : 1;
                }
            }
            return cells;
        }

        /// <summary>
        /// batm: the turn in time passes on (an invalid casting), then the rival shoots if it is its turn; at the round
        /// limit the battle ends.
        /// </summary>
        private Hashtable TurnTimeout(Request r)
        {
            if (mBattle == null || (string)BattleInfo["battle_id"] != r.Str("battle_id"))
            {
                return Error(NetonServerStatusCode.GAME_OVER, "battle over");
            }
            int inTurn = PlayerState.ToInt(BattleInfo["whos_turn"]);
            Hashtable cast = Operation(inTurn, inTurn == mState.Uin ? RivalUin : mState.Uin, 0, 0, string.Empty, null);
            cast["valid_casting"] = false;
            if (RoundsOver())
            {
                Hashtable finished = Finish(cast, RoundWinner(), GameOverByRound);
                PushPromotionDot(r, 0);
                return Ok(finished);
            }
            if (inTurn == mState.Uin)
            {
                QueueRivalShot(r);
            }
            return Ok(cast);
        }

        private void QueueRivalShot(Request r)
        {
            Hashtable grids = PlayerState.Table(PlayerState.Table(CurrentLineup() ?? new Hashtable(), "lineup_data"), "grids");
            int count = PlayerState.ToInt(BattleInfo["battle_operation_count"]);
            var random = new Random(count);
            int cols = Math.Max(1, PlayerState.ToInt(grids["cols"]));
            int rows = Math.Max(1, PlayerState.ToInt(grids["rows"]));
            int skillId = 0;
            int shipId = 0;
            ArrayList rivalShips = PlayerState.List(PlayerState.Table(Rival, "ships"), "lineup_battleships");
            if (rivalShips.Count > 0)
            {
                Hashtable ship = (Hashtable)rivalShips[0];
                shipId = PlayerState.ToInt(ship["id"]);
                Hashtable protype = mStatic.BattleShip(PlayerState.ToInt(ship["protype_id"]));
                if (protype != null)
                {
                    skillId = PlayerState.ToInt(protype["nSkill1"]) > 0 ? PlayerState.ToInt(protype["nSkill1"]) : PlayerState.ToInt(protype["pSkill1"]);
                }
            }
            var free = new ArrayList();
            for (int i = 0; i < cols * rows; i++)
            {
                if (!mPlayerGridHits.Contains(i % cols + "," + i / cols))
                {
                    free.Add(Data("x", i % cols, "y", i / cols));
                }
            }
            Hashtable pos = (Hashtable)free[random.Next(free.Count)];
            Hashtable shot = Operation(RivalUin, mState.Uin, skillId, shipId, string.Empty, pos);
            Hashtable battle = mBattle;
            if (Sunk((Hashtable)mBattle["src_player"], mPlayerGridHits) == Ships((Hashtable)mBattle["src_player"]).Count)
            {
                r.AddPush(new NetonMsgBattlePush(), Finish(shot, RivalUin, GameOverByFunction), 2000);
                return;
            }
            if (RoundsOver())
            {
                r.AddPush(new NetonMsgBattlePush(), Finish(shot, RoundWinner(), GameOverByRound), 2000);
                PushPromotionDot(r, 2000);
                return;
            }
            r.AddPush(new NetonMsgBattlePush(), shot, 2000, () => mBattle == battle);
        }

        /// <summary>
        /// Records one operation (casting params as the client reads them) and passes the turn on. A shot at a cell
        /// counts the cells that its skill covers there (SkillCells) as hit on the other side's grid and carries the
        /// skill_chain that the client plays: each cell hit (a ship's, hit 1 target_type 5) or missed (hit 2
        /// target_type 9), and the ships that it sank (which_die).
        /// </summary>
        private Hashtable Operation(int src, int rival, int skillId, int shipId, string installation, Hashtable pos)
        {
            int count = PlayerState.ToInt(BattleInfo["battle_operation_count"]) + 1;
            BattleInfo["battle_operation_count"] = count;
            BattleInfo["whos_turn"] = rival;
            BattleInfo["round_time_left"] = RoundTimeLimit;
            Hashtable cast = Data("battle_id", BattleInfo["battle_id"], "battle_operation_count", count, "src", src, "rival", rival,
                "skill_id", skillId, "ship_id", shipId, "whos_turn", rival, "battle_finish", false, "battle_winner_uin", 0,
                "valid_casting", true, "battle_finish_type", 0, "battle_finish_uin", 0, "turn_data_by_player", TurnData());
            if (!string.IsNullOrEmpty(installation))
            {
                cast["setinstallation_name"] = installation;
            }
            if (pos != null)
            {
                cast["origin_target"] = Data("type", 1, "pos", pos);
                Hashtable target = rival == mState.Uin ? (Hashtable)mBattle["src_player"] : Rival;
                System.Collections.Generic.HashSet<string> hits = rival == mState.Uin ? mPlayerGridHits : mRivalGridHits;
                var before = new System.Collections.Generic.HashSet<string>(hits);
                var cells = new ArrayList();
                foreach (string hitKey in SkillCells(skillId, target, hits, PlayerState.ToInt(pos["x"]), PlayerState.ToInt(pos["y"])))
                {
                    hits.Add(hitKey);
                    string[] xy = hitKey.Split(',');
                    Hashtable cell = Data("x", int.Parse(xy[0]), "y", int.Parse(xy[1]), "hit", 2, "target_type", 9);
                    cells.Add(cell);
                    foreach (Hashtable ship in Ships(target))
                    {
                        foreach (Hashtable at in PlayerState.List(ship, "position_list"))
                        {
                            if (PlayerState.ToInt(at["x"]) + "," + PlayerState.ToInt(at["y"]) == hitKey)
                            {
                                cell["hit"] = 1;
                                cell["target_type"] = 5;
                            }
                        }
                    }
                }
                var dead = new ArrayList();
                foreach (Hashtable ship in Ships(target))
                {
                    bool all = true, allBefore = true;
                    foreach (Hashtable at in PlayerState.List(ship, "position_list"))
                    {
                        string key = PlayerState.ToInt(at["x"]) + "," + PlayerState.ToInt(at["y"]);
                        all &= hits.Contains(key);
                        allBefore &= before.Contains(key);
                    }
                    if (all && !allBefore)
                    {
                        Hashtable sunk = (Hashtable)PlayerState.Copy(ship);
                        sunk["uin"] = rival;
                        dead.Add(sunk);
                    }
                }
                cast["skill_chain"] = new ArrayList { Data("skill_id", skillId, "src", src, "rival", rival, "ship_id", shipId,
                    "target", Data("pos", cells), "which_die", dead) };
                cast["turn_data_by_player"] = TurnData();
            }
            PlayerState.List(mBattle, "battleprocess").Add(Data("req_params", Data("request_type", "CastSkill"), "req_result", PlayerState.Copy(cast)));
            return cast;
        }

        /// <summary>
        /// The cells ("x,y") that a shot of the skill at x,y (the indicator's bottom-left cell, as the client sends it)
        /// covers on the target's grid, as the client reads the skill's class1 and class2 (Commander.GetSkillCastCellList):
        /// a salvo the column of its height from that cell up, or, critical on a ship's cell, that ship's cells not yet
        /// hit up to critical + 1; a missile up to num cells not yet hit of its width x height from that cell, ships'
        /// cells first; any other skill that cell alone.
        /// </summary>
        private System.Collections.Generic.List<string> SkillCells(int skillId, Hashtable target, System.Collections.Generic.HashSet<string> hits, int x, int y)
        {
            var cells = new System.Collections.Generic.List<string>();
            Hashtable skill = mStatic.Row("SkillProtype", "id", skillId) ?? new Hashtable();
            Hashtable class1 = Telnenex.SailCraft.Utils.UtilsJson.JsonDecode(skill["class1"] as string ?? string.Empty) as Hashtable ?? new Hashtable();
            Hashtable class2 = Telnenex.SailCraft.Utils.UtilsJson.JsonDecode(skill["class2"] as string ?? string.Empty) as Hashtable ?? new Hashtable();
            Hashtable grids = PlayerState.Table(PlayerState.Table(PlayerState.Table(target, "lineup"), "lineup_data"), "grids");
            int cols = PlayerState.ToInt(grids["cols"]), rows = PlayerState.ToInt(grids["rows"]);
            int width = PlayerState.ToInt(class1["width"]), height = PlayerState.ToInt(class1["height"]);
            var shipCells = new System.Collections.Generic.Dictionary<string, Hashtable>();
            foreach (Hashtable ship in Ships(target))
            {
                foreach (Hashtable at in PlayerState.List(ship, "position_list"))
                {
                    shipCells[PlayerState.ToInt(at["x"]) + "," + PlayerState.ToInt(at["y"])] = ship;
                }
            }
            string attr = class1["attr"] as string;
            Hashtable struck = attr == "salvo" && PlayerState.ToInt(class2["critical"]) > 0 && shipCells.ContainsKey(x + "," + y) ? shipCells[x + "," + y] : null;
            if (struck != null)
            {
                foreach (Hashtable at in PlayerState.List(struck, "position_list"))
                {
                    string key = PlayerState.ToInt(at["x"]) + "," + PlayerState.ToInt(at["y"]);
                    if (!hits.Contains(key) && cells.Count < PlayerState.ToInt(class2["critical"]) + 1)
                    {
                        cells.Add(key);
                    }
                }
            }
            else if (attr == "salvo" || attr == "missile")
            {
                int num = attr == "salvo" ? height : PlayerState.ToInt(class1["num"]);
                for (int pass = attr == "salvo" ? 1 : 0; pass < 2; pass++)
                {
                    for (int i = 0; i < (attr == "salvo" ? 1 : width); i++)
                    {
                        for (int j = 0; j < height; j++)
                        {
                            int col = attr == "salvo" ? x : x + width - 1 - i, row = y + j;
                            string key = col + "," + row;
                            if (col >= 0 && col < cols && row >= 0 && row < rows && !hits.Contains(key) && !cells.Contains(key)
                                && (pass == 1 || shipCells.ContainsKey(key)) && cells.Count < num)
                            {
                                cells.Add(key);
                            }
                        }
                    }
                }
            }
            else
            {
                cells.Add(x + "," + y);
            }
            return cells;
        }

        /// <summary>
        /// GlobalConfig battle.battle_round_count.pvponline (the client shows "round n / limit").
        /// </summary>
        private int RoundCountLimit()
        {
            Hashtable battle = PlayerState.Table(mStatic.Table("GlobalConfig") as Hashtable ?? new Hashtable(), "battle");
            return PlayerState.ToInt(PlayerState.Table(battle, "battle_round_count")["pvponline"]);
        }

        /// <summary>
        /// The spell skills in use, as a battle's player table holds them: the login fields and skill_id (the battle
        /// status reads skill_id of the first).
        /// </summary>
        private static ArrayList SpellSkillInUse(Hashtable player)
        {
            var list = new ArrayList();
            foreach (Hashtable skill in PlayerState.List(player, "spell_skill"))
            {
                if (skill["using"] is bool && (bool)skill["using"])
                {
                    skill["skill_id"] = skill["skill_protype_id"];
                    list.Add(skill);
                }
            }
            return list;
        }

        /// <summary>
        /// Both players' turn data: round count (from 1, each player's own: one more for each of its turns
        /// done, up to round_count_limit: the last round is the limit; the player moves first and turns alternate), energy (the state's battle_energy, full each
        /// turn: the plainest value that lets the client cast), ship counts from the lineups less those whose
        /// cells are all hit, the fleet's hp (its ships' cells not hit), the cells its shots hit and missed with
        /// the hit rate (%) and the highest combo (1 once a shot hit: each shot ends the turn here).
        /// </summary>
        private ArrayList TurnData()
        {
            int energy = PlayerState.ToInt(PlayerState.Table(mState.Root, "config")["battle_energy"]);
            int operations = PlayerState.ToInt(BattleInfo["battle_operation_count"]);
            var list = new ArrayList();
            foreach (Hashtable player in new[] { (Hashtable)mBattle["src_player"], Rival })
            {
                int rounds = 1 + (player == Rival ? operations / 2 : (operations + 1) / 2);
                int limit = PlayerState.ToInt(BattleInfo["round_count_limit"]);
                rounds = limit > 0 ? Math.Min(limit, rounds) : rounds;
                int ships = Ships(player).Count;
                System.Collections.Generic.HashSet<string> taken = player == Rival ? mRivalGridHits : mPlayerGridHits;
                System.Collections.Generic.HashSet<string> shots = player == Rival ? mPlayerGridHits : mRivalGridHits;
                int sunk = Sunk(player, taken);
                int hp = 0, hit = 0;
                foreach (Hashtable ship in Ships(player))
                {
                    foreach (Hashtable cell in PlayerState.List(ship, "position_list"))
                    {
                        hp += taken.Contains(PlayerState.ToInt(cell["x"]) + "," + PlayerState.ToInt(cell["y"])) ? 0 : 1;
                    }
                }
                foreach (Hashtable ship in Ships(player == Rival ? (Hashtable)mBattle["src_player"] : Rival))
                {
                    foreach (Hashtable cell in PlayerState.List(ship, "position_list"))
                    {
                        hit += shots.Contains(PlayerState.ToInt(cell["x"]) + "," + PlayerState.ToInt(cell["y"])) ? 1 : 0;
                    }
                }
                list.Add(Data("uin", PlayerState.Table(player, "info")["uin"], "round_count", rounds, "current_energy", energy, "energy_limit", energy,
                    "total_battleship_number", ships, "left_battleship_number", ships - sunk, "hp", hp, "total_hit_grid_number", hit,
                    "total_miss_grid_number", shots.Count - hit, "hit_rate", shots.Count == 0 ? 0 : hit * 100 / shots.Count,
                    "max_combo_in_all_round_count", hit > 0 ? 1 : 0));
            }
            return list;
        }

        private static ArrayList Ships(Hashtable player)
        {
            return PlayerState.List(PlayerState.Table(PlayerState.Table(player, "lineup"), "lineup_data"), "ships");
        }

        /// <summary>
        /// The player's ships whose every cell (position_list) is hit.
        /// </summary>
        private static int Sunk(Hashtable player, System.Collections.Generic.HashSet<string> hits)
        {
            int sunk = 0;
            foreach (Hashtable ship in Ships(player))
            {
                bool all = true;
                foreach (Hashtable cell in PlayerState.List(ship, "position_list"))
                {
                    all &= hits.Contains(PlayerState.ToInt(cell["x"]) + "," + PlayerState.ToInt(cell["y"]));
                }
                sunk += all ? 1 : 0;
            }
            return sunk;
        }

        /// <summary>
        /// Ends the battle with the winner, the way it ended (battle_finish_type; battle_finish_uin the loser, the side
        /// that went down, gave up or ran out of rounds behind): each side's round_count the rounds it played (the
        /// settlement's round number), each side's stars (one a sunk rival ship, at most 3); the player's
        /// reward on a win: WinMedals and the league's pvp_victory_rewards gold and mineral, a rise to the next
        /// league when the medals reach its promotion_line (its promotion chest then waits in league_promotion,
        /// league_promote_reward_flag 1); on a loss LoseMedals are taken (not below 0). The mineral stops at GlobalConfig's
        /// mineral limit (the HUD's capacity; if_mineral_exceed_limit 1 when it cut the gain). A friend battle rewards
        /// nothing and counts no win or loss. The rival's row gets its medals by the same rule. The table as the battle
        /// was sent is kept for playback with every operation (the last one as finished), and the battle log
        /// (fthm's list, newest first) gets the battle.
        /// </summary>
        private Hashtable Finish(Hashtable cast, int winner, int finishType)
        {
            bool won = winner == mState.Uin;
            bool online = PlayerState.ToInt(BattleInfo["battle_type"]) == 1;
            Hashtable leagueInfo = PlayerState.Table(mState.Root, "leagueinfo");
            int level = PlayerState.ToInt(leagueInfo["current_league_level"]);
            Hashtable league = mStatic.Row("LeagueData", "id", level) ?? new Hashtable();
            Hashtable victory = PlayerState.Table(league, "pvp_victory_rewards");
            int mineralLimit = PlayerState.ToInt(PlayerState.Table(mStatic.Table("GlobalConfig") as Hashtable ?? new Hashtable(), "mineral")["limit"]);
            int mineral = won && online ? Math.Min(PlayerState.ToInt(victory["mineral"]), Math.Max(0, mineralLimit - mState.Get("mineral"))) : 0;
            Hashtable reward = Data("gold", won && online ? PlayerState.ToInt(victory["gold"]) : 0, "mineral", mineral,
                "medal", !online ? 0 : won ? WinMedals : -Math.Min(LoseMedals, mState.Get("medal")), "honor", 0, "league_promote_reward_flag", 0,
                "if_mineral_exceed_limit", won && online && mineral < PlayerState.ToInt(victory["mineral"]) ? 1 : 0);
            mState.Add("gold", PlayerState.ToInt(reward["gold"]));
            mState.Add("mineral", PlayerState.ToInt(reward["mineral"]));
            mState.Add("medal", PlayerState.ToInt(reward["medal"]));
            if (online)
            {
                mState.Add(won ? "win" : "lose", 1);
            }
            mState.Info["maxmedal"] = Math.Max(mState.Get("maxmedal"), mState.Get("medal"));
            Hashtable next = mStatic.Row("LeagueData", "id", level + 1);
            bool promoted = won && online && next != null && mState.Get("medal") >= PlayerState.ToInt(league["promotion_line"]);
            if (won && online)
            {
                mState.Add("winpvptimes", 1);
            }
            if (promoted)
            {
                leagueInfo["current_league_level"] = level + 1;
                leagueInfo["best_league_level"] = Math.Max(level + 1, PlayerState.ToInt(leagueInfo["best_league_level"]));
                PlayerState.List(PlayerState.Table(mState.Root, "league_promotion"), "league_level_list").Add(level + 1);
                reward["league_promote_reward_flag"] = 1;
            }
            cast["battle_finish"] = true;
            cast["battle_winner_uin"] = winner;
            cast["battle_finish_uin"] = won ? RivalUin : mState.Uin;
            cast["battle_finish_type"] = finishType;
            foreach (Hashtable turn in PlayerState.List(cast, "turn_data_by_player"))
            {
                bool mine = PlayerState.ToInt(turn["uin"]) == mState.Uin;
                int operations = PlayerState.ToInt(BattleInfo["battle_operation_count"]);
                int limit = PlayerState.ToInt(BattleInfo["round_count_limit"]);
                int played = mine ? (operations + 1) / 2 : operations / 2;
                turn["round_count"] = Math.Max(1, limit > 0 ? Math.Min(limit, played) : played);
                turn["star"] = Math.Min(3, mine ? Sunk(Rival, mRivalGridHits) : Sunk((Hashtable)mBattle["src_player"], mPlayerGridHits));
                turn["reward"] = mine ? reward
                    : Data("medal", !online ? 0 : won ? -Math.Min(LoseMedals, PlayerState.ToInt(PlayerState.Table(Rival, "info")["medal"])) : WinMedals);
            }
            Hashtable changed = mState.UserInfoChanged();
            if (!promoted)
            {
                changed.Remove("current_league_level");
            }
            cast["user_info_changed"] = changed;
            PlayerState.List(mState.Root, "battle_logs").Insert(0, Data("version", 1, "battle_id", BattleInfo["battle_id"], "winner", winner,
                "timestamp", PlayerState.Now(), "src_player", PlayerState.Copy(mBattle["src_player"]), "rival_player", PlayerState.Copy(Rival),
                "reward", Data("gold_delta", reward["gold"], "mineral_delta", reward["mineral"], "medal", reward["medal"],
                    "star", Math.Min(3, Sunk(Rival, mRivalGridHits)))));
            ArrayList process = PlayerState.List(mBattle, "battleprocess");
            ((Hashtable)process[process.Count - 1])["req_result"] = PlayerState.Copy(cast);
            mBattleSent["battleprocess"] = process;
            PlayerState.Table(mState.Root, "battles")[BattleInfo["battle_id"]] = mBattleSent;
            mBattle = null;
            return cast;
        }

        /// <summary>
        /// btpb (battle_id): the finished battle's table as the battle was sent (src_player, rival_player,
        /// battle_info, battle_status) with every operation in battleprocess; FAILURE for an unknown id.
        /// </summary>
        private Hashtable Playback(Request r)
        {
            Hashtable battle = PlayerState.Table(mState.Root, "battles")[r.Str("battle_id")] as Hashtable;
            if (battle == null)
            {
                return Error(NetonServerStatusCode.FAILURE, "no such battle");
            }
            return Ok((Hashtable)PlayerState.Copy(battle));
        }

        /// <summary>
        /// bact (battle_id, content_id): accepted for the player's latest battle, going on or just ended (the settlement
        /// has its quick chat); the rival answers with the same line a second later (the bctp push, content_uin the
        /// rival) unless another battle has begun, as nothing else here would say a line.
        /// </summary>
        private Hashtable ChatInBattle(Request r)
        {
            Hashtable battle = mBattleSent;
            if (battle == null || (string)PlayerState.Table(battle, "battle_info")["battle_id"] != r.Str("battle_id"))
            {
                return Error(NetonServerStatusCode.NOT_IN_BATTLE, "not in battle");
            }
            r.AddPush(new NetonMsgChatInBattlePush(), Data("battle_id", r.Str("battle_id"), "content_id", r.Str("content_id"),
                "content_uin", PlayerState.ToInt(PlayerState.Table(PlayerState.Table(battle, "rival_player"), "info")["uin"])), 1000, () => mBattleSent == battle);
            return Ok(new Hashtable());
        }

        /// <summary>
        /// surr: the battle ends, the rival winning (Finish, GameOverByForceOver, battle_finish_uin the player who gave up).
        /// </summary>
        private Hashtable Surrender(Request r)
        {
            if (mBattle == null)
            {
                return Error(NetonServerStatusCode.NOT_IN_BATTLE, "not in battle");
            }
            Hashtable cast = Operation(mState.Uin, RivalUin, 0, 0, string.Empty, null);
            cast["valid_casting"] = false;
            return Ok(Finish(cast, RivalUin, GameOverByForceOver));
        }
    }
}
