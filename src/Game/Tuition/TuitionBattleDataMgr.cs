/*
 * Tracks per-battle counters for a two-player, turn-based battle: whose turn it is, round counts
 * for each side, combo counts within a round and their maximum, the local player's energy, and a
 * count of operations. A lazily created singleton holds the state. Init reads both players from
 * BattleProcess, so it must run after those players exist, and it resets every counter.
 * SwitchRound passes the turn, adds to the round count of the side that just finished, clears both
 * current combos and refills local energy when the turn returns to the local player. Energy stays
 * between 0 and EnergyAmountLimit through regeneration and skill costs, apart from the starting
 * value.
 */
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Skill;
using Telnenex.SailCraft.Structs;
using UnityEngine;

namespace Telnenex.SailCraft.Game.Tuition
{
    public class TuitionBattleDataMgr
    {
        private static TuitionBattleDataMgr mInstance;
        /// <summary>
        /// Creates the instance on first access; later reads return the same object until the
        /// process ends.
        /// </summary>
        public static TuitionBattleDataMgr Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new TuitionBattleDataMgr();
                }
                return mInstance;
            }
        }

        /// <summary>
        /// Public and static, so a change affects every battle run through the singleton.
        /// </summary>
        public static int EnergyRegenPerRound = 4;
        public static int EnergyAmountLimit = 10;

        /// <summary>
        /// The highest combo reached in any single round. SwitchRound does not reset it; only Init
        /// does.
        /// </summary>
        public int LocalPlayerMaxComboInOneRound { get { return mLocalPlayerMaxComboInOneRound; } }
        public int RivalPlayerMaxComboInOneRound { get { return mRivalPlayerMaxComboInOneRound; } }

        public int LocalPlayerCurrentEnergy { get { return mLocalPlayerCurrentEnergy; } }
        public int CurrentInTurnPlayerUin { get { return mCurrentInTurnPlayerUin; } }
        public int PlayersBattleOperationCount { get { return mPlayersBattleOperationCount; } }
        public int LocalPlayerRoundCount { get { return mLocalPlayerRoundCount; } }
        public int RivalPlayerRoundCount { get { return mRivalPlayerRoundCount; } }
        public string CurrentBattleId { get { return mCurrentBattleId; } }
        /// <summary>
        /// Read through from BattleProcess on each access rather than stored here.
        /// </summary>
        public PlayerModel LocalPlayer { get { return BattleProcess.Instance.LocalPlayer; } }
        public PlayerModel RivalPlayer { get { return BattleProcess.Instance.RivalPlayer; } }

        private int mLocalPlayerCurrentEnergy;
        private int mLocalPlayerRoundCount;
        private int mLocalPlayerComboInOneRound;
        private int mLocalPlayerMaxComboInOneRound;
        private int mRivalPlayerRoundCount;
        private int mPlayersBattleOperationCount;
        private int mRivalPlayerComboInOneRound;
        private int mRivalPlayerMaxComboInOneRound;
        private int mCurrentInTurnPlayerUin;
        private string mCurrentBattleId;

        /// <summary>
        /// Both round counts start at 1. The battle id joins the two uins, so 1001 and 2002 give
        /// "1001_vs_2002". The starting energy is stored as given and not capped at
        /// EnergyAmountLimit.
        /// </summary>
        public void Init(int startBattlePlayerUin, int localPlayerInitEnergyAmount = 0)
        {
            mLocalPlayerCurrentEnergy = localPlayerInitEnergyAmount;
            mLocalPlayerRoundCount = 1;
            mLocalPlayerComboInOneRound = 0;
            mLocalPlayerMaxComboInOneRound = 0;
            mRivalPlayerRoundCount = 1;
            mRivalPlayerComboInOneRound = 0;
            mRivalPlayerMaxComboInOneRound = 0;
            mPlayersBattleOperationCount = 0;
            mCurrentInTurnPlayerUin = startBattlePlayerUin;
            mCurrentBattleId = string.Format("{0}_vs_{1}", LocalPlayer.Uin, RivalPlayer.Uin);
        }

        public void LocalPlayerRegenEnergy()
        {
            // Capped at the limit: 8 + 4 = 12 becomes 10.
            mLocalPlayerCurrentEnergy = Mathf.Min(mLocalPlayerCurrentEnergy + EnergyRegenPerRound, EnergyAmountLimit);
        }

        public void CountPlayerBattleOperation()
        {
            mPlayersBattleOperationCount += 1;
        }

        /// <summary>
        /// Any uin other than the local player's counts as the rival. Returns the running combo and
        /// raises the maximum when it is passed. For example, a third call in one local round
        /// returns 3 and sets the maximum to 3 if it was 2.
        /// </summary>
        public int PlayerComboInOneRound(int playerUin)
        {
            if (playerUin == LocalPlayer.Uin)
            {
                mLocalPlayerComboInOneRound += 1;
                if (mLocalPlayerComboInOneRound > mLocalPlayerMaxComboInOneRound)
                {
                    mLocalPlayerMaxComboInOneRound = mLocalPlayerComboInOneRound;
                }
                return mLocalPlayerComboInOneRound;
            }
            else
            {
                mRivalPlayerComboInOneRound += 1;
                if (mRivalPlayerComboInOneRound > mRivalPlayerMaxComboInOneRound)
                {
                    mRivalPlayerMaxComboInOneRound = mRivalPlayerComboInOneRound;
                }
                return mRivalPlayerComboInOneRound;
            }
        }

        /// <summary>
        /// If the current uin matches neither player, the turn and round counts stay the same, but
        /// both combos are still reset.
        /// </summary>
        public void SwitchRound()
        {
            if (mCurrentInTurnPlayerUin == LocalPlayer.Uin)
            {
                mCurrentInTurnPlayerUin = RivalPlayer.Uin;
                mLocalPlayerRoundCount += 1;
            }
            else if (mCurrentInTurnPlayerUin == RivalPlayer.Uin)
            {
                mCurrentInTurnPlayerUin = LocalPlayer.Uin;
                mRivalPlayerRoundCount += 1;

                // Energy is refilled only when the turn passes to the local player, so 3 becomes 7
                // at the start of each local turn.
                LocalPlayerRegenEnergy();
            }

            mLocalPlayerComboInOneRound = 0;
            mRivalPlayerComboInOneRound = 0;

            AppLogger.Info(string.Format("TuitionBattleDataMgr.SwitchRound to {0}", mCurrentInTurnPlayerUin));
        }

        /// <summary>
        /// Default skills cost nothing. Other skills subtract _energy_cost from their SkillProtype,
        /// floored at 0, so energy 5 with cost 7 leaves 0.
        /// </summary>
        public void LocalPlayerCostEnergyToCastSkill(StShipSkill skill)
        {
            if (SailCraft.Skill.Skill.IsDefaultSkill(skill.skillId))
            {
                return;
            }
            SkillProtype skillType = DataBase.Instance.GetSkillProtype(skill.skillId);
            mLocalPlayerCurrentEnergy = Mathf.Max(0, mLocalPlayerCurrentEnergy - skillType._energy_cost);
        }

    }
}
