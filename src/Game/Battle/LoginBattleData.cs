/*
 * Holds a battle's type, id and initiator uin; Clear sets them to None, an empty string and 0.
 */
using Telnenex.SailCraft.Structs;


namespace Telnenex.SailCraft.Game.Battle
{
    public class LoginBattleData
    {
        public BattleType battleType;
        public string battleId;
        public int initiatorPlayerUin;

        public LoginBattleData()
        {
        }

        public void Clear()
        {
            battleType = BattleType.None;
            battleId = string.Empty;
            initiatorPlayerUin = 0;
        }
    }
}
