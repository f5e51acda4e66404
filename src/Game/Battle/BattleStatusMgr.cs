/*
 * Single shared holder for battle state: the last ongoing battle's type, id and initiator, plus
 * one BattleStatus for the local player and one for the rival. LoadLatestBattleStatus reads the
 * src and rival sub-tables. For each, it sets the status's playerUin from that table's uin before
 * calling its LoadInfo, which needs the uin to find the player. The two status objects are created
 * once and reloaded in place, so references taken from the properties stay valid across loads.
 */
using Telnenex.SailCraft.Structs;
using System.Collections;

namespace Telnenex.SailCraft.Game.Battle
{
    public class BattleStatusMgr
    {
        private static BattleStatusMgr mInstance;
        private LastOngoingBattle mLastOngoingBattle = new LastOngoingBattle();
        private BattleStatus mLocalPlayerBattleStatus = new BattleStatus();
        private BattleStatus mRivalPlayerBattleStatus = new BattleStatus();

        /// <summary>
        /// Private, so Instance is the only way to obtain the manager; it is created on first
        /// access.
        /// </summary>
        private BattleStatusMgr()
        {
        }

        public static BattleStatusMgr Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new BattleStatusMgr();
                }
                return mInstance;
            }
        }

        public void LoadLastOngoingBattleData(Hashtable lastOngoingBattleHashtable)
        {
            mLastOngoingBattle.LoadInfo(lastOngoingBattleHashtable);
        }

        public BattleType GetLastOngingBattleType()
        {
            return mLastOngoingBattle.battleType;
        }

        public string GetLastOngoingBattleId()
        {
            return mLastOngoingBattle.battleId;
        }

        public int GetLastOngoingBattleInitiatorPlayerUin()
        {
            return mLastOngoingBattle.initiatorPlayerUin;
        }

        public BattleStatus RivalPlayerBattleStatus
        {
            get
            {
                return mRivalPlayerBattleStatus;
            }
        }

        public BattleStatus LocalPlayerBattleStatus
        {
            get
            {
                return mLocalPlayerBattleStatus;
            }
        }

        /// <summary>
        /// Sets the type to None, the id to an empty string and the initiator to 0.
        /// </summary>
        public void ResetOngoingBattleData()
        {
            mLastOngoingBattle.Clear();
        }

        public void LoadLatestBattleStatus(Hashtable battleStatusHashtable)
        {
            LoadBattleStatus(battleStatusHashtable);
        }

        private void LoadBattleStatus(Hashtable battleStatusHashtable)
        {
            // A missing src or rival key leaves that side's earlier state as it was. A value that
            // is not a Hashtable becomes null through the cast.
            if (battleStatusHashtable.ContainsKey("src"))
            {
                Hashtable localStatusTable = battleStatusHashtable["src"] as Hashtable;
                mLocalPlayerBattleStatus.playerUin = Utils.Utils.LoadInt(localStatusTable, "uin");
                mLocalPlayerBattleStatus.LoadInfo(localStatusTable);
            }

            if (battleStatusHashtable.ContainsKey("rival"))
            {
                Hashtable rivalStatusTable = battleStatusHashtable["rival"] as Hashtable;
                mRivalPlayerBattleStatus.playerUin = Utils.Utils.LoadInt(rivalStatusTable, "uin");
                mRivalPlayerBattleStatus.LoadInfo(rivalStatusTable);
            }
        }
    }
}
