// Stand-in for the game's servers: fleet (bslt ship list, flet lineups, bsup upgrade, exsp exchange, fsip function ships, esul spell skills).
using System;
using System.Collections;
using MELVITIA.Neton;

namespace GameServerStandIn
{
    public partial class Handlers
    {
        // ship_status of an exploration ship (the client's ExplorationShipWorkingStatus).
        private const int ExplorationIdle = 1;
        private const int ExplorationBusy = 2;
        private const int ExplorationFinish = 3;

        private static readonly string[][] FunctionShipTables =
        {
            new[] { "ship_mother", "MotherShip" }, new[] { "ship_merchant", "MerchantShip" }, new[] { "ship_guild", "GuildShip" },
            new[] { "ship_lab", "LabShip" }, new[] { "ship_energy", "EnergyShip" }
        };

        private void RegisterFleet()
        {
            On<NetonMsgBattleShipList>(r => Ok(Data("ships", Data("ship_battle", PlayerState.Copy(mState.BattleShips)))));
            On<NetonMsgFleet>(Fleet);
            On<NetonMsgUpgradeBattleShip>(UpgradeBattleShip);
            On<NetonMsgExchangeBattleShip>(ExchangeBattleShip);
            On<NetonMsgShipOperation>(ShipOperation);
            On<NetonMsgSpellSkill>(SpellSkill);
        }

        private Hashtable CurrentLineup()
        {
            Hashtable info = mState.LineupInfo;
            return mState.FindById(PlayerState.List(info, "lineup_list"), "lineup_id", info["in_formation_lineup"]);
        }

        /// <summary>
        /// flet: type info → data.lineup_info; change_in_formation_lineup → in_formation_lineup = lineup_id;
        /// save → the lineup's lineup_data becomes the one sent; random → data = the lineup with the listed ships.
        /// </summary>
        private Hashtable Fleet(Request r)
        {
            string type = r.Str("type");
            Hashtable lineup = mState.FindById(PlayerState.List(mState.LineupInfo, "lineup_list"), "lineup_id", r.Str("lineup_id"));
            switch (type)
            {
                case "info":
                    return Ok(Data("lineup_info", PlayerState.Copy(mState.LineupInfo)));
                case "change_in_formation_lineup":
                    if (lineup == null)
                    {
                        return Error(NetonServerStatusCode.FAILURE, "no such lineup");
                    }
                    mState.LineupInfo["in_formation_lineup"] = lineup["lineup_id"];
                    return Ok(Data("lineup_info", PlayerState.Copy(mState.LineupInfo)));
                case "save":
                    Hashtable lineupData = r.Payload["lineup_data"] as Hashtable;
                    if (lineup == null || lineupData == null || !ShipsOwned(PlayerState.List(lineupData, "ships")))
                    {
                        return Error(NetonServerStatusCode.REARRANGEMENT_FORMATION_FAILED, "lineup not legal");
                    }
                    lineup["lineup_data"] = SetFleetArea(lineupData);
                    return Ok(Data("lineup_info", PlayerState.Copy(mState.LineupInfo)));
                case "random":
                    if (lineup == null)
                    {
                        return Error(NetonServerStatusCode.FAILURE, "no such lineup");
                    }
                    lineup["lineup_data"] = SetFleetArea(PlaceShips(PlayerState.Table(lineup, "lineup_data"), r.Payload["list"] as ArrayList ?? new ArrayList()));
                    return Ok((Hashtable)PlayerState.Copy(lineup));
                default:
                    return Error(NetonServerStatusCode.FAILURE, "unknown fleet type " + type);
            }
        }

