/*
 * Stores the type, id and initiator uin of the battle the player was last in. LoadInfo fills these
 * from a server hashtable, and Clear resets them.
 */
using Telnenex.SailCraft.Structs;

using System.Collections;

namespace Telnenex.SailCraft.Game.Battle
{
    public class LastOngoingBattle
    {
        public BattleType battleType;
        public string battleId;
        public int initiatorPlayerUin; //发起者uin

        public LastOngoingBattle()
        {
        }

        /// <summary>
        /// Empty state: type None, empty id and uin 0.
        /// </summary>
        public void Clear()
        {
            battleType = BattleType.None;
            battleId = string.Empty;
            initiatorPlayerUin = 0;
        }

        public void LoadInfo(Hashtable hashtable)
        {
            // type and initiator are read as integers, with type cast straight to BattleType;
            // battle_id is read as a string.
            battleType = (BattleType)Utils.Utils.LoadInt(hashtable, "type");
            battleId = Utils.Utils.LoadString(hashtable, "battle_id");
            initiatorPlayerUin = Utils.Utils.LoadInt(hashtable, "initiator");
        }
    }
}
