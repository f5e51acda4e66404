/*
 * Tracks one placed installation object: its key, whether it is destroyed, its skills and the
 * cells it covers. The Release properties read the placing skill, ship and player from the first
 * stored cell. So AddCastOnCell must have run at least once, because indexing an empty list
 * throws.
 */
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Skill;
using System.Collections.Generic;

namespace Telnenex.SailCraft.Game.Battle
{
    /// <summary>
    /// 实施物状态类
    /// </summary>
    public class SetInstallationObjectStatus
    {
        public string setInstallationObjectKey;
        public bool dead;
        public List<StShipSkill> shipSkillList = new List<StShipSkill>();

        /// <summary>
        /// 前后保持一致,实施物所有的格子列表
        /// </summary>
        private List<GridPos> mCastOnCellList = new List<GridPos>();

        public SetInstallationObjectStatus()
        {

        }

        /// <summary>
        /// Returns the live list, so changes made through it bypass the duplicate check in
        /// AddCastOnCell.
        /// </summary>
        public List<GridPos> CastOnCellList
        {
            get
            {
                return mCastOnCellList;
            }
        }

        /// <summary>
        /// 发动实施物的技能
        /// </summary>
        public int ReleaseBySkillId
        {
            get
            {
                return mCastOnCellList[0].installationSetBySkillId;
            }
        }

        public int ReleaseByShipId
        {
            get
            {
                return mCastOnCellList[0].installationSetByShipId;
            }
        }

        public int ReleaseByPlayerUin
        {
            get
            {
                return mCastOnCellList[0].installationSetByPlayerUin;
            }
        }

        /// <summary>
        /// A cell counts as present when both its column and row match. A duplicate is dropped, so
        /// the first GridPos for each cell is the one kept, including the first overall that feeds
        /// the Release properties. Each call scans the whole list.
        /// </summary>
        public void AddCastOnCell(GridPos gridPos)
        {
            bool alreadyContainsGrid = false;
            foreach (GridPos tmpGridPos in mCastOnCellList)
            {
                if (tmpGridPos.colIndexInChessboard == gridPos.colIndexInChessboard
                    && tmpGridPos.rowIndexInChessboard == gridPos.rowIndexInChessboard)
                {
                    alreadyContainsGrid = true;
                    break;
                }
            }

            if (!alreadyContainsGrid)
            {
                mCastOnCellList.Add(gridPos);
            }
        }
    }
}