        private bool ShipsOwned(ArrayList formationShips)
        {
            foreach (Hashtable item in formationShips)
            {
                if (mState.FindById(mState.BattleShips, "id", item["ship_id"]) == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The lineup with exactly the listed ships: ships already placed keep their place; each other ship is
        /// put facing north (direction 3), or east (4) if its ShipShape is taller than wide, in the next free rows
        /// from the bottom, its cells taken from its ShipShape (the plainest placement; the player rearranges it in
        /// the client).
        /// </summary>
        private Hashtable PlaceShips(Hashtable lineupData, ArrayList shipIds)
        {
            var placed = new ArrayList();
            int nextRow = 0;
            foreach (Hashtable item in PlayerState.List(lineupData, "ships"))
            {
                if (shipIds.Contains(item["ship_id"]) || ContainsNumber(shipIds, item["ship_id"]))
                {
                    placed.Add(item);
                    nextRow = Math.Max(nextRow, PlayerState.ToInt(PlayerState.Table(item, "rect_right_top")["y"]) + 1);
                }
            }
            foreach (object id in shipIds)
            {
                if (mState.FindById(placed, "ship_id", id) != null)
                {
                    continue;
                }
                Hashtable ship = mState.FindById(mState.BattleShips, "id", id);
                if (ship == null)
                {
                    continue;
                }
                int protypeId = PlayerState.ToInt(ship["protype_id"]);
                Hashtable protype = mStatic.BattleShip(protypeId);
                Hashtable shape = protype == null ? null : mStatic.Row("ShipShape", "id", protype["shape"]);
                int rows = shape == null ? 1 : Math.Max(1, PlayerState.ToInt(shape["row"]));
                int cols = shape == null ? 1 : Math.Max(1, PlayerState.ToInt(shape["column"]));
                // A shape taller than wide (a long ship) is laid east (direction 4) along the row instead, anchor at
                // its left end: shape cell (i, j) goes to (rows - 1 - i, nextRow + cols - 1 - j).
                bool east = rows > cols;
                var cells = new ArrayList();
                ArrayList shapeRows = shape == null ? null : shape["shape"] as ArrayList;
                for (int i = 0; i < rows; i++)
                {
                    for (int j = 0; j < cols; j++)
                    {
                        ArrayList shapeRow = shapeRows != null && i < shapeRows.Count ? shapeRows[i] as ArrayList : null;
                        if (shapeRow == null || (j < shapeRow.Count && PlayerState.ToInt(shapeRow[j]) == 1))
                        {
                            cells.Add(east ? Data("x", rows - 1 - i, "y", nextRow + cols - 1 - j) : Data("x", j, "y", nextRow + i));
                        }
                    }
                }
                Hashtable arch = shape == null ? null : shape["archPoint"] as Hashtable;
                int archX = arch == null ? 0 : PlayerState.ToInt(arch["x"]);
                int archY = arch == null ? 0 : PlayerState.ToInt(arch["y"]);
                int width = east ? rows : cols;
                int height = east ? cols : rows;
                placed.Add(Data("ship_id", ship["id"], "protype_id", protypeId, "ship_direction", east ? 4 : 3,
                    "arch_point", Data("x", archY, "y", nextRow + (east ? cols - 1 - archX : archX)),
                    "position_list", cells, "rect_left_bottom", Data("x", 0, "y", nextRow), "rect_right_top", Data("x", width - 1, "y", nextRow + height - 1)));
                nextRow += height;
            }
            lineupData["ships"] = placed;
            return lineupData;
        }

        /// <summary>
        /// Sets grids.fleetarea as the client's UIChangeBattleShipCtrl.CalculateBattleShipSeaArea counts it for the
        /// lineup's ships: GlobalConfig battle.default_sea_area + their seaarea + floor(that seaarea × the lab ship
        /// level's sea_area / 100) + each areaextend nSkill's num (times the human ships or all ships, by its
        /// condition, as Skill.GetIncreaseSeaArea).
        /// </summary>
        private Hashtable SetFleetArea(Hashtable lineupData)
        {
            ArrayList ships = PlayerState.List(lineupData, "ships");
            var protypes = new ArrayList();
            int seaArea = 0;
            int humans = 0;
            foreach (Hashtable item in ships)
            {
                Hashtable protype = mStatic.BattleShip(PlayerState.ToInt(item["protype_id"]));
                protypes.Add(protype);
                seaArea += PlayerState.ToInt(protype["seaarea"]);
                humans += (protype["race"] as string) == "human" ? 1 : 0;
            }
            int increase = 0;
            foreach (Hashtable protype in protypes)
            {
                foreach (string key in new[] { "nSkill1", "nSkill2" })
                {
                    Hashtable skill = mStatic.Row("SkillProtype", "id", protype[key]);
                    Hashtable class1 = skill == null ? null : Telnenex.SailCraft.Utils.Utils.ConvertStringToHashtable(skill["class1"] as string);
                    if (class1 != null && (class1["attr"] as string) == "areaextend")
                    {
                        string condition = class1["condition"] as string;
                        increase += PlayerState.ToInt(class1["num"]) * (condition == "humanships" ? humans : condition == "ownships" ? ships.Count : 1);
                    }
                }
            }
            Hashtable lab = FunctionShipLevel("LabShip", PlayerState.ToInt(PlayerState.Table(mState.Ships, "ship_lab")["level"]));
            Hashtable battle = PlayerState.Table(mStatic.Table("GlobalConfig") as Hashtable ?? new Hashtable(), "battle");
            PlayerState.Table(lineupData, "grids")["fleetarea"] = PlayerState.ToInt(battle["default_sea_area"]) + seaArea + (int)Math.Floor(seaArea * (PlayerState.ToInt(lab["sea_area"]) / 100f)) + increase;
            return lineupData;
        }

        private static bool ContainsNumber(ArrayList list, object value)
        {
            foreach (object item in list)
            {
                if (PlayerState.ToLong(item) == PlayerState.ToLong(value))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// bsup: the next level's BattleShipUpgrade entry (by the ship's color) costs its cards and cost.gold; the
        /// ship takes its prototype's upgrade_id and the player gains the entry's gain_exp.
        /// </summary>
        private Hashtable UpgradeBattleShip(Request r)
        {
            Hashtable ship = mState.FindById(mState.BattleShips, "id", r.Int("id"));
            if (ship == null)
            {
                return Error(NetonServerStatusCode.FAILURE, "no such ship");
            }
            Hashtable protype = mStatic.BattleShip(PlayerState.ToInt(ship["protype_id"]));
            int level = PlayerState.ToInt(ship["level"]);
            Hashtable upgrade = protype == null ? null : mStatic.BattleShipUpgrade(protype["color"] as string, level + 1);
            Hashtable next = protype == null ? null : mStatic.BattleShip(PlayerState.ToInt(protype["upgrade_id"]));
            if (upgrade == null || next == null)
            {
                return Error(NetonServerStatusCode.FAILURE, "already top level");
            }
            int cards = PlayerState.ToInt(upgrade["card"]);
            if (PlayerState.ToInt(ship["card_number"]) < cards)
            {
                var data = Data("ship_battle", PlayerState.Copy(ship));
                var answer = Error(NetonServerStatusCode.BATTLESHIP_CARD_NOT_ENOUGH, "not enough cards");
                answer["data"] = data;
                return answer;
            }
            Hashtable cost = upgrade["cost"] as Hashtable ?? new Hashtable();
            if (!PayCost(cost))
            {
                return Error(NetonServerStatusCode.NEED_MORE_GOLD_UPPER_LIMIT, "not enough resources");
            }
            ship["card_number"] = PlayerState.ToInt(ship["card_number"]) - cards;
            ship["level"] = level + 1;
            ship["protype_id"] = next["id"];
            GainExp(PlayerState.ToInt(upgrade["gain_exp"]));
            return OkChanged(Data("ship_battle", PlayerState.Copy(ship)));
        }

        /// <summary>
        /// Pays a cost {gold, gem, mineral, honor} if every part is held, gold or mineral short of it paid in gems at
        /// the client's exchange price (UIGemExchangeToResource, then the same request); nothing is taken otherwise.
        /// </summary>
        private bool PayCost(Hashtable cost)
        {
            var pay = new System.Collections.Generic.Dictionary<string, int>();
            foreach (string key in new[] { "gold", "gem", "mineral", "honor" })
            {
                pay[key] = PlayerState.ToInt(cost[key]);
            }
            foreach (string key in new[] { "gold", "mineral" })
            {
                int lacked = pay[key] - mState.Get(key);
                if (lacked > 0)
                {
                    pay[key] -= lacked;
                    pay["gem"] += ExchangeToGem(lacked);
                }
            }
            foreach (var part in pay)
            {
                if (mState.Get(part.Key) < part.Value)
                {
                    return false;
                }
            }
            foreach (var part in pay)
            {
                mState.Add(part.Key, -part.Value);
            }
            return true;
        }

        /// <summary>
        /// The gems for an amount of gold or mineral, as GameUtils.GetExchangeToGemCount counts them: piecewise linear
        /// through ResourceGemExchangeConfig's (resource_ranges, gem_ranges) points from the origin, the last segment
        /// extended, rounded up.
        /// </summary>
        private int ExchangeToGem(int amount)
        {
            Hashtable config = mStatic.Table("ResourceGemExchangeConfig") as Hashtable ?? new Hashtable();
            ArrayList resources = PlayerState.List(config, "resource_ranges");
            ArrayList gems = PlayerState.List(config, "gem_ranges");
            decimal x0 = 0, y0 = 0, x1 = 1, y1 = 1;
            for (int i = 0; i < resources.Count && i < gems.Count; i++)
            {
                x0 = i == 0 ? 0 : x1;
                y0 = i == 0 ? 0 : y1;
                x1 = PlayerState.ToInt(resources[i]);
                y1 = PlayerState.ToInt(gems[i]);
                if (amount <= x1)
                {
                    break;
                }
            }
            decimal inverseSlope = y1 > y0 ? (x1 - x0) / (y1 - y0) : (x0 == 0 ? 1 : 0);
            return decimal.ToInt32(decimal.Ceiling(y0 + (inverseSlope > 0 ? (amount - x0) / inverseSlope : 0)));
        }

        /// <summary>
        /// exsp: a new level-1 ship of ship_code for the level-1 upgrade entry's honor (the client checked the
        /// league level); data.ship_battle is the new ship.
        /// </summary>
        private Hashtable ExchangeBattleShip(Request r)
        {
            string shipCode = r.Str("ship_code");
            Hashtable protype = mStatic.BattleShipByCode(shipCode, 1);
            if (protype == null)
            {
                return Error(NetonServerStatusCode.FAILURE, "no such ship");
            }
            foreach (Hashtable owned in mState.BattleShips)
            {
                Hashtable ownedProtype = mStatic.BattleShip(PlayerState.ToInt(owned["protype_id"]));
                if (ownedProtype != null && (ownedProtype["ship_code"] as string) == shipCode)
                {
                    return Error(NetonServerStatusCode.FAILURE, "already owned");
                }
            }
            Hashtable upgrade = mStatic.BattleShipUpgrade(protype["color"] as string, 1);
            if (!mState.Pay("honor", upgrade == null ? 0 : PlayerState.ToInt(upgrade["honor"])))
            {
                return Error(NetonServerStatusCode.FAILURE, "not enough honor");
            }
            Hashtable ship = NewBattleShip(protype, 0);
            return OkChanged(Data("ship_battle", PlayerState.Copy(ship)));
        }

        private Hashtable NewBattleShip(Hashtable protype, int cards)
        {
            Hashtable ship = Data("id", mState.NextId(), "level", PlayerState.ToInt(protype["level"]), "protype_id", protype["id"], "card_number", cards);
            mState.BattleShips.Add(ship);
            return ship;
        }

        /// <summary>
        /// fsip on the function ship with payload id: upgrade (next level's FunctionShipProtype cost), activate,
        /// hire, explorate (ExplorationShipProtype costs and durations), quicken (gems: rest seconds / 600, at
        /// least 1), chest (opens the chest, plain result), gather (merchant gold: output coins an hour since work
        /// start, up to capacity), getinfo. data.shipinfo is the ship (a list for exploration ships).
        /// </summary>
        private Hashtable ShipOperation(Request r)
        {
            int id = r.Int("id");
            string subcmd = r.Str("subcmd");
            UpdateShipTimes();
            string tableKey = null;
            Hashtable ship = null;
            foreach (string[] pair in FunctionShipTables)
            {
                Hashtable candidate = mState.Ships[pair[0]] as Hashtable;
                if (candidate != null && PlayerState.ToInt(candidate["id"]) == id)
                {
                    ship = candidate;
                    tableKey = pair[1];
                }
            }
            if (ship == null)
            {
                ship = mState.FindById(PlayerState.List(mState.Ships, "ship_exploration"), "id", id);
                if (ship == null)
                {
                    return Error(NetonServerStatusCode.FAILURE, "no such ship");
                }
                return ExplorationOperation(ship, subcmd);
            }
            switch (subcmd)
            {
                case "upgrade":
                case "activate":
                    Hashtable next = FunctionShipLevel(tableKey, PlayerState.ToInt(ship["level"]) + (subcmd == "upgrade" ? 1 : 0));
                    if (next == null)
                    {
                        return Error(NetonServerStatusCode.SHIP_IS_NOT_UPGRADE, "top level");
                    }
                    if (mState.Get("level") < PlayerState.ToInt(next["require_playerlevel"]) || !PayCost(next["cost"] as Hashtable ?? new Hashtable()))
                    {
                        return Error(NetonServerStatusCode.NEED_MORE_GOLD_UPPER_LIMIT, "requirements not met");
                    }
                    ship["level"] = next["level"];
                    if (next.ContainsKey("id"))
                    {
                        ship["protype_id"] = next["id"];
                    }
                    ship["islock"] = false;
                    GainExp(PlayerState.ToInt(next["gain_exp"]));
                    break;
                case "gather":
                    Hashtable merchant = FunctionShipLevel(tableKey, PlayerState.ToInt(ship["level"]));
                    // As MerchantShipModel.OutputedGoldCount counts it: a coin per 3600 / output seconds.
                    long elapsed = PlayerState.ToLong(ship["work_duration_time"]);
                    int output = merchant == null ? 0 : PlayerState.ToInt(merchant["output"]);
                    int gold = output <= 0 ? 0 : Math.Min(PlayerState.ToInt(merchant["capacity"]), (int)Math.Floor(elapsed / (3600.0f / output)));
                    mState.Add("gold", gold);
                    ship["progress"] = PlayerState.Now();
                    ship["work_duration_time"] = 0;
                    break;
                case "getinfo":
                    break;
                default:
                    return Error(NetonServerStatusCode.FAILURE, "unknown subcmd " + subcmd);
            }
            return OkChanged(Data("shipinfo", PlayerState.Copy(ship)));
        }

        /// <summary>
        /// Brings the ships' times up to now: the merchant's work_duration_time (seconds since its "progress"
        /// work start), a hired exploration ship's lefthiretime (hire_duration from its hiretime), a busy one's
        /// leftexplorationtime, which turns it Finish at 0.
        /// </summary>
        private void UpdateShipTimes()
        {
            long now = PlayerState.Now();
            Hashtable merchant = mState.Ships["ship_merchant"] as Hashtable;
            if (merchant != null)
            {
                merchant["work_duration_time"] = Math.Max(0, now - PlayerState.ToLong(merchant["progress"]));
            }
            foreach (Hashtable ship in PlayerState.List(mState.Ships, "ship_exploration"))
            {
                Hashtable protype = mStatic.Row("ExplorationShipProtype", "id", ship["protype_id"]) ?? new Hashtable();
                if (ship["ishire"] is bool && (bool)ship["ishire"])
                {
                    ship["lefthiretime"] = Math.Max(0, PlayerState.ToLong(ship["hiretime"]) + PlayerState.ToLong(protype["hire_duration"]) - now);
                }
                if (PlayerState.ToInt(ship["ship_status"]) == ExplorationBusy)
                {
                    long rest = Math.Max(0, PlayerState.ToLong(ship["begintime"]) + PlayerState.ToLong(protype["exploration_duration"]) - now);
                    ship["leftexplorationtime"] = rest;
                    if (rest == 0)
                    {
                        ship["ship_status"] = ExplorationFinish;
                    }
                }
            }
        }

        private Hashtable FunctionShipLevel(string tableKey, int level)
        {
            Hashtable tables = mStatic.Table("FunctionShipProtype") as Hashtable;
            ArrayList list = tables == null ? null : tables[tableKey] as ArrayList;
            return list == null ? null : mState.FindById(list, "level", level);
        }

        private Hashtable ExplorationOperation(Hashtable ship, string subcmd)
        {
            Hashtable protype = mStatic.Row("ExplorationShipProtype", "id", ship["protype_id"]) ?? new Hashtable();
            long now = PlayerState.Now();
            switch (subcmd)
            {
                case "activate":
                    // As the client's LockStatus: refused while the require_id ship is held and locked (a hired one
                    // counts unlocked while its hire lasts); the client shows any refusal as its network error hint.
                    Hashtable required = mState.FindById(PlayerState.List(mState.Ships, "ship_exploration"), "protype_id", protype["require_id"]);
                    bool requiredHired = required != null && required["ishire"] is bool && (bool)required["ishire"];
                    if (required != null && (requiredHired ? PlayerState.ToLong(required["lefthiretime"]) <= 0 : required["islock"] is bool && (bool)required["islock"]))
                    {
                        return Error(NetonServerStatusCode.FAILURE, "unlock the required ship first");
                    }
                    if (!PayCost(protype["unlock_cost"] as Hashtable ?? new Hashtable()))
                    {
                        return Error(NetonServerStatusCode.NEED_MORE_GOLD_UPPER_LIMIT, "not enough resources");
                    }
                    ship["islock"] = false;
                    break;
                case "hire":
                    if (!PayCost(HireCost(protype, ship["isfirsthire"] is bool && (bool)ship["isfirsthire"])))
                    {
                        return Error(NetonServerStatusCode.NEED_MORE_GOLD_UPPER_LIMIT, "not enough resources");
                    }
                    ship["isfirsthire"] = false;
                    ship["ishire"] = true;
                    ship["hiretime"] = now;
                    ship["lefthiretime"] = PlayerState.ToLong(protype["hire_duration"]);
                    break;
                case "explorate":
                    int status = PlayerState.ToInt(ship["ship_status"]);
                    if (status == ExplorationBusy || status == ExplorationFinish || !PayCost(protype["exploration_cost"] as Hashtable ?? new Hashtable()))
                    {
                        return Error(NetonServerStatusCode.SHIP_IS_NOT_IDLE, "busy or not enough resources");
                    }
                    ship["ship_status"] = ExplorationBusy;
                    ship["begintime"] = now;
                    ship["leftexplorationtime"] = PlayerState.ToLong(protype["exploration_duration"]);
                    ArrayList chests = protype["gain_chest"] as ArrayList;
                    ship["chest"] = Data("chestid", chests != null && chests.Count > 0 ? Convert.ToString(chests[0]) : Convert.ToString(protype["gain_chest"]), "chestnum", 1);
                    break;
                case "quicken":
                    long rest = Math.Max(0, PlayerState.ToLong(ship["begintime"]) + PlayerState.ToLong(protype["exploration_duration"]) - now);
                    if (PlayerState.ToInt(ship["ship_status"]) != ExplorationBusy)
                    {
                        return Error(NetonServerStatusCode.FAILURE, "not exploring");
                    }
                    if (!mState.Pay("gem", (int)Math.Max(1, (rest + 599) / 600)))
                    {
                        return Error(NetonServerStatusCode.GEM_NOT_ENOUGH, "not enough gems");
                    }
                    ship["leftexplorationtime"] = 0;
                    ship["ship_status"] = ExplorationFinish;
                    break;
                case "chest":
                    Hashtable chest = ship["chest"] as Hashtable;
                    if (chest == null || PlayerState.ToInt(chest["chestnum"]) <= 0 || PlayerState.ToInt(ship["ship_status"]) != ExplorationFinish)
                    {
                        return Error(NetonServerStatusCode.FAILURE, "no chest");
                    }
                    ship["chest"] = Data("chestid", string.Empty, "chestnum", 0);
                    ship["ship_status"] = ExplorationIdle;
                    return OkChanged(Data("shipinfo", new ArrayList { PlayerState.Copy(ship) },
                        "chest_league_level", PlayerState.ToInt(PlayerState.Table(mState.Root, "leagueinfo")["current_league_level"]),
                        "chest_result", OpenChest(chest["chestid"] as string, 0)));
                case "getinfo":
                    break;
                default:
                    return Error(NetonServerStatusCode.FAILURE, "unknown subcmd " + subcmd);
            }
            return OkChanged(Data("shipinfo", new ArrayList { PlayerState.Copy(ship) }));
        }

        /// <summary>
        /// Adds the experience; the level rises to the highest Level_Exp level whose sum it reaches.
        /// </summary>
        private void GainExp(int exp)
        {
            mState.Add("exp", exp);
            foreach (Hashtable row in mStatic.Table("Level_Exp") as ArrayList ?? new ArrayList())
            {
                if (PlayerState.ToInt(row["sum"]) <= mState.Get("exp") && PlayerState.ToInt(row["level"]) > mState.Get("level"))
                {
                    mState.Info["level"] = PlayerState.ToInt(row["level"]);
                }
            }
        }

        /// <summary>
        /// The hire cost; a first hire takes GlobalConfig functionship.hire_discount off each part, rounded as
        /// the client's CostStruct does.
        /// </summary>
        private Hashtable HireCost(Hashtable protype, bool firstHire)
        {
            Hashtable cost = protype["hire_cost"] as Hashtable ?? new Hashtable();
            if (!firstHire)
            {
                return cost;
            }
            Hashtable config = PlayerState.Table(mStatic.Table("GlobalConfig") as Hashtable ?? new Hashtable(), "functionship");
            float discount = config.ContainsKey("hire_discount") ? Convert.ToSingle(config["hire_discount"]) : 1f;
            var discounted = new Hashtable();
            foreach (string key in new[] { "gold", "gem", "mineral", "honor" })
            {
                discounted[key] = Convert.ToInt32(PlayerState.ToInt(cost[key]) * discount);
            }
            return discounted;
        }

        /// <summary>
        /// esul: activate / switch (the one skill in use of its type) / upgrade (the next level's SpellSkillUpgrade
        /// row: its cost, level rule and skill id, as the client shows and checks them) on the spell skill with
        /// payload id; data.spell_skill is the whole list.
        /// </summary>
        private Hashtable SpellSkill(Request r)
        {
            ArrayList skills = PlayerState.List(mState.Root, "spell_skill");
            Hashtable skill = mState.FindById(skills, "id", r.Int("id"));
            if (skill == null)
            {
                return Error(NetonServerStatusCode.SKILL_NOT_EXIST, "no such skill");
            }
            switch (r.Str("subcmd"))
            {
                case "activate":
                    skill["islock"] = false;
                    break;
                case "switch":
                    foreach (Hashtable other in skills)
                    {
                        other["using"] = false;
                    }
                    skill["using"] = true;
                    break;
                case "upgrade":
                    Hashtable current = SpellSkillUpgrade(PlayerState.ToInt(skill["skill_protype_id"]));
                    Hashtable upgrade = current == null ? null : SpellSkillUpgrade(PlayerState.ToInt(current["next_level_skill_id"]));
                    if (upgrade == null)
                    {
                        return Error(NetonServerStatusCode.FAILURE, "top level");
                    }
                    if (mState.Get("level") < PlayerState.ToInt(upgrade["require_playerlevel"]) || !PayCost(upgrade["cost"] as Hashtable ?? new Hashtable()))
                    {
                        return Error(NetonServerStatusCode.NEED_MORE_GOLD_UPPER_LIMIT, "requirements not met");
                    }
                    skill["skill_protype_id"] = upgrade["skill_id"];
                    skill["level"] = PlayerState.ToInt(skill["level"]) + 1;
                    break;
                default:
                    return Error(NetonServerStatusCode.FAILURE, "unknown subcmd");
            }
            return OkChanged(Data("spell_skill", PlayerState.Copy(skills)));
        }

        private Hashtable SpellSkillUpgrade(int skillId)
        {
            ArrayList chains = mStatic.Table("SpellSkillUpgrade") as ArrayList;
            if (chains == null)
            {
                return null;
            }
            foreach (Hashtable chain in chains)
            {
                Hashtable found = mState.FindById(chain["skills"] as ArrayList, "skill_id", skillId);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
