/*
 * Holds one player's battle state on the board: hit results per cell, each ship's liveness and
 * remaining skill uses, the status of placed installation objects, the cells those objects occupy,
 * and the single spell skill. LoadInfo rebuilds all of this from a server hashtable. When no ship
 * data is sent, it instead seeds the ship entries and skill counts from the player's formation and
 * the skill table. During play, the Add, Mark and Decrease methods update the same dictionaries,
 * and the query methods derive alive counts, HP and fleet destruction from them. playerUin must be
 * set before LoadInfo or GetActiveShipsHP, because both look the player up in BattleProcess by it.
 */
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Skill;
using Telnenex.SailCraft.Structs;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Telnenex.SailCraft.Game.Battle
{
    public class BattleStatus
    {
        //隐式的参战者UIN
        public int playerUin;
        //格子被击状态
        public Dictionary<string, GridStatusInfo> hitGridDict = new Dictionary<string, GridStatusInfo>();
        //舰船状态信息
        public Dictionary<int, ShipStatus> shipStatusDict = new Dictionary<int, ShipStatus>();
        //实施物状态信息
        public Dictionary<string, SetInstallationObjectStatus> setInstallationObjectStatusDict = new Dictionary<string, SetInstallationObjectStatus>();
        //实施物在战场上的格子集合
        private Dictionary<string, List<Ships.CellInChessBoardIndex>> setInstallationObjectsTakenCellsDict = new Dictionary<string, List<Ships.CellInChessBoardIndex>>();
        //spell skill使用情况
        public SpellSkill spellSkill = new SpellSkill();

        public const int SPELL_SKILL_CAST_TIMES = 1;

        public BattleStatus()
        {
        }


        /// <summary>
        /// When the cell already has an entry, only its status is overwritten in place. The stored
        /// object stays the same and the passed object is not kept. Otherwise the passed object
        /// itself is stored.
        /// </summary>
        public void AddHitGrid(GridStatusInfo hitGridStatusInfo)
        {
            LoggerSingleton<AppLogger>.Info(string.Format("#BattleStatus# Player: {0} Add Hit Grid: ({1}, {2} Status: {3})", playerUin, hitGridStatusInfo.col, hitGridStatusInfo.row, hitGridStatusInfo.status));
            string cellKey = GetCellKey(hitGridStatusInfo);
            if (hitGridDict.ContainsKey(cellKey))
            {
                //update old data
                GridStatusInfo gridStatusInfo = hitGridDict[cellKey];
                gridStatusInfo.status = hitGridStatusInfo.status;
            }
            else
            {
                //add new data
                hitGridDict.Add(cellKey, hitGridStatusInfo);
            }
        }

        /// <summary>
        /// Cells with no recorded hit report ENone.
        /// </summary>
        public EGridStatus GetCellStatus(int col, int row)
        {
            string cellKey = GetCellKey(col, row);
            if (hitGridDict.ContainsKey(cellKey))
            {
                return hitGridDict[cellKey].status;
            }
            return EGridStatus.ENone;
        }

        /// <summary>
        /// All overloads end here, so keys built from raw indices, GridStatusInfo or GridPos match.
        /// For example, col 3 and row 5 give "cell_3_5".
        /// </summary>
        private string GetCellKey(int col, int row)
        {
            return string.Format("cell_{0}_{1}", col, row);
        }

        private string GetCellKey(GridStatusInfo gridStatus)
        {
            return GetCellKey(gridStatus.col, gridStatus.row);
        }

        private string GetCellKey(GridPos gridPos)
        {
            return GetCellKey(gridPos.colIndexInChessboard, gridPos.rowIndexInChessboard);
        }
        /// <summary>
        /// Starts from all ships, subtracts each dead one, then adds one for each living
        /// installation placed by a lifeboat skill. For example, 4 ships with 1 dead plus 1 living
        /// lifeboat gives 4 - 1 + 1 = 4. Each living installation status must hold at least one
        /// cast-on cell, since ReleaseBySkillId reads its first cell.
        /// </summary>
        public int GetAliveShipsCount()
        {
            int count = shipStatusDict.Count;
            foreach (KeyValuePair<int, ShipStatus> kv in shipStatusDict)
            {
                ShipStatus shipStatus = kv.Value;
                if (shipStatus.dead)
                {
                    count--;
                }
            }

            foreach (KeyValuePair<string, SetInstallationObjectStatus> kv in setInstallationObjectStatusDict)
            {
                SetInstallationObjectStatus setInstallationObjectStatus = kv.Value;
                if (!setInstallationObjectStatus.dead)
                {
                    int installationSetBySkillId = setInstallationObjectStatus.ReleaseBySkillId;
                    if (Skill.Skill.IsSetLifeboat(installationSetBySkillId))
                    {
                        count++;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// HP is one point per formation cell of a living ship that the chessboard reports can
        /// still be hit. When Playground.Instance is null, the chessboard is null, every cell fails
        /// the check and the result is 0.
        /// </summary>
        public int GetActiveShipsHP()
        {
            PlayerModel player = BattleProcess.Instance.GetPlayer(playerUin);
            ChessBoard chessboard = Playground.Instance == null ? null : Playground.Instance.GetChessboard(playerUin);
            int hp = 0;
            foreach (KeyValuePair<int, ShipStatus> kv in shipStatusDict)
            {
                ShipStatus shipStatus = kv.Value;
                if (!shipStatus.dead)
                {
                    Ships.ShipFormationItem formation = player.CurrentBattleFormation.GetShipFormation(shipStatus.shipId);
                    foreach (Ships.CellInChessBoardIndex cell in formation.positionList)
                    {
                        if (chessboard != null && chessboard.CanCellBeHit(cell.col, cell.row))
                        {
                            hp++;
                        }
                    }
                }
            }
            return hp;
        }

        /// <summary>
        /// 添加一个实施物的施法信息
        /// </summary>
        /// <param name="setInstallationGrid"></param>
        public void AddSetInstallationCastOnCell(GridPos setInstallationGrid)
        {
            //没有添加实施物的key
            if (string.IsNullOrEmpty(setInstallationGrid.setInstallationObjectKey))
            {
                // A grid with no object key cannot be grouped and is ignored.
                return;
            }

            //已经存储该实施物
            if (setInstallationObjectStatusDict.ContainsKey(setInstallationGrid.setInstallationObjectKey))
            {
                // For a known key, the skill list is replaced rather than merged and dead follows
                // the newest grid, so the latest data wins. The cell is appended only if it is not
                // already listed.
                SetInstallationObjectStatus setInstallationObjectStatus = setInstallationObjectStatusDict[setInstallationGrid.setInstallationObjectKey];
                setInstallationObjectStatus.shipSkillList.Clear();
                setInstallationObjectStatus.dead = setInstallationGrid.installationObjectDestroyed;
                setInstallationObjectStatus.shipSkillList.AddRange(setInstallationGrid.installationObjectOwnSkillList);
                setInstallationObjectStatus.AddCastOnCell(setInstallationGrid);
            }
            else
            {
                // A new status takes its key, dead flag and skills from this first grid. That grid
                // also becomes the source for the Release properties.
                SetInstallationObjectStatus setInstallationObjectStatus = new SetInstallationObjectStatus();
                setInstallationObjectStatus.setInstallationObjectKey = setInstallationGrid.setInstallationObjectKey;
                setInstallationObjectStatus.dead = setInstallationGrid.installationObjectDestroyed;
                setInstallationObjectStatus.shipSkillList.AddRange(setInstallationGrid.installationObjectOwnSkillList);
                setInstallationObjectStatus.AddCastOnCell(setInstallationGrid);
                setInstallationObjectStatusDict.Add(setInstallationGrid.setInstallationObjectKey, setInstallationObjectStatus);
            }

        }

        /// <summary>
        /// Unknown ship ids are ignored; no entry is created.
        /// </summary>
        public void MarkShipDead(int shipId)
        {
            if (shipStatusDict.ContainsKey(shipId))
            {
                shipStatusDict[shipId].dead = true;
            }
        }

        /// <summary>
        /// Unknown keys are ignored; no entry is created.
        /// </summary>
        public void MarkSetInstallationObjectDead(string setInstallationObjectKey)
        {
            if (setInstallationObjectStatusDict.ContainsKey(setInstallationObjectKey))
            {
                setInstallationObjectStatusDict[setInstallationObjectKey].dead = true;
            }
        }

        /// <summary>
        /// 返回该实施物的状态信息
        /// </summary>
        /// <param name="setInstallationObjectKey"></param>
        /// <returns></returns>
        public SetInstallationObjectStatus GetSetInstallationStatus(string setInstallationObjectKey)
        {
            if (setInstallationObjectStatusDict.ContainsKey(setInstallationObjectKey))
            {
                return setInstallationObjectStatusDict[setInstallationObjectKey];
            }
            return null;
        }

        /// <summary>
        /// Only the first skill with a matching id loses one use, and the count is clamped so it
        /// never drops below 0. Unknown ship or skill ids change nothing.
        /// </summary>
        public void DecreaseShipSkillCastTimes(int shipId, int skillId)
        {
            if (!shipStatusDict.ContainsKey(shipId))
            {
                return;
            }

            ShipStatus shipStatus = shipStatusDict[shipId];
            foreach (StShipSkill shipSkill in shipStatus.shipSkillList)
            {
                if (shipSkill.skillId == skillId)
                {
                    shipSkill.castTimesRemain = Mathf.Max(0, shipSkill.castTimesRemain - 1);
                    break;
                }
            }
        }

        /// <summary>
        /// Same rule as DecreaseShipSkillCastTimes, applied to the installation's own skill list.
        /// </summary>
        public void DecreaseSetInstallationSkillCastTimes(string setInstallationObjectKey, int skillId)
        {
            if (!setInstallationObjectStatusDict.ContainsKey(setInstallationObjectKey))
            {
                return;
            }

            SetInstallationObjectStatus setInstallationObjectStatus = setInstallationObjectStatusDict[setInstallationObjectKey];
            foreach (StShipSkill shipSkill in setInstallationObjectStatus.shipSkillList)
            {
                if (shipSkill.skillId == skillId)
                {
                    shipSkill.castTimesRemain = Mathf.Max(0, shipSkill.castTimesRemain - 1);
                    break;
                }
            }
        }

        /// <summary>
        /// Clamped at 0, so calls after the last use leave the count at 0.
        /// </summary>
        public void DecreaseSpellSkillCastTimes()
        {
            spellSkill.castTimesRemain = Mathf.Max(0, spellSkill.castTimesRemain - 1);
        }


        /// <summary>
        /// Each section is rebuilt from scratch. Its dictionary is cleared even when the table
        /// lacks that section's key, and the taken-cell map is always cleared. Sections load in the
        /// order grids, installations, ships, spell.
        /// </summary>
        public void LoadInfo(Hashtable battleStatusHashtable)
        {
            setInstallationObjectsTakenCellsDict.Clear();

            //hit grids
            hitGridDict.Clear();
            if (battleStatusHashtable.ContainsKey("gridstatus"))
            {
                ArrayList gridStatusTableList = battleStatusHashtable["gridstatus"] as ArrayList;
                if (gridStatusTableList != null)
                {
                    foreach (Hashtable gridStatus in gridStatusTableList)
                    {
                        GridStatusInfo tmpGridStatusInfo = GridStatusInfo.Parse(gridStatus);
                        // Dictionary.Add throws if the table lists the same cell twice, since
                        // there is one key per cell.
                        hitGridDict.Add(GetCellKey(tmpGridStatusInfo), tmpGridStatusInfo);
                    }
                }
            }

            //setinstallation_objects
            setInstallationObjectStatusDict.Clear();
            if (battleStatusHashtable.ContainsKey("setinstallation"))
            {
                ArrayList gridTableList = battleStatusHashtable["setinstallation"] as ArrayList;
                if (gridTableList != null)
                {
                    foreach (Hashtable gridHashtable in gridTableList)
                    {
                        GridPos hitGridPos = new GridPos();
                        hitGridPos.LoadInfo(gridHashtable);

                        // Grids without an object key are skipped, because they cannot be grouped.
                        if (string.IsNullOrEmpty(hitGridPos.setInstallationObjectKey))
                        {
                            continue;
                        }

                        // Several grids share one key when an object covers several cells. The
                        // first grid fixes the dead flag and the skill list; later grids only add
                        // cells.
                        if (setInstallationObjectStatusDict.ContainsKey(hitGridPos.setInstallationObjectKey))
                        {
                            //update old hit lists
                            setInstallationObjectStatusDict[hitGridPos.setInstallationObjectKey].AddCastOnCell(hitGridPos);
                        }
                        else
                        {
                            //add  new hit lists
                            SetInstallationObjectStatus setInstallationObjectStatus = new SetInstallationObjectStatus();
                            setInstallationObjectStatus.setInstallationObjectKey = hitGridPos.setInstallationObjectKey;
                            setInstallationObjectStatus.dead = hitGridPos.installationObjectDestroyed;
                            setInstallationObjectStatus.shipSkillList.AddRange(hitGridPos.installationObjectOwnSkillList);
                            setInstallationObjectStatus.AddCastOnCell(hitGridPos);
                            setInstallationObjectStatusDict.Add(hitGridPos.setInstallationObjectKey, setInstallationObjectStatus);
                        }
                    }
                }
            }

            // ships status
            shipStatusDict.Clear();
            if (battleStatusHashtable.ContainsKey("shipstatus"))
            {
                ArrayList shipsStatusTableList = battleStatusHashtable["shipstatus"] as ArrayList;
                if (shipsStatusTableList != null)
                {
                    foreach (Hashtable shipStatusTable in shipsStatusTableList)
                    {
                        ShipStatus shipStatus = new ShipStatus();
                        shipStatus.LoadInfo(shipStatusTable);
                        // Entries with an id of 0 or below are not stored, but they still reach
                        // the death check below.
                        if (shipStatus.shipId > 0)
                        {
                            shipStatusDict.Add(shipStatus.shipId, shipStatus);
                        }

                        // For a dead ship, the same table is also loaded into that ship's
                        // formation item.
                        if (shipStatus.dead)
                        {
                            PlayerModel player = BattleProcess.Instance.GetPlayer(playerUin);
                            Ships.ShipFormationItem shipFormation = player.CurrentBattleFormation.GetShipFormation(shipStatus.shipId);
                            shipFormation.LoadInfo(shipStatusTable);
                        }
                    }
                }
            }
            else
            {
                // With no ship data, any uin other than the local player's is treated as the
                // rival. Every formation ship found in that player's fleet starts alive, with up
                // to four skills.
                PlayerModel player = BattleProcess.Instance.LocalPlayer;
                if (BattleProcess.Instance.LocalPlayerUin != playerUin)
                {
                    player = BattleProcess.Instance.RivalPlayer;
                }

                foreach (Ships.ShipFormationItem shipFormation in player.CurrentBattleFormation.ShipFormationList)
                {
                    BattleShipModel shipModel = player.FleetModel.GetBattleShipModel(shipFormation.shipId);
                    if (shipModel != null)
                    {
                        ShipStatus shipStatus = new ShipStatus();
                        shipStatus.shipId = shipFormation.shipId;
                        shipStatus.dead = false;

                        //init skill times and energy cost for ship
                        SkillProtype skillProtype = Db.DataBase.Instance.GetSkillProtype(shipModel.Protype.Pskill1);
                        // Each of the four skill slots is added only when its id resolves in the
                        // skill table. Its remaining uses start at the table amount, and its
                        // energy cost is copied from the table.
                        if (skillProtype != null)
                        {
                            StShipSkill shipSkill = new StShipSkill();
                            shipSkill.holdByShipId = shipModel.Id;
                            shipSkill.skillId = skillProtype._id;
                            shipSkill.castTimesRemain = skillProtype._amount;
                            shipSkill.holderHasBeenDestroyed = false;
                            shipSkill.castCostEnergy = skillProtype._energy_cost;
                            shipStatus.shipSkillList.Add(shipSkill);
                        }

                        skillProtype = Db.DataBase.Instance.GetSkillProtype(shipModel.Protype.Pskill2);
                        if (skillProtype != null)
                        {
                            StShipSkill shipSkill = new StShipSkill();
                            shipSkill.holdByShipId = shipModel.Id;
                            shipSkill.skillId = skillProtype._id;
                            shipSkill.castTimesRemain = skillProtype._amount;
                            shipSkill.holderHasBeenDestroyed = false;
                            shipSkill.castCostEnergy = skillProtype._energy_cost;
                            shipStatus.shipSkillList.Add(shipSkill);
                        }

                        skillProtype = Db.DataBase.Instance.GetSkillProtype(shipModel.Protype.Nskill1);
                        if (skillProtype != null)
                        {
                            StShipSkill shipSkill = new StShipSkill();
                            shipSkill.holdByShipId = shipModel.Id;
                            shipSkill.skillId = skillProtype._id;
                            shipSkill.castTimesRemain = skillProtype._amount;
                            shipSkill.holderHasBeenDestroyed = false;
                            shipSkill.castCostEnergy = skillProtype._energy_cost;
                            shipStatus.shipSkillList.Add(shipSkill);
                        }

                        skillProtype = Db.DataBase.Instance.GetSkillProtype(shipModel.Protype.Nskill2);
                        if (skillProtype != null)
                        {
                            StShipSkill shipSkill = new StShipSkill();
                            shipSkill.holdByShipId = shipModel.Id;
                            shipSkill.skillId = skillProtype._id;
                            shipSkill.castTimesRemain = skillProtype._amount;
                            shipSkill.holderHasBeenDestroyed = false;
                            shipSkill.castCostEnergy = skillProtype._energy_cost;
                            shipStatus.shipSkillList.Add(shipSkill);
                        }
                        // Add throws if the formation lists the same ship id twice.
                        shipStatusDict.Add(shipStatus.shipId, shipStatus);
                    }
                }
            }

            //spell skill
            spellSkill.Reset();
            // After the Reset above, a missing or empty spell_skill section leaves the skill id
            // and uses at 0.
            if (battleStatusHashtable.Contains("spell_skill"))
            {
                ArrayList spellSkillTableArray = battleStatusHashtable["spell_skill"] as ArrayList;
                if (spellSkillTableArray != null)
                {
                    foreach (Hashtable spellSkillTable in spellSkillTableArray)
                    {
                        //load ownspellskill with id
                        spellSkill.LoadInfo(spellSkillTable);
                        // Only the first entry of the array is loaded.
                        break;
                    }
                }
            }

        }

        /// <summary>
        /// Appends the cell under its object key without checking for duplicates, so marking the
        /// same cell twice stores it twice.
        /// </summary>
        public void MarkCellHasBeenTakenByInstallationObject(GridPos pos)
        {
            if (string.IsNullOrEmpty(pos.setInstallationObjectKey))
            {
                return;
            }

            Ships.CellInChessBoardIndex cell = new Ships.CellInChessBoardIndex(pos.colIndexInChessboard, pos.rowIndexInChessboard);
            if (!setInstallationObjectsTakenCellsDict.ContainsKey(pos.setInstallationObjectKey))
            {
                List<Ships.CellInChessBoardIndex> cellsOfSetInstallation = new List<Ships.CellInChessBoardIndex>();
                cellsOfSetInstallation.Add(cell);
                setInstallationObjectsTakenCellsDict.Add(pos.setInstallationObjectKey, cellsOfSetInstallation);
            }
            else
            {
                List<Ships.CellInChessBoardIndex> cellsOfSetInstallation = setInstallationObjectsTakenCellsDict[pos.setInstallationObjectKey];
                cellsOfSetInstallation.Add(cell);
            }
        }

        /// <summary>
        /// Returns the stored list itself, so changes made by the caller alter this state. Unknown
        /// keys give null.
        /// </summary>
        public List<Ships.CellInChessBoardIndex> GetSetInstallationObjectTakenCells(string setInstallationObjectKey)
        {
            if (setInstallationObjectsTakenCellsDict.ContainsKey(setInstallationObjectKey))
            {
                return setInstallationObjectsTakenCellsDict[setInstallationObjectKey];
            }
            return null;
        }

        /// <summary>
        /// Empties the list but keeps the key, so a later GetSetInstallationObjectTakenCells
        /// returns an empty list rather than null.
        /// </summary>
        public void ClearSetInstallationObjectTakenCell(string setInstallationObjectKey)
        {
            if (string.IsNullOrEmpty(setInstallationObjectKey))
            {
                return;
            }

            if (!setInstallationObjectsTakenCellsDict.ContainsKey(setInstallationObjectKey))
            {
                return;
            }

            List<Ships.CellInChessBoardIndex> takenCells = setInstallationObjectsTakenCellsDict[setInstallationObjectKey];
            takenCells.Clear();
        }

        /// <summary>
        /// Scans every object's cells, then logs and returns true on the first match.
        /// </summary>
        public bool HasCellBeenTakenBySetInstallationObject(int col, int row)
        {
            foreach (KeyValuePair<string, List<Ships.CellInChessBoardIndex>> kv in setInstallationObjectsTakenCellsDict)
            {
                foreach (Ships.CellInChessBoardIndex cell in kv.Value)
                {
                    if (cell.col == col && cell.row == row)
                    {
                        LoggerSingleton<AppLogger>.Info("Cell: ({0},{1}) has been taken by set installation: {2}", cell.col, cell.row, kv.Key);
                        return true;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// 检查船队是否已经全灭
        /// </summary>
        /// <returns></returns>
        public bool HasFleetBeedDestroyed()
        {
            // Starts as true, so an empty ship dictionary reports the fleet as destroyed. Lifeboat
            // installations are not considered here.
            bool allDestroyed = true;
            foreach (KeyValuePair<int, ShipStatus> kv in shipStatusDict)
            {
                ShipStatus shipStatus = kv.Value;
                if (!shipStatus.dead)
                {
                    allDestroyed = false;
                    break;
                }
            }

            return allDestroyed;
        }

        /// <summary>
        /// Counts ships only; installation objects are not included.
        /// </summary>
        public int GetDestroyedShipCount()
        {
            int destroedCount = 0;
            foreach (KeyValuePair<int, ShipStatus> kv in shipStatusDict)
            {
                ShipStatus shipStatus = kv.Value;
                if (shipStatus.dead)
                {
                    destroedCount++;
                }
            }
            return destroedCount;
        }
    }
}
